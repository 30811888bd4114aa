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
    /// updataing.xaml 的交互逻辑
    /// </summary>
    public partial class updataing : Window
    {
        private Action _action;
        [DllImport("wininet")]
        private extern static bool InternetGetConnectedState(out int connectionDescription, int reservedValue);
        internal bool m_canclebyuser = false;
        internal bool m_updatingisok = false;
        BottonRightWindowUtils _utils;
        WebClient m_wClient;
        DispatcherTimer timerl;
        private bool m_changwanglou;
        private int m_coumt;
        internal bool m_updataing = false;
        private double m_xzbfs;
        public updataing(Action action)
        {
            _action = action;
            InitializeComponent();
            double leftCor = SystemParameters.PrimaryScreenWidth;
            double topCor = System.Windows.SystemParameters.WorkArea.Height;

            Left = leftCor - Width;
            Top = topCor - Height;
            Confirmwin.myonload(this);
            _utils = new BottonRightWindowUtils(this);
        }

        //取消下载
        public void Quxiaoxiazai()
        {
            m_wClient.CancelAsync();
            Thread.Sleep(100);
            m_wClient.Dispose();
        }
        private void quxiao_mousedown(object sender, RoutedEventArgs e)
        {

            m_updataing = false;
            if (m_wClient != null)
            {
                m_canclebyuser = true;
                Confirmwin.Visibility = Visibility.Visible;
            }
        }
        private void close_mousedown(object sender, RoutedEventArgs e)
        {
            m_updataing = false;
            if (m_wClient != null)
            {
                m_canclebyuser = true;
                Confirmwin.Visibility = Visibility.Visible;
            }
        }
        public void CloseWin()
        {
            if (timerl != null)
            {
                ++m_coumt;
                timerl.Stop();
            }
            m_updataing = false;
            if (m_wClient != null)
            {
                m_wClient.CancelAsync();
                Thread.Sleep(100);
                m_wClient.Dispose();
                try
                {
                    Console.WriteLine(App.g_newcxfilnameSave);
                    File.Delete(App.g_newcxfilnameSave);
                }
                catch (Exception ex)
                {
                    KTCore.Log.Error(ex);
                }
            }
            Close();
        }

        public void timers()
        {
            timerl = new System.Windows.Threading.DispatcherTimer();
            timerl.Interval = TimeSpan.FromMilliseconds(300);
            timerl.Tick += Changests;
            timerl.Start();
        }
        private void Changests(object sender, EventArgs e)
        {
            int desc;
            bool state = InternetGetConnectedState(out desc, 0);
            if (state == false)
            {
                if (m_xzbfs < 100)
                {
                    m_changwanglou = true;
                    OnNetworkFailed();
                }
                else if (m_xzbfs == 100)
                {
                    timerl.Stop();
                }
            }
        }



        private void Updataing_OnLoaded(object sender, RoutedEventArgs e)
        {
            App.g_jiaoyan = true;
            BfsText.Text = "0%";
            int desc;
            bool state = InternetGetConnectedState(out desc, 0);
            if (state)
            {
                timers();
                IsDownloadCompleted = false;
                m_wClient = new WebClient();
                m_wClient.DownloadDataCompleted += tesats;
                m_wClient.DownloadFileCompleted += AsyncCompletedEventHandler;
                m_wClient.DownloadProgressChanged += DownloadProgressChangedEventHandler;
                Uri uri = null;
                if (App.g_servefilname != null)
                {
                    uri = new Uri(App.g_servefilname);
                    m_wClient.DownloadFileAsync(uri, App.g_newcxfilnameSave);
                }
            }
            else
            {
                if (m_coumt == 0 && !m_canclebyuser)
                {
                    _action.Invoke();
                    m_coumt++;
                }
                Close();

            }
        }
        public void tesats(object sender, DownloadDataCompletedEventArgs e)
        {
        }
        public void DownloadProgressChangedEventHandler(object sender, DownloadProgressChangedEventArgs e)
        {
            m_updataing = true;
            long bytesIn = e.BytesReceived;
            long totalBytes = e.TotalBytesToReceive;
            if (totalBytes < 0)
            {
                totalBytes = 28150120;
            }
            Progressbar1.Value = ((double)bytesIn / (double)totalBytes) * 100;
            m_xzbfs = (double)bytesIn / (double)totalBytes * 100;
            var xzbfss = m_xzbfs;
            int xzbfs1 = (int)xzbfss;
            BfsText.Text = xzbfs1 + "%";
        }

        private void CopyLenoteUpdate()
        {
            string langFileName = App.g_LangName + ".xaml";

            string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            string ktpeUpdateExe = Path.Combine(dir, "KTPenEngine.dll");
            string lenoteUpdateExe = Path.Combine(dir, "LeNoteUpdate.exe");
            string dllName = Path.Combine(dir, "Resources.dll");
            string langPath = Path.Combine(dir, "Lang");
            string langSrcPath = Path.Combine(langPath, langFileName);

            string dllNameUp = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData), "Le-Note", "Resources.dll");
            string ktpeUpdateExeUp = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData), "Le-Note", "KTPenEngine.dll");

            string lenoteUpdateExeUp = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData), "Le-Note", "LeNoteUpdate.exe");
            string langPathUp = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData), "Le-Note", "Lang");
            string langPathUpFileName = Path.Combine(langPathUp, langFileName);
            try
            {
                File.Delete(ktpeUpdateExeUp);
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
                File.Copy(ktpeUpdateExe, ktpeUpdateExeUp, true);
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
                ++m_coumt;
            }
            catch (Exception ex)
            {
                KTCore.Log.Error(ex);
            }
        }

        internal bool IsDownloadCompleted { get; set; }

        internal void OnDownloadCompleted()
        {
            FileValidator.TrustStatus ts = FileValidator.TrustStatus.UntrustedFile;
            ts = FileValidator.GetTrustStatus(App.g_newcxfilnameSave);
            if (App.m_useCheck == "false")
            {
                ts = FileValidator.TrustStatus.FileTrusted;
            }

            if (ts != FileValidator.TrustStatus.FileTrusted)
            {
                timerl.Stop();
                if (m_wClient != null)
                {
                    m_wClient.CancelAsync();
                    Thread.Sleep(100);
                    m_wClient.Dispose();
                    try
                    {
                        File.Delete(App.g_newcxfilnameSave);
                    }
                    catch (Exception ex)
                    {
                        KTCore.Log.Error(ex);
                    }
                }
                if (m_coumt == 0 && !m_canclebyuser)
                {
                    App.g_jiaoyan = false;
                    _action.Invoke();
                    m_coumt++;
                }

                Close();
                return;
            }

            if (!m_changwanglou)
            {
                m_changwanglou = true;                       
                if (m_updataing)
                {
                    timerl.Stop();
                    m_updataing = false;

                    try
                    {
                        if (File.Exists(App.g_newcxfilname))
                        {
                            File.Delete(App.g_newcxfilname);
                        }
                    }
                    catch (Exception)
                    {

                    }

                    try
                    {
                        File.Move(App.g_newcxfilnameSave, App.g_newcxfilname);
                    }
                    catch (IOException)
                    {
                    }
                    if (m_coumt == 0)
                    {
                        string checksum256 = App.GetSha256HashFromFile(App.g_newcxfilname);
                        if (checksum256 == App.g_serverSHA256.ToUpper())
                        {
                            m_updatingisok = true;
                            if (!m_canclebyuser)
                            {                                
                                BeginInstall();
                                m_updatingisok = false;
                            }
                        }
                        else
                        {
                            App.g_jiaoyan = false;
                            _action.Invoke();
                            m_coumt++;
                        }
                    }
                    if(!m_canclebyuser)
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
            timerl.Stop();
            if (m_wClient != null)
            {
                m_wClient.CancelAsync();
                Thread.Sleep(100);
                m_wClient.Dispose();
                try
                {
                    File.Delete(App.g_newcxfilnameSave);
                }
                catch (Exception ex)
                {
                    KTCore.Log.Error(ex);
                }
            }
            if (m_coumt == 0 && !m_canclebyuser)
            {
                _action.Invoke();
                m_coumt++;
            }
            Close();
        }

        public void AsyncCompletedEventHandler(object sender, AsyncCompletedEventArgs e)
        {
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
            if (m_canclebyuser)
            {
                return;
            }
            OnDownloadCompleted();
        }
    }
}
