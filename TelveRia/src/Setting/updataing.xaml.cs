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
    /// updataing.xaml 的交互逻辑
    /// </summary>
    public partial class updataing : Window
    {
        private System.Action _action;
        internal bool m_canclebyuser;
        //主页检查更新
        public static updataing s_updataing;

        internal bool m_updatingisok = false;
        private BottonRightWindowUtils _utils;
        [DllImport("wininet", EntryPoint = "InternetGetConnectedState")]
        private extern static bool InternetGetConnectedState(out int connectionDescription, int reservedValue);

        public updataing(Action  action)
        {
            _action = action;
            InitializeComponent();
            s_updataing = this; //主页检查更新
            System.Double maxX = SystemParameters.PrimaryScreenWidth;
            System.Double maxY = SystemParameters.WorkArea.Height;
            Left = maxX - Width;
            Top = maxY - Height;
            Confirmwin.myonload(this); //给确定窗口添加句柄
            _utils = new BottonRightWindowUtils(this);
        }

        private System.Net.WebClient m_wClient;

        /// <summary>
        /// 取消下载，供外部代码调用
        /// </summary>
        public void Quxiaoxiazai()
        {
            m_wClient.CancelAsync();
            Thread.Sleep(100);
            m_wClient.Dispose();
        }

        /// <summary>
        /// 取消下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void quxiao_mousedown(object sender, RoutedEventArgs e)
        {
            m_updataing = false;
            if (m_wClient != null)
            {
                m_canclebyuser = true;
                Confirmwin.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 取消下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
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
                this.m_coumt++;
                this.timerl.Stop();
            }
            m_updataing = false;
            if (m_wClient != null)
            {
                m_wClient.CancelAsync();
                Thread.Sleep(100);
                m_wClient.Dispose();
                try
                {
                    Console.WriteLine(App.GInstallerDownloadPath);
                    System.IO.File.Delete(App.GInstallerDownloadPath);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
            this.Close();
         }

        DispatcherTimer timerl;

        DispatcherTimer mtimerl;
        bool m_changwanglou = false;

        int m_coumt = 0;
        internal bool m_updataing = false;
        public void timers()
        {
            timerl = new DispatcherTimer();
            timerl.Interval = TimeSpan.FromMilliseconds(300);
            timerl.Tick += Changests;
            timerl.Start();
        }
        double m_xzbfs = 0;
        private void Changests(object sender, EventArgs e)  //计时器
        {
            int connectionDescription = 0;
            if (!InternetGetConnectedState(out connectionDescription, 0))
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


        /// <summary>
        /// 下载最新版本的文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Updataing_OnLoaded(object sender, RoutedEventArgs e)
        {
            App.GInstallerVerified = true;
            BfsText.Text = "0%";
            int connectionDescription = 0;
            if (InternetGetConnectedState(out connectionDescription, 0))
            {
                this.timers();
                IsDownloadCompleted = false;
                m_wClient = new System.Net.WebClient();
                //客户端调用DownloadDataAsync方法或DownloadFileAsync方法下载字节流时发生。
                m_wClient.DownloadDataCompleted += tesats;
                //客户端调用DownloadFile(Uri, String)或DownloadFileAsync(Uri, String)方法从资源下载数据时发生。 
                m_wClient.DownloadFileCompleted += AsyncCompletedEventHandler;
                m_wClient.DownloadProgressChanged += DownloadProgressChangedEventHandler;// 当使用 OpenReadAsync() 请求数据时激活，并在每次接收到另外一个字节流后激活
                Uri uri = null;
                if (App._remoteAppURL != null)
                {
                    uri = new Uri(App._remoteAppURL);
                    System.Net.ServicePointManager.ServerCertificateValidationCallback =
                        (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                    m_wClient.DownloadFileAsync(uri, App.GInstallerDownloadPath);

                }
            
            }
            else
            {
                if (m_coumt == 0 && !m_canclebyuser)
                {
                    //网络连接失败的窗口打开
                    _action.Invoke();
                    m_coumt++;
                }
                this.Close();
            }

        }

        public void tesats(object sender, DownloadDataCompletedEventArgs e)
        {
        }

        /// <summary>
        /// 获取新版文件的大小，比对下载的文件大小，从而反映下载进度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DownloadProgressChangedEventHandler(object sender, DownloadProgressChangedEventArgs e)
        {
            m_updataing = true;
            long BytesReceived = e.BytesReceived;
            long TotalBytesToReceive = e.TotalBytesToReceive;
            if (TotalBytesToReceive < 0)
            {
                TotalBytesToReceive = 28150120;
            }



            Progressbar1.Value = ((double)BytesReceived / (double)TotalBytesToReceive) * 100;

            //显示下载百分比
            m_xzbfs = ((double)BytesReceived / (double)TotalBytesToReceive) * 100;
            var features = m_xzbfs;
            int g = (int)features;
            BfsText.Text = g + "%";
        }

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
                string str = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Le-Note", "LeNoteUpdate.exe");
                using Process pc = new Process();
                pc.StartInfo.FileName = str;
                pc.StartInfo.UseShellExecute = true;//启动进程的时候外壳执行
                pc.Start();
                m_coumt++;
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
            if(FileValidator.GetTrustStatus(App.GInstallerDownloadPath) != FileValidator.TrustStatus.FileTrusted)
            {
                if (timerl != null)
                {
                    timerl.Stop();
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
                if (m_coumt == 0 && !m_canclebyuser)
                {
                    //网络连接失败的窗口打开
                    App.GInstallerVerified = false;
                    _action.Invoke();
                    m_coumt++;
                }
                this.Close();
            }
            else
            {
                if (!m_changwanglou)
                    {
                        m_changwanglou = true;
                        if (m_updataing)
                        {
                            timerl.Stop();
                            m_updataing = false;

                            try
                            {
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

                            if (m_coumt == 0)
                            {
                                if (App.GetSha256HashFromFile(App.GInstallerPath) == App.RemoteAppSha256.ToUpper())
                                {
                                    m_updatingisok = true;
                                    if (!m_canclebyuser)
                                    {
                                    //开始更新程序,把界面隐藏，把更新文件拷贝到程序目录下，最后运行程序关闭进程
                                    //逻辑都放在另外一个程序里面，可以释放出来程序文件
                                    BeginInstall();
                                        m_updatingisok = false;
                                    }

                                }
                                else
                                {
                                    App.GInstallerVerified = false;
                                    _action.Invoke();//打开连接失败的窗口         
                                    m_coumt++;
                                }
                            }

                            if (!m_canclebyuser)
                            {
                                if (mtimerl == null)
                                {
                                    mtimerl = new DispatcherTimer();
                                    mtimerl.Interval = TimeSpan.FromMilliseconds(300);
                                    mtimerl.Tick += mtimerlChangests;
                                }

                                mtimerl.Start();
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
            timerl.Stop();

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
            if (m_coumt == 0 && !m_canclebyuser)
            {
                //网络连接失败的窗口打开
                _action.Invoke();
                m_coumt++;
            }
            this.Close();
        }

        private void mtimerlChangests(object sender, EventArgs e)  //关闭更新
        {
            mtimerl.Stop();
            this.Close();
        }


        /// <summary>
        /// 下载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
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
                Log.Error(e.Error);
                OnNetworkFailed();
                return;
            }
            // 用户取消下载还上报回调信息，此处将其过滤掉
            if (m_canclebyuser)
            {
                return;
            }
            OnDownloadCompleted();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            updataing.s_updataing = null; //主页检查更新
        }

        //供外部调用：
        public static void IsCza()
        {
            try
            {
                var w = updataing.s_updataing;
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
