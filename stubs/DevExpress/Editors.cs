// Stand-in for DevExpress controls (Editors): plain WPF, not the real library.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]

namespace DevExpress.Xpf.Editors
{
    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        public EditValueChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    public enum MaskType
    {
        None,
        Simple,
        Regular,
        RegEx,
        Numeric,
        DateTime
    }

    /// <summary>
    /// Text box whose edit value is its text. The mask settings are kept, not applied.
    /// </summary>
    public class TextEdit : TextBox
    {
        private string _oldText = string.Empty;

        public event EditValueChangedEventHandler EditValueChanged;

        public MaskType MaskType { get; set; }

        public string Mask { get; set; }

        public bool MaskUseAsDisplayFormat { get; set; }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            string oldText = _oldText;
            _oldText = Text;
            OnTextEdited(oldText, Text);
        }

        protected virtual void OnTextEdited(string oldText, string newText)
        {
            RaiseEditValueChanged(oldText, newText);
        }

        protected void RaiseEditValueChanged(object oldValue, object newValue)
        {
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(oldValue, newValue));
        }
    }

    /// <summary>
    /// Number editor: Value is kept within MinValue and MaxValue, whole unless IsFloatValue, and
    /// the Up and Down keys step it by Increment. The edit value is Value.
    /// </summary>
    public class SpinEdit : TextEdit
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(decimal), typeof(SpinEdit),
                new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged,
                    (d, value) => ((SpinEdit)d).Coerce((decimal)value)));

        private decimal? _minValue;
        private decimal? _maxValue;
        private bool _isFloatValue = true;

        public SpinEdit()
        {
            Increment = 1;
            Text = Value.ToString(CultureInfo.CurrentCulture);
        }

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public decimal? MinValue
        {
            get { return _minValue; }
            set { _minValue = value; CoerceValue(ValueProperty); }
        }

        public decimal? MaxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; CoerceValue(ValueProperty); }
        }

        public bool IsFloatValue
        {
            get { return _isFloatValue; }
            set { _isFloatValue = value; CoerceValue(ValueProperty); }
        }

        public decimal Increment { get; set; }

        private decimal Coerce(decimal value)
        {
            if (!IsFloatValue)
            {
                value = Math.Round(value, MidpointRounding.AwayFromZero);
            }
            if (MaxValue.HasValue && value > MaxValue.Value)
            {
                value = MaxValue.Value;
            }
            if (MinValue.HasValue && value < MinValue.Value)
            {
                value = MinValue.Value;
            }
            return value;
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spin = (SpinEdit)d;
            spin.Text = ((decimal)e.NewValue).ToString(CultureInfo.CurrentCulture);
            spin.RaiseEditValueChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Text that doesn't parse stays until focus leaves, then is replaced by Value.
        /// DevExpress's numeric mask refuses such keys while typing.
        /// </summary>
        protected override void OnTextEdited(string oldText, string newText)
        {
            decimal value;
            if (decimal.TryParse(newText, NumberStyles.Number, CultureInfo.CurrentCulture, out value) && value != Value)
            {
                Value = value;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Text = Value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Keys are the only way to step here. This stub draws no spin buttons, which DevExpress's
        /// SpinEdit shows.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (!IsReadOnly && (e.Key == Key.Up || e.Key == Key.Down))
            {
                Value += e.Key == Key.Up ? Increment : -Increment;
                e.Handled = true;
            }
        }
    }

    public class TrackBarEdit : Slider
    {
        public event EditValueChangedEventHandler EditValueChanged;

        public double SmallStep
        {
            get { return SmallChange; }
            set { SmallChange = value; }
        }

        public double LargeStep
        {
            get { return LargeChange; }
            set { LargeChange = value; }
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(oldValue, newValue));
        }
    }

    public class CheckEdit : CheckBox
    {
        public event EditValueChangedEventHandler EditValueChanged;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsCheckedProperty)
            {
                EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(e.OldValue, e.NewValue));
            }
        }
    }

    /// <summary>
    /// Drop-down whose edit value is its selected item; a selection change raises EditValueChanged and SelectedIndexChanged.
    /// </summary>
    public class ComboBoxEdit : ComboBox
    {
        public event EditValueChangedEventHandler EditValueChanged;

        public event RoutedEventHandler SelectedIndexChanged;

        public bool IsTextEditable
        {
            get { return IsEditable; }
            set { IsEditable = value; }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            object oldValue = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(oldValue, SelectedItem));
            SelectedIndexChanged?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class ComboBoxEditItem : ComboBoxItem
    {
    }

    public class ImageEdit : Image
    {
    }
}
