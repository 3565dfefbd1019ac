using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Common
{
    /// <summary>
    /// Base of the view models and display classes: raises <see cref="PropertyChanged"/>, and
    /// listens to the PropertyChanged of child objects through handlers that can be removed again
    /// by naming only the child. It is [Serializable] because the data contracts sent over WCF
    /// derive from it; its listeners are not serialized.
    /// </summary>
    [Serializable]
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        // Made on first use, as deserialization runs no constructor.
        [NonSerialized]
        private Dictionary<INotifyPropertyChanged, List<PropertyChangedEventHandler>> mChildHandlers;

        private Dictionary<INotifyPropertyChanged, List<PropertyChangedEventHandler>> ChildHandlers
        {
            get
            {
                if (mChildHandlers == null)
                {
                    Interlocked.CompareExchange(ref mChildHandlers, new Dictionary<INotifyPropertyChanged, List<PropertyChangedEventHandler>>(), null);
                }
                return mChildHandlers;
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the calling property, or for the named one. An empty name
        /// tells the listeners that every property changed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for the property that the expression reads, e.g. () => Name.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            var member = property.Body as MemberExpression;
            if (member == null && property.Body is UnaryExpression unary)
            {
                member = unary.Operand as MemberExpression;
            }
            OnPropertyChanged(member?.Member.Name);
        }

        /// <summary>
        /// Calls <paramref name="handler"/> whenever <paramref name="source"/> raises PropertyChanged.
        /// </summary>
        protected void AddPropertyChangeHandler(INotifyPropertyChanged source, Action handler)
        {
            AddPropertyChangeHandler(source, (sender, e) => handler());
        }

        /// <summary>
        /// Subscribes <paramref name="handler"/> to the PropertyChanged of <paramref name="source"/>,
        /// to be removed by <see cref="RemovePropertyChangeHandler"/>.
        /// </summary>
        protected void AddPropertyChangeHandler(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            if (source == null || handler == null)
            {
                return;
            }

            Dictionary<INotifyPropertyChanged, List<PropertyChangedEventHandler>> childHandlers = ChildHandlers;
            lock (childHandlers)
            {
                if (!childHandlers.TryGetValue(source, out List<PropertyChangedEventHandler> handlers))
                {
                    handlers = new List<PropertyChangedEventHandler>();
                    childHandlers.Add(source, handlers);
                }
                handlers.Add(handler);
            }
            source.PropertyChanged += handler;
        }

        /// <summary>
        /// Removes every handler that this object added to <paramref name="source"/>.
        /// </summary>
        protected void RemovePropertyChangeHandler(INotifyPropertyChanged source)
        {
            if (source == null)
            {
                return;
            }

            List<PropertyChangedEventHandler> handlers;
            Dictionary<INotifyPropertyChanged, List<PropertyChangedEventHandler>> childHandlers = ChildHandlers;
            lock (childHandlers)
            {
                if (!childHandlers.TryGetValue(source, out handlers))
                {
                    return;
                }
                childHandlers.Remove(source);
            }
            foreach (PropertyChangedEventHandler handler in handlers)
            {
                source.PropertyChanged -= handler;
            }
        }
    }
}
