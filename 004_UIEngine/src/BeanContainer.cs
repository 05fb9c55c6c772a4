using System;
using UI_Engine;

namespace UI_Engine
{
    /// <summary>
    /// A value container reference some memory location that
    /// stores values.
    /// 
    /// This container also acts as a one on one container for <see cref="Bean"/>'s
    /// underlying DXU values.
    /// 
    /// The containers are also observers of the DXU values. Which allows for this
    /// to not have any other type of associtation like other observers have.
    /// </summary>
    abstract class BeanContainer : ITrackable, IValueChangeObserver
    {
        protected readonly Bean _bean;

        internal BeanContainer(Bean bean)
        {
            // Checked once here so that subclasses can use _bean without null checks of their own.
            if (bean == null)
                // A container without a bean is like a container for air.
                throw new Exception("Observable Bean cannot be null");

            _bean = bean;
        }

        // Public Properties:
        internal Bean Bean { get { return _bean; } }

        internal string RefId { get { return Bean.RefId; } }


        // ITrackable implementation:

        public bool IsRevised
        {
            // The ITrackable members delegate straight to the bean. A container keeps no revision
            // state of its own.
            get { return Bean.IsRevised; }
        }

        public void ResetValue()
        {
            Bean.ResetValue();
        }

        public void UndoChanges()
        {
            Bean.UndoChanges();
        }

        // Pure Virtual Methods:

        /// <summary>
        /// Observable Bean calls this method after notification is called.
        /// To implement notification handling, implement this method
        /// </summary>
        public abstract void OnValueChanged(bool isUndoAction);
    }
}
