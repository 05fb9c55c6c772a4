/*
 * Wraps an ObservableGroupedInteger so that a union combo box can read and write its variant and
 * value pair as one GroupedObject. The constructor rejects other bean types, and Value passes the
 * GroupedObject reference straight to or from the bean without conversion.
 */
namespace UI_Engine
{
    internal class GroupedIntegerContainer : ValueContainer<GroupedObject>
    {
        #region Constructors

        internal GroupedIntegerContainer(Bean bean)
            : base(bean)
        {
            if (!(bean is ObservableGroupedInteger))
            {
                throw new System.Exception("In compatible data type for 'Union' Combobox Box : " + bean.GetType());
            }
        }

        #endregion

        #region Public Methods

        public override GroupedObject Value
        {
            set
            {
                if (Bean is ObservableGroupedInteger)
                {
                    (Bean as ObservableGroupedInteger).Value = value;
                }
                else
                {
                    throw new System.Exception("In compatible data type for Union Combo Box : " + Bean.GetType());
                }
            }
            get
            {
                if (Bean is ObservableGroupedInteger)
                {
                    return (Bean as ObservableGroupedInteger).Value;
                }
                else
                {
                    throw new System.Exception("In compatible data type for Union Combo Box : " + Bean.GetType());
                }
            }
        }

        #endregion
    }
}
