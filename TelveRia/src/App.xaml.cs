using System;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using KTCore;
using KTPenEngine.Configs;
using LeNoteApi;

namespace TelveRia
{
    /// <summary>
    /// Keeps one running copy per Windows user. A second launch hands its argument (a notebook id
    /// from the .Lnk shortcuts) to the first copy's hidden window Window1 through WM_SHOW_WIN and
    /// exits; the first copy starts Window1 (StartupUri), which holds the tray icon.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>wParam carries the low, lParam the high 32 bits of the value; a zero wParam with a non-zero lParam opens the shelf.</summary>
        public const int WM_SHOW_WIN = 0x4567;
        /// <summary>Posted to Window1 when an update check has finished (GCanUpdate tells the result).</summary>
        public const int WM_UPDATE_CHECKED = 18468;
        private static Mutex _mutex;

        /// <summary>Set from Config.IsFirstStart; Window1._CheckFirstStartup clears it and shows the guide.</summary>
        public static bool g_bFirstRun;
        /// <summary>UI culture name in upper case, e.g. "EN-US".</summary>
        public static string SLangname;
        /// <summary>Name of the loaded language file Lang\&lt;GLangName&gt;.xaml.</summary>
        public static string GLangName;
        public static bool UserExpApproved;
        public static bool GUseludp;

        public static bool GCanUpdate;
        public static string _newBuildVersion;
        public static string _remoteAppURL;
        public static string RemoteAppSha256;
        /// <summary>Where the installer is downloaded to, and where it is moved once complete.</summary>
        public static string GInstallerDownloadPath;
        public static string GInstallerPath;
        /// <summary>False after a downloaded installer failed its signature or checksum test.</summary>
        public static bool GInstallerVerified = true;

        public static string GetResString(string key)
        {
            return Current.Resources[key] as string;
        }

        /// <summary>
        /// Asks the update server (Config.UpdateServerUrl) for the newest build and posts
        /// WM_UPDATE_CHECKED to Window1. Runs on a timer thread, so it touches no WPF object.
        /// </summary>
        public static void CheckUpdate()
        {
            try
            {
                var config = Config.Load();
                UpdateInfo info = UpdateCheck.Query(config.UpdateServerUrl);
                if (info != null && !string.IsNullOrEmpty(info.Url))
                {
                    _newBuildVersion = info.BuildNum;
                    _remoteAppURL = info.Url;
                    RemoteAppSha256 = info.Sha256 ?? string.Empty;
                    GInstallerPath = UpdateCheck.InstallerPath(info);
                    GInstallerDownloadPath = GInstallerPath + ".download";
                    GCanUpdate = UpdateCheck.IsNewer(info.BuildNum);
                }
                else
                {
                    GCanUpdate = false;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                GCanUpdate = false;
            }

            IntPtr handle = MessageHelper.FindWindow(null, "LeNote");
            if (handle != IntPtr.Zero)
            {
                MessageHelper.PostMessage(handle, WM_UPDATE_CHECKED, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>Upper-case hex SHA-256 of the file; empty when it cannot be read.</summary>
        public static string GetSha256HashFromFile(string fileName)
        {
            return UpdateCheck.Sha256OfFile(fileName);
        }

        /// <summary>
        /// Merges Lang\&lt;name&gt;.xaml beside the exe into the application resources: Zh-cn for a
        /// Chinese UI culture, else En-us.
        /// </summary>
        private void LoadLang()
        {
            SLangname = CultureInfo.CurrentUICulture.Name.ToUpper();
            GLangName = SLangname.StartsWith("ZH") ? "Zh-cn" : "En-us";
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lang", GLangName + ".xaml");
            try
            {
                using (var stream = File.OpenRead(file))
                {
                    Resources.MergedDictionaries.Add((ResourceDictionary)XamlReader.Load(stream));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private static void PostShowWin(long value)
        {
            IntPtr handle = MessageHelper.FindWindow(null, "LeNote");
            if (handle != IntPtr.Zero)
            {
                MessageHelper.PostMessage(handle, WM_SHOW_WIN, new IntPtr((int)(value & 0xFFFFFFFF)), new IntPtr((int)(value >> 32)));
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            string sid = WindowsIdentity.GetCurrent().User.ToString();
            _mutex = new Mutex(true, "LeNote_Mutex" + sid, out bool first);
            long value = 1L << 32;
            if (e.Args.Length > 0 && !long.TryParse(e.Args[0], out value)) { value = 1L << 32; }
            if (!first)
            {
                PostShowWin(value);
                StartupUri = null;
                Shutdown();
                return;
            }
            if (e.Args.Length > 0)
            {
                // Started by a shortcut: once Window1 is up, it opens the notebook as for a second start.
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => PostShowWin(value)));
            }
            LoadLang();
            var config = Config.Load();
            g_bFirstRun = config.IsFirstStart;
            UserExpApproved = config.config_UserExpApproved;
            base.OnStartup(e);
        }
    }
}
