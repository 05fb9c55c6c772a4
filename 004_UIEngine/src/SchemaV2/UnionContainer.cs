/*
 * Container over an ObservableBean<UnionObject>. The constructor throws for any other kind of
 * bean, and Value reads and writes the bean's value directly.
 */
using System;

namespace UI_Engine.SchemaV2
{
    class UnionContainer : ValueContainer<UnionObject>
    {
        internal UnionContainer(Bean bean) : base(bean)
        {
            if (!(bean is ObservableBean<UnionObject>))
                throw new Exception("In compatible data type for EnumContainer: " + bean.GetType());
        }

        public override UnionObject Value
        {
            get
            {
                return Bean.Value as UnionObject;
            }
            set
            {
                Bean.Value = value;
            }
        }
    }
}
