namespace TelveRia.Setting
{
    /// <summary>
    /// A settings window that can open the guide and the first-run balloon for its view model.
    /// </summary>
    public interface ISettingWindow
    {
        void ShowGuideWindow();
        void ShowFirstWin();
    }
}
