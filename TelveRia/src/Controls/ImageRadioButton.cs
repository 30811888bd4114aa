/*
 * A RadioButton that takes its theme style from its own type key and carries two images,
 * NormalImage and DisabledImage, for that style to show.
 */
namespace TelveRia.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    internal class ImageRadioButton : RadioButton
    {
        static ImageRadioButton()
        {
            // Without this override the control would fall back to the plain RadioButton style,
            // which has no use for the images.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageRadioButton), new FrameworkPropertyMetadata(typeof(ImageRadioButton)));
        }

        /// <summary>
        /// Both images default to null and are plain dependency properties with no change
        /// callbacks.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register("NormalImage", typeof(ImageSource),
            typeof(ImageRadioButton), new PropertyMetadata(null));

        public static readonly DependencyProperty DisabledImageProperty = DependencyProperty.Register("DisabledImage", typeof(ImageSource),
            typeof(ImageRadioButton), new PropertyMetadata(null));

        public ImageSource NormalImage
        {
            get { return (ImageSource)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }

        public ImageSource DisabledImage
        {
            get { return (ImageSource)GetValue(DisabledImageProperty); }
            set { SetValue(DisabledImageProperty, value); }
        }
    }
}
