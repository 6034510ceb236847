/*
 * Adapts the event aggregator interface to an MVVM Light messenger, the shared default one unless
 * Messenger is replaced; subscriptions are registered with this aggregator as recipient.
 */
using System;
using EvveTra.Studio.Core.EventAggregator;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.Services
{
    public class MessengerEventAggregator : IEventAggregator
    {
        public IMessenger Messenger { get; set; }

        public MessengerEventAggregator()
        {
            Messenger = GalaSoft.MvvmLight.Messaging.Messenger.Default;
        }

        public void Publish<T>(T message)
        {
            Messenger.Send(message);
        }

        public void Subscribe<T>(Action<T> onMessage)
        {
            Messenger.Register(this, onMessage);
        }
    }
}
