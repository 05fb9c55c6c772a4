/*
 * Presents a string, boolean, integer, long, float or double bean as text for edit boxes. The
 * constructor accepts only those six bean types. Writes parse the text into the bean's own type
 * through Utility, and reads format the bean's value with ToString.
 */
using System;
namespace UI_Engine
{
    internal class StringContainer : ValueContainer<string>
    {
        #region Constructors

        internal StringContainer(Bean bean)
            : base(bean)
        {
            if (!(bean is ObservableString || bean is ObservableBoolean || bean is ObservableInteger || bean is ObservableFloat || bean is ObservableDouble || bean is ObservableLong))
            {
                throw new Exception("In compatible datatype for Edit Box : " + bean.GetType());
            }
        }

        #endregion

        #region Public Properties

        public override string Value
        {
            set
            {
                // Each branch hands the text to the Utility parser for that bean type, so that
                // parser decides what happens to malformed or empty text.
                if (Bean is ObservableString)
                {
                    (Bean as ObservableString).Value = value;
                }
                else if (Bean is ObservableBoolean)
                {
                    (Bean as ObservableBoolean).Value = UI_Engine.Utility.StringToBoolean(value);
                }
                else if (Bean is ObservableInteger)
                {
                    (Bean as ObservableInteger).Value = UI_Engine.Utility.StringToInteger(value);
                }
                else if (Bean is ObservableLong)
                {
                    (Bean as ObservableLong).Value = UI_Engine.Utility.StringToLong(value);
                }
                else if (Bean is ObservableFloat)
                {
                    (Bean as ObservableFloat).Value = UI_Engine.Utility.StringToFloat(value);
                }
                else if (Bean is ObservableDouble)
                {
                    (Bean as ObservableDouble).Value = UI_Engine.Utility.StringToDouble(value);
                }
                else
                {
                    throw new System.Exception("In compatible datatype for Edit Box : " + Bean.GetType());
                }
            }
            get
            {
                // Numbers are formatted with the default ToString, which follows the current
                // culture, and booleans read as "True" or "False". For example, float 1.5 reads
                // "1,5" under a culture that uses a decimal comma.
                if (Bean is ObservableString)
                {
                    return (Bean as ObservableString).Value;
                }
                else if (Bean is ObservableBoolean)
                {
                    return (Bean as ObservableBoolean).Value.ToString();
                }
                else if (Bean is ObservableInteger)
                {
                    return (Bean as ObservableInteger).Value.ToString();
                }
                else if (Bean is ObservableLong)
                {
                    return (Bean as ObservableLong).Value.ToString();
                }
                else if (Bean is ObservableFloat)
                {
                    return (Bean as ObservableFloat).Value.ToString();
                }
                else if (Bean is ObservableDouble)
                {
                    return (Bean as ObservableDouble).Value.ToString();
                }
                else
                {
                    throw new System.Exception("In compatible datatype for Edit Box : " + Bean.GetType());
                }
            }
        }

        #endregion
    }
}
