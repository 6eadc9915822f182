using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;

namespace SolteLin
{
    /// <summary>
    /// A text box for one number: Value (or ValueInt with IsInteger) follows the text while it reads
    /// as a number within MinValue and MaxValue; other text is marked as an error and leaves the value
    /// as it was, and leaving the box shows the value again. Numbers are read and written with a dot.
    /// </summary>
    public class TextBoxNumber : TextBox
    {
        public static readonly StyledProperty<double?> ValueProperty =
            AvaloniaProperty.Register<TextBoxNumber, double?>(nameof(Value), defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<int?> ValueIntProperty =
            AvaloniaProperty.Register<TextBoxNumber, int?>(nameof(ValueInt), defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<bool> IsIntegerProperty =
            AvaloniaProperty.Register<TextBoxNumber, bool>(nameof(IsInteger));

        public static readonly StyledProperty<double?> MinValueProperty =
            AvaloniaProperty.Register<TextBoxNumber, double?>(nameof(MinValue));

        public static readonly StyledProperty<double?> MaxValueProperty =
            AvaloniaProperty.Register<TextBoxNumber, double?>(nameof(MaxValue));

        public double? Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public int? ValueInt { get => GetValue(ValueIntProperty); set => SetValue(ValueIntProperty, value); }
        public bool IsInteger { get => GetValue(IsIntegerProperty); set => SetValue(IsIntegerProperty, value); }
        public double? MinValue { get => GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public double? MaxValue { get => GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }

        /// <summary>Set while the box writes its own value, so that value does not rewrite the text being typed.</summary>
        private bool reading;

        protected override Type StyleKeyOverride => typeof(TextBox);

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (reading)
                return;
            if (change.Property == TextProperty)
                ReadText();
            else if (change.Property == ValueProperty || change.Property == ValueIntProperty || change.Property == IsIntegerProperty)
                ShowValue();
        }

        protected override void OnLostFocus(FocusChangedEventArgs e)
        {
            base.OnLostFocus(e);
            ShowValue();
        }

        private void ReadText()
        {
            string text = Text?.Trim() ?? string.Empty;
            bool empty = text.Length == 0;
            bool valid = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)
                         && (!IsInteger || (number == Math.Round(number) && number >= int.MinValue && number <= int.MaxValue))
                         && !(number < MinValue) && !(number > MaxValue);
            DataValidationErrors.SetError(this, valid || empty ? null : new DataValidationException(Expected()));
            if (!valid && !empty)
                return;

            reading = true;
            try
            {
                // An empty box clears a nullable value.
                if (IsInteger)
                    ValueInt = empty ? null : (int)number;
                else
                    Value = empty ? null : number;
            }
            finally
            {
                reading = false;
            }
        }

        private void ShowValue()
        {
            reading = true;
            try
            {
                Text = IsInteger ? ValueInt?.ToString(CultureInfo.InvariantCulture) : Value?.ToString(CultureInfo.InvariantCulture);
                DataValidationErrors.SetError(this, null);
            }
            finally
            {
                reading = false;
            }
        }

        // For example "Enter a whole number from 60 to 1800".
        private string Expected()
            => "Enter a " + (IsInteger ? "whole number" : "number")
               + (MinValue is { } min ? " from " + min.ToString(CultureInfo.InvariantCulture) : string.Empty)
               + (MaxValue is { } max ? " to " + max.ToString(CultureInfo.InvariantCulture) : string.Empty);
    }
}
