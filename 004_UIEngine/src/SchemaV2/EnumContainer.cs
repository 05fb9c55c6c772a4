/*
 * Wraps a bean that must be an ObservableBean of EnumValue, or the constructor throws, and exposes
 * its EnumValue as Value and the numeric part as IntegerValue; writes go straight to the
 * underlying bean.
 */
using System;

namespace UI_Engine.SchemaV2
{
    internal class EnumContainer : ValueContainer<EnumValue>
    {
        internal EnumContainer(Bean bean) : base(bean)
        {
            if (!(bean is ObservableBean<EnumValue>))
                throw new Exception("In compatible data type for EnumContainer: " + bean.GetType());
        }

        internal long IntegerValue
        {
            get { return this.Value.value; }
            // Writes only when the number changes.
            set { if (this.Value.value != value) this.Value.value = value; }
        }

        public override UI_Engine.SchemaV2.EnumValue Value
        {
            get
            {
                return this.Bean.Value as EnumValue; 
            }
            set
            {
                this.Bean.Value = value;
            }
        }
        
   }
}
