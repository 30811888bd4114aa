using System.Windows.Controls;

namespace KTControls
{
    /// <summary>
    /// The button of every LeNote window. Its callers set only what a Button has (Click, Content,
    /// IsEnabled, Foreground, size and placement), and it keeps the Button's default look, so a
    /// picture is shown by putting an Image in its Content.
    /// </summary>
    public class ImageButton : Button
    {
    }
}
