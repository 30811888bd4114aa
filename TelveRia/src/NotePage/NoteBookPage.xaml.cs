/*
 * Controller for one notebook page: the ink canvas ktink over a picture layer Tc, a recording
 * layer RecordTc and a classroom-mark layer ClassroomMarkTc on the background grid mygrid. Load
 * fills these layers from PageInfo and groups loaded marks under their recording's path in
 * SoundClassroomMarksDictionary; Unload empties them. Saves go through NeedsSave's dirty flags
 * into SaveContentSync or SaveContentOnUiThread, which write a preview PNG, rebuild the image and
 * recording lists, store the page and write strokes on a worker thread. While recording, pen
 * timers decide when a stroke creates a new ClassroomMark. Short taps activate the topmost picture
 * under the finger.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using KTCore;
using KTPenEngine;
using KTPenEngine.Configs;
using TelveRia.Extension;
using TelveRia.SoundClass;

namespace TelveRia.NotePage
{
    /// <summary>
    /// notebookpage.xaml 的交互逻辑
    /// </summary>
    public partial class NoteBookPage : UserControl, IComponentConnector
    {
        private string mPagePath = "";
        NotePageModel _vm;
        public NotePageModel PageModel;
        private int _pageBackgd;

        /// <summary>
        /// LoadRecord numbers loaded marks by incrementing this; Load puts it back to 0 once all
        /// records are read.
        /// </summary>
        public int CurrentClassroomMarkIndex = 0;
        public int soundIndex = 0;

        // 音频和课堂标记列表
        public List<SoundTc> AllSoundList;
        public List<ClassroomMark> ClassroomMarkList;

        // 音频文件路径对课堂标记的映射字典
        public ConcurrentDictionary<string, List<ClassroomMark>> SoundClassroomMarksDictionary = new ConcurrentDictionary<string, List<ClassroomMark>>();

        /// <summary>
        /// The control created by the latest NewRecordTc; SaveRecordClassroomMark clears it once
        /// its marks are stored.
        /// </summary>
        public SoundTc CurrentRecordSound;

        public long Id;

        public LeNoteApi.BookClass.PageInfo PageInfo { get; set; }
        public int BookType { get; private set; }//本子类型
        public int BookBackground { get; private set; }//笔记本背景颜色

        /// <summary>
        /// Book type 1 with a PageInfo keeps a per-page background in PageInfo.pagebackgound. Every
        /// other case uses the book-wide BookBackground. The setter does nothing when the value is
        /// unchanged.
        /// </summary>
        public int PageBackgd
        {
            get
            {
                if (this.BookType == 1 && this.PageInfo != null)
                {

                    return this.PageInfo.pagebackgound;
                }
                else
                {
                    return this.BookBackground;
                }

            }

            set
            {
                if (this.PageBackgd != value)
                {
                    this._pageBackgd = value;
                    if (this.BookType == 1 && this.PageInfo != null)
                        this.PageInfo.pagebackgound = value;
                    else
                        this.BookBackground = value;

                }
            }
        }

        /// <summary>
        /// Starts at 1 and is pre-incremented by LoadPic and NextPicIndex, so the first loaded
        /// picture gets 2; Load resets it to 1.
        /// </summary>
        private int m_picindex = 1;
        public int m_soundindex = 1;
        public Grid ClassRoomMarkGrid;
        public bool ClassroomMarkPlayFlag = false;
        public GeneralSoundControl GeneralSounder;

        // 课堂标记相关字段
        internal int M_mod = -1;      // 页面旋转角度，0-3
        public ClassroomMark ClassroomMarkPlayer;         

        // 页面属性
        private Config _config;
        public bool LockScreenStopPlayRecord = false;

        // 防止滑动误触的敏感度阈值
        private static double ActiveTouch = KTPenEngine.Extension.DP.CalcValue(20d);
        /// <summary>
        /// Set only at the end of a successful Load, so repeated Load calls do nothing until Unload
        /// clears it.
        /// </summary>
        private bool _loaded;
        private bool My_TouchSituation = true;

        private bool _createClassroomMarkFlag = true;
        /// <summary>
        /// A mark is _classroomWidth wide and is placed using half of that; both go through
        /// HSDP.CalcValue.
        /// </summary>
        private readonly double _classroomCenterWidth = HSDP.CalcValue(48d);
        private readonly double _classroomWidth = HSDP.CalcValue(96d);

        private Thread _thread;
        /// <summary>
        /// Marks a save in progress, so a second SavePage or SavePageSync call returns without
        /// saving.
        /// </summary>
        private bool _issaving;
        public bool IsNeedSave;
        private PageRecorder _recorder;

        // 触摸相关
        private bool _ismouttouch;
        /// <summary>
        /// Where the current touch began, relative to this page; a tap is judged from this point,
        /// and it is cleared when the gesture ends.
        /// </summary>
        private Point? _fristpoint;
        private int _mount;
        private bool popupOpenflag;
        private bool _isvcedown;
        private Point? _downpointver;
        private static Point mousePoint;

        // 课堂标记创建相关
        private int _classroomMakrCount;
        /// <summary>
        /// _createMarkTimer is a five-second cooldown started when the pen lifts and stopped when
        /// it touches down. When it fires, _createClassroomMarkFlag is set again. _writeDownTimer
        /// fires 50 ms after a pen down and sets _penMoveTimer, which lets the next stylus move
        /// create a mark.
        /// </summary>
        private DispatcherTimer _createMarkTimer;
        private DispatcherTimer _writeDownTimer;
        private ClassroomMark _classroomMark;
        private int _classroomMarkCount;
        private bool _penMoveTimer;

        /// <summary>
        /// Builds an empty page: first pen colour, background Backgrounds[nbi], and a fresh
        /// PageInfo that carries nbi. No strokes are read here; content comes from Load.
        /// </summary>
        public NoteBookPage(int nbi, NotePageModel vm, int bookType, long id,PageRecorder recorder)
        {
            InitializeComponent();
            this._recorder = recorder;
            BookBackground = nbi;//笔记本背景颜色
            #region 色彩
            this.ktink.DefaultDrawingAttributes.IgnorePressure = vm.IgnorePressure;
            this.ktink.EditingMode = vm.EditingMode;
            this.ktink.DefaultDrawingAttributes.Color = KTPenEngine.Configs.Config.PenColors[0];
            this.ktink.DefaultDrawingAttributes.Height = vm.InkSize;
            this.ktink.DefaultDrawingAttributes.Width = vm.InkSize;
            this.ktink.DefaultDrawingAttributes.FitToCurve = true;
            this.ktink.DefaultDrawingAttributes.StylusTip = StylusTip.Ellipse;
            this.ktink.EraserShape = new RectangleStylusShape(vm.EraseSize, vm.EraseSize);
            #endregion
            // nbi indexes Config.Backgrounds directly, so it must be a valid index.
            this.mygrid.Background = new ImageBrush(KTPenEngine.Configs.Config.Backgrounds[nbi]) { Stretch = Stretch.UniformToFill };
            this.Id = id;

            _vm = vm;
            PageModel = vm;//录音

            this.ktink.DataContext = vm;

            this.PageInfo = new LeNoteApi.BookClass.PageInfo();
            this.PageInfo.pagebackgound = nbi;//笔记本背景颜色
            this.BookType = bookType;//本子类型
            this.GeneralSounder = new GeneralSoundControl(this);

            AllSoundList = new List<SoundTc>();
            ClassroomMarkList = new List<ClassroomMark>();
        }

        /// <summary>
        /// 图片序号加一并返回
        /// </summary>
        /// <returns></returns>
        public int NextPicIndex()
        {
            return ++this.m_picindex;
        }

        /// <summary>
        /// 清空画布
        /// </summary>
        public void setclear()
        {
            // Each picture's leimage is released before the controls are removed, so the children
            // no longer reference their images.
            this.mygrid.Background = null;
            foreach (var item in this.Tc.Children)
            {
                var tc = item as PENAPIFUN.MyTC;
                if (tc != null)
                    tc.leimage = null;
            }
            this.Tc.Children.Clear();
        }
        /// <summary>
        /// 加载页面的图片、录音、课堂标记和背景
        /// </summary>
        public void Load()
        {
            // The config is reloaded on every call, even when the page is already loaded.
            this._config = Config.Load(null);
            if (_loaded)
                return;

            try
            {
                this.m_picindex = 1;
                // Returning here leaves _loaded false, so a later call tries again.
                if (this.PageInfo == null)
                    return;

                if (this.PageInfo.PImgInfo != null && this.PageInfo.PImgInfo.Count > 0)
                {
                    // Invoke runs the work synchronously on the UI thread, so Load can be called
                    // from a worker thread.
                    this.Dispatcher.Invoke(() =>
                    {
                        this.Tc.Children.Clear();
                        for (int i = 0; i < this.PageInfo.PImgInfo.Count; i++)
                        {
                            LoadPic(this.PageInfo.PImgInfo[i], this.Id, this.PageInfo.pageid);

                        }

                    });
                }

                this.m_soundindex = 1;
                if (this.PageInfo.PRecInfo != null && this.PageInfo.PRecInfo.Count > 0)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        //先删除所有声音控件，以免出现多控件累加效果。
                        foreach (var item in RecordTc.Children)
                        {
                            (item as SoundTc).VerifyRecord(PageInfo.PRecInfo, 0);
                        }
                        // Existing controls are removed and both lists emptied, so reloading does
                        // not add duplicate recordings or marks.
                        this.RecordTc.Children.Clear();

                        this.AllSoundList.Clear();
                        this.ClassroomMarkList.Clear();

                        for (int i = 0; i < this.PageInfo.PRecInfo.Count; i++)
                        {
                            // Count ids are 1-based. LoadRecord puts entries with RecIndex of 100
                            // or more into ClassroomMarkList and the rest into AllSoundList.
                            LoadRecord(this.PageInfo.PRecInfo[i], i + 1, _vm.Config.BackgroundColorIndex, this.PageInfo.pageid);
                        }
                    });
                } 



                this.CurrentClassroomMarkIndex = 0;
                if (this.AllSoundList.Count > 0)
                {
                    foreach (SoundTc record in this.AllSoundList)
                    {
                        string soundPath = record.m_RecordPath;
                        // Groups marks by recording path, ignoring case. Example: a recording at
                        // ...\LeNote2.wav and two marks whose SoundTcPath matches it give a
                        // two-mark entry. A recording with no marks gets an empty list, which
                        // replaces any earlier entry.
                        List<ClassroomMark> classroomMarks = this.ClassroomMarkList.FindAll((mark) =>
                            soundPath.Equals(mark.SoundTcPath, StringComparison.OrdinalIgnoreCase)
                        );

                        //最新课堂标记保存到“跨音频路径和课堂标记字典”。后面将以“音频路径”为key，取 课堂标记列表 的每条课堂标记
                        SoundClassroomMarksDictionary[soundPath] = classroomMarks;
                    }
                }

                //本页所有音频和课堂标记已保存到“跨音频路径和课堂标记字典”。
                this.ClassroomMarkList.Clear();

                // Book type 2 and types other than 1 and 2 prefer a custom pagebk.png in the page
                // folder. When it is missing, type 2 falls back to the page's background index and
                // other types to BookBackground. Type 1 always uses the page's preset background.
                if (this.BookType == 2)
                {
                    // An empty path makes File.Exists false, so a page with no folder falls back
                    // to a preset background.
                    string path = string.Empty;
                    if (this.PageInfo.pagepath != null)
                        path = System.IO.Path.Combine(this.PageInfo.pagepath, "pagebk.png");
                    if (System.IO.File.Exists(path))
                    {
                        var img = TelveRia.Helpers.SNoteAPI.api_PathToImgControl(path, 0, 0, 0);

                        this.Dispatcher.Invoke(() =>
                        {
                            this.mygrid.Background = new ImageBrush()
                            {
                                ImageSource = img,
                                Stretch = Stretch.UniformToFill
                            };
                        });
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            this.mygrid.Background = new ImageBrush(KTPenEngine.Configs.Config.Backgrounds[this.PageInfo.pagebackgound]) { Stretch = Stretch.UniformToFill };
                        });
                    }
                }
                else if (this.BookType == 1)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.mygrid.Background = new ImageBrush(KTPenEngine.Configs.Config.Backgrounds[this.PageInfo.pagebackgound]) { Stretch = Stretch.UniformToFill };
                    });
                }
                else
                {
                    string path = string.Empty;
                    if (this.PageInfo.pagepath != null)
                        path = System.IO.Path.Combine(this.PageInfo.pagepath, "pagebk.png");
                    if (System.IO.File.Exists(path))
                    {
                        var img = TelveRia.Helpers.SNoteAPI.api_PathToImgControl(path, 0, 0, 0);

                        this.Dispatcher.Invoke(() =>
                        {
                            this.mygrid.Background = new ImageBrush()
                            {
                                ImageSource = img,
                                Stretch = Stretch.UniformToFill
                            };
                        });
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            this.mygrid.Background = new ImageBrush(KTPenEngine.Configs.Config.Backgrounds[this.BookBackground]) { Stretch = Stretch.UniformToFill };
                        });
                    }
                }

                // Only reached when nothing threw; the catch swallows errors and leaves _loaded
                // false.
                _loaded = true;
            }
            catch
            {

            }
        }
        public void Unload()
        {
            // Clears the background and the picture, recording and mark layers, and resets _loaded
            // so the next Load rebuilds them. Ink strokes and PageInfo are left as they are.
            this.Dispatcher.Invoke(() =>
            {
                this.mygrid.Background = null;
                this.RecordTc.Children.Clear();
                this.ClassroomMarkTc.Children.Clear();
                this.Tc.Children.Clear();
                _loaded = false;
            }
            );

        }




        /// <summary>
        /// 按页面信息创建笔记页，并加载墨迹
        /// </summary>
        /// <param name="page">传入页面信息</param>
        /// <param name="nbi">传入笔记页颜色</param>
        /// <param name="vm">页面模型</param>
        /// <param name="wt">页面笔记UI宽度</param>
        /// <param name="wh">页面笔记UI高度</param>
        /// <param name="bookcg">本子配置</param>
        /// <param name="recorder"></param>
        public NoteBookPage(LeNoteApi.BookClass.PageInfo page, int nbi, NotePageModel vm, double wt, double wh, LeNoteApi.BookConfig bookcg,PageRecorder recorder)
        {
            InitializeComponent();
            this._recorder = recorder;
            this._vm = vm;
            PageModel = vm;//录音
            this.PageInfo = page;
            BookBackground = nbi;//笔记本背景颜色

            #region 色彩
            this.ktink.DefaultDrawingAttributes.IgnorePressure = vm.IgnorePressure;
            this.ktink.EditingMode = vm.EditingMode;
            // Unlike the other constructor, the pen colour comes from the configured default
            // index.
            this.ktink.DefaultDrawingAttributes.Color = KTPenEngine.Configs.Config.PenColors[KTPenEngine.Configs.Config.nDefaultColorIndex];
            this.ktink.DefaultDrawingAttributes.Height = vm.InkSize;
            this.ktink.DefaultDrawingAttributes.Width = vm.InkSize;
            this.ktink.DefaultDrawingAttributes.FitToCurve = true;
            this.ktink.DefaultDrawingAttributes.StylusTip = StylusTip.Ellipse;
            this.ktink.EraserShape = new RectangleStylusShape(vm.EraseSize, vm.EraseSize);
            #endregion
            this.BookType = bookcg.booklx;
            this.Id = bookcg.id;
            this.ktink.DataContext = vm;
            this.mPagePath = page.pagepath;
            // page.pagepath must not be null, because Path.Combine throws on null.
            string path = System.IO.Path.Combine(page.pagepath, "1.isf");
            this.LoadStrokes(this.ktink, path);//墨迹             

            this.GeneralSounder = new GeneralSoundControl(this);

            AllSoundList = new List<SoundTc>();
            ClassroomMarkList = new List<ClassroomMark>();
        }

        /// <summary>
        /// 清理页面数据
        /// </summary>
        /// <param name="notebookid"></param>
        /// <param name="pageInfo"></param>
        public void ClearPageContent(long notebookid, LeNoteApi.BookClass.PageInfo pageInfo)
        {
            //状态重置
            IsNeedSave = true;

            // 清除墨迹
            this.ktink.Strokes.Clear();

            // 清除图片
            foreach (var item in this.Tc.Children)
            {
                // Each picture deletes its own files before the controls are removed.
                var tc = item as PENAPIFUN.MyTC;
                if (tc != null)
                    tc.DeletePictureFiles();
            }
            this.Tc.Children.Clear();

            // 清除音频
            try
            {
                // Errors while deleting audio are swallowed, so the rest of the clearing still
                // runs.
                foreach (var item in this.RecordTc.Children)
                {
                    var tc = item as SoundTc;
                    if (tc != null)
                        tc.DeleteSoundAll();
                }
            }
            catch (Exception)
            {

            }
            // Closes the general sound player; it is called with null sender and args.
            GeneralSounder.Recordclose_OnMouseDown(null, null);
            this.RecordTc.Children.Clear();
            this.ClassroomMarkTc.Children.Clear();
            AllSoundList.Clear();
            ClassroomMarkList.Clear();
            SoundClassroomMarksDictionary.Clear();

            // 更新页面路径
            LeNoteApi.BookClass.PageInfo page = pageInfo;
            // The folder is recomputed from the notebook and page id rather than taken from the
            // stored path.
            page.pagepath = LeNoteApi.BookClass.GetPagePath(notebookid, pageInfo.pageid);

            // 生成路径
            string PenPath = System.IO.Path.Combine(page.pagepath, "1.isf");
            string Bgpath = System.IO.Path.Combine(page.pagepath, "LeNote01.png");

            // 删除页面元素列表
            if (page.PImgInfo == null)
                page.PImgInfo = new List<LeNoteApi.BookClass.PageImgInfo>();
            else
                page.PImgInfo.Clear();

            if (page.PRecInfo == null)
                page.PRecInfo = new List<LeNoteApi.BookClass.PageRecInfo>();
            else
                page.PRecInfo.Clear();

            // 删除物理文件
            LeNoteApi.BookClass.SavePage(notebookid, KTPenEngine.Consts.PictureFolder, 1, page);//清除
            // SavePage has already stored the page with empty lists. Only then are the ink file
            // and LeNote01.png removed, followed by every preview whose name ends in "
            // <pageid>.png".
            if (File.Exists(PenPath))
                File.Delete(PenPath);

            if (File.Exists(Bgpath))
                File.Delete(Bgpath);

            // 删除生成页面的预览图（"{本子名} {页码} {pageid}.png"）
            if (Directory.Exists(KTPenEngine.Consts.SavePictureFolder))
                foreach (string picPath in Directory.GetFiles(KTPenEngine.Consts.SavePictureFolder, "* " + page.pageid.ToString() + ".png"))
                    File.Delete(picPath);
        }

        /// <summary>
        /// _saveCount counts consecutive saves for one notebook and restarts at 0 when a different
        /// notebook id is saved.
        /// </summary>
        private int _saveCount = 0;
        private long _lastSavedBookId = 0;

        /// <summary>
        /// 页面内容保存，在当前线程中同步执行
        /// </summary>
        /// <param name="param"></param>
        private void SaveContentSync(object param)
        {
            // The parameter must be a PageSaveParam; any other type throws at the cast, outside
            // the try.
            PageSaveParam pp = (PageSaveParam)param;
            long notebookid = pp.notebookid;
            string BookTitle = pp.BookTitle;
            if (this._lastSavedBookId != notebookid)
            {
                this._lastSavedBookId = notebookid;
                this._saveCount = 0;
            }
            else
            {
                this._saveCount++;
            }
            int pagelistindex = pp.pagelistindex;
            LeNoteApi.BookClass.PageInfo pageInfo = pp.pageInfo;
            int isclose = pp.isclose;

            LeNoteApi.BookClass.PageInfo savepageInfo = pageInfo;
            savepageInfo.pagepath = LeNoteApi.BookClass.GetPagePath(notebookid, pageInfo.pageid);
            // The image and recording lists are emptied and rebuilt from the live controls, so the
            // stored lists hold only items still on the page.
            if (savepageInfo.PImgInfo == null)
                savepageInfo.PImgInfo = new List<LeNoteApi.BookClass.PageImgInfo>();
            else
                savepageInfo.PImgInfo.Clear();

            if (savepageInfo.PRecInfo == null)
                savepageInfo.PRecInfo = new List<LeNoteApi.BookClass.PageRecInfo>();
            else
                savepageInfo.PRecInfo.Clear();

            try
            {
                // The name is "title n id.png" with n = pagelistindex + 1. Example: title "Math",
                // index 0, id 42 gives "Math 1 42.png". That " 42.png" tail is what PageListItem
                // and ClearPageContent search for.
                string topicname = BookTitle + " " + ((pagelistindex + 1) + " " + savepageInfo.pageid) + ".png";
                // The preview is rendered only when NeedsSave reports a change. It must come
                // before the dirty flags below are reset, because those flags feed NeedsSave.
                string picpath = System.IO.Path.Combine(KTPenEngine.Consts.SavePictureFolder, topicname);
                //如果页面内容没有被改变过，就不需要保存预览图
                if (this.NeedsSave())
                    this.SavePagePicture(picpath);//保存成功

                //保存MyTc属性，图片和文本
                foreach (var item in this.Tc.Children)
                {
                    var tc = item as PENAPIFUN.MyTC;
                    if (tc != null)
                    {
                        // Each picture adds its own record to PImgInfo; resetting m_issave
                        // afterwards marks it as saved.
                        tc.SaveTC(savepageInfo.PImgInfo, notebookid, savepageInfo.pageid);
                        tc.m_issave = false;
                    }
                }

                #region 保存音频  
                foreach (var item in this.RecordTc.Children)
                {
                    var tc = item as SoundTc;
                    if (tc != null)
                    {
                        // isclose is passed through unchanged to each recording's SaveRecord.
                        tc.SaveRecord(savepageInfo.PRecInfo, isclose);
                        tc._soundsave = false;
                    }
                }

                //课堂标记集合
                foreach (var item in this.ClassroomMarkTc.Children)
                {
                    var tc = item as ClassroomMark;
                    if (tc != null)
                    {
                        // Marks go into the same PRecInfo list; on load, a RecIndex of 100 or more
                        // separates them from recordings.
                        tc.SaveRecord(savepageInfo.PRecInfo, 0);
                        tc.HaveSaveMark = false;
                    }
                }
                #endregion


                #region 保存进disk
                // The page record is written before the strokes.
                LeNoteApi.BookClass.SavePage(notebookid, KTPenEngine.Consts.PictureFolder, 1, savepageInfo);//保存

                // 保存墨迹文件
                string path = System.IO.Path.Combine(savepageInfo.pagepath, "1.isf");

                this._thread = null;
                // SaveStrokes returns at once when the ink is unchanged, and otherwise writes on
                // its own thread, so 1.isf may still be being written after this method returns.
                this.SaveStrokes(this.ktink, path);

                // PageInfo is replaced and IsNeedSave cleared only when every step succeeded; on
                // failure the empty catch leaves IsNeedSave as it was.
                this.PageInfo = savepageInfo;
                IsNeedSave = false;
                #endregion
            }
            catch
            {

            }
        }

        /// <summary>
        /// 页面内容保存，保存工作交给界面线程执行
        /// </summary>
        /// <param name="param"></param>
        private void SaveContentOnUiThread(object param)
        {
            // The notebook bookkeeping and path run on the calling thread. Everything else is
            // posted with BeginInvoke, so this returns before the save happens, and the work runs
            // later on the UI thread.
            PageSaveParam pp = (PageSaveParam)param;
            long notebookid = pp.notebookid;

            if (this._lastSavedBookId != notebookid)
            {
                this._lastSavedBookId = notebookid;
                this._saveCount = 0;
            }
            else
            {
                this._saveCount++;
            }

            int pagelistindex = pp.pagelistindex;
            LeNoteApi.BookClass.PageInfo pageInfo = pp.pageInfo;
            int isclose = pp.isclose;
            LeNoteApi.BookClass.PageInfo savepageInfo = pageInfo;
            savepageInfo.pagepath = LeNoteApi.BookClass.GetPagePath(notebookid, pageInfo.pageid);

            // UI children are read here, so this part must run on the dispatcher that owns them.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // 准备清理旧数据
                if (savepageInfo.PImgInfo == null)
                    savepageInfo.PImgInfo = new List<LeNoteApi.BookClass.PageImgInfo>();
                else
                    savepageInfo.PImgInfo.Clear();

                if (savepageInfo.PRecInfo == null)
                    savepageInfo.PRecInfo = new List<LeNoteApi.BookClass.PageRecInfo>();
                else
                    savepageInfo.PRecInfo.Clear();

                try
                {
                    string topicname = pp.BookTitle + " " + ((pagelistindex + 1) + " " + savepageInfo.pageid) + ".png";
                    string picpath = System.IO.Path.Combine(KTPenEngine.Consts.SavePictureFolder, topicname);
                    // 如果页面内容没有被改变过，就不需要保存预览图
                    if (this.NeedsSave())
                        this.SavePagePicture(picpath);//保存成功

                    // 保存MyTc属性，图片和文本
                    foreach (var item in this.Tc.Children)
                    {
                        var tc = item as PENAPIFUN.MyTC;
                        if (tc != null)
                        {
                            tc.SaveTC(savepageInfo.PImgInfo, notebookid, savepageInfo.pageid);
                            tc.m_issave = false;
                        }
                    }

                    #region 保存音频  
                    foreach (var item in this.RecordTc.Children)
                    {
                        var tc = item as SoundTc;
                        if (tc != null)
                        {
                            tc.SaveRecord(savepageInfo.PRecInfo, isclose);
                            tc._soundsave = false;
                        }
                    }

                    // 课堂标记集合
                    foreach (var item in this.ClassroomMarkTc.Children)
                    {
                        var tc = item as ClassroomMark;
                        if (tc != null)
                        {
                            tc.SaveRecord(savepageInfo.PRecInfo, 0);
                            tc.HaveSaveMark = false;
                        }
                    }
                    #endregion

                    #region 保存进disk
                    LeNoteApi.BookClass.SavePage(notebookid, KTPenEngine.Consts.PictureFolder, 1, savepageInfo);//保存

                    // 保存墨迹文件
                    string path = System.IO.Path.Combine(savepageInfo.pagepath, "1.isf");

                    this._thread = null;
                    this.SaveStrokes(this.ktink, path);

                    this.PageInfo = savepageInfo;
                    IsNeedSave = false;
                    #endregion
                }
                catch
                {
                    // A failed save leaves the page marked dirty, so the next save call writes it
                    // again.
                    IsNeedSave = true;// 保存失败，下次保存再写
                }
            }));
        }

        /// <summary>
        /// 获取此页是否有需要保存的图片、录音、课堂标记、或者画笔
        /// </summary>
        /// <returns></returns>
        private bool NeedsSave()
        {
            // Checks in order and returns on the first dirty source: the page flag, then any
            // picture, recording or mark flag, then the ink canvas. Example: only a moved picture
            // gives true at the picture loop.
            if (IsNeedSave)
                return true;
            foreach (var item in this.Tc.Children)
            {
                var tc = item as PENAPIFUN.MyTC;
                if (tc != null)
                {
                    if (tc.m_issave == true)
                        return true;
                }
            }
            foreach (var item in this.RecordTc.Children)
            {
                var tc = item as TelveRia.SoundClass.SoundTc;
                if (tc != null)
                {
                    if (tc._soundsave == true)
                        return true;
                }
            }
            foreach (var item in this.ClassroomMarkTc.Children)
            {
                var tc = item as TelveRia.SoundClass.ClassroomMark;
                if (tc != null)
                {
                    if (tc.HaveSaveMark == true)
                        return true;
                }
            }
            if (ktink.IsInkChanged)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 保存页面调用
        /// </summary>
        /// <param name="notebookid"></param>
        /// <param name="pagelistindex"></param>
        /// <param name="pageInfo"></param>
        /// <param name="isclose"></param>
        /// <param name="issave"></param>
        /// <param name="booktitle"></param>
        public void SavePage(long notebookid, int pagelistindex, LeNoteApi.BookClass.PageInfo pageInfo, int isclose = 0, bool issave = false, string booktitle = "")
        {
            // The dirty check and setup run on the UI thread, because NeedsSave reads UI children.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                /* 如果所有的控件都没有改变，也不保存到本子中去*/
                if (!this.NeedsSave())
                    return;

                this.Id = notebookid;
                this.PageInfo = pageInfo;
                PageSaveParam pp = new PageSaveParam();
                pp.notebookid = notebookid;
                pp.pagelistindex = pagelistindex;
                pp.pageInfo = pageInfo;
                pp.isclose = isclose;
                pp.BookTitle = booktitle;

                // The worker thread only calls SaveContentOnUiThread, which posts the real work
                // back to the UI thread. So _issaving is set while the work is being queued, not
                // while it runs.
                Thread thread = new Thread(() =>
                {
                    // A save already marked in progress makes this thread return without saving.
                    if (this._issaving)
                        return;

                    if (this._issaving == false)
                        this._issaving = true;
                    try
                    {
                        // The lock on this page serialises any saves that get past the flag.
                        lock (this)
                        {
                            this.SaveContentOnUiThread(pp);
                            this._issaving = false;
                        }
                    }
                    catch (Exception ex2)
                    {
                        this._issaving = false;
                        KTCore.Log.Error(ex2);
                    }
                });
                
                // The worker is made STA before it starts.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            ));
        }

        /// <summary>
        /// 保存页面调用，在当前线程中同步保存
        /// </summary>
        /// <param name="notebookid"></param>
        /// <param name="pagelistindex"></param>
        /// <param name="pageInfo"></param>
        /// <param name="isclose"></param>
        /// <param name="issave"></param>
        /// <param name="bookTitle"></param>
        public void SavePageSync(long notebookid, int pagelistindex, LeNoteApi.BookClass.PageInfo pageInfo, int isclose = 0, bool issave = false, string bookTitle = "")
        {
            /* 如果所有的控件都没有改变，也不保存到本子中去*/
            if (!this.NeedsSave())
                return;

            // Id and PageInfo are updated even when the in-progress check below then returns
            // without saving.
            this.Id = notebookid;
            this.PageInfo = pageInfo;
            PageSaveParam pp = new PageSaveParam();
            pp.notebookid = notebookid;
            pp.pagelistindex = pagelistindex;
            pp.pageInfo = pageInfo;
            pp.isclose = isclose;
            pp.BookTitle = bookTitle;

            if (this._issaving)
                return;

            if (this._issaving == false)
                this._issaving = true;
            try
            {
                lock (this)
                {
                    // Unlike SavePage, the save runs on the caller's thread, which must be allowed
                    // to touch this control.
                    this.SaveContentSync(pp);
                    this._issaving = false;
                }
            }
            catch (Exception ex2)
            {
                this._issaving = false;
                KTCore.Log.Error(ex2);
            }
        }

        /// <summary>
        /// 保存页面截图
        /// </summary>
        /// <param name="picpath"></param>
        public void SavePagePicture(string picpath)
        {
            try
            {
                //先判断Path不存在时
                if (!Directory.Exists(Consts.SavePictureFolder))
                {
                    try
                    {
                        // A folder that cannot be created is ignored; the FileStream below then
                        // fails and the outer catch swallows it.
                        Directory.CreateDirectory(Consts.SavePictureFolder);
                    }
                    catch
                    { }
                }
                // FileMode.Create overwrites an earlier preview of the same name.
                using (FileStream fileStream = new FileStream(picpath, FileMode.Create))
                {
                    RenderTargetBitmap renderTargetBitmap = null;
                    // The whole control is rendered at its current size, truncated to whole
                    // pixels, at 96 DPI.
                    renderTargetBitmap = new RenderTargetBitmap((int)this.ActualWidth, (int)this.ActualHeight, 96d, 96d, PixelFormats.Default);
                    renderTargetBitmap.Render(this);
                    PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
                    pngBitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
                    pngBitmapEncoder.Save(fileStream);
                    fileStream.Close();
                    renderTargetBitmap = null;
                }
            }
            catch
            { }
        }
        
        /// <summary>
        /// 停止录音
        /// </summary>
        /// <returns>是否有正在录音的控件</returns>
        public bool StopRecording()
        {
            // The shared recorder is stopped first; then each visible recording control is stopped
            // and its margin reset.
            if (_recorder !=null)
            {
                _recorder.Stop();
            }

            // 停止所有录音
            bool s = false;
            foreach (var item in this.RecordTc.Children)
            {
                var tc = item as SoundTc;
                if (tc != null)
                {
                    if ((tc.Visibility == Visibility.Visible))
                    {
                        // The result is true if any visible control was recording at the time.
                        if (tc._isrecording)
                            s = true;
                        tc.StopRecording();
                        tc.SetNewMargin(0);
                    }
                }
            }
            // Stopping the mark cooldown keeps it from re-enabling mark creation after recording
            // ends.
            if (_createMarkTimer != null)
                _createMarkTimer.Stop();

            return s;
        }

        /// <summary>
        /// 是否有可见的录音控件
        /// </summary>
        /// <returns></returns>
        public bool IsSoundVisb()
        {

            // True as soon as one visible recording control is found, whether or not it is
            // recording.
            foreach (var item in this.RecordTc.Children)
            {
                var tc = item as SoundTc;
                if (tc != null)
                {
                    if ((tc.Visibility == Visibility.Visible))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 新建录音控件并开始录音
        /// </summary>
        /// <param name="notebookid"></param>
        /// <param name="pageid"></param>
        /// <param name="mode"></param>
        /// <param name="bkmode"></param>
        /// <param name="recorder"></param>
        public void NewRecordTc(long notebookid, long pageid, int mode, int bkmode, PageRecorder recorder)
        {
            // Mode 1 refuses a sixth control with a prompt and asks before stopping another
            // recording. Mode 0 stops a running recording and returns without creating a control.
            // Otherwise a new SoundTc gets the lowest free slot number from 1 to 5, a file number
            // not used by any control or existing wav, and becomes CurrentRecordSound.
            IsNeedSave = true;//本页面录音控件变动，确保保存
            // 1. 限制录音总数不可超标
            int RecordCount = 0;
            int soundtempindex = 1;
            // Slot numbers 1 to 5; soundidlist collects the slot numbers already used by visible
            // controls.
            int[] a = { 1, 2, 3, 4, 5 };
            int[] soundidlist = new int[5] { 0, 0, 0, 0, 0 };

            // In mode 1, if a recording is already flagged and a current control exists, the
            // request goes to that control and no new one is made.
            if (mode == 1)
            {
                // 若是正在录音
                if (LeNoteApi.RecordTurnPageFlag.IsRecordingFlag && CurrentRecordSound != null)
                {
                    CurrentRecordSound.CurrentRecording();
                    this._vm.PageWindow.SetVoiceStatus();
                    return;
                }
            }

            // 2. 录音数目超标的提示
            if (this.RecordTc.Children.Count >= 5 && mode == 1)
            {
                // Five children in mode 1 show the limit prompts on the note window and stop here.
                Window1.s_notePageWin.MostRecord.Visibility = System.Windows.Visibility.Visible;
                Window1.s_notePageWin.MostRecordCanvas.Visibility = System.Windows.Visibility.Visible;
                Window1.s_notePageWin.MostRecordRecordCanvas.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            if (this.RecordTc.Children.Count < 5)
            {
                foreach (var item in this.RecordTc.Children)
                {
                    var sd = item as SoundTc;
                    if (sd != null)
                    {
                        if (sd.Visibility == Visibility.Visible)
                        {
                            // Only visible controls reserve a slot, so hidden ones free theirs.
                            soundidlist[RecordCount] = sd._soundcountid;
                            RecordCount++;
                        }
                    }
                }
            }

            // 录音控件达到5个的处理办法
            if (RecordCount >= 5)
            {
                foreach (var item in this.RecordTc.Children)
                {
                    var st = item as SoundTc;
                    if (st != null)
                    {
                        if (st.Visibility == Visibility.Visible && mode == 0 && st._isrecording)
                        {
                            st.StopRecording();
                            return;
                        }
                    }
                }
            }

            LeNoteApi.RecordTurnPageFlag.HaveRecordingFlag = true;

            // 3. 寻得第一个未占用的录音编号
            int soundindex = 0;
            // Example: visible slots {1, 2, 4} leave soundidlist {1, 2, 4, 0, 0}; 3 is the first
            // not contained, so soundindex is 2 and the slot is 3. If every slot were taken,
            // soundindex stays 0 and slot 1 is used.
            for (int i = 0; i < a.Length; i++)
            {
                if (soundidlist.Contains(a[i]) == false)
                {
                    soundindex = i;
                    break;
                }
            }
            soundtempindex = a[soundindex];

            this.soundIndex = soundtempindex;


            // _recorder is used without a null check, so this path needs the recorder passed to
            // the constructor.
            if(_recorder.IsRecording())
            {
                if (mode == 1)
                {
                    // The user confirms stopping the running recording before a new one starts;
                    // cancelling leaves everything unchanged.
                    var dlg1 = new ConfirmBox(1);
                    dlg1.recordingtext.Visibility = Visibility.Visible;
                    if (Window1.s_notePageWin != null)
                        dlg1.Owner = Window1.s_notePageWin;

                    dlg1.ShowDialog();
    				
                    if (dlg1.IsConfirmed)
                    {
                        _recorder.Stop();
                        if (Window1.s_notePageWin != null)
                            if (_vm.recordtime != null)
                                _vm.recordtime.Stop();
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    _recorder.Stop();
                    if (Window1.s_notePageWin != null)
                        if (_vm.recordtime != null)
                            _vm.recordtime.Stop();
                    return;
                }

            }

            // Checked again after a possible stop: five children in mode 0 show the limit prompts.
            if (this.RecordTc.Children.Count >= 5 && mode == 0)
            {
                if (Window1.s_notePageWin != null)
                {
                    Window1.s_notePageWin.MostRecord.Visibility = System.Windows.Visibility.Visible;
                    Window1.s_notePageWin.MostRecordCanvas.Visibility = System.Windows.Visibility.Visible;
                    Window1.s_notePageWin.MostRecordRecordCanvas.Visibility = System.Windows.Visibility.Visible;
                }
                return;
            }
            else
            {   
                // 先停止正在播放的录音
                this.HaveRecordPlaying();
                // 新录音编号取本页已有录音的最大编号加一，删除录音后也不会重用在用的 LeNote{n}.wav
                this.m_soundindex = 0;
                // Example: controls with m_recordid 0 and 3 give 4. If LeNote4.wav already exists,
                // the loop below moves on to 5.
                foreach (var item in this.RecordTc.Children)
                {
                    var tc = item as SoundTc;
                    if (tc != null && tc.m_recordid >= this.m_soundindex)
                        this.m_soundindex = tc.m_recordid + 1;
                }
                // 已有文件的编号也跳过（没有录音控件的 wav 不被覆盖）
                var pagepath = LeNoteApi.BookClass.GetPagePath(notebookid, pageid);
                while (File.Exists(System.IO.Path.Combine(pagepath, string.Format("LeNote{0}.wav", this.m_soundindex))))
                    this.m_soundindex++;

                //新建SoundTc
                var sd = new SoundTc(this.m_soundindex, this, soundtempindex,_recorder, pageid);
                // The flag is set before NewRecord, so pen handlers treat the page as recording
                // from here on.
                LeNoteApi.RecordTurnPageFlag.IsRecordingFlag = true;

                CurrentRecordSound = sd;
                if (bkmode == 4)
                {
                    sd.recordCreateTime.Foreground = Brushes.White;
                }

                // Creates the control in RecordTc for this page's folder, sized to the page.
                sd.NewRecord(pagepath, this.RecordTc, notebookid, pageid, this.Width, this.Height);//录音关键

                this._vm.PageWindow.SetVoiceStatus();

                // The flag allows the first stroke of the new recording to create a mark at once.
                // Emptying ClassroomMarkList means the marks collected from now on belong to this
                // recording.
                _createClassroomMarkFlag = true;
                this.AllSoundList.Add(sd);
                ClassroomMarkList.Clear();
            }
        }

        public bool HaveRecordPlaying()
        {
            // Stops the general player's sound only if the player is visible and has a source; the
            // result is always true.
            if (GeneralSounder != null && GeneralSounder.GeneralOriginSoundTc != null && GeneralSounder.Visibility == Visibility.Visible)
            {
                GeneralSounder.Visibility = Visibility.Hidden;
                GeneralSounder.GeneralOriginSoundTc.stopingtext.Visibility = Visibility.Hidden;
                GeneralSounder.GeneralOriginSoundTc.StopClassroomMarkFlag = true;
                GeneralSounder.GeneralOriginSoundTc.recordstop_Click(this, null);
            }
            return true;
        }

        /// <summary>
        /// 加载一条录音或课堂标记
        /// </summary>
        /// <param name="pagerecordinfo"></param>
        /// <param name="conutid"></param>
        /// <param name="bkmode"></param>
        /// <param name="pageid"></param>
        /// <param name="showClassroomMark"></param>
        public void LoadRecord(LeNoteApi.BookClass.PageRecInfo pagerecordinfo, int conutid, int bkmode, long pageid,bool showClassroomMark = false)
        {
            this.Dispatcher.Invoke(() =>
            {
                // A record whose file is missing is skipped completely, for marks and recordings
                // alike.
                if (System.IO.File.Exists(pagerecordinfo.RecPath))
                {
                    // Loaded marks are shown only if their stored IsMove is true, and they are
                    // collected for grouping rather than added to RecordTc.
                    if (pagerecordinfo.RecIndex >= 100) // 课堂标记
                    {
                        this.CurrentClassroomMarkIndex++;
                        var classroommark = new ClassroomMark(this, this.CurrentClassroomMarkIndex, 0, pagerecordinfo.RecPath, pagerecordinfo.RecLenth);
                        classroommark.SetLoadRecordTcInfo(pagerecordinfo, this.ClassroomMarkTc, 0d, 0d);
                        classroommark.Visibility = pagerecordinfo.IsMove ? Visibility.Visible : Visibility.Hidden;
                        this.ClassroomMarkList.Add(classroommark);
                        return;
                    }
                    // Load resets m_soundindex to 1, so the first loaded recording gets 2; conutid
                    // is the record's 1-based position from Load.
                    this.m_soundindex = this.m_soundindex + 1;
                    var sd = new SoundTc(this.m_soundindex, this, conutid, _recorder, pageid);
                    if (bkmode == 4)
                    {
                        sd.recordCreateTime.Foreground = Brushes.White;
                    }

                    Trace.WriteLine($"1 lad之前当前RecordTc个数{this.RecordTc.Children.Count}。当前录音ID{pagerecordinfo.RecId}");
                    Trace.WriteLine($"1 AllSoundList{this.AllSoundList.Count}");
                    sd.LoadNewRecord(this.RecordTc, pagerecordinfo, this.Width, this.Height);
                    this.AllSoundList.Add(sd);

                    Trace.WriteLine($"2 lad之前当前RecordTc个数{this.RecordTc.Children.Count}。当前录音ID{pagerecordinfo.RecId}");
                    Trace.WriteLine($"2 AllSoundList{this.AllSoundList.Count}");

                }
            });
        }

        public void LoadPic(LeNoteApi.BookClass.PageImgInfo pageimageinfo, long noteid, long pageid)
        {
            // The index is incremented before the control is made, so each picture gets a new
            // number.
            ++this.m_picindex;

            PENAPIFUN.MyTC tc = null;
            this.Dispatcher.Invoke(() =>
            {
                // The control is created on the UI thread, then NewLoadTC reads the image on the
                // calling thread. A second NewLoadTC overload attaches it to Tc back on the UI
                // thread.
                tc = new PENAPIFUN.MyTC(this.m_picindex);
            });

            BitmapSource img;
            img = tc.NewLoadTC(pageimageinfo.ImgPath, 3, pageimageinfo.ImgId, pageimageinfo, noteid, pageid);//图片
            // A picture whose image cannot be read is never added to the page.
            if (img != null)
            {
                this.Dispatcher.Invoke(() =>
                {
                    tc.NewLoadTC(this.Tc, null, null, null, null, pageimageinfo, this.Width, this.Height, img);
                });
            }
        }

        /// <summary>
        /// 从 x.isf 文件中读取写字笔记
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="path"></param>
        public void LoadStrokes(KTPenEngine.KTInkCanvas canvas, string path)
        {
            // 加载笔记墨迹
            if (canvas != null)
            {
                List<Stroke> ls = null;

                // With no file the canvas is left as it is. With a file that cannot be read, the
                // canvas is still cleared and stays empty.
                if (File.Exists(path))
                {
                    try
                    {
                        using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                        {
                            // StrokeCollection reads the ink serialized format from the stream.
                            StrokeCollection strokes = new StrokeCollection(stream);
                            stream.Close();
                            ls = strokes.ToList();
                        }
                    }
                    catch (Exception)
                    {

                    }

                    canvas.Strokes.Clear();
                    if (ls != null && ls.Count > 0)
                    {
                        canvas.Strokes.AddRange(ls);
                        ls.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// 保存笔记
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="path"></param>
        public void SaveStrokes(KTPenEngine.KTInkCanvas canvas, string path)
        {
            // 保存墨迹
            if (canvas != null)
            {
                // 确保画布内容真的进行了绘制
                if (!canvas.IsInkChanged)
                    return;

                // The page folder is created if needed, because a new page may have no folder yet.
                string savepath = System.IO.Path.GetDirectoryName(path);
                if (!Directory.Exists(savepath))
                {
                    Directory.CreateDirectory(savepath);
                }

                canvas.IsInkChanged = false;// 避免同样的墨迹又写了一遍；取快照前清除，快照后新写的墨迹仍算未保存
                // The stroke list is copied on the calling thread, so the worker writes that
                // snapshot while the canvas stays free for new ink.
                var ls = canvas.Strokes.ToList();
                // The write runs on a new STA thread and this method returns before it finishes.
                // FileShare.None with WriteThrough means a second write to the same file fails and
                // falls into the catch.
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        if (ls != null)
                        {
                            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 8192, FileOptions.WriteThrough))
                            {
                                StrokeCollection strokes = new StrokeCollection(ls);
                                strokes.Save(stream);
                                stream.Close();
                                ls.Clear();
                            }
                        }
                    }
                    catch
                    {
                        canvas.IsInkChanged = true;// 写入失败，下次保存再写
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }
        
        /// <summary>
        /// 页面加载时设置笔压和图片层
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // PenType 1 ignores pressure and 2 uses it; other values leave the current setting.
            if (_vm.PenType == 1)
            {
                this.ktink.DefaultDrawingAttributes.IgnorePressure = true;
            }
            else if (_vm.PenType == 2)
            {
                this.ktink.DefaultDrawingAttributes.IgnorePressure = false;
            }
            // The picture layer starts at ZIndex 0; taps raise it to 3 when a picture is
            // activated.
            Panel.SetZIndex(Tc, 0);
        }
        private void ktink_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
           
        }
        private void mygrid_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // A new gesture counts as a tap until ManipulationDelta reports movement. Only the
            // first manipulator's position is kept as the start point.
            _ismouttouch = true;
            foreach (IManipulator item in e.Manipulators)
            {
                if (!this._fristpoint.HasValue)
                {
                    // 获取触摸起始点，相对于本页
                    this._fristpoint = new System.Windows.Point?(item.GetPosition((IInputElement)this));
                }
            }
        }

        private void mygrid_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // 只要移动了，都进行该设置
            this._ismouttouch = false;

        }


        private void mygrid_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            System.Windows.Point? fristpoint = this._fristpoint;
            // Only a gesture that never moved counts as a tap. Every picture is deactivated and
            // its rect refreshed, and those containing the start point are collected, walking from
            // the last child down.
            if (fristpoint.HasValue && this._ismouttouch)
            {
                List<PENAPIFUN.MyTC> myTCs = new List<PENAPIFUN.MyTC>();
                bool flag = false;
                for (int i = this.Tc.Children.Count - 1; i >= 0; i--)
                {
                    if (this.Tc.Children[i] is PENAPIFUN.MyTC myTC)
                    {
                        // 先取消激活
                        myTC.UnActive(0);
                        System.Windows.Controls.Panel.GetZIndex(myTC);
                        myTC.GetImageRect();
                        if (myTC.ContainsPoint(fristpoint.Value))
                        {
                            myTCs.Add(myTC);
                        }
                    }
                }
                if (myTCs.Count > 0)
                {
                    // The highest ZIndex wins. On a tie the first one collected stays, which is
                    // the later child because the loop runs backwards. Example: ZIndex 1 at child
                    // 0 and ZIndex 1 at child 2 selects child 2.
                    PENAPIFUN.MyTC myTC2 = myTCs[0];
                    for (int j = 0; j < myTCs.Count; j++)
                    {
                        if (System.Windows.Controls.Panel.GetZIndex(myTCs[j]) > System.Windows.Controls.Panel.GetZIndex(myTC2))
                        {
                            myTC2 = myTCs[j];
                        }
                    }
                    myTC2.ActiveTC();
                    // With a picture active the layer is raised to ZIndex 3; otherwise, and for
                    // any non-tap, it goes back to 0 with every picture inactive.
                    Panel.SetZIndex(this.Tc, 3);
                    flag = true;
                }
                if (!flag)
                {
                    Panel.SetZIndex(this.Tc, 0);
                    foreach (var item in this.Tc.Children)
                    {
                        var tc = item as PENAPIFUN.MyTC;
                        if (tc != null)
                        {
                            tc.UnActive(0);
                        }
                    }
                }
            }
            else
            {
                Panel.SetZIndex(this.Tc, 0);
                foreach (var item in this.Tc.Children)
                {
                    var tc = item as PENAPIFUN.MyTC;
                    if (tc != null)
                    {
                        tc.UnActive(0);
                    }
                }
            }

            // Resetting both fields lets the next gesture start fresh.
            this._fristpoint = null;
            this._ismouttouch = false;
        }

        private void mygrid_TouchDown(object sender, TouchEventArgs e)
        {
            this._ismouttouch = true;

            TouchPoint point = e.GetTouchPoint(this);
            // A start point left by ManipulationStarting is kept.
            if (!_fristpoint.HasValue)
                this._fristpoint = new Point?(point.Position);
        }

        private void mygrid_TouchMove(object sender, TouchEventArgs e)
        {
            if (this._ismouttouch && this._fristpoint.HasValue)
            {
                Point position = e.GetTouchPoint(this).Position;
                
                // A move stays a tap within ActiveTouch on both axes. Example with a tolerance of
                // 20: from (100,100), a move to (110,115) is still a tap, but (125,100) is not.
                // Once cleared, the flag stays false because of the guard above.
                if (Math.Abs(this._fristpoint.Value.X - position.X) < ActiveTouch &&
                    Math.Abs(this._fristpoint.Value.Y - position.Y) < ActiveTouch)
                {
                    this._ismouttouch = true;
                    return;
                }
                this._ismouttouch = false;
            }
        }

        private void mygrid_TouchUp(object sender, TouchEventArgs e)
        {
            // Same selection as ManipulationCompleted, except pictures are deactivated only when
            // none contains the point.
            if (this._fristpoint.HasValue && this._ismouttouch)
            {
                List<PENAPIFUN.MyTC> myTCs = new List<PENAPIFUN.MyTC>();
                bool flag = false;
                for (int i = this.Tc.Children.Count - 1; i >= 0; i--)
                {
                    PENAPIFUN.MyTC myTC = this.Tc.Children[i] as PENAPIFUN.MyTC;
                    if (myTC != null)
                    {
                        Panel.GetZIndex(myTC);
                        myTC.GetImageRect();
                        if (myTC.ContainsPoint(this._fristpoint.Value))
                        {
                            myTCs.Add(myTC);
                        }
                    }
                }
                if (myTCs.Count > 0)
                {
                    PENAPIFUN.MyTC myTC3 = myTCs[0];
                    for (int j = 0; j < myTCs.Count; j++)
                    {
                        if (Panel.GetZIndex(myTCs[j]) > Panel.GetZIndex(myTC3))
                        {
                            myTC3 = myTCs[j];
                        }
                    }
                    myTC3.ActiveTC();
                    Panel.SetZIndex(this.Tc, 3);
                    flag = true;
                }
                if (!flag)
                {
                    Panel.SetZIndex(this.Tc, 0);
                    foreach (var item in this.Tc.Children)
                    {
                        var tc = item as PENAPIFUN.MyTC;
                        if (tc != null)
                        {
                            tc.UnActive(0);
                        }
                    }
                }
            }
            else
            {
                Panel.SetZIndex(this.Tc, 0);
                foreach (var item in this.Tc.Children)
                {
                    var tc = item as PENAPIFUN.MyTC;
                    if (tc != null)
                    {
                        tc.UnActive(0);
                    }
                }
            }
            this._fristpoint = null;
            this._ismouttouch = false;
        }

        private void vce_MouseDown(object sender, MouseButtonEventArgs e)
        {

            _isvcedown = true;
        }

        private void vce_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void vce_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
        }

        #region 课堂标记拖动方法
        /// <summary>
        /// 根据屏幕朝向调整录音控件、播放器和课堂标记的旋转角度与位置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Display rotation 0 to 3 maps to 0, 270, 180 and 90 degrees for the player and the
            // recording layer, and each mark copies that angle. Other values leave the angles as
            // they were.
            int AuotMod = 0;
            AuotMod = TelveRia.Helpers.SNoteAPI.GetDisplayAutoRotation();

            if (AuotMod == 0)
            {
                this.GeneralSoundPlayerTcAngle.Angle = this.RecordTcAngle.Angle = 0d;
            }
            else if (AuotMod == 1)
            {
                this.GeneralSoundPlayerTcAngle.Angle = this.RecordTcAngle.Angle = 270d;
            }
            else if (AuotMod == 2)
            {
                this.GeneralSoundPlayerTcAngle.Angle = this.RecordTcAngle.Angle = 180d;
            }
            else if (AuotMod == 3)
            {
                this.GeneralSoundPlayerTcAngle.Angle = this.RecordTcAngle.Angle = 90d;
            }
            foreach (var item in this.ClassroomMarkTc.Children)
            {
                var soundMark = item as ClassroomMark;
                if (soundMark != null)
                {
                    soundMark.ClassroomMarkAngle.Angle = this.RecordTcAngle.Angle;
                }
            }

            //按页朝向调整录音控件位置
            foreach (var item in this.RecordTc.Children)
            {
                var tc = item as SoundTc;
                if (tc != null)
                {
                    // Moved recording controls are repositioned unless the rotation changed by
                    // exactly 2. Example: 0 to 2 is skipped, 1 to 0 is repositioned. On the first
                    // call M_mod is -1. Rotations outside 0 to 3 reach no branch.
                    if (tc._ismove == true && Math.Abs(AuotMod - M_mod) != 2)
                    {
                        if (AuotMod == 0)
                        {
                            tc.Reposition(AuotMod, M_mod);
                        }
                        else if (AuotMod == 1)
                        {
                            tc.Reposition(AuotMod, M_mod);
                        }
                        else if (AuotMod == 2)
                        {
                            tc.Reposition(AuotMod, M_mod);
                        }
                        else if (AuotMod == 3)
                        {
                            tc.Reposition(AuotMod, M_mod);
                        }
                    }
                    // Controls that were never moved get NotChanged with the new and the previous
                    // rotation.
                    if (tc._ismove == false)
                    {
                        if (AuotMod == 0)
                        {
                            tc.NotChanged(AuotMod, M_mod);
                        }
                        else if (AuotMod == 1)
                        {
                            tc.NotChanged(AuotMod, M_mod);
                        }
                        else if (AuotMod == 2)
                        {
                            tc.NotChanged(AuotMod, M_mod);
                        }
                        else if (AuotMod == 3)
                        {
                            tc.NotChanged(AuotMod, M_mod);
                        }
                    }
                }
            }
            // The current rotation is stored for comparison on the next size change.
            if (AuotMod != M_mod)
            {
                M_mod = AuotMod;
            }
        }
        #endregion

        private void Ktink_OnStylusUp(object sender, StylusEventArgs e)
        {
            if (_vm.PenType == 1)
            {
                ktink.DefaultDrawingAttributes.IgnorePressure = true;
            }
            else if (_vm.PenType == 2)
            {
                ktink.DefaultDrawingAttributes.IgnorePressure = false;
            }

            // 弹窗打开时误画的小笔画需要擦除
            if (popupOpenflag)
            {
                // A stroke made while the pen popup was open is removed if its bounds fit within
                // InkSize + 4 on both sides. Example: ink size 3 allows up to 7 by 7. For one
                // stroke last stays 0, which is also a - 1.
                var a = ktink.Strokes.Count;
                StrokeCollection stroke = ktink.Strokes;
                if (a == 0)
                    return;
                int last = 0;
                if (a > 1)
                    last = a - 1;

                double height = _vm.InkSize + 4; //笔刷像素+4
                double width = _vm.InkSize + 4; //笔刷像素+4
                var rect = stroke[last].GetBounds();//每次抬笔检测最后一个笔画像素
                if (rect.Height > height || rect.Width > width)//如果笔画的长宽，大于笔刷像素，则不删除此笔画
                    return;
                ktink.Strokes.Remove(ktink.Strokes[last]);//移除笔画
            }

            #region 屏蔽页面碎笔批量时创建课堂标记
            try
            {
                // While recording, lifting the pen restarts the five-second cooldown. The timer is
                // created on first use with CreateMarkTick as its handler.
                if (LeNoteApi.RecordTurnPageFlag.IsRecordingFlag)
                {
                    if (_createMarkTimer != null)
                        _createMarkTimer.Start();
                    else
                    {
                        _createMarkTimer = new DispatcherTimer();
                        _createMarkTimer.Interval = TimeSpan.FromSeconds(5);
                        _createMarkTimer.Tick += CreateMarkTick;
                        _createMarkTimer.Start();
                    }
                    // Stopping the pen-down timer keeps a lifted pen from later setting
                    // _penMoveTimer; errors here are swallowed by the catch.
                    _writeDownTimer.Stop();
                }
            }
            catch (Exception)
            { }
            #endregion

        }

        /// <summary>
        /// 在保存笔记页面之前，保存录音的课堂标记，以完成 一条录音文件多个课堂标记的功能
        /// </summary>
        public void SaveRecordClassroomMark()
        {
            // Nothing is done without a current recording, or when its path already has an entry,
            // for example one built by Load.
            if (CurrentRecordSound == null || SoundClassroomMarksDictionary.ContainsKey(CurrentRecordSound.m_RecordPath))
                return;

            if (ClassroomMarkList.Count > 0)
            {
                ClassroomMark cm = ClassroomMarkList[ClassroomMarkList.Count - 1];
                // The last mark is given the recording's current length as its start time if it
                // has none yet.
                if (string.IsNullOrEmpty(cm.ClassroomRecordBeginLength))
                    cm.ClassroomRecordBeginLength = CurrentRecordSound.TimeTextLength.ToString();
                // The list is copied, so clearing ClassroomMarkList below does not empty the
                // stored entry.
                SoundClassroomMarksDictionary[CurrentRecordSound.m_RecordPath] = new List<ClassroomMark>(ClassroomMarkList);
            }

            ClassroomMarkList.Clear();
            // Clearing the current recording makes a second call a no-op until NewRecordTc sets a
            // new one.
            CurrentRecordSound = null;
        }

        private void mygrid_StylusDown(object sender, StylusDownEventArgs e)
        {
            this.ktink.Focusable = true;

            // The device type name tells pen from finger. With a pen, the editing mode follows the
            // selected tool.
            if ((_vm.Selection == Selection.Pen && e.StylusDevice.TabletDevice.Type.ToString() == "Stylus")) // 写字
            {
                ktink.EditingMode = System.Windows.Controls.InkCanvasEditingMode.Ink;
            }
            else if ((_vm.Selection == Selection.Erase && e.StylusDevice.TabletDevice.Type.ToString() == "Stylus")) // 擦除
            {
                ktink.EditingMode = System.Windows.Controls.InkCanvasEditingMode.EraseByPoint;
            }
            if (_vm.PenType == 1)
            {
                ktink.DefaultDrawingAttributes.IgnorePressure = true;
            }
            else if (_vm.PenType == 2)
            {
                ktink.DefaultDrawingAttributes.IgnorePressure = false;
            }

            // 记录笔设置弹窗是否打开
            if (_vm._penPopup != null && _vm._penPopup.Visibility == Visibility.Visible)
            {
                popupOpenflag = true;
              }
            else
            {
                popupOpenflag = false;
            }

            // A finger turns inking off and stops here, so touches never draw or start mark
            // timers.
            if (e.StylusDevice.TabletDevice.Type.ToString() == "Touch")
            {
                ktink.EditingMode = System.Windows.Controls.InkCanvasEditingMode.None;
                return;
            }

            // Erasing never starts mark timing.
            if (ktink.EditingMode == InkCanvasEditingMode.EraseByPoint)
                return;

            #region 屏蔽页面碎笔批量时创建课堂标记
            // While recording, pen down cancels the cooldown and starts the 50 ms pen-down timer.
            // The pen position relative to the sender is kept in a static field for mark
            // placement.
            if (LeNoteApi.RecordTurnPageFlag.IsRecordingFlag)
            {
                if (_createMarkTimer != null)
                    _createMarkTimer.Stop();
                if (_writeDownTimer != null)
                {
                    _writeDownTimer.Start();
                }
                else
                {
                    _writeDownTimer = new DispatcherTimer();
                    _writeDownTimer.Interval = TimeSpan.FromSeconds(0.05);
                    _writeDownTimer.Tick += WriteDownTimerOnTick;
                    _writeDownTimer.Start();
                }
                mousePoint = Mouse.GetPosition(sender as IInputElement);
            }
            #endregion

            // Writing deactivates all pictures and lowers their layer.
            Panel.SetZIndex(this.Tc, 0);
            foreach (var item in this.Tc.Children)
            {
                var tc = item as PENAPIFUN.MyTC;
                if (tc != null)
                {
                    tc.UnActive(0);
                }
            }

        }

        private void WriteDownTimerOnTick(object sender, EventArgs eventArgs)
        {
            // Fires every 50 ms while running; each tick allows one mark check on the next stylus
            // move.
            _penMoveTimer = true;
        }

        private void CreateMarkTick(object sender, EventArgs e)
        {
            // One-shot: it re-enables mark creation and stops itself.
            _createClassroomMarkFlag = true;
            _createMarkTimer.Stop();
        }

        /// <summary>
        /// 处理写字
        /// </summary>
        private void ktink_LostStylusCapture(object sender, StylusEventArgs e)
        {
            // After a stroke, the editing mode is set again from the selected tool, which also
            // undoes the None set for a finger. If neither pen nor eraser is selected, Ink drops
            // to None and stays there.
            if (ktink.EditingMode == System.Windows.Controls.InkCanvasEditingMode.Ink)
            {
                ktink.EditingMode = System.Windows.Controls.InkCanvasEditingMode.None;
            }
            if (_vm.Selection == Selection.Pen)
            {
                ktink.EditingMode = System.Windows.Controls.InkCanvasEditingMode.Ink;
            }
            else if (_vm.Selection == Selection.Erase)
            {
                ktink.EditingMode = System.Windows.Controls.InkCanvasEditingMode.EraseByPoint;
            }
        }

        private void Ktink_OnStylusMove(object sender, StylusEventArgs e)
        {
            #region 课堂标记创建碎笔数据量过高问题
            // A mark is created only when the pen-down timer has fired, a recording is running,
            // creation is enabled and a recording exists. The flag is reset only after five
            // seconds with the pen up, so each writing burst after such a pause gets one mark at
            // its first move.
            if (_penMoveTimer)
            {
                _penMoveTimer = false;
                int pag;
                if (LeNoteApi.RecordTurnPageFlag.IsRecordingFlag && _createClassroomMarkFlag && AllSoundList.Count > 0)
                {
                    var sound = AllSoundList[AllSoundList.Count - 1];
                    if (sound == null)
                        return;
                    _createClassroomMarkFlag = false;
                    _classroomMarkCount = ClassroomMarkList.Count + 1;
                    Point pen = mousePoint;
                    pag = AllSoundList.Count;
                    // The mark belongs to the newest recording: its number follows the marks
                    // collected so far, and its start time is that recording's current length.
                    _classroomMark = new ClassroomMark(this, _classroomMarkCount, pag, AllSoundList[pag-1].m_RecordPath, sound.TimeTextLength.ToString());
                    _config = Config.Load(null);
                    _classroomMark.ClassroomRecordBeginLength = sound.TimeTextLength.ToString();
                    // The config is reloaded so the current ShowClassroomMark setting decides
                    // whether the new mark is visible.
                    var setting = _config.ShowClassroomMark;
                    _classroomMark.Visibility = setting ? Visibility.Visible : Visibility.Hidden;

                    ClassroomMarkList.Add(_classroomMark);
                    double x = 0, y = 0;
                    var centerWidth = this._classroomCenterWidth;
                    var classroomWidth = this._classroomWidth;
                    // A negative value means the pen is within half a mark width of the left or
                    // top edge. Example for rotation 0 with widths 48 and 96: pen (30, 200) gives
                    // x = 30 - 48 + 18 = 0 and y = 152; pen (300, 200) gives x = 156. Each
                    // rotation shifts by its own offsets, and rotations outside 0 to 3 leave x and
                    // y at 0.
                    double point_X = pen.X - centerWidth;
                    double point_Y = pen.Y - centerWidth;

                    //按屏幕朝向调节
                    var or = TelveRia.Helpers.SNoteAPI.GetDisplayAutoRotation();
                    if (or == 0)
                    {
                        x = point_X < 0 ? pen.X - centerWidth - point_X : pen.X - classroomWidth - centerWidth;
                        y = point_Y < 0 ? pen.Y - centerWidth - point_Y : pen.Y - centerWidth;
                    }
                    else if (or == 1)
                    {
                        x = point_X < 0 ? pen.X - centerWidth - point_X : pen.X - classroomWidth + centerWidth;
                        y = point_Y < 0 ? pen.Y - centerWidth - point_Y : pen.Y + centerWidth;
                    }
                    else if (or == 2)
                    {
                        x = point_X < 0 ? pen.X - centerWidth - point_X : pen.X + classroomWidth - centerWidth;
                        y = point_Y < 0 ? pen.Y - centerWidth - point_Y : pen.Y - centerWidth;
                    }
                    else if (or == 3)
                    {
                        x = point_X < 0 ? pen.X - centerWidth - point_X : pen.X - classroomWidth + centerWidth;
                        y = point_Y < 0 ? pen.Y - centerWidth - point_Y : pen.Y - centerWidth - classroomWidth;
                    }

                    point_X = x;
                    point_Y = y;
                    _classroomMark.SetMarkPosition(ClassroomMarkTc, point_X, point_Y);

                    // The pen-down timer stops here and restarts on the next pen down.
                    this._writeDownTimer.Stop();
                }
            }
            #endregion

        }
    }
}
