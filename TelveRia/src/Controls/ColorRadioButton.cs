/*
 * A RadioButton whose theme style is looked up under its own type and which carries a
 * DisabledBrush for that style to use, black unless set.
 */
namespace TelveRia.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    internal class ColorRadioButton : RadioButton
    {
        public static readonly DependencyProperty DisabledBrushProperty;

        static ColorRadioButton()
        {
            // Registered in the static constructor, so the property exists before any instance is
            // made.
            DisabledBrushProperty = DependencyProperty.Register("DisabledBrush", typeof(Brush), typeof(ColorRadioButton), new PropertyMetadata(Brushes.Black));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorRadioButton), new FrameworkPropertyMetadata(typeof(ColorRadioButton)));
        }

        public Brush DisabledBrush
        {
            get { return (Brush)GetValue(DisabledBrushProperty); }
            set { SetValue(DisabledBrushProperty, value); }
        }
    }
}
