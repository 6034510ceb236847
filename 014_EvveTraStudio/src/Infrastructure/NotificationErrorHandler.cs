/*
 * Reports unexpected exceptions by publishing an error NotificationMessage on the event aggregator
 * and then logging the exception. For a CustomHttpRequestException the text comes from the awaited
 * ExceptionHelper.FormattedMessage; other exceptions use their own Message. The shown text is the
 * CommonRes.UnExpectedError format filled with that message and the exception itself.
 */
using System;
using System.Threading.Tasks;
using EvveTra.Infrastructure.Http.Proxy;
using EvveTra.Studio.Core;
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Windows.Core.ErrorHandler;
using Microsoft.Extensions.Logging;

namespace EvveTra.Studio.Infrastructure
{
    public class NotificationErrorHandler : IErrorHandler
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _logger = StudioLoggerFactory.CreateLogger<NotificationErrorHandler>();

        public NotificationErrorHandler(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public async Task HandleError(Exception ex)
        {
            var message = ex is CustomHttpRequestException cEx
                ? await ExceptionHelper.FormattedMessage(cEx)
                : ex.Message;

            _eventAggregator.Publish(new NotificationMessage
            {
                Exception = ex,
                Severity = Severity.Error,
                Message = String.Format(CommonRes.UnExpectedError, message, ex)
            });

            _logger.LogError(ex, "Unexpected error occured {message}", message);
        }
    }
}
