// STAND-IN for the Extended WPF Toolkit's IntegerUpDown, which no registry here serves: a text
// box holding an int Value that binds two-way; typing a number sets it and the Up and Down keys
// step it by one. Only what AlvaDex uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(int), typeof(IntegerUpDown),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((IntegerUpDown)d).Text = e.NewValue.ToString()));

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public IntegerUpDown()
        {
            Text = "0";
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            int value;
            if (int.TryParse(Text, out value) && value != Value)
                Value = value;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Value += e.Key == Key.Up ? 1 : -1;
                e.Handled = true;
            }
            else
                base.OnPreviewKeyDown(e);
        }
    }
}
