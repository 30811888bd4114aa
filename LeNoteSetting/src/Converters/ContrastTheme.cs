namespace LeNoteSetting.Converters
{
    /// <summary>
    /// Which colour set the windows use: 0 normal, 1 black high contrast, 2 white high contrast.
    /// </summary>
    public class ContrastTheme
    {
        public static ContrastTheme Instance { get; } = new ContrastTheme();

        public int ColorSetIndex { get; set; }
    }
}
