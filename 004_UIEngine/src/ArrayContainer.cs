/*
 * Adapts an ObservableArray bean for table controls. The constructor rejects any other bean type,
 * Value reads and writes the whole row list on the bean, and the item methods pass single edits to
 * the bean so that its own uniqueness checks and notifications apply.
 */
using System.Collections.Generic;
namespace UI_Engine
{
    internal class ArrayContainer : ValueContainer<ArrayElement>
    {
        #region Constructors

        internal ArrayContainer(Bean bean)
            : base(bean)
        {
            // The type is checked once here, and the `as` casts in the item methods below rely on
            // the bean being an ObservableArray.
            if (!(bean is ObservableArray))
            {
                throw new System.Exception("In compatible data type for Table: " + bean.GetType());
            }
        }

        #endregion

        #region Public Properties

        public override ArrayElement Value
        {
            set
            {
                if (Bean is ObservableArray)
                {
                    ((ObservableArray)Bean).Value = value;
                    return;
                }
                throw new System.Exception("In compatible data type for Table : " + Bean.GetType());
            }
            get
            {
                if (Bean is ObservableArray)
                {
                    return ((ObservableArray)Bean).Value;
                }
                throw new System.Exception("In compatible data type for Table : " + Bean.GetType());
            }
        }
        #endregion

        /// <summary>
        /// ObservableArray.AddItem returns false when the row would duplicate another on the unique
        /// columns, and that result is not passed on from here.
        /// </summary>
        internal void AddItem(ArrayItem item)
        {
            (Bean as ObservableArray).AddItem(item);
        }

        internal void EditItem(ArrayItem oldItem, ArrayItem newItem)
        {
            (Bean as ObservableArray).EditItem(oldItem, newItem);
        }

        internal void RemoveItem(ArrayItem item)
        {
            (Bean as ObservableArray).RemoveItem(item);
        }

        internal void RemoveItems(List<ArrayItem> items)
        {
            (Bean as ObservableArray).RemoveItems(items);
        }
    }
}
