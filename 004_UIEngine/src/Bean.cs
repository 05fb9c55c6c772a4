using System;
using System.Collections.Generic;
using System.Linq;

namespace UI_Engine
{
    /// <summary>
    /// Base Bean for all properties. Observable bean handles
    /// value change notification and observer management.
    /// </summary>
    abstract class Bean : ITrackable
    {

        /// <summary>
        /// A HashSet makes registering the same observer twice a no-op, so each observer is
        /// notified at most once per change.
        /// </summary>
        private readonly HashSet<IValueChangeObserver> observers = new HashSet<IValueChangeObserver>();

        /// <summary>
        /// Use this method to trigger all observers of this bean to be
        /// updated.
        /// </summary>
        protected abstract void NotifyObservers();
        /// <summary>
        /// Use this method to trigger all observers of this bean to be
        /// updated.
        /// </summary>
        protected abstract void NotifyObservers(bool isUndoAction);

        // Constructors:
        internal Bean(Param param)
        {
            Param = param;
            Parent = null; // No Parent Param exists.
        }

        // Public Properties:

        // RefId property must be used for DXU engine related actions.
        // Params returns ParamId prefixed with StructId since struct member naming creates
        // unqiue RefId. Param knows nothing about its Structure yet.
        //
        // RefId is used when creating new Bean and storing into Configuration.
        // RefId is also used while accessing Observable elements for a given RefId.
        // ParamId is used when evaluating Expressions.
        // ParamId is used When displaying param in Search and Display dialogs

        internal string RefId
        {
            // A V2 param with structMemberId set uses that id as its RefId. Any other param,
            // including a V2 param with a null member id, falls back to Param.Id.
            get
            {
                if (Param is UI_Engine.SchemaV2.Param)
                {
                    UI_Engine.SchemaV2.Param v2Param = Param as UI_Engine.SchemaV2.Param;
                    if(v2Param.structMemberId != null)
                        return v2Param.structMemberId;
                }
                return Param.Id;
            }
        }

        public Param Param { get; private set; }
        public ParamType ParamType
        {
            get
            {
                // Reads Type.Value, so the param type has to be set before this property is used.
                return Param.Type.Value;
            }
        }

        public Param Parent { get; private set; }
        public object Value
        {
            get { return GetValue(); }
            set { SetValue(value); }
        }

        // value type depends on param type
        public object OriginalValue
        {
            get { return GetOriginalValue(); }
        }

        public object FactoryValue
        {
            get { return GetFactoryValue(); }
        }

        public IValueChangeObserver[] Observers
        {
            // Returns a snapshot array, so observers may register or unregister while a
            // notification loop is running without breaking the enumeration.
            get { return observers.ToArray(); }
        }

        internal abstract void SetValue(object value);
        internal abstract void SetValueForUndo(object value);
        protected abstract object GetValue();
        protected abstract object GetOriginalValue();
        protected abstract object GetFactoryValue();

        internal abstract System.Xml.XmlNode ToXmlNode(System.Xml.XmlDocument doc, string nodeName, Configuration config);

        public abstract bool IsRevised { get; } // abstract so that references will use property instead of direct field access.
        public abstract void ResetValue();
        public abstract void UndoChanges();

        internal bool RegisterObserver(IValueChangeObserver observer)
        {
            // Returns false when the observer was already registered.
            return observers.Add(observer);
        }

        internal bool UnregisterObserver(IValueChangeObserver observer)
        {
            // Returns false when the observer was not registered.
            return observers.Remove(observer);
        }
    }
}
