/*
 * Presents a string, boolean or integer bean as a bool for check boxes. The constructor accepts
 * only those three bean types. Each Value access picks the branch for the bean's type and converts
 * through Utility, so the bean keeps its own type while the control sees true or false.
 */
namespace UI_Engine
{
    internal class BooleanContainer : ValueContainer<bool>
    {
        #region Constructors

        internal BooleanContainer(Bean bean)
            : base(bean)
        {
            if (!(bean is ObservableString || bean is ObservableBoolean || bean is ObservableInteger))
            {
                throw new System.Exception("In compatible data type for Check Box : " + bean.GetType());
            }
        }

        #endregion

        #region Public Properties

        public override bool Value
        {
            set
            {
                // A string bean receives bool.ToString(), that is "True" or "False", and an
                // integer bean receives the number that Utility.BooleanToInteger gives.
                if (Bean is ObservableString)
                {
                    (Bean as ObservableString).Value = value.ToString();
                }
                else if (Bean is ObservableBoolean)
                {
                    (Bean as ObservableBoolean).Value = value;
                }
                else if (Bean is ObservableInteger)
                {
                    (Bean as ObservableInteger).Value = UI_Engine.Utility.BooleanToInteger(value);
                }
                else
                {
                    throw new System.Exception("In compatible data type for Edit Box : " + Bean.GetType());
                }
            }
            get
            {
                // Reads mirror the writes: the stored string or integer goes back through
                // Utility's StringToBoolean or IntegerToBoolean.
                if (Bean is ObservableString)
                {
                    return UI_Engine.Utility.StringToBoolean((Bean as ObservableString).Value);
                }
                else if (Bean is ObservableBoolean)
                {
                    return (Bean as ObservableBoolean).Value;
                }
                else if (Bean is ObservableInteger)
                {
                    return UI_Engine.Utility.IntegerToBoolean((Bean as ObservableInteger).Value);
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
