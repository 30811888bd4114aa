/*
 * The settings program's application. Program builds it, loads the language dictionary and runs
 * it; on startup it creates the settings window, whose tray icon keeps the program alive until
 * Shutdown (the hidden window's close message). It also asks the update server, named by the
 * UpdateServerUrl setting, for the newest build, and holds what the update windows share.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using KTCore;
using KTPenEngine.Configs;
using LeNoteApi;
using LeNoteSetting.Views;

namespace LeNoteSetting
{
    public partial class App : Application
    {
        public static string g_LangName;
        /// <summary>Newest build number on the server.</summary>
        public static string g_newbuildnum;
        /// <summary>Address of the installer on the server.</summary>
        public static string g_installerUrl;
        /// <summary>SHA-256 of the installer, as the server gives it.</summary>
        public static string g_serverSHA256;
        /// <summary>Where the verified installer is kept for the updater, and where it is downloaded first.</summary>
        public static string g_installerPath;
        public static string g_installerDownloadPath;
        /// <summary>False after a download failed verification, so UpdateFailedWindow says so.</summary>
        public static bool g_installerVerified = true;
        /// <summary>The installer's signature is always checked; nothing sets this to "false".</summary>
        public static readonly string m_useCheck = "true";

        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            var winSetting = new WinSetting(this);
            MainWindow = winSetting;
            winSetting.Show();
        }

        /// <summary>
        /// Merges Lang\Zh-cn.xaml or Lang\En-us.xaml (beside the exe, by the UI language) and
        /// returns its name.
        /// </summary>
        public string LoadLang()
        {
            string name = CultureInfo.CurrentUICulture.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase) ? "Zh-cn" : "En-us";
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Lang", name + ".xaml");
            try
            {
                Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(path, UriKind.Absolute) });
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return name;
        }

        /// <summary>
        /// Asks the update server for its newest build and fills the g_ fields. Returns 1 when that
        /// build is newer than this program's, 0 otherwise or when the server cannot be asked.
        /// </summary>
        public int CheckForUpdate()
        {
            Config config = Config.Load(null);
            UpdateInfo info = UpdateCheck.Query(config.UpdateServerUrl);
            if (info == null)
            {
                return 0;
            }
            g_newbuildnum = info.BuildNum;
            g_installerUrl = info.Url;
            g_serverSHA256 = info.Sha256;
            g_installerPath = UpdateCheck.InstallerPath(info);
            g_installerDownloadPath = g_installerPath + ".download";
            return UpdateCheck.IsNewer(info.BuildNum) ? 1 : 0;
        }

        /// <summary>
        /// SHA-256 of the file as upper-case hex; empty (matching no hash) when it cannot be read.
        /// </summary>
        public static string GetSha256HashFromFile(string fileName)
        {
            return UpdateCheck.Sha256OfFile(fileName);
        }
    }
}
