/*
 * Holds the application's user settings as one observable object and stores them in an INI-style
 * file through the Windows profile-string API. A static constructor fixes the settings file path
 * under the common documents folder and builds the shared pen colour table and background image
 * arrays. The instance constructor sets the defaults. Load, NoteBookLoad and Save pass a Config to
 * IniSerializer, which reflects over every public readable and writable instance property and
 * reads or writes one key per property in the "Config" section. Each setter skips equal values and
 * raises a change notification, and a few setters also enforce index ranges and reset dependent
 * settings.
 */
namespace KTPenEngine.Configs
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Controls;
    using KTCore;
    using KTCore.MVVM;

    /// <summary>
    /// Only public instance properties with both a getter and a setter reach the settings file.
    /// Static members, fields and the computed ShowPenColorGroup properties stay in memory only.
    /// </summary>
    public class Config : PropertyChangedBase
    {
        /// <summary>
        /// Ten colours, so PenColorIndex must stay within 0 to 9 to index into this table.
        /// </summary>
        private static readonly Color[] _penColors;
        /// <summary>
        /// A plain static field, so IniSerializer never reads or writes it.
        /// </summary>
        public static int nDefaultColorIndex = 0;
        /// <summary>
        /// Book cover images: the first and third arrays hold five images each and the second holds
        /// four.
        /// </summary>
        private static readonly BitmapImage[] _bookbackgrounds;
        private static readonly BitmapImage[] _bookbackgrounds2;
        private static readonly BitmapImage[] _bookbackgrounds3;
        /// <summary>
        /// Six paper images. Their count is the upper bound that the BackgroundColorIndex setter
        /// checks, so valid indexes are 0 to 5.
        /// </summary>
        private static readonly BitmapImage[] _backgrounds;
        private static readonly BitmapImage[] _backgrounds_1;
        /// <summary>
        /// Six images each. Index 0 of both arrays points at the same file as index 0 of
        /// Backgrounds_1.
        /// </summary>
        private static readonly BitmapImage[] _backgroundsSetting;
        private static readonly BitmapImage[] _backgroundsDisabledSetting;

        /// <summary>
        /// Read-only and derived from BackgroundColorIndex, so it is not persisted. The
        /// BackgroundColorIndex setter raises its change notification, because nothing else would.
        /// True for every index except 4.
        /// </summary>
        public bool ShowPenColorGroup1
        {
            get
            {
                return this.BackgroundColorIndex != 4;
            }
        }

        /// <summary>
        /// Always the opposite of ShowPenColorGroup1, so exactly one of the two groups is shown.
        /// True only when BackgroundColorIndex is 4.
        /// </summary>
        public bool ShowPenColorGroup2
        {
            get
            {
                return this.BackgroundColorIndex == 4;
            }
        }

        /// <summary>
        /// Returns the shared static array itself, so writing to an element changes the colour for
        /// every caller.
        /// </summary>
        public static Color[] PenColors
        {
            get { return _penColors; }
        }

        /// <summary>
        /// Like PenColors, these getters hand out the shared static arrays. An array is null if
        /// image loading in the static constructor failed before it was assigned.
        /// </summary>
        public static BitmapImage[] BookBackgrounds
        {
            get { return _bookbackgrounds; }
        }
        public static BitmapImage[] BookBackgrounds2
        {
            get { return _bookbackgrounds2; }
        }
        public static BitmapImage[] BookBackgrounds3
        {
            get { return _bookbackgrounds3; }
        }
        public static BitmapImage[] Backgrounds
        {
            get { return _backgrounds; }
        }
        public static BitmapImage[] Backgrounds_1
        {
            get { return _backgrounds_1; }
        }
        public static BitmapImage[] BackgroundsSetting
        {
            get { return _backgroundsSetting; }
        }
        public static BitmapImage[] BackgroundsDisabledSetting
        {
            get { return _backgroundsDisabledSetting; }
        }

        private bool _isUpdateInstalled;
        /// <summary>
        /// Starts false in the constructor and is switched to true by CustomOnVersionUpdated.
        /// </summary>
        public bool IsUpdateInstalled
        {
            get { return this._isUpdateInstalled; }
            set
            {
                // Returning on an equal value keeps listeners from getting a change notification
                // for an assignment that changes nothing. The other settings use the same guard.
                if (value == this._isUpdateInstalled)
                {
                    return;
                }
                this._isUpdateInstalled = value;
                this.NotifyPropertyChanged("IsUpdateInstalled");
            }
        }

        private bool _isNewInstalled;
        /// <summary>
        /// Starts true in the constructor, and nothing in this class clears it.
        /// </summary>
        public bool IsNewInstalled
        {
            get { return this._isNewInstalled; }
            set
            {
                if (value == this._isNewInstalled)
                {
                    return;
                }
                this._isNewInstalled = value;
                this.NotifyPropertyChanged("IsNewInstalled");
            }
        }

        /// <summary>
        /// The constructor writes this into LeNoteVersion, so a loaded value still equal to it
        /// means no other version was stored.
        /// </summary>
        public static string StrDefaultVersion = "0.0.0.0";

        /// <summary>
        /// 获取设置文件路径
        /// </summary>
        static string Path
        {
            // Static, so the serializer's instance-property scan skips it. The static constructor
            // sets it, and the load and save methods fall back to it when given no path.
            get;
            set;
        }

        /// <summary>
        /// Runs once before Config is first used, so Path is ready by the time Load, NoteBookLoad
        /// or Save first read it. The colours and the settings directory are set up outside the try
        /// block. A failure there therefore propagates as a type initialization error instead of
        /// being logged.
        /// </summary>
        static Config()
        {
            _penColors = new Color[]
                {
                    Color.FromRgb(0x00, 0x00, 0x00),
                    Color.FromRgb(0xff, 0xff, 0xff),
                    Color.FromRgb(0x97, 0x97, 0x97),
                    Color.FromRgb(0xed, 0x08, 0x00),
                    Color.FromRgb(0xff, 0xAF, 0x1F),
                    Color.FromRgb(0xff, 0xFD, 0x17),
                    Color.FromRgb(0x00, 0xff, 0x68),
                    Color.FromRgb(0x43, 0x40, 0xfe),
                    Color.FromRgb(0x5b, 0xB9, 0xff),
                    Color.FromRgb(0xaf, 0x02, 0xff)
            };
            // Builds a fixed chain of three subfolders under the machine-wide common documents
            // folder.
            string settingPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            settingPath = System.IO.Path.Combine(settingPath, "Evritra");
            settingPath = System.IO.Path.Combine(settingPath, "Le-Note");
            settingPath = System.IO.Path.Combine(settingPath, "TelveRia");
            // Only the directory is created here. The settings file itself appears on the first
            // Save, or when Load copies the default file in.
            if (!Directory.Exists(settingPath))
            {
                Directory.CreateDirectory(settingPath);
            }
            settingPath = System.IO.Path.Combine(settingPath, "Setting.cfg");
            Config.Path = settingPath;

            // Image creation is wrapped so that a missing resource does not abort type
            // initialization. Arrays are assigned in order, so the array whose creation throws and
            // every array after it stay null.
            try
            {
                _bookbackgrounds = new BitmapImage[]
                                                 {
                                                    new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/BookRack/0_Title/pic_book_cover_11.png")),
                                                    new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/BookRack/0_Title/pic_book_cover_b_2_2.png")),
                                                    new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/BookRack/0_Title/pic_book_cover_o_2_3.png")),
                                                    new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/BookRack/0_Title/pic_book_cover_p_2_4.png")),
                                                    new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/BookRack/0_Title/pic_book_cover_1.png"))
                                                 };
                _bookbackgrounds2 = new BitmapImage[]
                                                 {
                                                    new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/BookRack/1_Home/pic_book_cover_1.png")),
                                                    new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/BookRack/1_Home/pic_book_cover_b_1.png")),
                                                    new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/BookRack/1_Home/pic_book_cover_o_1.png")),
                                                    new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/BookRack/1_Home/pic_book_cover_p_1.png"))
                                                 };
                _bookbackgrounds3 = new BitmapImage[]
                                                 {
                                                    new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/BookRack/0_Title/pic_book_cover_11_3.png")),
                                                    new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/BookRack/0_Title/pic_book_cover_b_2_3.png")),
                                                    new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/BookRack/0_Title/pic_book_cover_o_2_4.png")),
                                                    new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/BookRack/0_Title/pic_book_cover_p_2_5.png")),
                                                    new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/BookRack/0_Title/pic_book_cover_2.png"))
                                                 };
                // Order matters: BackgroundColorIndex stores an index into this array, and index 4
                // is the one that switches ShowPenColorGroup2 on.
                _backgrounds = new BitmapImage[]
                                                 {
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/bg_6_white.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/bg_4_lines_H.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/bg_2-grid.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/bg_1-dots.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/bg_5_black.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/bg_3_lines_V.png")),
                                                 };
                _backgrounds_1 = new BitmapImage[]
                                                 {
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/bg_6_white_1.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/bg_4_lines_H_1.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/bg_2-grid_1.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/bg_1-dots_1.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/bg_5_black_1.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/bg_3_lines_V_1.png")),
                                                 };
                _backgroundsSetting = new BitmapImage[]
                                                 {
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/bg_6_white_1.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/pic_sample_dot_.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/pic_sample_grid_.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/pic_sample_line.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/pic_sample_line_V.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/pic_sample_black_.png")),
                                                 };
                _backgroundsDisabledSetting = new BitmapImage[]
                                                 {
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/bg_6_white_1.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/pic_sample_line_gray.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/pic_sample_grid_gray.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/pic_sample_dot_gray.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/pic_sample_line_V_gray.png")),
                                                     new BitmapImage(new Uri("pack://application:,,,/Resources;component/images/paper pattern/pic_sample_black_gray.png")),
                                                 };

            }
            catch (Exception ex)
            {
                // The failure is only logged. The colour table and Path are already set, so
                // settings can still be loaded and saved.
                Log.Error(ex);
            }



        }

        /// <summary>
        /// These values are also what Deserialize falls back to for any key missing from the file,
        /// since it starts from a new Config. Assigning 0 to PenColorIndex and BackgroundColorIndex
        /// changes nothing here: the fields already hold 0, so the setters return early without
        /// touching the image arrays.
        /// </summary>
        public Config()
        {
            this.ShowSuperNote = true;
            this.Prettify = true;
            this.ExitSuperNote = false;
            this.IsFirstStart = true;
            this.AutoHideWorkspace = false;
            this.PenColorIndex = 0;
            this.BackgroundColorIndex = 0;

            this.DontShowUpdateMainWin = false;
            this.DontShowBluetoothMainWin = false;
            this.DontShowBluetoothPenEnableWin = false;
            this.Bluetoothhaspair = false;
            this.BluetoothPenHasEnableWin = false;

            this.config_UserExpApproved = true;
            this.VerNum = null;
            this.UpdateServerUrl = "http://localhost:8765/";
            this.SavePicPath = Consts.PictureFolder;

            this.IsFristSaveToast = true;
            this.HasAppOpened = false;
            this.IsFristOpenBookRack = false;
            this.IsFristSaveSound = false;
            this.IsFristInPage = false;

            // Set to the current time, unlike the two notice times below, which start at
            // DateTime.MinValue.
            this.BluetoothNoticeLastTime = DateTime.Now;
            // Starts at 1. CustomOnUnexpectedQuit is the method in this class that moves it to 2.
            this.IsFirstSystemOut = 1;

            this.HasLSNNoticeTriggered = false;
            this.IsLSNNoticedToday = false;
            this.LeNoteFirstRunTime = DateTime.MinValue;
            this.LeNoteLSNNoticeLastTime = DateTime.MinValue;
            this.LSNNoticeNeverShow = false;
            this.ExitCount = 0;

            // Default exit state. The file stores it by member name.
            this.ExitStatus = EnumExitStatus.TrayiconQuit;
            this.LeNoteVersion = StrDefaultVersion;
            // The new-install flag starts true while the update flag starts false.
            // CustomOnVersionUpdated later sets the update flag.
            this.IsNewInstalled = true;
            this.IsClickEnableBtn = false;
            this.IsUpdateInstalled = false;

            this.IsDonotRemindNewRecord = false;
            this.ISDonotRemindCloseRecord = false;
            this.IsDonotRemindStopRecording = false;

            //SuperNote
            this.ShowClassroomMark = true;
            this.FirstSmartRecord = true;
        }

        /// <summary>
        /// ExitSuperNote
        /// </summary>
        private bool _exitSuperNote;
        public bool ExitSuperNote
        {
            get { return this._exitSuperNote; }
            set
            {
                if (this._exitSuperNote == value)
                {
                    return;
                }
                this._exitSuperNote = value;
                this.NotifyPropertyChanged("ExitSuperNote");
            }
        }

        private bool _isFirstStart;
        /// <summary>
        /// Read by CustomOnUnexpectedQuit: while this stays true, an unexpected exit cannot move
        /// IsFirstSystemOut to 2.
        /// </summary>
        public bool IsFirstStart
        {
            get { return this._isFirstStart; }
            set
            {
                if (this._isFirstStart == value)
                {
                    return;
                }
                this._isFirstStart = value;
                this.NotifyPropertyChanged("IsFirstStart");
            }
        }

        private bool _dontShowBluetoothPenEnableWin;
        public bool DontShowBluetoothPenEnableWin
        {
            get { return this._dontShowBluetoothPenEnableWin; }
            set
            {
                if (this._dontShowBluetoothPenEnableWin == value)
                {
                    return;
                }
                this._dontShowBluetoothPenEnableWin = value;
                this.NotifyPropertyChanged("DontShowBluetoothPenEnableWin");
            }
        }

        private bool _bluetoothPenHasEnableWin;
        public bool BluetoothPenHasEnableWin
        {
            get { return this._bluetoothPenHasEnableWin; }
            set
            {
                if (this._bluetoothPenHasEnableWin == value)
                {
                    return;
                }
                this._bluetoothPenHasEnableWin = value;
                this.NotifyPropertyChanged("BluetoothPenHasEnableWin");
            }
        }

        private bool _bluetoothhaspair;
        public bool Bluetoothhaspair
        {
            get { return this._bluetoothhaspair; }
            set
            {
                if (this._bluetoothhaspair == value)
                {
                    return;
                }
                this._bluetoothhaspair = value;
                this.NotifyPropertyChanged("Bluetoothhaspair");
            }
        }

        private bool _dontShowBluetoothMainWin;
        public bool DontShowBluetoothMainWin
        {
            get { return this._dontShowBluetoothMainWin; }
            set
            {
                if (this._dontShowBluetoothMainWin == value)
                {
                    return;
                }
                this._dontShowBluetoothMainWin = value;
                this.NotifyPropertyChanged("DontShowBluetoothMainWin");
            }
        }

        private bool _dontShowUpdateMainWin;
        public bool DontShowUpdateMainWin
        {
            get { return this._dontShowUpdateMainWin; }
            set
            {
                if (this._dontShowUpdateMainWin == value)
                {
                    return;
                }
                this._dontShowUpdateMainWin = value;
                this.NotifyPropertyChanged("DontShowUpdateMainWin");
            }
        }

        /// <summary>
        /// Starts null, and Serialize skips null values, so no VerNum key is written until it is
        /// given a value.
        /// </summary>
        private string _verNum;
        /// <summary>
        /// LeNote version num that  config data saved with
        /// </summary>
        public string VerNum
        {
            get { return this._verNum; }
            set
            {
                if (this._verNum == value)
                {
                    return;
                }
                this._verNum = value;
                this.NotifyPropertyChanged("VerNum");
            }
        }

        private string _updateServerUrl;
        /// <summary>
        /// Address of the update server that LeNoteSetting asks for the newest build
        /// </summary>
        public string UpdateServerUrl
        {
            get { return this._updateServerUrl; }
            set
            {
                if (this._updateServerUrl == value)
                {
                    return;
                }
                this._updateServerUrl = value;
                this.NotifyPropertyChanged("UpdateServerUrl");
            }
        }

        private bool _showSuperNote;
        public bool ShowSuperNote
        {
            get { return this._showSuperNote; }
            set
            {
                if (this._showSuperNote == value)
                {
                    return;
                }
                this._showSuperNote = value;
                this.NotifyPropertyChanged("ShowSuperNote");
            }
        }

        private bool _hasAppOpened;
        public bool HasAppOpened
        {
            get { return this._hasAppOpened; }
            set
            {
                if (this._hasAppOpened == value)
                {
                    return;
                }
                this._hasAppOpened = value;
                this.NotifyPropertyChanged("HasAppOpened");
            }
        }


        private bool _isFristOpenBookRack;
        public bool IsFristOpenBookRack
        {
            get { return this._isFristOpenBookRack; }
            set
            {
                if (this._isFristOpenBookRack == value)
                {
                    return;
                }
                this._isFristOpenBookRack = value;
                this.NotifyPropertyChanged("IsFristOpenBookRack");
            }
        }


        private bool _isFristSaveSound;
        public bool IsFristSaveSound
        {
            get { return this._isFristSaveSound; }
            set
            {
                if (this._isFristSaveSound == value)
                {
                    return;
                }
                this._isFristSaveSound = value;
                this.NotifyPropertyChanged("IsFristSaveSound");
            }
        }

        private bool _prettify;
        public bool Prettify
        {
            get { return this._prettify; }
            set
            {
                // Same effect as the early-return guard used elsewhere: only a different value is
                // stored and announced.
                if (this._prettify != value)
                {
                    this._prettify = value;
                    this.NotifyPropertyChanged("Prettify");
                }
            }
        }

        private bool _autoHideWorkspace;
        public bool AutoHideWorkspace
        {
            get { return this._autoHideWorkspace; }
            set
            {
                if (this._autoHideWorkspace == value)
                {
                    return;
                }
                this._autoHideWorkspace = value;
                this.NotifyPropertyChanged("AutoHideWorkspace");

            }
        }

        private bool _configUserExpApproved;
        public bool config_UserExpApproved
        {
            get { return this._configUserExpApproved; }
            set
            {
                if (this._configUserExpApproved == value)
                {
                    return;
                }
                this._configUserExpApproved = value;
                this.NotifyPropertyChanged("config_UserExpApproved");
            }
        }

        private int _backgroundColorIndex;



        /// <summary>
        /// Any accepted change resets PenColorIndex to 0, then announces the background and both
        /// colour-group flags. Deserialize applies stored values through this setter, so a non-zero
        /// background loaded after the pen index returns the pen index to 0.
        /// </summary>
        public int BackgroundColorIndex
        {
            get { return this._backgroundColorIndex; }
            set
            {
                if (this._backgroundColorIndex != value)
                {
                    // Out-of-range values are dropped silently, with no notification. With six
                    // backgrounds, assigning 6 or -1 keeps the old index. Reading
                    // Backgrounds.Length needs the static image array to exist.
                    if (value < 0 || value >= Backgrounds.Length)
                    {
                        return;
                    }

                    this._backgroundColorIndex = value;
                    if (this._backgroundColorIndex == 4)
                    {
                        this.PenColorIndex = 0;
                    }
                    else
                    {

                        this.PenColorIndex = 0;
                    }
                    // Notified only after both fields have changed, so listeners reading
                    // ShowPenColorGroup1 or ShowPenColorGroup2 see the new background.
                    this.NotifyPropertyChanged("BackgroundColorIndex");
                    this.NotifyPropertyChanged("ShowPenColorGroup1");
                    this.NotifyPropertyChanged("ShowPenColorGroup2");
                }
            }
        }

        private int _penColorIndex;
        /// <summary>
        /// 用户画笔选择的颜色游标，在PenColors个顺序对应。
        /// </summary>
        public int PenColorIndex
        {
            get { return this._penColorIndex; }
            set
            {
                if (this._penColorIndex != value)
                {
                    if (value < 0 || value >= PenColors.Length)
                    {
                        return;
                    }
                    this._penColorIndex = value;
                    this.NotifyPropertyChanged("PenColorIndex");
                }
            }
        }

        private int _isFirstSystemOut;
        /// <summary>
        /// 用于判断第一次系统退出。
        /// 1表示没有启动过，第一次系统退出，此时不提示异常退出；
        /// 2表示，在没有问题情况下，第二次系统退出，弹出启动弹框；
        /// </summary>
        public int IsFirstSystemOut
        {
            get { return this._isFirstSystemOut; }
            set
            {
                if (this._isFirstSystemOut == value)
                {
                    return;
                }
                this._isFirstSystemOut = value;
                this.NotifyPropertyChanged("IsFirstSystemOut");
            }
        }

        private int _bootUpCount;
        /// <summary>
        /// Program开机启动后被执行次数
        /// </summary>
        public int BootUpCount
        {
            get { return this._bootUpCount; }
            set
            {
                if (this._bootUpCount == value)
                {
                    return;
                }
                this._bootUpCount = value;
                this.NotifyPropertyChanged("BootUpCount");
            }
        }

        /// <summary>
        /// Turns the prompts a user had switched off back on, so they appear again after a version
        /// update, and marks the update as installed. It changes memory only, so the caller must
        /// Save to keep the result.
        /// </summary>
        public void CustomOnVersionUpdated()
        {
            this.IsUpdateInstalled = true;

            this.DontShowBluetoothPenEnableWin = false;
            this.DontShowBluetoothMainWin = false;

            this.IsDonotRemindNewRecord = false;
            this.ISDonotRemindCloseRecord = false;
            this.IsDonotRemindStopRecording = false;
            //SuperNote
            this.ShowClassroomMark = true;
            this.FirstSmartRecord = true;
        }

        /// <summary>
        /// Records an unexpected exit. It changes memory only, so a Save must follow for the next
        /// start to see it.
        /// </summary>
        public void CustomOnUnexpectedQuit()
        {
            // Moves from 1 to 2 only once the first start has been recorded as passed. Example:
            // IsFirstSystemOut 1 with IsFirstStart false gives 2. IsFirstStart true leaves it at
            // 1, and a value already at 2 stays 2.
            if (this.IsFirstSystemOut == 1
                && !this.IsFirstStart)
            {
                this.IsFirstSystemOut = 2;
            }

            // Counted on every call, whatever happens to IsFirstSystemOut. The count is held as a
            // long.
            this.ExitCount++;
        }


        private bool _isFristInPage;
        public bool IsFristInPage
        {
            get { return this._isFristInPage; }
            set
            {
                if (this._isFristInPage == value)
                {
                    return;
                }
                this._isFristInPage = value;
                this.NotifyPropertyChanged("IsFristInPage");
            }
        }
        /// <summary>
        /// Reads settings from path, or from Path when path is null or empty. A missing file does
        /// not throw: each key reads back empty and keeps its constructor default, so a fresh
        /// install yields a default Config. Any exception, such as a stored value the property's
        /// converter cannot parse, is logged; a default Config is then written to the file and
        /// returned.
        /// </summary>
        public static Config Load(string path = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = Config.Path;
            }
            try
            {
                // Copy the default setting.ini beside the program into the shared folder
                string defaultSettingPath = System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location),
                    @"setting.ini");
                // Rebuilds the same path as the static constructor instead of using the path
                // argument, so the seed copy always lands at the shared default location.
                string settingPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                settingPath = System.IO.Path.Combine(settingPath, "Evritra");
                settingPath = System.IO.Path.Combine(settingPath, "Le-Note");
                settingPath = System.IO.Path.Combine(settingPath, "TelveRia");
                settingPath = System.IO.Path.Combine(settingPath, @"Setting.cfg");
                // The seed copy happens only when no settings file exists yet, so an existing file
                // is never replaced even though overwriting is allowed. If the default file beside
                // the program is absent too, loading goes on with constructor defaults.
                if (!File.Exists(settingPath))
                {
                    if (File.Exists(defaultSettingPath))
                    {
                        File.Copy(defaultSettingPath, settingPath, true);
                    }
                }

                // A new serializer is built on each call, so the property list is reflected again
                // every time.
                IniSerializer<Config> serializer = new IniSerializer<Config>();
                Config cfg = serializer.Deserialize(path);
                return cfg;

            }
            catch (Exception ex)
            {
                // Example: a file holding PenColorIndex=abc makes the integer converter throw.
                // Every setting then returns to its default, and that default set is saved.
                Log.Error(ex);
                Config cfg = new Config();
                Config.Save(cfg, path);
                return cfg;
            }
        }

        /// <summary>
        /// Same reading and failure handling as Load, but without seeding the file from the default
        /// file beside the program.
        /// </summary>
        public static Config NoteBookLoad(string path = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = Config.Path;
            }
            try
            {



                IniSerializer<Config> serializer = new IniSerializer<Config>();
                Config cfg = serializer.Deserialize(path);
                return cfg;

            }
            catch (Exception ex)
            {
                Log.Error(ex);
                Config cfg = new Config();
                Config.Save(cfg, path);
                return cfg;
            }
        }


        /// <summary>
        /// Writes each non-null persisted property as a key in the Config section of path, or of
        /// Path when path is null or empty. Keys already in the file that are not written this time
        /// keep their old values. Errors are logged and swallowed, so callers get no signal that
        /// the write failed.
        /// </summary>
        public static void Save(Config cfg, string path = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = Config.Path;
            }
            try
            {
                IniSerializer<Config> serializer = new IniSerializer<Config>();
                serializer.Serialize(path, cfg);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        #region u405 banner
        private bool _hasLsnNoticeTriggered;
        public bool HasLSNNoticeTriggered
        {
            get { return this._hasLsnNoticeTriggered; }
            set
            {
                if (value == this._hasLsnNoticeTriggered)
                {
                    return;
                }
                this._hasLsnNoticeTriggered = value;
                this.NotifyPropertyChanged("HasLSNNoticeTriggered");
            }
        }

        private bool _isLsnNoticedToday;
        public bool IsLSNNoticedToday
        {
            get { return this._isLsnNoticedToday; }
            set
            {
                if (value == this._isLsnNoticedToday)
                {
                    return;
                }
                this._isLsnNoticedToday = value;
                this.NotifyPropertyChanged("IsLSNNoticedToday");
            }
        }

        private DateTime _leNoteFirstRunTime;
        /// <summary>
        /// This and LeNoteLSNNoticeLastTime are written with ToString and read back through
        /// DateTimeConverter, so the stored text must parse as a date on load.
        /// </summary>
        public DateTime LeNoteFirstRunTime
        {
            get { return this._leNoteFirstRunTime; }
            set
            {
                if (this._leNoteFirstRunTime == value)
                {
                    return;
                }
                this._leNoteFirstRunTime = value;
                this.NotifyPropertyChanged("LeNoteFirstRunTime");
            }
        }

        private long _exitCount;
        public long ExitCount
        {
            get { return this._exitCount; }
            set
            {
                if (this._exitCount == value)
                {
                    return;
                }
                this._exitCount = value;
                this.NotifyPropertyChanged("ExitCount");
            }
        }

        private DateTime _leNoteLSNNoticeLastTime;
        public DateTime LeNoteLSNNoticeLastTime
        {
            get { return this._leNoteLSNNoticeLastTime; }
            set
            {
                if (this._leNoteLSNNoticeLastTime == value)
                {
                    return;
                }
                this._leNoteLSNNoticeLastTime = value;
                this.NotifyPropertyChanged("LeNoteLSNNoticeLastTime");
            }
        }


        /// <summary>
        /// Members start at 1, so the default value 0 of this type matches no named member.
        /// </summary>
        public enum GotoLeNoteTimesEnum  //点击不同的按钮时，点击次数登记
        {
            First = 1,
            Seceond = 2,
            Third = 3,
            None = 4
        }

        private bool _lsnNoticeNeverShow;
        public bool LSNNoticeNeverShow
        {
            get { return this._lsnNoticeNeverShow; }
            set
            {
                if (this._lsnNoticeNeverShow == value)
                {
                    return;
                }
                this._lsnNoticeNeverShow = value;
                this.NotifyPropertyChanged("LSNNoticeNeverShow");
            }
        }

        private EnumExitStatus _exitStatus;
        public EnumExitStatus ExitStatus
        {
            get { return this._exitStatus; }
            set
            {
                if (this._exitStatus == value)
                {
                    return;
                }
                this._exitStatus = value;
                this.NotifyPropertyChanged("ExitStatus");
            }
        }

        private string _leNoteVersion;
        public string LeNoteVersion
        {
            get { return this._leNoteVersion; }
            set
            {
                if (value == this._leNoteVersion)
                {
                    return;
                }
                this._leNoteVersion = value;
                this.NotifyPropertyChanged("LeNoteVersion");
            }
        }


        /// <summary>
        /// The file stores the member name, for example UnexpectedQuit, which EnumConverter turns
        /// back into the value on load.
        /// </summary>
        public enum EnumExitStatus
        {
            TrayiconQuit,                          //托盘退出
            UnexpectedQuit                         //非托盘退出
        }

        #endregion

        /// <summary>
        /// 保存图片路径；
        /// </summary>
        string _savePicPath;
        /// <summary>
        /// Unlike the other settings, a change here raises no property-changed notification. It is
        /// still saved and loaded like the rest.
        /// </summary>
        public string SavePicPath
        {
            get { return this._savePicPath; }
            set
            {
                if (this._savePicPath != value)
                {
                    this._savePicPath = value;
                }
            }
        }
        private bool _isClickEnableBtn;
        public bool IsClickEnableBtn
        {
            get { return this._isClickEnableBtn; }
            set
            {
                if (this._isClickEnableBtn == value)
                {
                    return;
                }
                this._isClickEnableBtn = value;
                this.NotifyPropertyChanged("IsClickEnableBtn");
            }
        }

        private DateTime _bluetoothNoticeLastTime;
        public DateTime BluetoothNoticeLastTime
        {
            get { return this._bluetoothNoticeLastTime; }
            set
            {
                if (this._bluetoothNoticeLastTime == value)
                {
                    return;
                }
                this._bluetoothNoticeLastTime = value;
                this.NotifyPropertyChanged("BluetoothNoticeLastTime");
            }
        }

        /// <summary>
        /// 是否为第一次点击保存按钮。
        /// </summary>
        private bool _isFristSaveToast;
        public bool IsFristSaveToast
        {
            get { return this._isFristSaveToast; }
            set
            {
                if (this._isFristSaveToast == value)
                {
                    return;
                }
                this._isFristSaveToast = value;
                this.NotifyPropertyChanged("IsFristSaveToast");
            }
        }

        private bool _isDonotRemindNewRecord;
        /// <summary>
        /// CustomOnVersionUpdated resets this and the next two reminder flags to false.
        /// </summary>
        public bool IsDonotRemindNewRecord
        {
            get { return this._isDonotRemindNewRecord; }
            set
            {
                if (this._isDonotRemindNewRecord != value)
                {
                    this._isDonotRemindNewRecord = value;
                    this.NotifyPropertyChanged("IsDonotRemindNewRecord");
                }
            }
        }

        private bool _iSDonotRemindCloseRecord;
        public bool ISDonotRemindCloseRecord
        {
            get { return this._iSDonotRemindCloseRecord; }
            set
            {
                if (this._iSDonotRemindCloseRecord != value)
                {
                    this._iSDonotRemindCloseRecord = value;
                    this.NotifyPropertyChanged("ISDonotRemindCloseRecord");
                }
            }
        }

        private bool _isDonotRemindStopRecording;
        public bool IsDonotRemindStopRecording
        {
            get { return this._isDonotRemindStopRecording; }
            set
            {
                if (this._isDonotRemindStopRecording != value)
                {
                    this._isDonotRemindStopRecording = value;
                    this.NotifyPropertyChanged("IsDonotRemindStopRecording");
                }
            }
        }

        private bool _showClassroomMark;
        /// <summary>
        /// This and FirstSmartRecord start true and are set back to true by CustomOnVersionUpdated.
        /// </summary>
        public bool ShowClassroomMark
        {
            get { return this._showClassroomMark; }
            set
            {
                if (this._showClassroomMark != value)
                {
                    this._showClassroomMark = value;
                    this.NotifyPropertyChanged("ShowClassroomMark");
                }
            }
        }

        private bool _firstSmartRecord;
        public bool FirstSmartRecord
        {
            get { return this._firstSmartRecord; }
            set
            {
                if (this._firstSmartRecord != value)
                {
                    this._firstSmartRecord = value;
                    this.NotifyPropertyChanged("FirstSmartRecord");
                }
            }
        }

    }


    /// <summary>
    /// Declarations of the Windows profile-string functions. Without an explicit CharSet the
    /// marshaller uses the ANSI versions, so text passes through the system code page.
    /// </summary>
    class Ini
    {
        [DllImport("kernel32")]
        internal extern static int WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        internal extern static int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

    }

    /// <summary>
    /// Maps every public readable and writable instance property of T to one key, named after the
    /// property, in the Config section of an INI file. T needs a parameterless constructor because
    /// Deserialize starts from a new instance.
    /// </summary>
    class IniSerializer<T>
        where T : new()
    {
        private List<PropertyInfo> _properties;
        public IniSerializer()
        {
            // Filtering on CanRead and CanWrite leaves out computed properties such as
            // ShowPenColorGroup1, which could not be set back on load.
            this._properties = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanRead && p.CanWrite).ToList();
        }

        /// <summary>
        /// Starts from new T(), so any key that is missing or unreadable keeps the constructor
        /// value. Conversion errors are not caught here and reach the caller.
        /// </summary>
        public T Deserialize(string path)
        {
            T result = new T();
            foreach (PropertyInfo info in _properties)
            {
                StringBuilder temp = new StringBuilder(100);
                // The empty default makes a missing key or file return a count of 0. Values are
                // read into a 100-character buffer, so longer stored strings come back cut short.
                long count = Ini.GetPrivateProfileString("Config", info.Name, "", temp, 100, path);
                // Only a non-empty read is applied. An empty value such as VerNum= leaves the
                // property at its default instead of assigning an empty string.
                if (count > 0
                    && temp.Length > 0
                    && count < 100)
                {
                    // Chooses the converter by property type. Example: for PenColorIndex the
                    // stored text 3 becomes the integer 3, for a bool the text True becomes true,
                    // and for ExitStatus the member name becomes the enum value.
                    TypeConverter converter = TypeDescriptor.GetConverter(info.PropertyType);
                    if (converter.CanConvertFrom(typeof(string)))
                    {
                        // SetValue runs the property setter, so range checks and side effects
                        // apply to loaded values. Example: a stored PenColorIndex of 12 is dropped
                        // and the index stays 0.
                        info.SetValue(result, converter.ConvertFrom(temp.ToString()), null);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes one key per property in list order. Each value is written with ToString, the form
        /// that Deserialize's converters read back.
        /// </summary>
        public void Serialize(string path, T obj)
        {
            foreach (PropertyInfo info in _properties)
            {
                object value = info.GetValue(obj);
                // Null values are skipped, so a null string setting writes nothing and any older
                // value for that key stays in the file.
                if (value == null)
                    continue;
                Ini.WritePrivateProfileString("Config", info.Name, value.ToString(), path);
            }
        }
    }
}
