/*
 * Serilog enricher that attaches a UserId property, read from the injected user context each time
 * an event is logged.
 */
using EvveTra.Studio.Contexts;
using Serilog.Core;
using Serilog.Events;

namespace EvveTra.Studio.Logging
{
    public class UserIdEnricher : ILogEventEnricher
    {
        private readonly IUserContext _userContext;

        public UserIdEnricher(IUserContext userContext)
        {
            _userContext = userContext;
        }

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // AddPropertyIfAbsent keeps any UserId the event already carries.
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("UserId", _userContext.Id));
        }
    }
}
