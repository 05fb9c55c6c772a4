/*
 * Exposes any ObservableBean<long> as a long for enumeration controls, reading and writing through
 * the base Bean.Value, which the getter casts back to long.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
namespace UI_Engine
{
    internal class EnumContainer : ValueContainer<long>
    {
        #region Constructors

        internal EnumContainer(Bean bean)
            : base(bean)
        {
            if (!(bean is ObservableBean<long>))
            {
                throw new System.Exception("In compatible data type for EnumContainer: " + bean.GetType());
            }
        }

        #endregion

        #region Public Properties

        public override long Value
        {
            set
            {
                Bean.Value = value;
            }
            get
            {
                return (long)Bean.Value;
            }
        }

        internal long IntegerValue
        {
            get { return (int)Value; }
            // The value is written only when it differs, so setting the current value again does
            // not assign the bean.
            set { if (Value != value) Value = value; }
        }
        #endregion
    }
}
