/*
 * The base for containers that adapt one bean to a value of type T for a control. Listeners
 * register here, and the container then observes the bean. On each change, OnValueChanged hands
 * every listener the converted current Value and the isUndoAction flag.
 */
using System.Collections.Generic;
namespace UI_Engine
{
    internal abstract class ValueContainer<T> : BeanContainer
    {
        #region Constructors

        internal ValueContainer(Bean bean)
            : base(bean)
        {
        }

        #endregion

        #region Private Fields

        private readonly HashSet<IValueChangeListener<T>> listeners = new HashSet<IValueChangeListener<T>>();
        #endregion

        #region Public Methods

        public override string ToString()
        {
            return this.Value.ToString();
        }

        internal bool RegisterListener(IValueChangeListener<T> listener)
        {
            // Registers this container with the bean on every call before adding the listener. Add
            // returns false when that listener is already present.
            _bean.RegisterObserver(this);
            return listeners.Add(listener);
        }

        internal bool UnregisterListener(IValueChangeListener<T> listener)
        {
            _bean.UnregisterObserver(this);
            return listeners.Remove(listener);
        }

            public override void OnValueChanged(bool isUndoAction)
        {
            // Listeners get this.Value, so each one receives the value already converted to T by
            // the subclass.
            foreach (IValueChangeListener<T> listener in listeners)
            {
                listener.OnValueChanged(this.Value, isUndoAction);
            }
        }

        #endregion

        #region Public Properties

        public abstract T Value { get; set; }
        #endregion
    }
}
