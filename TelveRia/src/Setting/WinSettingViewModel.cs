/*
 * Backs the settings window: controls bind to the Config property and the commands, and most
 * setting commands follow one path of loading the stored config, copying the on-disk
 * IsFristSaveToast into the edited Config, saving it, optionally pushing the value into the note
 * page model, then calling ReloadConfig to replace Config with a fresh load. Every Config
 * assignment snapshots the background and pen colour indexes into _back and hooks
 * ConfigPropertyChanged, which enables the apply and cancel buttons. Window state changes, from
 * commands or StateChanged, are mirrored into the SettingWinIsMax and SettingWinIsNormal flags.
 * Win32 interop supplies the monitor data used to bound the window size and the working-set trim
 * in FlushMemory.
 */
using KTControls;
using KTCore;
using KTCore.MVVM;
using KTPenEngine;
using KTPenEngine.Configs;
using KTPenEngine.Extension;
using LeNoteApi;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace TelveRia.Setting
{
    public class WinSettingViewModel : LoadingViewModel
    {
        private Window _win;
        /// <summary>
        /// Null when the window does not implement ISettingWindow; OnShowGuideCommand checks for
        /// that, OnLoad does not.
        /// </summary>
        private ISettingWindow _settingWindow;
        /// <summary>
        /// May be null; every command that forwards a setting to the note page checks it first.
        /// </summary>
        private NotePage.NotePageModel _NotePageModel;
        /// <summary>
        /// Only the value 1 makes OnBackgroundColorIndexCommand push the new background to the note
        /// page.
        /// </summary>
        private int _bookType;

        public bool ShowFirst { get; set; }
        /// <summary>
        /// Subscribes to the window's StateChanged so the max and restore flags follow changes made
        /// outside the commands. The consent checkbox starts from App.UserExpApproved rather than
        /// from the stored config.
        /// </summary>
        public WinSettingViewModel(Window win, NotePage.NotePageModel notepagemode, int bookType)
        {
            _win = win;
            _settingWindow = win as ISettingWindow;
            _win.StateChanged += _win_StateChanged;

            _NotePageModel = notepagemode;
            _bookType = bookType;

            this.IsUserCheck = App.UserExpApproved;
        }

        /// <summary>
        /// The two flags are opposites: maximised shows the restore button (IsNormal true, IsMax
        /// false), normal shows the maximise button. Minimised leaves both flags untouched. The
        /// explicit notifications fire even when the setters saw no change.
        /// </summary>
        private void _win_StateChanged(object sender, EventArgs e)
        {
            if (_win.WindowState == WindowState.Maximized)
            {
                SettingWinIsMax = false;
                SettingWinIsNormal = true;
                NotifyPropertyChanged("SettingWinIsMax");
                NotifyPropertyChanged("SettingWinIsNormal");
            }
            else if (_win.WindowState == WindowState.Normal)
            {
                SettingWinIsMax = true;
                SettingWinIsNormal = false;
                NotifyPropertyChanged("SettingWinIsMax");
                NotifyPropertyChanged("SettingWinIsNormal");
            }
        }

        #region 检测更新
        private bool _hasUpdate = false;
        public bool HasUpdate
        {
            get { return _hasUpdate; }
            set
            {
                if (_hasUpdate != value)
                {
                    _hasUpdate = value;
                    this.NotifyPropertyChanged("HasUpdate");
                }
            }
        }
        #endregion

        #region 使用体验改善计划
        private bool _isUserCheck = false;
        public bool IsUserCheck
        {
            get { return _isUserCheck; }
            set
            {
                if (_isUserCheck != value)
                {
                    _isUserCheck = value;
                    this.NotifyPropertyChanged("IsUserCheck");
                }
            }
        }
        #endregion

        #region 课堂模式
        /// <summary>
        /// OnIsClassroomCommand reads Config.ShowClassroomMark, not this flag.
        /// </summary>
        private bool _isClassroomCheck = false;
        public bool IsClassroomCheck
        {
            get { return _isClassroomCheck; }
            set
            {
                if (_isClassroomCheck != value)
                {
                    _isClassroomCheck = value;
                    this.NotifyPropertyChanged("IsClassroomCheck");
                }
            }
        }
        #endregion

        private Config _config;
        private Config _back;
        /// <summary>
        /// Replacing Config with a non-null object records its background and pen indexes in _back
        /// as the baseline for ConfigPropertyChanged and subscribes to its changes. Assigning the
        /// same reference does nothing. Assigning null clears the baseline.
        /// </summary>
        public Config Config
        {
            get { return _config; }
            set
            {
                if (_config != value)
                {
                    _config = value;
                    if (value == null)
                    {
                        _back = null;
                    }
                    else
                    {
                        _back = new Config();
                        _back.BackgroundColorIndex = value.BackgroundColorIndex;
                        _back.PenColorIndex = value.PenColorIndex;
                        value.PropertyChanged += ConfigPropertyChanged;
                    }
                    NotifyPropertyChanged("Config");
                }
            }
        }
        /// <summary>
        /// When the background index returns to its loaded value, the pen index is set back to its
        /// loaded value too. For example, loaded with background 0 and pen 3, changing the
        /// background to 1 and then back to 0 restores pen 3. Any of the four listed properties
        /// enables the apply and cancel buttons. Every change, listed or not, ends in FlushMemory.
        /// </summary>
        private void ConfigPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BackgroundColorIndex")
            {
                if (_back != null && Config.BackgroundColorIndex == _back.BackgroundColorIndex)
                {
                    Config.PenColorIndex = _back.PenColorIndex;
                }
            }
            if (e.PropertyName == "BackgroundColorIndex" ||
                e.PropertyName == "PenColorIndex" ||
                e.PropertyName == "ShowSuperNote" ||
                e.PropertyName == "AutoHideWorkspace")
            {
                this.EnabledOfButtonUseAndCancle = true;
                this.NotifyPropertyChanged("EnabledOfButtonUseAndCancle");
            }

            FlushMemory();
        }

        #region 有新版本
        private bool _hasNewVersion = false;
        /// <summary>
        /// 有新版本
        /// </summary>
        public bool HasNewVersion
        {
            get { return _hasNewVersion; }
            set
            {
                if (_hasNewVersion != value)
                {
                    _hasNewVersion = value;
                    this.NotifyPropertyChanged("HasNewVersion");
                }
            }
        }
        #endregion

        #region 是否显示收缩图标
        private bool _showNotifyIcon = true;

        public bool ShowNotifyIcon
        {
            get { return _showNotifyIcon; }
            set
            {
                if (_showNotifyIcon != value)
                {
                    _showNotifyIcon = value;
                    NotifyPropertyChanged("ShowNotifyIcon");
                }
            }
        }
        #endregion

        #region 自动隐藏工具栏
        private ICommand _isHideWorkspaceCommand;

        public ICommand IsHideWorkspaceCommand
        {
            get { return _isHideWorkspaceCommand ?? (_isHideWorkspaceCommand = new DelegateCommand(OnIsHideWorkspaceCommand)); }
        }

        /// <summary>
        /// The stored IsFristSaveToast is copied in so that saving the edited Config does not
        /// overwrite that flag on disk.
        /// </summary>
        void OnIsHideWorkspaceCommand()
        {
            var tempCongfig = Config.Load(null);
            Config.IsFristSaveToast = tempCongfig.IsFristSaveToast;

            if (_NotePageModel != null)
            {
                // When enabling, the note page's flag is set before HideToolbar runs. When
                // disabling, the menu is shown first and the flag is cleared after.
                if (Config.AutoHideWorkspace)
                {
                    _NotePageModel.Config.AutoHideWorkspace = Config.AutoHideWorkspace;
                    _NotePageModel.HideToolbar();
                }
                else
                {
                    _NotePageModel.OnShowMenuCommand();
                    _NotePageModel.Config.AutoHideWorkspace = Config.AutoHideWorkspace;
                }
            }
            // The ReloadConfig that follows replaces Config with a new object, which resets the
            // _back baseline to the just-saved values.
            Config.Save(Config, null);
            ReloadConfig();
        }
        #endregion

        #region 显示浮动按钮
        private ICommand _showSuperNoteCommand;

        public ICommand ShowSuperNoteCommand
        {
            get { return _showSuperNoteCommand ?? (_showSuperNoteCommand = new DelegateCommand(OnShowSuperNoteCommand)); }
        }

        void OnShowSuperNoteCommand()
        {
            var tempCongfig = Config.Load(null);
            Config.IsFristSaveToast = tempCongfig.IsFristSaveToast;

            Config.Save(Config, null);
            ReloadConfig();
        }
        #endregion

        #region 画板主题颜色
        private ICommand _backgroundColorIndexCommand;

        public ICommand BackgroundColorIndexCommand
        {
            get { return _backgroundColorIndexCommand ?? (_backgroundColorIndexCommand = new DelegateCommand(OnBackgroundColorIndexCommand)); }
        }

        void OnBackgroundColorIndexCommand()
        {
            var tempCongfig = Config.Load(null);
            Config.IsFristSaveToast = tempCongfig.IsFristSaveToast;

            // The setting is saved even when the note page is absent or _bookType is not 1; only the
            // live page update depends on those.
            Config.Save(Config, null);
            if (_NotePageModel != null)
            {
                if (_bookType == 1)
                {
                    _NotePageModel.Config.BackgroundColorIndex = Config.BackgroundColorIndex;
                    _NotePageModel.ChangeLastPageBack();
                }
            }
            ReloadConfig();
        }
        #endregion

        #region 课堂模式
        private ICommand _isClassroomCommand;
        public ICommand IsClassroomCommand
        {
            get { return _isClassroomCommand ?? (_isClassroomCommand = new DelegateCommand(OnIsClassroomCommand)); }
        }

        private void OnIsClassroomCommand()
        {
            var tempCongfig = Config.Load(null);
            Config.IsFristSaveToast = tempCongfig.IsFristSaveToast;

            if (_NotePageModel != null)
            {
                _NotePageModel.Config.ShowClassroomMark = Config.ShowClassroomMark;
            }
            Config.Save(Config, null);
            ReloadConfig();
        }
        #endregion

        #region 使用LUDP统计使用信息
        private ICommand _isUserCommand;
        public ICommand IsUserCommand
        {
            get { return _isUserCommand ?? (_isUserCommand = new DelegateCommand(OnIsUserCommand)); }
        }

        private TRACKEVENT_CALLBACK trackEvent_Callback;

        /// <summary>
        /// The decision comes from IsUserCheck, the bound checkbox, not from Config. Only the
        /// consent flag is written, on a freshly loaded copy, so other edits pending in Config are
        /// not saved, and ReloadConfig then discards them.
        /// </summary>
        private void OnIsUserCommand()
        {
            var kvList = new List<Tuple<string, string>>();

            Config tempConfig = Config.Load(null);
            if (IsUserCheck)
            {
                App.UserExpApproved = true;
                tempConfig.config_UserExpApproved = true;
                Config.Save(tempConfig, null);
                ReloadConfig();

                App.GUseludp = true;
                // The statistics cache lives under NativeMethods.ConfigPath, created here if it is
                // missing, before the native library is initialised with it.
                string cachedir = NativeMethods.ConfigPath;
                var dir = new DirectoryInfo(cachedir);
                if (!dir.Exists)
                {
                    dir.Create();
                }

                LUDP_CONFIG ludpconfig = new LUDP_CONFIG()
                {
                    AppToken = "YOUR_APP_TOKEN",
                    AppVersionName = "1.5",
                    AppVersionCode = 100,
                    CustomProxy = false,
                    LogLevel = 2,
                    CacheMaxSize = 0,
                    CacheDir = cachedir
                };
                NativeMethods.Initialize2(IntPtr.Zero, ludpconfig);
                kvList.Add(new Tuple<string, string>("agree", "yes"));
                // Both branches report the choice through the same category and action, differing
                // only in the key/value pair.
                NativeMethods.TrackEventWithCallback("Category", "Action", "", 2, kvList, trackEvent_Callback);
            }
            else
            {
                App.UserExpApproved = false;
                tempConfig.config_UserExpApproved = false;
                Config.Save(tempConfig, null);

                App.GUseludp = false;
                ReloadConfig();
                kvList.Add(new Tuple<string, string>("disagree", "no"));
                NativeMethods.TrackEventWithCallback("Category", "Action", "", 2, kvList, trackEvent_Callback);
            }
        }
        #endregion

        #region 帮助
        private ICommand _showGuideCommand;

        public ICommand ShowGuideCommand
        {
            get { return _showGuideCommand ?? (_showGuideCommand = new DelegateCommand(OnShowGuideCommand)); }
        }

        private void OnShowGuideCommand()
        {
            if (_settingWindow != null)
            {
                _settingWindow.ShowGuideWindow();
            }
        }
        #endregion

        #region 显示
        private ICommand _showCommand;

        public ICommand ShowCommand
        {
            get { return _showCommand ?? (_showCommand = new DelegateCommand(OnShowCommand)); }
        }

        /// <summary>
        /// Assigning 0 reloads the config and disables the buttons only when another tab was
        /// selected. The extra notification makes bindings refresh even when the index was already
        /// 0.
        /// </summary>
        private void OnShowCommand()
        {
            this.SelectedTabIndex = 0;
            NotifyPropertyChanged("SelectedTabIndex");
            _win.Activate();
            _win.ShowCenter(false);

            // Registry.GetValue yields null when the key is missing and 0 when only the value is
            // missing; Convert.ToInt32 turns both into 0, so the window opens in normal state
            // unless TabletMode is exactly 1.
            if (Convert.ToInt32(Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\ImmersiveShell", "TabletMode", 0)) == 1)
            {
                _win.WindowState = WindowState.Maximized;
            }
            else
            {
                _win.WindowState = WindowState.Normal;
            }
        }
        #endregion

        #region 文件夹
        private ICommand _openCommand;

        public ICommand OpenCommand
        {
            get { return _openCommand ?? (_openCommand = new DelegateCommand(OnOpenCommand)); }
        }

        /// <summary>
        /// A failure to create the folder is swallowed, and Process.Start is still called on the
        /// path, which the shell opens as a folder.
        /// </summary>
        private void OnOpenCommand()
        {
            string workPath = Consts.PictureFolder;
            if (!Directory.Exists(workPath))
            {
                try
                {
                    Directory.CreateDirectory(workPath);
                }
                catch
                {
                }
            }
            Process.Start(new ProcessStartInfo(Consts.PictureFolder) { UseShellExecute = true });
        }
        #endregion

        #region 退出
        private ICommand _exitCommand;

        public ICommand ExitCommand
        {
            get { return _exitCommand ?? (_exitCommand = new DelegateCommand(OnExitCommand)); }
        }

        /// <summary>
        /// A hidden window ends the whole application with exit code 0; otherwise only the tray
        /// icon flag is cleared. The notification fires in both cases.
        /// </summary>
        private void OnExitCommand()
        {
            if (_win.Visibility == Visibility.Hidden)
            {
                Application.Current.Shutdown(0);    //退出超级笔记时
            }
            else
            {
                ShowNotifyIcon = false;     //退出主窗体
            }
            NotifyPropertyChanged("ShowNotifyIcon");
        }

        #endregion

        #region 最小化
        private ICommand _minCommand;

        public ICommand MinCommand
        {
            get { return _minCommand ?? (_minCommand = new DelegateCommand(OnMinCommand)); }
        }

        private void OnMinCommand()
        {
            _win.WindowState = WindowState.Minimized;
        }
        #endregion

        #region 最大化
        private ICommand _maxCommand;

        public ICommand MaxCommand
        {
            get { return _maxCommand ?? (_maxCommand = new DelegateCommand(OnMaxCommand)); }
        }

        /// <summary>
        /// Sets the same flags the StateChanged handler would, so the buttons update immediately.
        /// </summary>
        private void OnMaxCommand()
        {
            _win.WindowState = WindowState.Maximized;
            SettingWinIsMax = false;
            SettingWinIsNormal = true;
            NotifyPropertyChanged("SettingWinIsMax");
            NotifyPropertyChanged("SettingWinIsNormal");
        }
        #endregion

        #region 还原
        private ICommand _normalCommand;

        public ICommand NormalCommand
        {
            get { return _normalCommand ?? (_normalCommand = new DelegateCommand(OnNormalCommand)); }
        }

        private void OnNormalCommand()
        {
            _win.WindowState = WindowState.Normal;
            SettingWinIsNormal = false;
            SettingWinIsMax = true;
            NotifyPropertyChanged("SettingWinIsMax");
            NotifyPropertyChanged("SettingWinIsNormal");
        }
        #endregion

        #region 关闭
        private ICommand _closeCommand;

        public ICommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new DelegateCommand(OnCloseCommand)); }
        }

        /// <summary>
        /// The Window1 static flag is cleared after closing, then memory is trimmed.
        /// </summary>
        private void OnCloseCommand()
        {
            _win.Close();
            Window1.ClickWinSettingNewPairBtn = false;
            FlushMemory();
        }
        #endregion

        #region Tab标签
        private int _selectedTabIndex;

        /// <summary>
        /// Returning to tab 0 reloads Config from disk, dropping unsaved edits, and disables the
        /// apply and cancel buttons.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                if (_selectedTabIndex != value)
                {
                    _selectedTabIndex = value;
                    if (_selectedTabIndex == 0)
                    {
                        ReloadConfig();
                        this.EnabledOfButtonUseAndCancle = false;
                        NotifyPropertyChanged("EnabledOfButtonUseAndCancle");
                    }
                    NotifyPropertyChanged("SelectedTabIndex");
                }
            }
        }
        #endregion

        #region 保存
        private ICommand _saveConfigCommand;

        public ICommand SaveConfigCommand
        {
            get { return _saveConfigCommand ?? (_saveConfigCommand = new DelegateCommand(OnSaveConfigCommand)); }
        }

        /// <summary>
        /// Both IsFristSaveToast and SavePicPath are taken from disk, so the stored values win over
        /// whatever the edited Config holds for them. After saving, the reload and the disabled
        /// buttons mark the edits as applied.
        /// </summary>
        private void OnSaveConfigCommand()
        {
            var tempCongfig = Config.Load(null);
            Config.IsFristSaveToast = tempCongfig.IsFristSaveToast;
            Config.SavePicPath = tempCongfig.SavePicPath;

            Config.Save(Config, null);
            ReloadConfig();
            this.EnabledOfButtonUseAndCancle = false;
            NotifyPropertyChanged("EnabledOfButtonUseAndCancle");
        }
        #endregion

        #region 取消
        private ICommand _cancelConfigCommand;

        public ICommand CancelConfigCommand
        {
            get { return _cancelConfigCommand ?? (_cancelConfigCommand = new DelegateCommand(OnCancelConfigCommand)); }
        }

        /// <summary>
        /// Discards edits by reloading from disk, which also resets the colour baseline.
        /// </summary>
        private void OnCancelConfigCommand()
        {
            ReloadConfig();
            this.EnabledOfButtonUseAndCancle = false;
            NotifyPropertyChanged("EnabledOfButtonUseAndCancle");
        }
        #endregion

        #region 更新后保存

        private ICommand _saveUpdateWinSettingCommand;

        public ICommand SaveUpdateWinSettingCommand
        {
            get { return _saveUpdateWinSettingCommand ?? (_saveUpdateWinSettingCommand = new DelegateCommand(OnSaveUpdateWinSettingCommand)); }
        }

        /// <summary>
        /// Saves Config as it stands, without copying IsFristSaveToast or SavePicPath from disk and
        /// without reloading afterwards.
        /// </summary>
        private void OnSaveUpdateWinSettingCommand()
        {
            Config.Save(Config, null);

        }
        #endregion

        #region 重新加载配置
        /// <summary>
        /// A null result from Config.Load is replaced by a default Config, so after this call
        /// Config is never null.
        /// </summary>
        public void ReloadConfig()
        {
            Config = Config.Load(null);
            if (Config == null)
            {
                Config = new Config();
            }
        }
        #endregion

        #region 设置界面最大正常按钮
        private bool _settingWinIsNormal;
        public bool SettingWinIsNormal
        {
            get { return _settingWinIsNormal; }
            set
            {
                if (_settingWinIsNormal != value)
                {
                    _settingWinIsNormal = value;
                    NotifyPropertyChanged("SettingWinIsNormal");
                }
            }
        }

        /// <summary>
        /// Starts true with SettingWinIsNormal false, the pair used for a window in normal state.
        /// </summary>
        private bool _settingWinIsMax = true;
        public bool SettingWinIsMax
        {
            get { return _settingWinIsMax; }
            set
            {
                if (_settingWinIsMax != value)
                {
                    _settingWinIsMax = value;
                    NotifyPropertyChanged("SettingWinIsMax");
                }
            }
        }
        #endregion

        #region 锁定使用和取消按钮
        private bool _enabledOfButtonUseAndCancle;
        public bool EnabledOfButtonUseAndCancle
        {
            get { return _enabledOfButtonUseAndCancle; }
            set
            {
                if (_enabledOfButtonUseAndCancle != value)
                {
                    _enabledOfButtonUseAndCancle = value;
                    NotifyPropertyChanged("EnabledOfButtonUseAndCancle");
                }
            }
        }
        #endregion

        #region 锁定窗口大小
        [DllImport("User32", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        /// <summary>
        /// Writes into the MONITORINFO object; it is a class so the marshaller passes it by
        /// reference.
        /// </summary>
        [DllImport("user32")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            internal int x;
            internal int y;

            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            /// <summary>
            /// GetMonitorInfo requires cbSize to hold the structure's marshalled size before the
            /// call.
            /// </summary>
            internal int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            internal RECT rcMonitor;
            internal RECT rcWork;
            internal int dwFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            internal int left;
            internal int top;
            internal int right;
            internal int bottom;

            internal static readonly RECT Empty = new RECT();

            /// <summary>
            /// Width is an absolute difference while Height is a plain one, so a rectangle with top
            /// below bottom gives a negative Height.
            /// </summary>
            public int Width
            {
                get { return Math.Abs(right - left); }
            }

            public int Height
            {
                get { return bottom - top; }
            }

            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            public RECT(RECT rcSrc)
            {
                left = rcSrc.left;
                top = rcSrc.top;
                right = rcSrc.right;
                bottom = rcSrc.bottom;
            }

            /// <summary>
            /// True for zero or negative extent, e.g. left 10 and right 10 is empty.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return left >= right || top >= bottom;
                }
            }

            public override string ToString()
            {
                // Compares with the all-fields-zero rectangle, so only that exact value prints as
                // Empty.
                if (this == Empty)
                {
                    return "RECT {Empty}";
                }
                return "RECT { left : " + left + " / top : " + top + " / right : " + right + " / bottom : " + bottom + " }";
            }

            public override bool Equals(object obj)
            {
                return obj is RECT && this == (RECT)obj;
            }

            public override int GetHashCode()
            {
                // Sums the four coordinates, so equal rectangles always share a hash code.
                return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
            }

            public static bool operator ==(RECT rect1, RECT rect2)
            {
                return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom);
            }

            public static bool operator !=(RECT rect1, RECT rect2)
            {
                return !(rect1 == rect2);
            }
        }

        /// <summary>
        /// Field order must match the native layout of five POINTs for PtrToStructure and
        /// StructureToPtr to read and write the right fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            internal POINT ptReserved;
            internal POINT ptMaxSize;
            internal POINT ptMaxPosition;
            internal POINT ptMinTrackSize;
            internal POINT ptMaxTrackSize;
        };

        /// <summary>
        /// The maximised position is the work area's offset from the monitor's origin, and the
        /// maximised size is the work area's size. For a 1920x1080 monitor with a 40-pixel bottom
        /// taskbar the work area is 0,0 to 1920,1040, giving position (0,0) and size 1920x1040. If
        /// no monitor is found the structure is written back unchanged.
        /// </summary>
        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            IntPtr monitor = MonitorFromWindow(hwnd, 2/*MONITOR_DEFAULTTONEAREST*/);

            if (monitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = new MONITORINFO();
                GetMonitorInfo(monitor, monitorInfo);
                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;

                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);

                double fwidth = SystemParameters.PrimaryScreenWidth;
                var width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;


                // Converts the window's MinWidth and MinHeight into pixels via DP.Dpi / 96.0; with
                // DP.Dpi at 144 a MinWidth of 400 becomes 600.
                var power = DP.Dpi / 96.0;

                mmi.ptMinTrackSize.x = (int)(_win.MinWidth * power);
                mmi.ptMinTrackSize.y = (int)(_win.MinHeight * power);
            }

            // Copies the modified structure back into the buffer the message supplied, which is
            // how the adjusted limits reach the system.
            Marshal.StructureToPtr(mmi, lParam, true);
        }
        #endregion


        #region 内存释放
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

        /// <summary>
        /// Collects garbage and runs pending finalizers before trimming, so objects freed by
        /// finalizers are released first. Passing -1 for both sizes asks Windows to remove as many
        /// pages as possible from the working set. Any exception is logged and not rethrown.
        /// </summary>
        public static void FlushMemory()
        {
            try
            {
                System.GC.Collect();//垃圾回收，回收没有正常释放的资源
                System.GC.WaitForPendingFinalizers();
                OperatingSystem os = Environment.OSVersion;
                if (os.Platform == PlatformID.Win32NT)
                {
                    SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
        #endregion

        #region 最大化屏幕异常
        /// <summary>
        /// Message 0x0024 is routed to WmGetMinMaxInfo only when tablet mode is off and the window
        /// is not already maximised; handled is then set so default processing is skipped. Every
        /// other case is left unhandled, and zero is always returned.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x0024:
                    if (Convert.ToInt32(Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\ImmersiveShell", "TabletMode", 0)) == 1)
                    {
                    }
                    else
                    {
                        if (_win.WindowState != WindowState.Maximized)
                        {
                            WmGetMinMaxInfo(hwnd, lParam);
                            handled = true;
                        }
                    }
                    break;
            }
            return (IntPtr)0;
        }
        #endregion

        /// <summary>
        /// The window is hidden only on the first load and only when ShowFirst is false. The config
        /// is always reloaded afterwards. A first start opens the first-run window through _settingWindow and
        /// saves the cleared IsFirstStart flag at once so it runs only once. A set ExitSuperNote
        /// flag is likewise cleared and saved immediately.
        /// </summary>
        protected override void OnLoad()
        {
            if (!IsLoaded)
            {
                if (!ShowFirst)
                {
                    _win.Visibility = Visibility.Hidden;
                    _win.Hide();
                }
            }

            ReloadConfig();
            if (this.Config.IsFirstStart)
            {
                _settingWindow.ShowFirstWin();
                this.Config.IsFirstStart = false;
                KTPenEngine.Configs.Config.Save(this.Config, null);
            }

            //从画板出来启动新建立的笔记本
            if (this.Config.ExitSuperNote)
            {
                this.Config.ExitSuperNote = false;
                KTPenEngine.Configs.Config.Save(this.Config, null);
            }

        }
    }
}
