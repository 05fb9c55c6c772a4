/*
 * Wraps a slider with two modes. In numeric mode it exposes the slider's range, step and value as
 * decimals and shows a caption computed from Func. In enum mode, set through EnumSliderValues, the
 * slider positions are indexes into a DxuEnumElement array. Value then maps between an index and
 * that element's integer Value, and the caption is the element's Label. Every property checks
 * EnumValues, so the mode in force when a property is set decides how it is applied.
 */
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;

namespace UI_Engine.CustomControls
{
    /// <summary>
    /// Interaction logic for DxuSlider.xaml
    /// </summary>
    public partial class DxuSlider : UserControl
    {
        /// <summary>
        /// Null in numeric mode. Once assigned, it switches every property into index-based enum
        /// mode.
        /// </summary>
        DxuEnumElement[] EnumValues;

        internal string Func { get; set; }

        internal DxuEnum EnumSliderValues
        {
            set
            {
                // The array is stored before the range is set, so the Step, Minimum and Maximum
                // setters take their enum branches. With three elements the range becomes 0 to 2.
                EnumValues = value.Get;

                Step = 1;
                Minimum = 0;
                Maximum = EnumValues.Length - 1;
            }
        }

        public decimal Step
        {
            get
            {
                return EnumValues == null ? System.Convert.ToDecimal(Slider.SmallStep) : 1;
            }
            protected set
            {
                if (EnumValues == null)
                {
                    Slider.SmallStep = System.Convert.ToDouble(value);
                    // The large step is twice the small step but at least 1. A step of 0.25 gives
                    // a small step of 0.25 and a large step of 1.
                    Slider.LargeStep = System.Convert.ToDouble(System.Math.Max(1, value * 2));
                }
                else
                {
                    Slider.SmallStep = 1;
                    Slider.LargeStep = 2;
                }
            }
        }
        public decimal Minimum
        {
            get
            {
                return EnumValues == null ? System.Convert.ToDecimal(Slider.Minimum) : 0;
            }
            set
            {
                if (EnumValues == null)
                    Slider.Minimum = System.Convert.ToDouble(value);
                else
                    Slider.Minimum = 0;

                adjustTickFrequency();
            }
        }
        public decimal Maximum
        {
            get
            {
                return EnumValues == null ? System.Convert.ToDecimal(Slider.Maximum) : EnumValues.Length - 1;
            }
            set
            {
                if (EnumValues == null)
                    Slider.Maximum = System.Convert.ToDouble(value);
                else
                    Slider.Maximum = EnumValues.Length - 1;

                adjustTickFrequency();
            }
        }

        public decimal Value
        {
            get
            {
                // Converts the slider position to an index and returns the enum value stored
                // there. With element values 10, 20 and 30 and the slider at 1, it returns 20.
                return EnumValues == null ? System.Convert.ToDecimal(Slider.Value) : (int)EnumValues[(int)Slider.Value].Value;
            }
            set
            {
                if (EnumValues == null)
                    Slider.Value = System.Convert.ToDouble(value);
                else
                    for (int i = 0; i < EnumValues.Length; i++)
                        if ((int)EnumValues[i].Value == (int)value)
                        {
                            Slider.Value = i;
                            break;
                        }
            }
        }

        public DxuSlider()
        {
            InitializeComponent();
            Margin = new Thickness(AppConsts.INDIVIDUAL_MARGIN);
            Padding = new Thickness(AppConsts.INDIVIDUAL_PADDING);
        }

        private void adjustTickFrequency()
        {
            if (EnumValues == null)
                Slider.TickFrequency = (Slider.Maximum - Slider.Minimum) / 10.0;
            else
                Slider.TickFrequency = 1;
        }

        private void Slider_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (EnumValues == null)
                SliderText.Text = DynamicExpression.Evaluate(Func, Slider.Value);
            else
                SliderText.Text = EnumValues[(int)Slider.Value].Label;
        }
    }
}
