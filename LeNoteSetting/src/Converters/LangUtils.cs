namespace LeNoteSetting.Converters
{
    /// <summary>
    /// Which colour set the windows use: 0 normal, 1 black high contrast, 2 white high contrast.
    /// </summary>
    public class LangUtils
    {
        public static LangUtils Instance { get; } = new LangUtils();

        public int LangIndex { get; set; }
    }
}
