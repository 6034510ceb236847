using System;

namespace EvveTra.Studio.Core.EventAggregator
{
    public interface IEventAggregator
    {
        void Publish<T>(T message);

        void Subscribe<T>(Action<T> onMessage);
    }
}
