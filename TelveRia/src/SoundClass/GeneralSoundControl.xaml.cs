/*
 * Provides a draggable playback bar for one recording on a notebook page. The bar has play, pause
 * and close buttons, a position slider, and tick marks on the slider at the times of the page's
 * classroom marks. Playback itself goes through the linked SoundTc rather than the control's own
 * MediaPlayer. When it loads, the bar is centred at the bottom of its parent, and
 * LoadAllClassroomMarks then redraws the ticks on load and on every resize. Releasing the slider
 * seeks the recording and activates the nearest earlier mark. Mouse or touch drags move the bar by
 * rewriting GeneralRecord's margin, and this is blocked while _isplaysound is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using TelveRia.NotePage;
using KTPenEngine.Extension;
using KTControls;
using Microsoft.Win32;
using Path = System.IO.Path;

namespace TelveRia.SoundClass
{
    /// <summary>
    /// GeneralSoundControl.xaml 的交互逻辑
    /// </summary>
    public partial class GeneralSoundControl
    {
        /// <summary>
        /// 是否移动
        /// </summary>
        public bool Ismove=false;
        /// <summary>
        /// 自身所属的NoteBookPage
        /// </summary>
        public NoteBookPage GeneralSoundBookPage;
        /// <summary>
        /// 录音音频关联的录音类库
        /// </summary>
        public SoundTc GeneralOriginSoundTc;
        /// <summary>
        /// 是否保存
        /// </summary>
        public bool SoundSave = false;
        /// <summary>
        /// 录音存储路径
        /// </summary>
        public string RecordPath;
        /// <summary>
        /// 关联的录音类库的ID
        /// </summary>
        public int ParentSoundId;

        /// <summary>
        /// 录音是否正在进行
        /// </summary>
        public bool Isrecording { get; set; }
        /// <summary>
        /// 音频控件
        /// </summary>
        public MediaPlayer SoundPlayer=null;
        /// <summary>
        /// While true, both drag handlers ignore moves; recordstop_Click resets it to false.
        /// </summary>
        private bool _isplaysound=false;
        /// <summary>
        /// First Border found inside the slider's visual tree; its named SliderChildGrid hosts the
        /// tick marks.
        /// </summary>
        private Border _sliderBorder;
        private Grid _sliderChildGrid;

        /// <summary>
        /// Press point and bar centre, in the parent's coordinates, captured when a drag starts.
        /// </summary>
        private Point _mouseDownPoint;
        private Point _mouseDownCent;
        /// <summary>
        /// Separate flags for mouse and touch drags, so one input kind cannot start a drag while
        /// the other is active.
        /// </summary>
        private bool _m_mousedown;
        private bool _m_touchdown;
        /// <summary>
        /// Bar margin at the moment of the press; each move sets the margin to this value plus the
        /// pointer's displacement, not to an accumulated sum.
        /// </summary>
        private double _m_marleft;
        private double _m_martop;
        private bool _isbuttom;
        /// <summary>
        /// 刷新层级
        /// </summary>
        private static int _zIndexCount;
        /// <summary>
        /// Marks belonging to this recording, rebuilt by LoadAllClassroomMarks; the seek handler
        /// reads it and returns early while it is still null.
        /// </summary>
        private List<ClassroomMark> _classRoomMarks;
        private readonly Border _type = new Border();
        /// <summary>
        /// Set by the button touch handlers so the bar's own touch-down handler skips starting a
        /// drag for that touch.
        /// </summary>
        private bool _touchPlayBtn;
        private double _width;
        private double _height;
        /// <summary>
        /// Gap in pixels kept between the bar and the parent's bottom edge when the bar is first
        /// placed.
        /// </summary>
        private double _dmmar=24;
        private List<Visual> _borderListVisual;
        private readonly List<string> _classRoomMarkLenList=new List<string>();/*锚点时间数组*/
        /// <summary>
        /// 初始化对象
        /// </summary>
        /// <param name="noteBookPage"></param>
        public GeneralSoundControl(NoteBookPage noteBookPage)
        {
            InitializeComponent();
            SoundPlayer = new MediaPlayer();
            GeneralSoundBookPage = noteBookPage;
        }
        /// <summary>
        /// 加载锚点的位置
        /// </summary>
        public void LoadAllClassroomMarks()
        {
             
            // _borderListVisual is filled in GeneralRecord_OnLoaded, so calls made before loading
            // find no border and draw nothing.
            if (_borderListVisual!=null&&_borderListVisual.Count>0)
            {
                _sliderBorder = _borderListVisual[0] as Border;
            }
            if (_sliderBorder!=null)
            {
                _sliderChildGrid = _sliderBorder.FindName("SliderChildGrid") as Grid;
                if (_sliderChildGrid==null)
                {
                    return;
                }
                // Old ticks are cleared first so that repeated calls from SizeChanged do not stack
                // duplicates.
                _sliderChildGrid.Children.Clear();
                if (GeneralOriginSoundTc==null||!GeneralSoundBookPage.SoundClassroomMarksDictionary.ContainsKey(GeneralOriginSoundTc.m_RecordPath))
                {
                    // Returns before _classRoomMarks is rebuilt, so that field keeps whatever list
                    // it held before.
                    return;
                }
                _classRoomMarks = new List<ClassroomMark>(); 
                // Marks are matched to this recording by comparing their SoundTcPath with the
                // recording's file path.
                foreach (var source in GeneralSoundBookPage.ClassroomMarkTc.Children)
                {
                    ClassroomMark mark = source as ClassroomMark;
                    if (mark != null && mark.SoundTcPath == GeneralOriginSoundTc.m_RecordPath)
                    {
                        _classRoomMarks.Add(mark);/*从 NoteBookPage.Child 里面取出 m_RecordPath*/
                    }
                }
                // Pixels per slider unit across the usable track width. Example: a 507 px grid
                // with Maximum 100 gives 5 px per unit.
                double maximum = (SliderParentGrid.ActualWidth-7) / GeneralPlaySoundSlider.Maximum;

                if (_classRoomMarks.Count > 0)
                {
                    foreach (ClassroomMark classRoomMark in _classRoomMarks)
                    {
                        string value = classRoomMark.ClassroomRecordBeginLength;
                        RectangleUserControl tickControl = new RectangleUserControl();
                        double xwidth = maximum * (Convert.ToDouble(value));
                        tickControl.SetPosition(_sliderChildGrid, xwidth);
                    }
                }
            }
        }
        /// <summary>
        /// 暂停选中的音频
        /// </summary>
        private void RecordPlayingBtn_OnClick(object sender, RoutedEventArgs e)
        {
            generalRecordPlayingBtn.Visibility = Visibility.Collapsed; /* 当前音频暂停按钮不再显示 */
            generalRecordPlay.Visibility = Visibility.Visible;/* 相对应的音频的播放按钮显示 */
            // Pausing goes through the page's GeneralSounder and its SoundTc, not through this
            // control's GeneralOriginSoundTc field.
            GeneralSoundBookPage.GeneralSounder.GeneralOriginSoundTc.StopPlayingSound();/* 停止播放音频 */

        }
        /// <summary>
        ///  播放选中的音频
        /// </summary>
        private void Recordplay_OnClick(object sender, RoutedEventArgs e)
        {
            generalRecordPlayingBtn.Visibility = Visibility.Visible;/* 当前录音的暂停按钮显示 */
            generalRecordPlay.Visibility = Visibility.Collapsed;/* 当前录音的播放按钮不显示 */
            Console.WriteLine(@"Record Path:"+GeneralOriginSoundTc.m_RecordPath);
            // The button swap happens before playback starts, so the pause button shows even if
            // the call fails.
            GeneralOriginSoundTc.PlayStopingSound();/* 播放音频 */
           
        }

        /// <summary>
        ///  当前音频关闭
        /// </summary>
        public void Recordclose_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The touch close handler passes null args, so e is checked before it is marked
            // handled.
            if (e != null) e.Handled = true;/*  鼠标触发者 */

            if (GeneralOriginSoundTc != null)
            {
                // Releases any mouse or touch capture so that a drag in progress stops routing
                // input to the hidden bar.
                GeneralRecord.ReleaseMouseCapture();
                GeneralRecord.ReleaseAllTouchCaptures();
                // Hidden rather than Collapsed, so the control keeps its place in layout.
                Visibility = Visibility.Hidden;
                // The flag is set before stopping the SoundTc, so that SoundTc's stop code can see
                // the close request.
                GeneralOriginSoundTc.StopClassroomMarkFlag = true;
                GeneralOriginSoundTc.recordstop_Click(null, null);
                // The bar starts over the page number at the bottom centre, so the number is shown
                // again once the bar is hidden.
                GeneralSoundBookPage.PageModel.Book.ShowPageNumber();
            }

          
        }
        /// <summary>
        ///  播放音频播放结束
        /// </summary>
        private void MediaPlaySoundEnd(object sender, EventArgs e)
        {
            // Detaches itself so that one subscription produces at most one stop.
            SoundPlayer.MediaEnded -= MediaPlaySoundEnd;
            recordstop_Click(null, null);

        }

        /// <summary>
        /// 退出播放技术计时
        /// </summary>
        private void StopPlaySoundTimer()
        {
            // Rewinds the slider and shows a zero time as "00:00:00".
            GeneralPlaySoundSlider.Value = 0;
            GeneralRecordTime.Text = GetAllTime(0);
        }

        /// <summary>
        ///  得到音频总时间的字符串 
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public string GetAllTime(int time)
        {
            string h, m, s;
            int allsecond = time;
            int minute = 0;
            int hour = 0;
            hour = time / 3600;
            minute = (time - hour * 3600) / 60;
            allsecond = time - hour * 3600 - minute * 60;
            if (allsecond < 10)
            {
                // 0 + string is string concatenation, so this prepends "0" to a single digit.
                s = 0 + allsecond.ToString();
            }
            else
            {
                s = allsecond.ToString();
            }
            if (minute < 10)
            {
                m = 0 + minute.ToString();
            }
            else
            {
                m = minute.ToString();
            }
            if (hour < 10)
            {
                h = 0 + hour.ToString();
            }
            else
            {
                h = hour.ToString();
            }
            return h + ":" + m + ":" + s;
        }
        /// <summary>
        ///  音频播放控制结束播放
        /// </summary>
        public void recordstop_Click(object sender, RoutedEventArgs e)
        {
            // Clearing _isplaysound lets the bar be dragged again.
            _isplaysound = false;
            GeneralRecordClose.Visibility = Visibility.Hidden;
            generalRecordPlay.Visibility = Visibility.Visible;
            generalRecordPlayingBtn.Visibility = Visibility.Collapsed;
            // Stops the player owned by the SoundTc; the control's own SoundPlayer is left as it
            // is.
            if (GeneralOriginSoundTc.SoundPlayer != null)
            {
                GeneralOriginSoundTc.SoundPlayer.Stop();
            }
            StopPlaySoundTimer();
        }

        /// <summary>
        /// Seeks the recording to the released slider position, then makes the matching classroom
        /// mark the active one.
        /// </summary>
        private void GeneralPlaySoundSlider_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            GeneralOriginSoundTc.PlayingSoundLen = (int) GeneralPlaySoundSlider.Value;
            if (GeneralOriginSoundTc.SoundPlayer == null )
            {
                // Creates and opens a player on first use if the SoundTc has none yet, so seeking
                // works before anything has played.
                GeneralOriginSoundTc.SoundPlayer = new MediaPlayer();
                GeneralOriginSoundTc.SoundPlayer.Open(new Uri(GeneralOriginSoundTc.m_RecordPath));
            }
            // The slider value is in seconds, and TimeSpan ticks are 100 ns each. Example: 12.5
            // becomes 125,000,000 ticks.
            GeneralOriginSoundTc.SoundPlayer.Position = new TimeSpan((Int64) (GeneralPlaySoundSlider.Value * 10000000));
            GeneralOriginSoundTc.playsoundslidertext.Text = GeneralOriginSoundTc.GetAllTime((int) GeneralPlaySoundSlider.Value);
            GeneralRecordTime.Text = GeneralOriginSoundTc.GetAllTime((int) GeneralPlaySoundSlider.Value);

            if (_classRoomMarks == null) return;//本音频没有锚点
            ClassroomMark playmark = null;
            // This list gathers the first mark seen for each start time. Later marks with the same
            // start time are removed from the page, but they stay in _classRoomMarks.
            List<ClassroomMark> deletelist=new List<ClassroomMark>();
            foreach (ClassroomMark mark in _classRoomMarks)
            {
                if (deletelist.Exists(x => x.ClassroomRecordBeginLength == mark.ClassroomRecordBeginLength))
                {
                    if (GeneralSoundBookPage.ClassroomMarkTc.Children.Contains(mark))  /*将相同位置的数据删除*/
                    {
                        GeneralSoundBookPage.ClassroomMarkTc.Children.Remove(mark);
                    }
                }
                else
                {
                    deletelist.Add(mark);
                }
            }

            foreach (ClassroomMark mark in deletelist)
            {
                // Picks the last mark in list order whose start is at or before the floored
                // position. Example: marks 5, 20 and 40 in that order with the slider at 25.7
                // compare against 25, so 20 is chosen. List order is not sorted by time here.
                if (Convert.ToInt32(mark.ClassroomRecordBeginLength) <= (int)Math.Floor(GeneralPlaySoundSlider.Value))
                {
                    playmark = mark;
                }
            }
            if (GeneralSoundBookPage.ClassroomMarkPlayer != null)
            {
                // The previously active mark is reverted even when no new mark qualifies, so a
                // seek before every mark leaves none active.
                GeneralSoundBookPage.ClassroomMarkPlayer.RevertClassroomMark();
            }
            if (playmark != null)
            {
                GeneralSoundBookPage.ClassroomMarkPlayer = playmark;
                GeneralSoundBookPage.ClassroomMarkPlayer.IsPlaying = true;
                // Simulates a press on the mark with null args so that it runs its own activation
                // code.
                playmark.Marktc_OnMouseDown(null,null);
            }
        }
        #region 拖拽添加,录音
        private void GeneralRecord_OnTouchDown(object sender, TouchEventArgs e)
        {
            // Any touch on the bar sets SoundSave to true.
            SoundSave = true;
            _zIndexCount++;
            // Raises only the slider's z-order within its own panel.
            Panel.SetZIndex(GeneralPlaySoundSlider, _zIndexCount);

            GeneralRecord.Focus();
            // A touch that began on a play, pause or close button consumes the flag and returns
            // without starting a drag.
            if (_touchPlayBtn)
            {
                _touchPlayBtn = false;
                return;
            }
            _m_touchdown = true;
            var parent2 = this.Parent as FrameworkElement;
            Point position = e.GetTouchPoint(GeneralRecord).Position;
            GeneralTransform transformToAncestor = this.GeneralRecord.TransformToAncestor(parent2);
            // The press point and the bar centre are converted into the parent's coordinates, so
            // that later moves compare in the same space even though the margin changes.
            _mouseDownPoint = transformToAncestor.Transform(position);
            _mouseDownCent = transformToAncestor.Transform(new Point(GeneralRecord.ActualWidth / 2, GeneralRecord.ActualHeight / 2));
            double x = position.X;
            double actualWidth = GeneralRecord.ActualWidth;
            double y = position.Y;
            double actualHeight = GeneralRecord.ActualHeight;
            _m_marleft = GeneralRecord.Margin.Left;
            _m_martop = GeneralRecord.Margin.Top;
            Cursor = System.Windows.Input.Cursors.Hand;
            // Capturing the touch device keeps move events coming after the finger leaves the bar.
            GeneralRecord.CaptureTouch(e.TouchDevice);
            e.Handled = true;
        }

        /// <summary>
        /// Moves the bar with a touch drag by offsetting the starting margin. The bottom edge is
        /// kept inside the parent, and the left and top edges are kept at or above 0.
        /// </summary>
        private void GeneralRecord_OnTouchMove(object sender, TouchEventArgs e)
        {
            if (_m_touchdown && !_isplaysound)
            {
                Point position = e.GetTouchPoint(GeneralRecord).Position;
                // Parent is cast to Grid here, while touch-down accepts any FrameworkElement.
                var parent = this.Parent as Grid;
                GeneralTransform transformToAncestor = this.GeneralRecord.TransformToAncestor(parent);
                Point start = transformToAncestor.Transform(new Point(0.0, 0.0));
                Point p2 = transformToAncestor.Transform(new Point(GeneralRecord.ActualWidth, 0.0));
                Point p3 = transformToAncestor.Transform(new Point(0.0, GeneralRecord.ActualHeight));
                Point p4 = transformToAncestor.Transform(new Point(GeneralRecord.ActualWidth,
                                                                              GeneralRecord.ActualHeight));
                Point point3 = transformToAncestor.Transform(position);
                double num3 = (this._mouseDownCent.X - this._mouseDownPoint.X) + point3.X;
                double num4 = (this._mouseDownCent.Y - this._mouseDownPoint.Y) + point3.Y;
                num3 = (2.0 * num3) - parent.ActualWidth;
                num4 = (2.0 * num4) - parent.ActualHeight;
                if (num3 < GeneralRecord.ActualWidth - parent.ActualWidth)
                {
                    num3 = GeneralRecord.ActualWidth - parent.ActualWidth;
                }
                if (num3 > parent.ActualWidth - GeneralRecord.ActualWidth)
                {
                    num3 = parent.ActualWidth - GeneralRecord.ActualWidth;
                }
                if (num4 < GeneralRecord.ActualHeight - parent.ActualHeight)
                {
                    num4 = GeneralRecord.ActualHeight - parent.ActualHeight;
                }
                if (num4 > parent.ActualHeight - GeneralRecord.ActualHeight)
                {
                    num4 = parent.ActualHeight - GeneralRecord.ActualHeight;
                }
                // Displacement of the finger from the press point, in parent coordinates.
                double num5 = point3.X - this._mouseDownPoint.X;
                double num6 = point3.Y - this._mouseDownPoint.Y;
                // Moving more than 5 px on either axis marks the gesture as a move.
                if ((Math.Abs(num6) > 5) || (Math.Abs(num5) > 5))
                {
                    Ismove = true;
                }
            
               
                // Bottom clamp. Example: top margin 500, height 60, parent 600 and a drag down of
                // 80 give num7 = 140. Since 640 ≥ 600, num6 becomes 40 and the top lands at 540.
                double num7 = num6 + GeneralRecord.ActualHeight;
                if (this._m_martop + num7 >= parent.ActualHeight)
                {

                    num6 = (parent.ActualHeight - this._m_martop) - GeneralRecord.ActualHeight;
                }
                // Left and top edges stop at 0. The right edge has no clamp in this code.
                if ((num5 + this._m_marleft) <= 0.0)
                {
                    num5 = -this._m_marleft;
                }
                if ((num6 + this._m_martop) <= 0.0)
                {
                    num6 = -this._m_martop;
                }
                this.GeneralRecord.Margin = new Thickness((this._m_marleft + num5), (this._m_martop + num6), 0.0, 0.0);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Ends only a touch drag that this control started, and releases that device's capture.
        /// </summary>
        private void GeneralRecord_OnTouchUp(object sender, TouchEventArgs e)
        {
            if (this._m_touchdown)
            {
                this._m_touchdown = false;
                this.GeneralRecord.ReleaseTouchCapture(e.TouchDevice);
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            e.Handled = true;
        }
        private void GeneralRecord_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Ignored while a mouse or touch drag is already active, so a mouse press during a
            // touch drag cannot reset the anchors.
            if (!_m_mousedown && !_m_touchdown)
            {
                _m_mousedown = true;
                var parent = this.Parent as FrameworkElement;
                GeneralTransform transformToAncestor = this.GeneralRecord.TransformToAncestor(parent);
                _mouseDownPoint = transformToAncestor.Transform(e.GetPosition(GeneralRecord));
                _mouseDownCent = transformToAncestor.Transform(new Point(GeneralRecord.ActualWidth / 2, GeneralRecord.ActualHeight / 2));
                _m_marleft = GeneralRecord.Margin.Left;
                _m_martop = GeneralRecord.Margin.Top;
                Cursor = Cursors.Hand;
                // Mouse capture keeps moves arriving outside the bar; the mouse-up handler
                // releases it unconditionally.
                GeneralRecord.CaptureMouse();
            }
            e.Handled = true;
        }
        private void GeneralRecord_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            Cursor = Cursors.Arrow;
            GeneralRecord.ReleaseMouseCapture();
            if (_m_mousedown)
            {
                _m_mousedown = false;
                Cursor = Cursors.Arrow;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Mouse version of the touch drag. Here the bottom clamp applies only once movement
        /// exceeds 5 px on an axis, and Ismove is not set.
        /// </summary>
        private void GeneralRecord_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_m_mousedown && !_m_touchdown)
            {
                if (!_isplaysound)
                {
                    Point position = e.GetPosition(GeneralRecord);

                    var parent = this.Parent as Grid;
                    GeneralTransform transformToAncestor = this.GeneralRecord.TransformToAncestor(parent);
                    Point start = transformToAncestor.Transform(new Point(0.0, 0.0));
                    Point p2 = transformToAncestor.Transform(new Point(GeneralRecord.ActualWidth, 0.0));
                    Point p3 = transformToAncestor.Transform(new Point(0.0, GeneralRecord.ActualHeight));
                    Point p4 = transformToAncestor.Transform(new Point(GeneralRecord.ActualWidth,
                                                                              GeneralRecord.ActualHeight));
                    Point point3 = transformToAncestor.Transform(position);
                    double num3 = (this._mouseDownCent.X - this._mouseDownPoint.X) + point3.X;
                    double num4 = (this._mouseDownCent.Y - this._mouseDownPoint.Y) + point3.Y;
                    num3 = (2.0 * num3);
                    num4 = (2.0 * num4);
                    if (num3 < GeneralRecord.ActualWidth - parent.ActualWidth)
                    {
                        num3 = GeneralRecord.ActualWidth - parent.ActualWidth;
                    }
                    if (num3 > parent.ActualWidth - GeneralRecord.ActualWidth)
                    {
                        num3 = parent.ActualWidth - GeneralRecord.ActualWidth;
                    }
                    if (num4 < GeneralRecord.ActualHeight - parent.ActualHeight)
                    {
                        num4 = GeneralRecord.ActualHeight - parent.ActualHeight;
                    }
                    if (num4 > parent.ActualHeight - GeneralRecord.ActualHeight)
                    {
                        num4 = parent.ActualHeight - GeneralRecord.ActualHeight;
                    }
                    double num5 = point3.X - this._mouseDownPoint.X;
                    double num6 = point3.Y - this._mouseDownPoint.Y;
                    if ((Math.Abs(num6) > 5) || (Math.Abs(num5) > 5))
                    {
                        double num7 = num6 + GeneralRecord.ActualHeight;
                        if (_m_martop + num7 >= parent.ActualHeight)
                        {
                            num6 = (parent.ActualHeight - this._m_martop) - GeneralRecord.ActualHeight;
                        }
                    }

                    // The left and top clamps run on every move, whatever the distance.
                    if ((num5 + this._m_marleft) <= 0.0)
                    {
                        num5 = -this._m_marleft;
                    }
                    if ((num6 + this._m_martop) <= 0.0)
                    {
                        num6 = -this._m_martop;
                    }
                    this.GeneralRecord.Margin = new Thickness((this._m_marleft + num5), (this._m_martop + num6), 0.0, 0.0);
                }
            }
            e.Handled = true;
        }
        #endregion

        /// <summary>
        ///  录音控件的加载事件
        /// </summary>
        private void GeneralRecord_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The bar is placed horizontally centred and _dmmar pixels above the parent's bottom,
            // clamped at 0. Example: a 1000×700 parent and a 400×60 bar give a margin of (300,
            // 616). It uses the declared Width and Height, not the actual size.
            _width = SliderParentGrid.ActualWidth;
            // 播放条起始放在页面底部居中（页码处），之后可拖动
            var parent = this.Parent as FrameworkElement;
            if (parent != null)
                GeneralRecord.Margin = new Thickness(Math.Max(0, (parent.ActualWidth - GeneralRecord.Width) / 2), Math.Max(0, parent.ActualHeight - GeneralRecord.Height - _dmmar), 0, 0);
            // The Border list has to be collected before LoadAllClassroomMarks, which reads its
            // first entry.
            _borderListVisual = Utils.EnumVisual<Border>(GeneralPlaySoundSlider, _type);

            LoadAllClassroomMarks();
            // With screen proportion type 1, both buttons move up by 15 px.
            if (DP.ScreenProportionType==1)
            {
                generalRecordPlay.Margin=new Thickness(0,-15,0,0);
                generalRecordPlayingBtn.Margin=new Thickness(0,-15,0,0);
            }


        }

        /// <summary>
        /// 页面大小变化
        /// </summary>
        private void GeneralSoundControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            
             // Tick positions depend on the slider grid's current width, so they are redrawn after
             // every resize.
             LoadAllClassroomMarks();
             _height = ActualHeight;
            _width = ActualWidth;

        }

        /// <summary>
        /// 开始声音播放的触屏事件
        /// </summary>
        private void GeneralRecordPlay_OnTouchDown(object sender, TouchEventArgs e)
        {
            // Sets the flag before the bar's touch-down runs, so this touch plays sound instead of
            // starting a drag.
            _touchPlayBtn = true;
            Recordplay_OnClick(null,null);
        }

        /// <summary>
        /// 声音播放暂停的触屏事件
        /// </summary>
        private void GeneralRecordPlayingBtn_OnTouchDown(object sender, TouchEventArgs e)
        {
            // Same guard as the play button, so pausing by touch does not start a drag.
            _touchPlayBtn = true;
            RecordPlayingBtn_OnClick(null,null);
        }
        /// <summary>
        /// 声音播放关闭按钮的触屏事件
        /// </summary>
        private void GeneralRecordClose_OnTouchDown(object sender, TouchEventArgs e)
        {
            // Same guard. The close handler accepts null args and skips marking the event handled.
            _touchPlayBtn = true;
            Recordclose_OnMouseDown(null,null);
        }
    }
}
