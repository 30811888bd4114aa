/*
 * Downloads the update installer from App.g_installerUrl to App.g_installerDownloadPath, shows its
 * progress and polls the connection every 300 ms while it runs. When the file arrives,
 * OnDownloadCompleted checks its trust status, moves it to App.g_installerPath and compares its
 * SHA-256 with App.g_serverSHA256. On a match, it copies the updater into the Le-Note folder under
 * AppData and starts it. Every failure path goes through the _action callback, which
 * m_outcomeCount limits to one call per window, while m_cancelledByUser suppresses that callback
 * and the automatic install.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using LeNoteSetting.ViewModels;
using TelveRia.Setting;

namespace LeNoteSetting.Views
{
    /// <summary>
    /// UpdatingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatingWindow : Window
    {
        /// <summary>
        /// Failure callback supplied by the creator; it is called only while m_outcomeCount is 0
        /// and the user has not cancelled, so at most once.
        /// </summary>
        private Action _action;
        [DllImport("wininet")]
        private extern static bool InternetGetConnectedState(out int connectionDescription, int reservedValue);
        internal bool m_cancelledByUser = false;
        internal bool m_installPending = false;
        BottonRightWindowUtils _utils;
        WebClient m_wClient;
        DispatcherTimer m_networkTimer;
        /// <summary>
        /// Set once a finished or broken download has been acted on, so OnDownloadCompleted does
        /// not move and install twice. A tick that already reported a network failure also blocks a
        /// later completion from installing.
        /// </summary>
        private bool m_downloadHandled;
        /// <summary>
        /// Counts outcomes already reported: a failure callback, a started install, or CloseWin.
        /// Every path that calls _action first checks that this is 0 and then raises it.
        /// </summary>
        private int m_outcomeCount;
        /// <summary>
        /// True once any progress has been reported. The cancel and close buttons reset it, and
        /// OnDownloadCompleted treats false as a cancelled or broken transfer.
        /// </summary>
        internal bool m_downloading = false;
        private double m_downloadPercent;
        public UpdatingWindow(Action action)
        {
            _action = action;
            InitializeComponent();
            double leftCor = SystemParameters.PrimaryScreenWidth;
            double topCor = System.Windows.SystemParameters.WorkArea.Height;

            Left = leftCor - Width;
            Top = topCor - Height;
            CancelConfirm.SetOwner(this);
            _utils = new BottonRightWindowUtils(this);
        }

        //取消下载
        public void CancelDownload()
        {
            // The 100 ms pause gives the cancellation time to take effect before the client is
            // disposed. This method leaves the partial file on disk.
            m_wClient.CancelAsync();
            Thread.Sleep(100);
            m_wClient.Dispose();
        }
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {

            // Only flags the cancellation and shows the confirmation overlay; the transfer keeps
            // running. With no client yet, only m_downloading is cleared.
            m_downloading = false;
            if (m_wClient != null)
            {
                m_cancelledByUser = true;
                CancelConfirm.Visibility = Visibility.Visible;
            }
        }
        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            m_downloading = false;
            if (m_wClient != null)
            {
                m_cancelledByUser = true;
                CancelConfirm.Visibility = Visibility.Visible;
            }
        }
        public void CloseWin()
        {
            if (m_networkTimer != null)
            {
                // Raising the outcome count keeps any later failure path from calling _action
                // while this window is being closed on purpose.
                ++m_outcomeCount;
                m_networkTimer.Stop();
            }
            m_downloading = false;
            if (m_wClient != null)
            {
                m_wClient.CancelAsync();
                Thread.Sleep(100);
                m_wClient.Dispose();
                try
                {
                    // The partial download is deleted only when a client exists. A delete error is
                    // logged, and closing goes on.
                    Console.WriteLine(App.g_installerDownloadPath);
                    File.Delete(App.g_installerDownloadPath);
                }
                catch (Exception ex)
                {
                    KTCore.Log.Error(ex);
                }
            }
            Close();
        }

        public void StartNetworkTimer()
        {
            m_networkTimer = new System.Windows.Threading.DispatcherTimer();
            m_networkTimer.Interval = TimeSpan.FromMilliseconds(300);
            m_networkTimer.Tick += NetworkTimer_Tick;
            m_networkTimer.Start();
        }
        /// <summary>
        /// If the connection drops below 100 %, the download is marked handled and treated as a
        /// network failure. At exactly 100 %, the timer just stops, so a late drop cannot discard a
        /// finished file.
        /// </summary>
        private void NetworkTimer_Tick(object sender, EventArgs e)
        {
            int desc;
            bool state = InternetGetConnectedState(out desc, 0);
            if (state == false)
            {
                if (m_downloadPercent < 100)
                {
                    m_downloadHandled = true;
                    OnNetworkFailed();
                }
                else if (m_downloadPercent == 100)
                {
                    m_networkTimer.Stop();
                }
            }
        }



        private void UpdatingWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Verification starts out as passed. The untrusted-file and checksum-mismatch paths
            // clear it before calling _action.
            App.g_installerVerified = true;
            PercentText.Text = "0%";
            int desc;
            bool state = InternetGetConnectedState(out desc, 0);
            if (state)
            {
                StartNetworkTimer();
                IsDownloadCompleted = false;
                m_wClient = new WebClient();
                m_wClient.DownloadDataCompleted += OnDownloadDataCompleted;
                m_wClient.DownloadFileCompleted += OnDownloadFileCompleted;
                m_wClient.DownloadProgressChanged += OnDownloadProgressChanged;
                Uri uri = null;
                if (App.g_installerUrl != null)
                {
                    uri = new Uri(App.g_installerUrl);
                    m_wClient.DownloadFileAsync(uri, App.g_installerDownloadPath);
                }
            }
            else
            {
                // Offline at load: the failure callback runs once and the window closes without
                // starting a download.
                if (m_outcomeCount == 0 && !m_cancelledByUser)
                {
                    _action.Invoke();
                    m_outcomeCount++;
                }
                Close();

            }
        }
        public void OnDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
        }
        public void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            m_downloading = true;
            long bytesIn = e.BytesReceived;
            long totalBytes = e.TotalBytesToReceive;
            // A negative TotalBytesToReceive means no length was sent, so the fixed constant
            // serves as the total. For example, 14075060 bytes received against 28150120 gives 50,
            // shown as "50%". The int cast truncates, so 99.9 shows as 99%.
            if (totalBytes < 0)
            {
                totalBytes = 28150120;
            }
            Progressbar1.Value = ((double)bytesIn / (double)totalBytes) * 100;
            m_downloadPercent = (double)bytesIn / (double)totalBytes * 100;
            int percent = (int)m_downloadPercent;
            PercentText.Text = percent + "%";
        }

        private void CopyLenoteUpdate()
        {
            // The language file follows App.g_LangName; for example, "Zh-cn" gives Zh-cn.xaml in
            // the Lang folder.
            string langFileName = App.g_LangName + ".xaml";

            string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            string ktDll = Path.Combine(dir, "KTPenEngine.dll");
            string lenoteUpdateExe = Path.Combine(dir, "LeNoteUpdate.exe");
            string dllName = Path.Combine(dir, "Resources.dll");
            string langPath = Path.Combine(dir, "Lang");
            string langSrcPath = Path.Combine(langPath, langFileName);

            string dllNameUp = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData), "Le-Note", "Resources.dll");
            string ktDllDst = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData), "Le-Note", "KTPenEngine.dll");

            string lenoteUpdateExeUp = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData), "Le-Note", "LeNoteUpdate.exe");
            string langPathUp = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData), "Le-Note", "Lang");
            string langPathUpFileName = Path.Combine(langPathUp, langFileName);
            // Old copies are removed first. The deletes share one try, so an exception skips the
            // rest. The Lang directory goes last because Directory.Delete throws when it does not
            // exist.
            try
            {
                File.Delete(ktDllDst);
                File.Delete(lenoteUpdateExeUp);
                File.Delete(dllNameUp);
                Directory.Delete(langPathUp, true);
            }
            catch (Exception ex)
            {
                KTCore.Log.Error(ex);
            }
            try
            {
                Directory.CreateDirectory(langPathUp);
            }
            catch (IOException e)
            {
                KTCore.Log.Error(e);
            }

            try
            {
                // The copies overwrite, so files that survived the delete step are replaced. They
                // share one try, so the first failing copy skips the remaining files.
                File.Copy(ktDll, ktDllDst, true);
                File.Copy(lenoteUpdateExe, lenoteUpdateExeUp, true);
                File.Copy(dllName, dllNameUp, true);
                File.Copy(langSrcPath, langPathUpFileName, true);
            }
            catch (Exception ex)
            {
                KTCore.Log.Error(ex);
            }
        }

        public void BeginInstall()
        {
            try
            {
                // Starts the updater from its AppData copy through shell execute; the process
                // handle is disposed at once and not waited on. Counting the outcome blocks any
                // later failure callback.
                CopyLenoteUpdate();
                string fileName = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData), "Le-Note", "LeNoteUpdate.exe");
                ProcessStartInfo pWithStartInfo =
                    new ProcessStartInfo()
                    {
                        FileName = fileName,
                        UseShellExecute = true
                    };
                Process.Start(pWithStartInfo)?.Dispose();
                ++m_outcomeCount;
            }
            catch (Exception ex)
            {
                KTCore.Log.Error(ex);
            }
        }

        internal bool IsDownloadCompleted { get; set; }

        internal void OnDownloadCompleted()
        {
            // GetTrustStatus overwrites the initial value, and App.m_useCheck set to the string
            // "false" overrides its result.
            FileValidator.TrustStatus ts = FileValidator.TrustStatus.UntrustedFile;
            ts = FileValidator.GetTrustStatus(App.g_installerDownloadPath);
            if (App.m_useCheck == "false")
            {
                ts = FileValidator.TrustStatus.FileTrusted;
            }

            if (ts != FileValidator.TrustStatus.FileTrusted)
            {
                // Untrusted file: the transfer is stopped and the file deleted, verification is
                // marked failed, and the failure callback runs once before the window closes.
                m_networkTimer.Stop();
                if (m_wClient != null)
                {
                    m_wClient.CancelAsync();
                    Thread.Sleep(100);
                    m_wClient.Dispose();
                    try
                    {
                        File.Delete(App.g_installerDownloadPath);
                    }
                    catch (Exception ex)
                    {
                        KTCore.Log.Error(ex);
                    }
                }
                if (m_outcomeCount == 0 && !m_cancelledByUser)
                {
                    App.g_installerVerified = false;
                    _action.Invoke();
                    m_outcomeCount++;
                }

                Close();
                return;
            }

            if (!m_downloadHandled)
            {
                m_downloadHandled = true;                       
                if (m_downloading)
                {
                    m_networkTimer.Stop();
                    m_downloading = false;

                    try
                    {
                        // File.Move throws when the destination exists, so any older installer is
                        // deleted first. Both errors are swallowed, and the checksum is then taken
                        // of the file at App.g_installerPath.
                        if (File.Exists(App.g_installerPath))
                        {
                            File.Delete(App.g_installerPath);
                        }
                    }
                    catch (Exception)
                    {

                    }

                    try
                    {
                        File.Move(App.g_installerDownloadPath, App.g_installerPath);
                    }
                    catch (IOException)
                    {
                    }
                    if (m_outcomeCount == 0)
                    {
                        string checksum256 = App.GetSha256HashFromFile(App.g_installerPath);
                        // The server hash is upper-cased while the local hash is compared as
                        // returned, so a match needs GetSha256HashFromFile to yield upper-case
                        // hex. If the user has cancelled, m_installPending stays true and no
                        // install starts here.
                        if (checksum256 == App.g_serverSHA256.ToUpper())
                        {
                            m_installPending = true;
                            if (!m_cancelledByUser)
                            {                                
                                BeginInstall();
                                m_installPending = false;
                            }
                        }
                        else
                        {
                            App.g_installerVerified = false;
                            _action.Invoke();
                            m_outcomeCount++;
                        }
                    }
                    // After a user cancel, the window stays open with its confirmation overlay.
                    if(!m_cancelledByUser)
                    {
                        Close();
                    }
                }
                //指手动取消和网络异常
                else
                {
                    OnNetworkFailed();
                }     
            }                       
        }

        /// <summary>
        /// The download broke off: deletes the partial file, opens the failure notice, closes this window.
        /// </summary>
        private void OnNetworkFailed()
        {
            m_networkTimer.Stop();
            if (m_wClient != null)
            {
                m_wClient.CancelAsync();
                Thread.Sleep(100);
                m_wClient.Dispose();
                try
                {
                    File.Delete(App.g_installerDownloadPath);
                }
                catch (Exception ex)
                {
                    KTCore.Log.Error(ex);
                }
            }
            if (m_outcomeCount == 0 && !m_cancelledByUser)
            {
                _action.Invoke();
                m_outcomeCount++;
            }
            Close();
        }

        public void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The flag is set before any check, so it is also true for cancelled and failed
            // transfers.
            IsDownloadCompleted = true;
            // A cancelled download is closed by whoever cancelled it; a failed one is a network
            // failure, not a file that failed verification.
            if (e.Cancelled)
            {
                return;
            }
            if (e.Error != null)
            {
                KTCore.Log.Error(e.Error);
                OnNetworkFailed();
                return;
            }
            // A user cancel stops here even for a complete file, so no verification or install
            // starts while the confirmation is shown.
            if (m_cancelledByUser)
            {
                return;
            }
            OnDownloadCompleted();
        }
    }
}
