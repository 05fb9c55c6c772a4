/*
 * Presents an integer, long or float bean as a decimal for numeric controls. The constructor
 * accepts only those three bean types, and each access converts between decimal and the bean's own
 * type with System.Convert.
 */
namespace UI_Engine
{
    internal class NumberContainer : ValueContainer<decimal>
    {
        #region Constructors

        internal NumberContainer(Bean bean)
            : base(bean)
        {
            if (!(bean is ObservableInteger || bean is ObservableLong || bean is ObservableFloat))
            {
                throw new System.Exception("In compatible data type for Number Container Box : " + bean.GetType()+bean.RefId);
            }
        }

        #endregion

        #region Public Properties
        public override decimal Value
        {
            set
            {
                // Convert.ToInt32 and ToInt64 round to the nearest integer, with halves going to
                // even, so 2.5 stores 2 and 3.5 stores 4. Values outside the target range throw
                // OverflowException, and Convert.ToSingle keeps about seven significant digits.
                if (Bean is ObservableInteger)
                {
                    (Bean as ObservableInteger).Value = System.Convert.ToInt32(value);
                }
                else if (Bean is ObservableFloat)
                {

                    (Bean as ObservableFloat).Value = System.Convert.ToSingle(value);
                }
                else if (Bean is ObservableLong)
                {
                    (Bean as ObservableLong).Value = System.Convert.ToInt64(value);
                }
                else
                {
                    throw new System.Exception("In compatible data type for Edit Box : " + Bean.GetType());
                }
            }
            get
            {
                // Reads widen back to decimal. A float converts to decimal with about seven
                // significant digits, so 0.1f reads as 0.1.
                if (Bean is ObservableInteger)
                {
                    return  System.Convert.ToDecimal((Bean as ObservableInteger).Value);
                }
                else if (Bean is ObservableFloat)
                {
                    return  System.Convert.ToDecimal((Bean as ObservableFloat).Value);
                }
                else if (Bean is ObservableLong)
                {
                    return System.Convert.ToDecimal((Bean as ObservableLong).Value);
                }
                else
                {
                    throw new System.Exception("In compatible data type for Edit Box : " + Bean.GetType());
                }
            }
        }

        #endregion
    }
}
