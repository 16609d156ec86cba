// Stand-in for the Extended WPF Toolkit's IntegerUpDown, which NuGet does not serve here: a text box
// that holds a whole number (or nothing), stepped by the Up and Down keys, with the Value property
// and ValueChanged event that the settings screen uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(int?), typeof(IntegerUpDown),
            new PropertyMetadata(null, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(IntegerUpDown));

        public int? Value {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var box = (IntegerUpDown)d;
            string text = e.NewValue == null ? string.Empty : e.NewValue.ToString();
            if (box.Text != text) {
                box.Text = text;
            }
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        /// <summary>Typed text becomes the value when it is a whole number; an empty box is no value.</summary>
        protected override void OnTextChanged(TextChangedEventArgs e) {
            base.OnTextChanged(e);
            int number;
            if (string.IsNullOrWhiteSpace(Text)) {
                Value = null;
            } else if (int.TryParse(Text, out number)) {
                Value = number;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            if (e.Key == Key.Up || e.Key == Key.Down) {
                Value = Value.GetValueOrDefault() + (e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
