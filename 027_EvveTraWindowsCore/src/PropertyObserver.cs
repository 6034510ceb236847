/*
 * Binds handlers to the change notices of one INotifyPropertyChanged source, keyed by the property
 * name read from a lambda such as x => x.Name. PropertyObserver subscribes through
 * PropertyChangedEventManager in its constructor and picks the matching handler for each notice.
 * PropertyObserverConfiguration only stores lambda and handler pairs until BuildObserver, which
 * creates the observer and registers them in order. Both use GetPropertyName, so a lambda that is
 * not a member access throws ArgumentException when it is registered, or at BuildObserver for a
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace EvveTra.Windows.Core
{
    /// <summary>
    /// Runs a handler when a named property of the source changes; a change notice without a
    /// property name runs every handler. The observer listens until it is disposed; the source holds
    /// it weakly, so an observer that nothing keeps stops with it.
    /// </summary>
    public class PropertyObserver<TPropertySource> : IDisposable where TPropertySource : INotifyPropertyChanged
    {
        private readonly TPropertySource _propertySource;
        /// <summary>
        /// One handler per property name; e.PropertyName is matched against these keys with the
        /// dictionary's default, case-sensitive comparison.
        /// </summary>
        private readonly Dictionary<string, Action<TPropertySource>> _handlers = new Dictionary<string, Action<TPropertySource>>();

        public PropertyObserver(TPropertySource propertySource)
        {
            if (propertySource == null)
                throw new ArgumentNullException(nameof(propertySource));

            _propertySource = propertySource;
            // The empty name asks the manager for the notices of every property; OnPropertyChanged
            // does the filtering by name.
            PropertyChangedEventManager.AddHandler(_propertySource, OnPropertyChanged, string.Empty);
        }

        /// <summary>
        /// A second handler for the same property replaces the first.
        /// </summary>
        public PropertyObserver<TPropertySource> RegisterHandler(Expression<Func<TPropertySource, object>> expression, Action<TPropertySource> handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            _handlers[GetPropertyName(expression)] = handler;
            return this;
        }

        public PropertyObserver<TPropertySource> UnregisterHandler(Expression<Func<TPropertySource, object>> expression)
        {
            // Removing a name that has no handler does nothing: Remove returns false and nothing
            // throws.
            _handlers.Remove(GetPropertyName(expression));
            return this;
        }

        public void Dispose()
        {
            PropertyChangedEventManager.RemoveHandler(_propertySource, OnPropertyChanged, string.Empty);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty name means any property may have changed. The ToList copy lets a
            // handler register or unregister handlers during the loop without breaking the
            // enumeration.
            if (string.IsNullOrEmpty(e.PropertyName))
            {
                foreach (var handler in _handlers.Values.ToList())
                    handler(_propertySource);
            }
            else if (_handlers.TryGetValue(e.PropertyName, out var handler))
            {
                handler(_propertySource);
            }
        }

        internal static string GetPropertyName(Expression<Func<TPropertySource, object>> expression)
        {
            // For a value-type property the body is a Convert node that boxes it to object. For
            // example, x => x.Count with Count an int arrives as Convert(x.Count), so the operand
            // is unwrapped first to reach the member access.
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            if (body is MemberExpression member)
                return member.Member.Name;

            throw new ArgumentException("The expression must name a property, as in x => x.Name.", nameof(expression));
        }
    }

    /// <summary>
    /// Collects handlers first and builds the observer at the end:
    /// Create(source).RegisterHandler(...).BuildObserver().
    /// </summary>
    public class PropertyObserverConfiguration<TPropertySource> where TPropertySource : INotifyPropertyChanged
    {
        private readonly TPropertySource _propertySource;
        private readonly List<(Expression<Func<TPropertySource, object>> Expression, Action<TPropertySource> Handler)> _handlers =
            new List<(Expression<Func<TPropertySource, object>>, Action<TPropertySource>)>();

        private PropertyObserverConfiguration(TPropertySource propertySource)
        {
            _propertySource = propertySource;
        }

        public static PropertyObserverConfiguration<TPropertySource> Create(TPropertySource propertySource)
        {
            return new PropertyObserverConfiguration<TPropertySource>(propertySource);
        }

        public PropertyObserverConfiguration<TPropertySource> RegisterHandler(Expression<Func<TPropertySource, object>> expression, Action<TPropertySource> handler)
        {
            // Nothing is checked here: a null handler or a lambda that names no member throws only
            // in BuildObserver.
            _handlers.Add((expression, handler));
            return this;
        }

        /// <summary>
        /// Disposing the result stops the observation.
        /// </summary>
        public IDisposable BuildObserver()
        {
            var observer = new PropertyObserver<TPropertySource>(_propertySource);
            // Pairs are registered in the order they were added, so of two pairs for the same
            // property the later one wins.
            foreach (var (expression, handler) in _handlers)
                observer.RegisterHandler(expression, handler);

            return observer;
        }
    }
}
