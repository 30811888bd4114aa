/*
 * Downloads the new installer in a bottom-right window and then hands off to the updater. On load
 * it checks for a connection, starts a 300 ms network poll and downloads asynchronously to
 * App.GInstallerDownloadPath with WebClient, showing progress as a percentage. When the file
 * arrives it is checked by FileValidator, moved to App.GInstallerPath and compared by SHA-256 with
 * App.RemoteAppSha256; on success the updater is copied to the Le-Note folder under AppData and
 * started. Failures delete the partial file, run the callback it was given and close;
 * m_outcomeCount keeps that callback to one call, and the user's cancel goes through the
 * CancelDownloadConfirm overlay.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using TelveRia.Helpers;
using System.Windows.Threading;
using KTCore;
using KTPenEngine;

namespace TelveRia.Setting
{
    /// <summary>
    /// UpdatingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatingWindow : Window
    {
        /// <summary>
        /// Callback run on failure: no connection, a network drop, or a file that fails
        /// verification; m_outcomeCount limits it to one call.
        /// </summary>
        private System.Action _action;
        /// <summary>
        /// Set while the cancel overlay is up; it suppresses the failure callback, the completion
        /// handling and the automatic install until the overlay's no button clears it.
        /// </summary>
        internal bool m_cancelledByUser;
        //主页检查更新
        public static UpdatingWindow s_current;

        /// <summary>
        /// Set when the hash matched while the user was cancelling; CancelDownloadConfirm then
        /// starts the install if the user declines to cancel.
        /// </summary>
        internal bool m_installPending = false;
        private BottonRightWindowUtils _utils;
        /// <summary>
        /// wininet call polled for connectivity; only its boolean result is read here.
        /// </summary>
        [DllImport("wininet", EntryPoint = "InternetGetConnectedState")]
        private extern static bool InternetGetConnectedState(out int connectionDescription, int reservedValue);

        public UpdatingWindow(Action  action)
        {
            _action = action;
            InitializeComponent();
            s_current = this; //主页检查更新
            System.Double maxX = SystemParameters.PrimaryScreenWidth;
            System.Double maxY = SystemParameters.WorkArea.Height;
            Left = maxX - Width;
            Top = maxY - Height;
            CancelConfirm.SetOwner(this); //给确定窗口添加句柄
            _utils = new BottonRightWindowUtils(this);
        }

        private System.Net.WebClient m_wClient;

        /// <summary>
        /// 取消下载，供外部代码调用
        /// </summary>
        public void CancelDownload()
        {
            // m_wClient is created only in UpdatingWindow_OnLoaded on the online path, so this
            // expects that to have run. The 100 ms pause sits between asking for cancellation and
            // disposing the client, as everywhere else the download is cancelled.
            m_wClient.CancelAsync();
            Thread.Sleep(100);
            m_wClient.Dispose();
        }

        /// <summary>
        /// 取消下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The download keeps running while the overlay asks for confirmation; with no client,
            // as when offline, the click only clears m_downloading.
            m_downloading = false;
            if (m_wClient != null)
            {
                m_cancelledByUser = true;
                CancelConfirm.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 取消下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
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
                // Raising m_outcomeCount first stops any later completion or failure path from
                // running the callback once the user has chosen to close.
                this.m_outcomeCount++;
                this.m_networkTimer.Stop();
            }
            m_downloading = false;
            if (m_wClient != null)
            {
                m_wClient.CancelAsync();
                Thread.Sleep(100);
                m_wClient.Dispose();
                try
                {
                    Console.WriteLine(App.GInstallerDownloadPath);
                    // The partial download is deleted; a failure to delete is only logged.
                    System.IO.File.Delete(App.GInstallerDownloadPath);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
            this.Close();
         }

        DispatcherTimer m_networkTimer;

        DispatcherTimer m_closeTimer;
        /// <summary>
        /// Set once a completion or a network failure has been handled, so OnDownloadCompleted's
        /// install path runs at most once.
        /// </summary>
        bool m_downloadHandled = false;

        /// <summary>
        /// Counts outcomes already reported (callback run, updater started, or user close); the
        /// callback runs only while it is 0.
        /// </summary>
        int m_outcomeCount = 0;
        /// <summary>
        /// True once progress arrives; cleared by the cancel and close buttons and after a handled
        /// completion.
        /// </summary>
        internal bool m_downloading = false;
        public void StartNetworkTimer()
        {
            m_networkTimer = new DispatcherTimer();
            // Connectivity is polled every 300 ms while the download runs.
            m_networkTimer.Interval = TimeSpan.FromMilliseconds(300);
            m_networkTimer.Tick += NetworkTimer_Tick;
            m_networkTimer.Start();
        }
        /// <summary>
        /// Latest percentage from the progress handler, read by the poll to decide whether a lost
        /// connection still matters.
        /// </summary>
        double m_downloadPercent = 0;
        private void NetworkTimer_Tick(object sender, EventArgs e)  //计时器
        {
            int connectionDescription = 0;
            if (!InternetGetConnectedState(out connectionDescription, 0))
            {
                // Losing the connection below 100 percent is a failure, for example at 42.5; at
                // exactly 100 the poll just stops.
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


        /// <summary>
        /// 下载最新版本的文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdatingWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The verified flag is set at the start of each attempt so a later failure can clear
            // it for UpdateFailedWindow.
            App.GInstallerVerified = true;
            PercentText.Text = "0%";
            int connectionDescription = 0;
            if (InternetGetConnectedState(out connectionDescription, 0))
            {
                this.StartNetworkTimer();
                // Cleared here and set by OnDownloadFileCompleted on any ending, including cancel
                // and error, so the cancel overlay can tell whether the file finished meanwhile.
                IsDownloadCompleted = false;
                m_wClient = new System.Net.WebClient();
                //客户端调用DownloadDataAsync方法或DownloadFileAsync方法下载字节流时发生。
                m_wClient.DownloadDataCompleted += OnDownloadDataCompleted;
                //客户端调用DownloadFile(Uri, String)或DownloadFileAsync(Uri, String)方法从资源下载数据时发生。 
                m_wClient.DownloadFileCompleted += OnDownloadFileCompleted;
                m_wClient.DownloadProgressChanged += OnDownloadProgressChanged;// 当使用 OpenReadAsync() 请求数据时激活，并在每次接收到另外一个字节流后激活
                Uri uri = null;
                if (App._remoteAppURL != null)
                {
                    uri = new Uri(App._remoteAppURL);
                    // This replaces the process-wide certificate check: from here on every HTTPS
                    // connection in the process is accepted only when the certificate raises no
                    // policy errors.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback =
                        (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                    m_wClient.DownloadFileAsync(uri, App.GInstallerDownloadPath);

                }
            
            }
            else
            {
                // Offline at load: the callback runs once unless the user already cancelled, and
                // the window closes without downloading.
                if (m_outcomeCount == 0 && !m_cancelledByUser)
                {
                    //网络连接失败的窗口打开
                    _action.Invoke();
                    m_outcomeCount++;
                }
                this.Close();
            }

        }

        public void OnDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
        }

        /// <summary>
        /// 获取新版文件的大小，比对下载的文件大小，从而反映下载进度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            m_downloading = true;
            long BytesReceived = e.BytesReceived;
            long TotalBytesToReceive = e.TotalBytesToReceive;
            // WebClient reports -1 when the server sends no length; a fixed byte count is then
            // used as the total. Example: 512 of 2048 bytes gives 25.0, shown as 25% since the
            // cast truncates.
            if (TotalBytesToReceive < 0)
            {
                TotalBytesToReceive = 28150120;
            }



            Progressbar1.Value = ((double)BytesReceived / (double)TotalBytesToReceive) * 100;

            //显示下载百分比
            m_downloadPercent = ((double)BytesReceived / (double)TotalBytesToReceive) * 100;
            int percent = (int)m_downloadPercent;
            PercentText.Text = percent + "%";
        }

        /// <summary>
        /// Copies the updater, KTPenEngine.dll, Resources.dll and the current language file from
        /// the program folder into the Le-Note folder under AppData, where BeginInstall starts the
        /// updater. Old copies and the Lang folder are deleted first; each of the three stages has
        /// its own try, so a failed delete does not stop the copies, which overwrite anyway, but
        /// within a stage the first error skips the rest of that stage.
        /// </summary>
        private void CopyLenoteUpdate()
        {
            string langName = App.GLangName + ".xaml";
            //获取当前执行文件所在的路径
            string assemblyDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string ktDll = Path.Combine(assemblyDirectory, "KTPenEngine.dll");
            string updateExe = Path.Combine(assemblyDirectory, "LeNoteUpdate.exe");
            string resourceDll = Path.Combine(assemblyDirectory, "Resources.dll");
            string langFile = Path.Combine(Path.Combine(assemblyDirectory, "Lang"), langName);
            string resourceDllDst = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Le-Note", "Resources.dll");
            string ktDllDst=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Le-Note", "KTPenEngine.dll");
            string updateExeDst = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Le-Note", "LeNoteUpdate.exe");
            string langPathDst = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Le-Note", "Lang");
            string langFileDst = Path.Combine(langPathDst, langName);

            try
            {
                File.Delete(ktDllDst);
                File.Delete(updateExeDst);
                File.Delete(resourceDllDst);
                Directory.Delete(langPathDst, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            try
            {
                // Also creates the Le-Note folder when it is missing, so the copies have a
                // destination.
                Directory.CreateDirectory(langPathDst);
            }
            catch (IOException ex)
            {
                Log.Error(ex);
            }

            try
            {
                File.Copy(ktDll, ktDllDst, true);
                File.Copy(updateExe, updateExeDst, true);
                File.Copy(resourceDll, resourceDllDst, true);
                File.Copy(langFile, langFileDst, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public void BeginInstall()
        {
            try
            {
                //不管文件是否存在，都强制拷贝一次。
                CopyLenoteUpdate();
                // Disposing pc only releases the process handle; the updater keeps running.
                string updaterPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Le-Note", "LeNoteUpdate.exe");
                using Process pc = new Process();
                pc.StartInfo.FileName = updaterPath;
                pc.StartInfo.UseShellExecute = true;//启动进程的时候外壳执行
                pc.Start();
                // Counting the start as an outcome stops any later failure path from running the
                // callback.
                m_outcomeCount++;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }


        }

        /// <summary>
        /// 判断是否已经下载文件
        /// </summary>
        internal bool IsDownloadCompleted { get; set; }
        internal void OnDownloadCompleted()
        {
            // A file FileValidator does not report as trusted is removed, GInstallerVerified is
            // cleared so UpdateFailedWindow shows its verification text, and the callback runs
            // once before the window closes.
            if(FileValidator.GetTrustStatus(App.GInstallerDownloadPath) != FileValidator.TrustStatus.FileTrusted)
            {
                if (m_networkTimer != null)
                {
                    m_networkTimer.Stop();
                }
                if (m_wClient != null)
                {
                    m_wClient.CancelAsync();
                    Thread.Sleep(100);
                    m_wClient.Dispose();
                    try
                    {
                        File.Delete(App.GInstallerDownloadPath);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
                if (m_outcomeCount == 0 && !m_cancelledByUser)
                {
                    //网络连接失败的窗口打开
                    App.GInstallerVerified = false;
                    _action.Invoke();
                    m_outcomeCount++;
                }
                this.Close();
            }
            else
            {
                // The install path runs only once, and only if the download was still marked
                // active; otherwise the completion is handled as a network failure.
                if (!m_downloadHandled)
                    {
                        m_downloadHandled = true;
                        if (m_downloading)
                        {
                            m_networkTimer.Stop();
                            m_downloading = false;

                            try
                            {
                                // Any older installer is removed and the download moved into its
                                // place; errors here are swallowed and the hash check below reads
                                // whatever is at GInstallerPath.
                                if (File.Exists(App.GInstallerPath))
                                {
                                    File.Delete(App.GInstallerPath);
                                }
                            }
                            catch
                            {
                            }

                            try
                            {
                                File.Move(App.GInstallerDownloadPath, App.GInstallerPath);
                            }
                            catch (IOException)
                            {
                            }

                            if (m_outcomeCount == 0)
                            {
                                // The remote hash is upper-cased before this ordinal comparison,
                                // so a match also needs the local hash string in upper case. On a
                                // match the install starts at once unless a cancel is pending, in
                                // which case m_installPending leaves it to CancelDownloadConfirm.
                                if (App.GetSha256HashFromFile(App.GInstallerPath) == App.RemoteAppSha256.ToUpper())
                                {
                                    m_installPending = true;
                                    if (!m_cancelledByUser)
                                    {
                                    //开始更新程序,把界面隐藏，把更新文件拷贝到程序目录下，最后运行程序关闭进程
                                    //逻辑都放在另外一个程序里面，可以释放出来程序文件
                                    BeginInstall();
                                        m_installPending = false;
                                    }

                                }
                                else
                                {
                                    // A mismatch clears the verified flag, so UpdateFailedWindow
                                    // shows its verification text.
                                    App.GInstallerVerified = false;
                                    _action.Invoke();//打开连接失败的窗口         
                                    m_outcomeCount++;
                                }
                            }

                            if (!m_cancelledByUser)
                            {
                                // Unless the user is cancelling, the window closes 300 ms later
                                // through CloseTimer_Tick; the timer is created once and reused.
                                if (m_closeTimer == null)
                                {
                                    m_closeTimer = new DispatcherTimer();
                                    m_closeTimer.Interval = TimeSpan.FromMilliseconds(300);
                                    m_closeTimer.Tick += CloseTimer_Tick;
                                }

                                m_closeTimer.Start();
                            }
                        }
                        else
                        {
                            OnNetworkFailed();
                        }

                    }
                
            }

        }

        /// <summary>
        /// 下载中断（网络异常）：删除未下载完的文件，打开连接失败的窗口，关闭本窗口
        /// </summary>
        private void OnNetworkFailed()
        {
            // m_networkTimer exists on every path here, since this is only reached after
            // UpdatingWindow_OnLoaded took its online branch.
            m_networkTimer.Stop();

            if (m_wClient != null)
            {
                m_wClient.CancelAsync();
                Thread.Sleep(100);
                m_wClient.Dispose();
                try
                {
                    File.Delete(App.GInstallerDownloadPath);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
            if (m_outcomeCount == 0 && !m_cancelledByUser)
            {
                //网络连接失败的窗口打开
                _action.Invoke();
                m_outcomeCount++;
            }
            this.Close();
        }

        private void CloseTimer_Tick(object sender, EventArgs e)  //关闭更新
        {
            m_closeTimer.Stop();
            this.Close();
        }


        /// <summary>
        /// 下载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Set before the early returns so even a cancelled or failed download counts as
            // finished for CancelDownloadConfirm.
            IsDownloadCompleted = true;
            // A cancelled download is closed by whoever cancelled it; a failed one is a network
            // failure, not a file that failed verification.
            if (e.Cancelled)
            {
                return;
            }
            if (e.Error != null)
            {
                Log.Error(e.Error);
                OnNetworkFailed();
                return;
            }
            // 用户取消下载还上报回调信息，此处将其过滤掉
            if (m_cancelledByUser)
            {
                return;
            }
            OnDownloadCompleted();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Cleared so ReshowIfInactive does not act on a closed window.
            UpdatingWindow.s_current = null; //主页检查更新
        }

        //供外部调用：
        public static void ReshowIfInactive()
        {
            try
            {
                var w = UpdatingWindow.s_current;
                // An inactive update window is hidden and shown again; a null s_current does
                // nothing and any exception is ignored.
                if (w != null && !w.IsActive)
                {
                    w.Hide();
                    w.Show();
                }
            }
            catch
            {
            }
        }

    }
}
