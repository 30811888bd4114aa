/*
 * A page widget for one voice recording. It starts recording through the page recorder, takes a
 * numbered slot in a row along the bottom of its parent grid, saves and restores its position as
 * fractions of the screen, and remaps that position when the screen orientation changes. Playback
 * uses a MediaPlayer, but the elapsed time is a seconds counter advanced by a one-second
 * DispatcherTimer, not read from the player, and classroom marks fire when their begin length
 * equals that counter. The widget shares state with its NoteBookPage (GeneralSounder,
 * ClassroomMarkTc, SoundClassroomMarksDictionary, AllSoundList) and with the static
 * RecordTurnPageFlag flags. Mouse or touch drags move the inner recordtc by changing its margin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using LeNoteApi;
using static LeNoteApi.BookClass;
using System.Collections.Generic;
using System.Linq;
using KTPenEngine;


namespace TelveRia.SoundClass
{
    public partial class SoundTc : UserControl
    {
        /// <summary>
        /// Names the file LeNote{id}.wav and is saved as RecId. VerifyRecord treats two entries
        /// with the same RecId as duplicates.
        /// </summary>
        internal int m_recordid;
        public string m_RecordPath { get; set; }
        private SoundRecord m_record;
        /// <summary>
        /// Refreshes the elapsed-recording text once a second. It is created only when the field is
        /// null, so repeated NewRecord or LoadNewRecord calls on one instance never add a second
        /// Tick handler.
        /// </summary>
        private DispatcherTimer _recordtimer;
        /// <summary>
        /// _recwt is the slot width used to space widgets in SetNewRecordTcInfo. _recht is both the
        /// widget height and part of the bottom-row top calculation. _offbottom is the gap kept
        /// below that row.
        /// </summary>
        private double _recwt = Extension.HSDP.CalcValue(330.0);
        private double _recht = Extension.HSDP.CalcValue(170.0);
        private double _offbottom = Extension.HSDP.CalcValue(240.0);
        /// <summary>
        /// dmleft is the left offset of slot 1 and dmmar is the gap between slots. Unlike the three
        /// fields above, neither is passed through HSDP.CalcValue.
        /// </summary>
        private double dmleft = 24, dmmar = 24;
        /// <summary>
        /// Passed to the page recorder's IsRecordingOf together with the slot index to ask whether
        /// this widget's recording is still running.
        /// </summary>
        private readonly long m_pageid = -1;
        public bool _isrecording { get; set; }
        private DispatcherTimer _soundplaytimer;
        /// <summary>
        /// The second at which playback resumes. With the default int.MaxValue, recordplay_Click's
        /// test (length − PlayMark) &lt;= 0 holds for any length, so classroom marks are reverted
        /// unless PlayMark is 0.
        /// </summary>
        public int PlayMark = int.MaxValue;
        private readonly NotePage.NoteBookPage _noteBookPage;
        /// <summary>
        /// A 1-based slot index. NewRecord inserts the widget at child index _soundcountid − 1, and
        /// SetNewRecordTcInfo uses it to pick the horizontal slot.
        /// </summary>
        internal int _soundcountid;
        public bool _soundsave;
        private double _recwtplay = Extension.DP.CalcValue(606.0);
        /// <summary>
        /// Becomes true once a drag moves more than 5 px on either axis and stays true. It is saved
        /// as IsMove and decides how a saved position is remapped after a rotation.
        /// </summary>
        public bool _ismove;
        /// <summary>
        /// Total length as "HH:MM:SS" text, copied from recordtime when recording stops or a saved
        /// record loads.
        /// </summary>
        public string AllTime;
        /// <summary>
        /// Elapsed recording seconds as last reported by the page recorder. StopRecordTimerText
        /// resets it to 0.
        /// </summary>
        public int TimeTextLength;
        /// <summary>
        /// The marks for this recording after duplicates by begin length are dropped. Each playback
        /// tick scans this list for the mark to trigger.
        /// </summary>
        private List<ClassroomMark> _currentClassroomMarks;

        /// <summary>
        /// Holds the same marks as _currentClassroomMarks after each play. It serves only as the
        /// lookup for spotting duplicate begin lengths.
        /// </summary>
        private List<ClassroomMark> nonDuplicateMarkList;

        private NotePage.PageRecorder m_pageRecorder;
        /// <summary>
        /// The press point in parent coordinates. Each move computes its delta against this point,
        /// not against the previous move.
        /// </summary>
        private Point mouseDownPoint;
        private Point mouseDownCent;
        /// <summary>
        /// A drag starts only when neither flag is set, so a mouse drag and a touch drag cannot run
        /// at once.
        /// </summary>
        private bool m_mousedown;
        private bool m_touchdown;
        /// <summary>
        /// The margin when the drag began. The new margin is always this start value plus the
        /// clamped delta, so rounding errors do not build up over a drag.
        /// </summary>
        private double m_marleft;
        private double m_martop;
        /// <summary>
        /// Shared by every instance and raised on each press, so the widget pressed most recently
        /// is drawn above all the others.
        /// </summary>
        private static int g_zIndexCount;
        /// <summary>
        /// Set by the button touch handlers. The next recordtc_TouchDown clears it and returns
        /// without starting a drag, so a tap on a button does not also drag the widget.
        /// </summary>
        private bool m_buttonTouched;

        public SoundTc(int recordid, NotePage.NoteBookPage noteBookPage, int countid, NotePage.PageRecorder pageRecorder, long pageid)
        {
            InitializeComponent();
            recordtc.Height = _recht;
            m_recordid = recordid;
            _noteBookPage = noteBookPage;
            _soundcountid = countid;
            m_pageRecorder = pageRecorder;
            m_pageid = pageid;
            // Corners are rounded to 24 only when the engine reports proportion type 0 together
            // with a DPI above 120.
            if (KTPenEngine.Extension.DP.ScreenProportionType == 0 && KTPenEngine.Extension.DP.Dpi > 120)
            {
                recordingBorder.CornerRadius = new CornerRadius(24);                
            }
        }
        /// <summary>
        /// 新建录音并开始录制
        /// </summary>
        public void NewRecord(string notebookfileName, Grid gd, long notebookid, long pageid, double wt, double wh)
        {
            _soundsave = true;
            string tcpath = notebookfileName;
            // For example, an id of 3 and a folder X give X\LeNote3.wav.
            string m_RecordName = string.Format("LeNote{0}.wav", m_recordid);
            m_RecordPath = System.IO.Path.Combine(tcpath, m_RecordName);
            if (m_pageRecorder != null)
                m_pageRecorder.start(m_RecordPath, pageid,this._soundcountid,this);
            // The slot index must lie between 1 and child count + 1. Otherwise the collection's
            // Insert throws ArgumentOutOfRangeException.
            gd.Children.Insert((this._soundcountid - 1),this);
            
            if(_recordtimer==null)
            {
                _recordtimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
                _recordtimer.Tick += StartRecordTimerText;
                _recordtimer.Start();
            }

            // Layout runs after insertion because SetNewRecordTcInfo reads the grid's size and
            // walks its children.
            SetNewRecordTcInfo(gd);
            _ismove = false;
            _isrecording = true;
        }     

         private void StartRecordTimerText(object sender, EventArgs e)
        {
            // With no page recorder, TimeTextLength keeps its last value, so the label does not
            // change.
            if (m_pageRecorder != null)
            {
                TimeTextLength = m_pageRecorder.GetRecordSeconds();
            }
            recordtime.Text = GetAllTime(TimeTextLength);
        }

        /// <summary>
        /// Stops the timer but keeps the object. NewRecord and LoadNewRecord only create and start
        /// a timer when the field is null.
        /// </summary>
        private void StopRecordTimerText()
        {
            if (_recordtimer != null)
            {
                _recordtimer.Stop();
            }
            TimeTextLength = 0;           
        }
        /// <summary>
        /// Splits seconds into hours, minutes and seconds, and pads each part to at least two
        /// digits. Hours do not wrap. Example: 3725 gives j = 1, i = (3725 − 3600) / 60 = 2 and
        /// itime = 5, so the result is "01:02:05". A value of 360000 gives "100:00:00".
        /// </summary>
        public string GetAllTime(int time)
        {
            string hour;
            string min;
            string sec;

            int itime = time;
            int i = 0;
            int j = 0;
            j = time / 3600;
            i = (time - j * 3600) / 60;
            itime = time - j * 3600 - i * 60;
            if (itime < 10)
            {
                sec = "0" + itime.ToString();
            }
            else
            {
                sec = itime.ToString();
            }
            if (i < 10)
            {
                min = "0" + i.ToString();
            }
            else
            {
                min = i.ToString();
            }
            if (j < 10)
            {
                hour = "0" + j.ToString();
            }
            else
            {
                hour = j.ToString();
            }
            return hour + ":" + min + ":" + sec;
        }
        /// <summary>
        /// Ignores its argument and returns the current local date and time in the culture's
        /// default format.
        /// </summary>
        public string GetTime(int time)
        {
            return System.DateTime.Now.ToString();
        }
        /// <summary>
        /// Stops playback, this widget's recording and both timers, and deletes the WAV file.
        /// Unlike DeleteSound, it leaves the widget in its grid and in the page's lists. Any
        /// exception is swallowed, and HaveRecordingFlag is cleared whether or not a step failed.
        /// </summary>
        public void DeleteSoundAll()
        {
            try
            {
                if (SoundPlayer != null)
                {
                    SoundPlayer.Stop();
                    SoundPlayer.Close();
                    SoundPlayer = null;
                    _soundplaytimer.Stop();
                }
                if(m_pageRecorder != null)
                    m_pageRecorder.StopSelfRecord(this);
                StopPlaySoundTimer();
                StopRecordTimerText();
                if (System.IO.File.Exists(m_RecordPath))
                {
                    System.IO.File.Delete(m_RecordPath);
                }
            }
            catch (Exception)
            {

            }
            RecordTurnPageFlag.HaveRecordingFlag = false;
        }
        /// <summary>
        /// Removes the recording entirely. It stops playback and recording, resets the shared
        /// player UI if this widget owns it, removes the marks tied to this path from both the
        /// canvas and the dictionary, drops the widget from AllSoundList and its grid, and deletes
        /// the file. An exception part-way leaves every later step undone with no report.
        /// </summary>
        public void DeleteSound()
        {
            try
            {
                if (SoundPlayer != null)
                {
                    SoundPlayer.Stop();
                    SoundPlayer.Close();
                    SoundPlayer = null;
                }
                if(m_pageRecorder != null)
                    m_pageRecorder.StopSelfRecord(this);
                // The shared player UI is reset only when this widget is the general sounder's
                // origin or the page's current recording. Deleting any other widget leaves
                // playback of another recording running.
                if (this == _noteBookPage.GeneralSounder.GeneralOriginSoundTc || this == _noteBookPage.CurrentRecordSound)
                {
                    if (_noteBookPage.CurrentRecordSound != null && _noteBookPage.CurrentRecordSound == this)
                    {
                        _noteBookPage.CurrentRecordSound.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    StopPlayRecord();
                }
                // The parent is captured before any removal. The later cast to Grid yields null
                // for another panel type, and the resulting exception is swallowed by the catch.
                FrameworkElement fe = this.Parent as FrameworkElement;
                if (_noteBookPage.SoundClassroomMarksDictionary.ContainsKey(m_RecordPath))
                {
                    var classroomMarks = _noteBookPage.SoundClassroomMarksDictionary[m_RecordPath];
                    foreach (var item in classroomMarks)
                    {
                        if (_noteBookPage.ClassroomMarkTc.Children.Contains(item))
                        {
                            _noteBookPage.ClassroomMarkTc.Children.Remove(item);
                        }
                    }
                    // The dictionary is keyed by WAV path, so all marks for this recording go with
                    // one removal.
                    _noteBookPage.SoundClassroomMarksDictionary.TryRemove(m_RecordPath, out _);
                }
                _noteBookPage.AllSoundList.Remove(this);
                (fe as Grid).Children.Remove(this);
                if (System.IO.File.Exists(m_RecordPath))
                {
                    System.IO.File.Delete(m_RecordPath);
                }
            }
            catch (Exception)
            {

            }
            _soundsave = true;
        }

        /// <summary>
        /// The recording button ends the capture. HaveRecordingFlag is cleared first, then
        /// StopRecording switches the widget to its playable state.
        /// </summary>
        private void recording_Click(object sender, RoutedEventArgs e)
        {
            recordclose.Visibility = Visibility.Hidden;
            stopingtext.Visibility = Visibility.Hidden;
            RecordTurnPageFlag.HaveRecordingFlag = false;
            StopRecording();
        }

        /// <summary>
        /// 停止语音播放
        /// </summary>
        public void StopPlayRecord()
        {
            // Resets this widget and the shared general sounder to idle. It closes the player,
            // clears the recording flag, hides the general sounder, zeroes its slider, stops both
            // timers, shows the page number again and saves the classroom marks.
            if (this.SoundPlayer != null)
            {
                this.SoundPlayer.Stop();
                this.SoundPlayer.Close();
                this.SoundPlayer = null;
            }

            RecordTurnPageFlag.IsRecordingFlag = false;
            _noteBookPage.PageModel.PageWindow.SetVoiceStatus();

            stopingtext.Visibility = Visibility.Hidden;
            playRecordtext.Visibility = Visibility.Hidden;
            _noteBookPage.GeneralSounder.generalRecordPlay.Visibility = Visibility.Visible;
            _noteBookPage.GeneralSounder.Visibility = Visibility.Collapsed;
            _noteBookPage.GeneralSounder.generalRecordPlayingBtn.Visibility = Visibility.Hidden;
            _noteBookPage.GeneralSounder.GeneralPlaySoundSlider.Value = 0.0;
            recordingBorder.BorderBrush = Brushes.LightGray;
            StopPlaySoundTimer();
            StopRecordTimerText();

            _noteBookPage.PageModel.Book.ShowPageNumber();

            _noteBookPage.SaveRecordClassroomMark();
        }

        public void StopRecording()
        {
            // The marks are saved before any state changes, while _isrecording is still true.
            _noteBookPage.SaveRecordClassroomMark();

            _isrecording = false;
            //通过代码调用停止录音按钮，模拟人的单击行为，使界面显示变成原始状态
            recordstop_Click(null,null);
            StopRecordTimerText();
            _noteBookPage.GeneralSounder.GeneralPlaySoundSlider.Value = 0.0;
            recording.Visibility = Visibility.Hidden;
            recordplay.Visibility = Visibility.Visible;
            recordingtext.Visibility = Visibility.Hidden;
            stopingtext.Visibility = Visibility.Hidden;
            recordtime.Visibility = Visibility.Hidden;
            // StopRecordTimerText resets only the number, so recordtime.Text still holds the value
            // written by the last one-second tick. That text becomes the shown length and AllTime.
            recordplaytime.Text = recordtime.Text;
            AllTime = recordtime.Text;
            recordingBorder.BorderBrush = Brushes.LightGray;
            recordingBorder.Background = Brushes.White;
            recordingBorder.BorderBrush = Brushes.LightGray;
            recordplaytime.Visibility = Visibility.Visible;
            // The page recorder is told to stop this widget's recording only after the UI has
            // switched to the playable state.
            if (m_pageRecorder != null)
                m_pageRecorder.StopSelfRecord(this);
            RecordTurnPageFlag.IsRecordingFlag = false;
            _noteBookPage.PageModel.PageWindow.SetVoiceStatus();
        }
        /// <summary>
        /// Stamps the creation time, shows the recording controls and puts the widget in its
        /// bottom-row slot. If no grid is passed, the current parent is used.
        /// </summary>
        public void SetNewRecordTcInfo(Grid gd)
        {
            string data = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            recordCreateTime.Text = data;
            
            recording.Visibility = Visibility.Visible;
            recordstop.Visibility = Visibility.Hidden;
            recordingtext.Visibility = Visibility.Visible;
            recordclose.Visibility = Visibility.Hidden;
            recordplay.Visibility = Visibility.Hidden;
            if (gd == null)
                gd=(this.Parent as Grid);
            recordtc.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            recordtc.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            double wt = gd.ActualWidth;
            double wh = gd.ActualHeight;
            double mwt = SystemParameters.PrimaryScreenWidth;
            double mwh = SystemParameters.PrimaryScreenHeight;

            var _dw = 330;
            var _dh = _recht;
            double _mleft = (wt - _dw) / 2.0;
            var _offbottm = this._offbottom;

            // The top leaves room for the widget and the bottom gap. Example: with a grid height
            // of 1080 and scaled values of 240 and 170, the top is 1080 − 410 = 670.
            double mTop = wh - (_offbottm + _recht);

            int visibleChildren = 0;
            // Every child is cast to SoundTc, so the grid must hold only SoundTc elements or this
            // loop throws InvalidCastException.
            foreach (SoundTc soundTc in gd.Children)
            {
                if (soundTc.Visibility == Visibility.Visible)
                    visibleChildren++;
            }
            // Slot n gets the left offset dmleft + (n − 1) × (dmmar + _recwt). Example: slot 3
            // with a width of 330 gives 24 + 2 × 354 = 732. An index outside 1–6 leaves the margin
            // unchanged.
            if (this._soundcountid == 1)
            {
                recordtc.Margin = new Thickness(dmleft, mTop, 0, 0);
            }
            else if (this._soundcountid == 2)
            {
                recordtc.Margin = new Thickness(dmleft + dmmar + this._recwt, mTop, 0, 0);
            }
            else if (this._soundcountid == 3)
            {
                recordtc.Margin = new Thickness(dmleft + dmmar * 2 + this._recwt * 2, mTop, 0, 0);
            }
            else if (this._soundcountid == 4)
            {
                recordtc.Margin = new Thickness(dmleft + dmmar * 3 + this._recwt * 3, mTop, 0, 0);
            }
            else if (this._soundcountid == 5)
            {
                recordtc.Margin = new Thickness(dmleft + dmmar * 4 + this._recwt * 4, mTop, 0, 0);
            }
            else if (this._soundcountid == 6)
            {
                recordtc.Margin = new Thickness(dmleft + dmmar * 5 + this._recwt * 5, mTop, 0, 0);
            }
        }

        /// <summary>
        /// Restores a widget from a saved entry. It applies the saved layout, then, if the page
        /// recorder reports that this page and slot are still recording, switches back to the
        /// recording state and moves the widget to its bottom-row slot, overriding the saved
        /// position.
        /// </summary>
        public void LoadNewRecord(Grid gd,PageRecInfo PageRecInfo, double wt, double wh)
        {
            m_RecordPath = PageRecInfo.RecPath;
            m_recordid = PageRecInfo.RecId;
            _soundcountid = PageRecInfo.RecIndex;
            if (!gd.Children.Contains(this))
            {
                gd.Children.Add(this);
            }
            SetLoadRecordTcInfo(PageRecInfo, gd, wt, wh);
            if (m_pageRecorder != null)
            {
                // TimeTextLength is refreshed from the recorder even when the recording has
                // stopped.
                TimeTextLength = m_pageRecorder.GetRecordSeconds();
                if (m_pageRecorder.IsRecordingOf(this.m_pageid,_soundcountid,this))
                {
                    if(_recordtimer==null)
                    {
                        _recordtimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
                        _recordtimer.Tick += StartRecordTimerText;
                        _recordtimer.Start();
                    }
                    recording.Visibility = Visibility.Visible;
                    recordstop.Visibility = Visibility.Hidden;
                    recordingtext.Visibility = Visibility.Visible;
                    recordclose.Visibility = Visibility.Hidden;
                    recordplay.Visibility = Visibility.Hidden;
                    recordtime.Visibility = Visibility.Visible;
                    recordplaytime.Visibility = Visibility.Hidden;
                    _isrecording = true;
                    SetNewRecordTcInfo(gd);
                    _ismove = false;
                    _isrecording = true;
                }

            }
        }
        /// <summary>
        /// The saved RecX and RecY are fractions of the primary screen. The mwt and mwh arguments
        /// are overwritten with the current screen size before use, so the grid size plays no part
        /// in the position.
        /// </summary>
        public void SetLoadRecordTcInfo(PageRecInfo PageRecInfo, Grid gd, double mwt, double mwh)
        {
            mwt=SystemParameters.PrimaryScreenWidth;
            mwh = SystemParameters.PrimaryScreenHeight;          
            double Transverse = 0;
            // The screen counts as landscape (1) when it is wider than tall. Square screens count
            // as 0.
            if (mwt > mwh)
                Transverse = 1;
            else
                Transverse = 0;           
            if (gd == null)
                gd = (this.Parent as Grid);
            recordtc.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            recordtc.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            double wt = mwt;
            double wh = mwh;
            double mLeft = 0;
            double mTop = 0;
            // Example: RecX 0.25 on a screen 1920 wide gives a left offset of 480.
            mLeft = PageRecInfo.RecX * wt;
            mTop = PageRecInfo.RecY * wh;
            // When the saved orientation differs from the current one, an unmoved widget takes its
            // left from RecX × screen height and its top from wh − (wt − RecY × wt). Example on a
            // 1080×1920 screen with RecX 0.1 and RecY 0.6: left = 192 and top = 1920 − (1080 −
            // 648) = 1488. A moved widget goes through conversion instead.
            if (PageRecInfo.Transverse!= Transverse)
            {
                if(!PageRecInfo.IsMove)
                {
                    mLeft = PageRecInfo.RecX * wh;
                    mTop = wh - (wt - PageRecInfo.RecY * wt);
                }
                else
                {
                    Point p1 = new Point();
                    p1 = conversion(PageRecInfo.RecX, PageRecInfo.RecY, wt,wh);
                    mLeft = p1.X;
                    mTop = p1.Y;
                }
            }
            
            double _dw = PageRecInfo.RecWidth * wt;
            double _dh = PageRecInfo.RecHeight * wh;
            _ismove = PageRecInfo.IsMove;
            double ww = mLeft + _dw;
            double wh1 = mTop + _dh;
            double mouseUpx = (mLeft + ww) / 2;
            double mouseUpy = (mTop + wh1) / 2;
            double offx = _dw / 2;
            double offy = _dh / 2;
            // The saved length is written back into recordtime, so a later save stores the same
            // length text.
            recordCreateTime.Text = PageRecInfo.RecStart;           
            recordtime.Text =  PageRecInfo.RecLenth;
            AllTime = PageRecInfo.RecLenth;
            recordplaytime.Text = PageRecInfo.RecLenth; 
            recordtc.Margin = new System.Windows.Thickness(mLeft, mTop, 0, 0);
            recordtime.Visibility = Visibility.Hidden;
            stopingtext.Visibility = Visibility.Hidden;
            recording.Visibility = Visibility.Hidden;
            recordstop.Visibility = Visibility.Hidden;
            recordingtext.Visibility = Visibility.Hidden;
            recordclose.Visibility = Visibility.Hidden;         
            recordplaytime.Visibility = Visibility.Visible;
            recordplay.Visibility = Visibility.Visible;           
            _soundsave = true;
        }
        /// <summary>
        /// Appends a snapshot of this widget to the list unless an entry with the same RecId is
        /// already there, and returns the same list. A widget that is not Visible adds nothing. An
        /// isclose of 1 first stops playback, recording and both timers.
        /// </summary>
        public List<PageRecInfo> VerifyRecord(List<PageRecInfo> PageRecsConfig, int isclose = 0)
        {
            Panel rd = this.Parent as Panel;
            // The widget must sit in a Panel. TransformToAncestor needs recordtc to be a
            // descendant of it.
            var tf = recordtc.TransformToAncestor(rd);//首先表示移动
            double wt = rd.ActualWidth;
            double wh = rd.ActualHeight;
            double mwt = SystemParameters.PrimaryScreenWidth;
            double mwh = SystemParameters.PrimaryScreenHeight;
            if (this.Visibility == Visibility.Visible)
            {
                if (isclose == 1)
                {
                    if (SoundPlayer != null)
                    {
                        SoundPlayer.Stop();
                    }
                    if(m_pageRecorder != null)
                        m_pageRecorder.StopSelfRecord(this);
                    StopPlaySoundTimer();
                    StopRecordTimerText();
                }              
                Point p1 = new Point(0, 0);
                p1 = tf.Transform(p1);
                var p2 = tf.Transform(new Point(recordtc.ActualWidth, recordtc.ActualHeight));
                PageRecInfo PageRecInfo = new PageRecInfo();
                PageRecInfo.RecIndex = _soundcountid;
                var bot = recordtc.Margin.Bottom;
                var lt = recordtc.Margin.Left;
                PageRecInfo.RecId = m_recordid;
                PageRecInfo.RecPath = m_RecordPath;
                // Position fractions divide the parent-relative offset by the primary screen size,
                // while the width and height fractions divide by the parent's size. Example: an
                // offset of 480 on a 1920-wide screen stores 0.25.
                PageRecInfo.RecX = p1.X / mwt;
                lt = recordtc.Margin.Left;
                bot = recordtc.Margin.Bottom;
                PageRecInfo.RecY = p1.Y / mwh;
                PageRecInfo.IsMove = _ismove;
                PageRecInfo.RecStart = recordCreateTime.Text;               
                PageRecInfo.RecLenth = recordtime.Text;
                PageRecInfo.RecWidth = recordtc.ActualWidth / wt;
                PageRecInfo.RecHeight = recordtc.ActualHeight / wh;
                // Orientation is taken from the parent's size here, while SetLoadRecordTcInfo
                // compares it with the screen's orientation.
                if (wt > wh)
                    PageRecInfo.Transverse = 1;
                else
                    PageRecInfo.Transverse = 0;
                bool flag = false;
                foreach (var item in PageRecsConfig)
                {
                    if (item.RecId == PageRecInfo.RecId)
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                    PageRecsConfig.Add(PageRecInfo);
            }
            return PageRecsConfig;
        }
        /// <summary>
        /// Builds the same snapshot as VerifyRecord and always returns 1. Duplicates are judged by
        /// the list's Contains, which uses the entry type's equality, not RecId.
        /// </summary>
        public int SaveRecord(List<PageRecInfo> PageRecInfo, int isclose = 0)
        {
            Panel rd = this.Parent as Panel;
            var tf = recordtc.TransformToAncestor(rd);//首先表示移动
            double wt = rd.ActualWidth;
            double wh = rd.ActualHeight;
            double mwt = SystemParameters.PrimaryScreenWidth;
            double mwh = SystemParameters.PrimaryScreenHeight;       

            if (this.Visibility == Visibility.Visible)
            {               
                if (isclose == 1)
                {
                    if (SoundPlayer != null)
                    {
                        SoundPlayer.Stop();
                    }
                    if(m_pageRecorder != null)
                        m_pageRecorder.StopSelfRecord(this);
                    StopPlaySoundTimer();
                    StopRecordTimerText();
                }
                Point p1 = new Point(0, 0);
                p1 = tf.Transform(p1);
                var p2 = tf.Transform(new Point(recordtc.ActualWidth, recordtc.ActualHeight));
                PageRecInfo PageRecsConfig = new PageRecInfo();
                PageRecsConfig.RecIndex = _soundcountid;
                var bot = recordtc.Margin.Bottom;
                var lt = recordtc.Margin.Left;
                PageRecsConfig.RecId = m_recordid;
                PageRecsConfig.RecPath = m_RecordPath;
                PageRecsConfig.RecX = p1.X / mwt;
                lt = recordtc.Margin.Left;
                bot = recordtc.Margin.Bottom;
                PageRecsConfig.RecY = p1.Y / mwh;
                PageRecsConfig.IsMove = _ismove;
                PageRecsConfig.RecStart = recordCreateTime.Text;               
                PageRecsConfig.RecLenth = recordtime.Text;
                PageRecsConfig.RecWidth = recordtc.ActualWidth / wt;
                PageRecsConfig.RecHeight = recordtc.ActualHeight / wh;
                if (wt > wh)
                    PageRecsConfig.Transverse = 1;
                else
                    PageRecsConfig.Transverse = 0;
                if (!PageRecInfo.Contains(PageRecsConfig))
                    PageRecInfo.Add(PageRecsConfig);
            }
            return 1;
        }

        /// <summary>
        /// Returns at once when the previous mode is −1 or equals the new one. A mode difference of
        /// 2 reassigns the current margin unchanged. Any other change keeps the left offset and
        /// moves the top to the bottom row. Modes 0 and 2 measure from the screen's shorter side
        /// and modes 1 and 3 from its longer side; a mode outside 0–3 changes nothing.
        /// </summary>
        public void NotChanged(int mode, int M_mod)
        {
            double wt = SystemParameters.PrimaryScreenWidth;
            double wh = SystemParameters.PrimaryScreenHeight;
            double mLeft = recordtc.Margin.Left;
            double mTop = recordtc.Margin.Top;
            var _dw = recordtc.ActualWidth;
            var _dh = recordtc.ActualHeight;
            int record=0;
            if (M_mod == -1)
            {
                return;
            }
            if (mode == M_mod)
            {
                return;
            }
            if (Math.Abs(mode - M_mod) == 2)
            {
                if(mode == 0)
                {                   
                    recordtc.Margin = new Thickness(mLeft, mTop, 0, 0);
                }
                else if(mode == 1)
                {
                    recordtc.Margin = new Thickness(mLeft, mTop, 0, 0);
                }
                else if (mode == 2)
                {
                    recordtc.Margin = new Thickness(mLeft, mTop, 0, 0);
                }
                else if (mode == 3)
                {
                    recordtc.Margin = new Thickness(mLeft, mTop, 0, 0);
                }
            }
            else
            {
                if(record ==0)
                {                   
                    double mwt = SystemParameters.PrimaryScreenWidth;
                    double mwh = SystemParameters.PrimaryScreenHeight;                   
                    if (mode == 0)
                    {
                        if(mwt<mwh)
                        {
                            mwh = mwt;
                        }
                        mTop = mwh - (this._offbottom + _recht);
                        recordtc.Margin = new Thickness(mLeft, mTop, 0, 0); 
                    }
                    else if (mode == 1)
                    {
                        // Example: on a 1920×1080 screen, mode 1 uses 1920, so the top becomes
                        // 1920 − (_offbottom + _recht).
                        if (mwt > mwh)
                        {
                            mwh = mwt;
                        }
                        mTop = mwh - (this._offbottom + _recht);
                        recordtc.Margin = new Thickness(mLeft, mTop, 0, 0);
                    }
                    else if (mode == 2)
                    {
                        if (mwt < mwh)
                        {
                            mwh = mwt;
                        }
                        mTop = mwh - (this._offbottom + _recht);
                        recordtc.Margin = new Thickness(mLeft, mTop, 0, 0);
                    }
                    else if (mode == 3)
                    {
                        if (mwt > mwh)
                        {
                            mwh = mwt;
                        }
                        mTop = mwh - (this._offbottom + _recht);
                        recordtc.Margin = new Thickness(mLeft, mTop, 0, 0);
                    }
                }
                record++;
            }
            }

        /// <summary>
        /// Maps a saved fractional position into the other orientation. Coordinates are shifted by
        /// the constant 155 before scaling and back after, and the top is clamped to wh − 85.
        /// Example with ww = 1080, wh = 1920, x = 0.25 and y = 0.5: mLeft = 635, mTop = 540,
        /// Xpercent ≈ 0.3307 and Ypercent = 0.5. The left scales to ≈ 357.2 and the top to 960, so
        /// the result is about (202.2, 960).
        /// </summary>
        public Point conversion(double x ,double y,double ww,double wh)
        {
            Point p = new Point();
            double mLeft = 0;
            double Xpercent = 0;
            double mTop = 0;
            double Ypercent = 0;
            mLeft = x * wh + 155;
            mTop = y * ww;
            Xpercent = mLeft / wh;
            Ypercent = mTop / ww;
            // A shifted left beyond wh keeps its distance from the far edge: the new left is ww
            // minus the gap between wh and the current margin.
            if (mLeft > wh)
            {
                mTop = Ypercent * wh;
                mLeft = ww - (wh - recordtc.Margin.Left);
            }
            else
            {
                if (mLeft == 155)
                {
                    mLeft = 155;
                }
                else if (mLeft == wh)
                {
                    mLeft = ww;
                }
                else
                {
                    mLeft = Xpercent * ww;
                    if (mLeft > ww)
                    {
                        mLeft = ww;
                    }
                }
                mTop = Ypercent * wh;
            }
            // Neither clamp checks the opposite bound, so a top below zero or a left past the
            // right edge is only limited by the branches above.
            if (mLeft - 155 < 0)
            {
                mLeft = 155;
            }
            if (mTop + 85 > wh)
            {
                mTop = wh - 85;
            }
            p.X = mLeft- 155;
            p.Y = mTop;
            return p;
        }
        /// <summary>
        /// Remaps the current margin when the orientation mode changes from M_mod to mode. The
        /// screen dimensions are swapped so that wt is the longer side for modes 0 and 2 and the
        /// shorter side for modes 1 and 3. The shifted left is then scaled by wt/wh and the top by
        /// wh/wt, using the same 155 shift and 85 clamp as conversion.
        /// </summary>
        public  void Reposition(int mode, int M_mod)
        {
            if (M_mod == -1)
            {
                return;
            }          
            double mLeft =0,mTop =0;
            double Xpercent = 0;
            double Ypercent = 0;
            double wt = SystemParameters.PrimaryScreenWidth;
            double wh = SystemParameters.PrimaryScreenHeight;
            if (mode == 0)
            {
                if (wt < wh)
                {
                    double wh1 = wt;
                    wt = wh;
                    wh = wh1;
                }
            }
            else if (mode == 1)
            {
                if (wt > wh)
                {
                    double wh1 = wt;
                    wt = wh;
                    wh = wh1;
                }
            }
            else if (mode == 2)
            {
                if (wt < wh)  
                {
                    double wh1 = wt;
                    wt = wh;
                    wh = wh1;
                }
            }
            else if (mode == 3)
            {
                if (wt > wh)
                {
                    double wh1 = wt;
                    wt = wh;
                    wh = wh1;
                }
            }
            mLeft = recordtc.Margin.Left + 155;
            mTop = recordtc.Margin.Top;
            Xpercent = mLeft / wh;
            Ypercent = mTop / wt;
            // With no mode change, the margin is reassigned to its current value.
            if (mode - M_mod == 0)
            {
                recordtc.Margin = new Thickness(mLeft-155, mTop, 0, 0);
                return;
            }
            // For positive sizes this holds exactly when the shifted left exceeds wh or the top
            // exceeds wt. Such a position is left unchanged.
            if (Xpercent * wt> wt || Ypercent * wh > wh)
            {
                recordtc.Margin = new Thickness(mLeft - 155, mTop, 0, 0);
                return;
            }
            // Example for mode 1 on a 1920×1080 screen (wt = 1080, wh = 1920) with a margin of
            // (445, 540): mLeft = 600, Xpercent = 0.3125 and Ypercent = 0.5. The new left is 337.5
            // and the new top 960, so the margin becomes (182.5, 960).
            if (mode == 0)
            {              
                if (mLeft > wh)
                {
                    mTop = Ypercent * wh;
                    mLeft = wt- (wh - recordtc.Margin.Left);
                }
                else
                {
                    if (mLeft == 155)
                    {
                        mLeft = 155;
                    }
                    else if (mLeft == wh)
                    {
                        mLeft = wt;
                    }
                    else
                    {
                        mLeft = Xpercent * wt;
                        if (mLeft > wt)
                        {
                            mLeft = wt;
                        }
                    }
                    mTop = Ypercent * wh;
                }
            }
            else if(mode == 1)
            {
                if (mLeft > wh)
                {
                    mTop = Ypercent * wh;
                    mLeft = wt - (wh - recordtc.Margin.Left);
                }
                else
                {
                    if (mLeft == 155)
                    {
                        mLeft = 155;
                    }
                    else if (mLeft == wh)
                    {
                        mLeft = wt;
                    }
                    else
                    {
                        mLeft = Xpercent * wt;
                        if (mLeft > wt)
                        {
                            mLeft = wt;
                        }
                    }
                    mTop = Ypercent * wh;
                }
            }
            else if(mode == 2)
            {
                if (mLeft > wh)
                {
                    mTop = Ypercent * wh;
                    mLeft = wt - (wh - recordtc.Margin.Left);
                }
                else
                {
                    if (mLeft == 155)
                    {
                        mLeft = 155;
                    }
                    else if (mLeft == wh)
                    {
                        mLeft = wt;
                    }
                    else
                    {
                        mLeft = Xpercent * wt;
                        if (mLeft > wt)
                        {
                            mLeft = wt;
                        }
                    }
                    mTop = Ypercent * wh;
                }
            }
            else if(mode == 3)
            {
                if (mLeft > wh)
                {
                    mTop = Ypercent * wh;
                    mLeft = wt - (wh - recordtc.Margin.Left);
                }
                else
                {
                    if (mLeft == 155)
                    {
                        mLeft = 155;
                    }
                    else if (mLeft == wh)
                    {
                        mLeft = wt;
                    }
                    else
                    {
                        mLeft = Xpercent * wt;
                        if (mLeft > wt)
                        {
                            mLeft = wt;
                        }
                    }
                    mTop = Ypercent * wh;
                }
            }
            if (mLeft - 155 < 0)
            {
                mLeft = 155;
            }
            if (mTop + 85 > wh)
            {
                mTop = wh - 85;
            }
            recordtc.Margin = new Thickness(mLeft-155, mTop, 0, 0);
        }

        public void SetNewMargin(int isplay)
        {
        }
        public void recordplay_Click(object sender, RoutedEventArgs e)
        {
            // A missing WAV file shows a notice dialog and returns before any player or UI state
            // changes.
            if (!System.IO.File.Exists(m_RecordPath))
            {
                LnNotifyBox notifyBox = new LnNotifyBox(0);
                if (Window1.s_notePageWin != null)
                {
                    notifyBox.Owner = Window1.s_notePageWin;
                }
                notifyBox.Soundfile.Visibility = Visibility.Visible;
                notifyBox.ShowDialog();
                return;
            }

            try
            {
                // The page is asked to stop any recording before playback starts.
                _noteBookPage.StopRecording();
                stopingtext.Visibility = Visibility.Hidden;
                recordclose.Visibility = Visibility.Hidden;
                recordplay.Visibility = Visibility.Hidden;
                recordplaytime.Visibility = Visibility.Hidden;
                playRecordtext.Visibility = Visibility.Visible;
                recordstop.Visibility = Visibility.Visible;
                playsoundslidertext.Visibility = Visibility.Visible;
                var p = this.Parent;
                // The "HH:MM:SS" length text is parsed as a time of day to get total seconds.
                // Example: "00:02:05" gives 125, which becomes the slider maximum and bounds the
                // tick counter. A length of 24 hours or more does not parse, and the catch then
                // resets the UI through recordstop_Click.
                var time = Convert.ToDateTime(recordtime.Text);
                Int16 hour = Convert.ToInt16(time.Hour);
                int min = Convert.ToInt16(time.Minute);
                int sec = Convert.ToInt16(time.Second);
                int cha = hour*3600 + min * 60 + sec;
                // An existing player is reused and only told to Play. A new one is opened only
                // after the player has been closed and nulled.
                if (SoundPlayer == null)
                {
                    SoundPlayer = new MediaPlayer();
                    SoundPlayer.Open(new System.Uri(m_RecordPath ));
                }
                // Calls from buttons and touch handlers pass a sender and make this widget the
                // general sounder's origin. Programmatic calls pass null and leave the origin
                // alone.
                if (sender != null)
                {
                    _noteBookPage.GeneralSounder.GeneralOriginSoundTc = this;
                }
                SoundPlayer.ScrubbingEnabled = true;
                // Removing the handler before adding it keeps exactly one subscription across
                // repeated plays of the same player.
                SoundPlayer.MediaEnded -= MediaPlaySoundEnd;
                SoundPlayer.MediaEnded += MediaPlaySoundEnd;
                SoundPlayer.Play();
                if (!_noteBookPage.GeneralSoundPlayerTc.Children.Contains(_noteBookPage.GeneralSounder))
                {
                    _noteBookPage.GeneralSoundPlayerTc.Children.Add(_noteBookPage.GeneralSounder);
                    _noteBookPage.GeneralSounder.Visibility = Visibility.Visible;
                }
                _noteBookPage.GeneralSounder.GeneralPlaySoundSlider.Maximum = cha;
                _noteBookPage.GeneralSounder.Visibility = Visibility.Visible;
                _noteBookPage.GeneralSounder.ParentSoundId = this._soundcountid;
                _noteBookPage.GeneralSounder.GeneralRecordCreateTime.Text = recordCreateTime.Text;
                _noteBookPage.GeneralSounder.GeneralRecordAllTime.Text = recordtime.Text;
                _noteBookPage.GeneralSounder.generalRecordPlay.Visibility = Visibility.Hidden;
                _noteBookPage.GeneralSounder.generalRecordPlayingBtn.Visibility = Visibility.Visible;
                _noteBookPage.GeneralSounder.LoadAllClassroomMarks();

                _noteBookPage.PageModel.Book.HidePageNumber();

                recordingBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(70, 150, 233));
                Panel.SetZIndex(_noteBookPage.GeneralSounder, 3);
                _noteBookPage.GeneralSounder.GeneralRecordCreateTime.Visibility = Visibility.Visible;


                // Marks are reverted when a touch button asked for it, when the user started
                // playback, or when PlayMark is at or past the length, but never when PlayMark is
                // 0. Otherwise the mark player is set playing and the touch flag is cleared.
                if ((StopClassroomMarkFlag || sender != null ||(cha - this.PlayMark) <= 0) && PlayMark != 0)
                {
                    if (_noteBookPage.ClassroomMarkPlayer != null)
                    {
                        this._noteBookPage.ClassroomMarkPlayer.RevertClassroomMark();
                    }
                }
                else 
                {
                    if (_noteBookPage.ClassroomMarkPlayer != null)
                    {
                        _noteBookPage.ClassroomMarkPlayer.IsPlaying = true;
                        StopClassroomMarkFlag = false;
                    }
                }

                // Playback resumes at PlayMark only for a programmatic call made while the page's
                // ClassroomMarkPlayFlag is set, as PlayStopingSound arranges. The flag is consumed
                // so the next play starts from 0.
                if (_noteBookPage.ClassroomMarkPlayFlag && sender == null)
                {
                    PlayingSoundLen = this.PlayMark;
                    SoundPlayer.Position = TimeSpan.FromSeconds(this.PlayMark);
                    _noteBookPage.GeneralSounder.GeneralPlaySoundSlider.Value = PlayingSoundLen;
                    playsoundslidertext.Text = GetAllTime(PlayingSoundLen);
                    this._noteBookPage.ClassroomMarkPlayFlag = false;
                }
                else
                {
                    PlayingSoundLen = 0;
                }
                if (nonDuplicateMarkList == null)
                {
                    nonDuplicateMarkList = new List<ClassroomMark>();
                }
                else
                {
                    nonDuplicateMarkList.Clear();
                }
                // Collects this recording's marks by WAV path. For each begin length only the
                // first mark is kept, and later duplicates are removed from the canvas. Example:
                // begin lengths "12", "12" and "30" keep the first "12" and "30" and remove the
                // second "12".
                List<ClassroomMark> classroomMarks = new List<ClassroomMark>();
                foreach (UIElement uie in _noteBookPage.ClassroomMarkTc.Children)
                {
                    ClassroomMark mark = uie as ClassroomMark;
                    if (mark != null && mark.SoundTcPath == this.m_RecordPath)
                    {
                        classroomMarks.Add(mark);
                    }
                }
                if (this._currentClassroomMarks == null)
                {
                    this._currentClassroomMarks = new List<ClassroomMark>();
                }
                else
                {
                    this._currentClassroomMarks.Clear();
                }
                foreach (var mark in classroomMarks)
                {
                    if (!nonDuplicateMarkList.Exists(x => x.ClassroomRecordBeginLength == mark.ClassroomRecordBeginLength))
                    {
                        nonDuplicateMarkList.Add(mark);
                        this._currentClassroomMarks.Add(mark);
                    }
                    else if (_noteBookPage.ClassroomMarkTc.Children.Contains(mark))
                    {
                        _noteBookPage.ClassroomMarkTc.Children.Remove(mark);
                    }
                }

                // Stop followed by Start restarts the interval, so the first tick comes a full
                // second after Play even if the timer was already running.
                if (_soundplaytimer == null)
                {
                    _soundplaytimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
                    _soundplaytimer.Tick += StartPlaySoundTimer;
                }
                _soundplaytimer.Stop();
                _soundplaytimer.Start();
                this.SetNewMargin(1);
                _isplaysound = true;
            }
            catch (Exception)
            {
                recordstop_Click(null, null);
            }
        }

        /// <summary>
        /// 结束播放声音事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MediaPlaySoundEnd(object sender, EventArgs e)
        {
            // The end-of-media flag is held true during recordstop_Click so it switches the
            // general sounder to its play button instead of hiding it. The player is then closed
            // and nulled so the next play opens the file again.
            SoundPlayer.MediaEnded -= MediaPlaySoundEnd;
            MediaPlayerEndFlag = true;
            if (this._noteBookPage.ClassroomMarkPlayer != null)
            {
                this._noteBookPage.ClassroomMarkPlayer.RevertClassroomMark();
            }
            this.recordstop_Click(null, null);
            MediaPlayerEndFlag = false;
            SoundPlayer.Close();
            SoundPlayer = null;
        }

        /// <summary>
        /// PlayingSoundLen counts whole seconds from the timer, not from the player's position.
        /// _isplaysound blocks dragging while it is true.
        /// </summary>
        public MediaPlayer SoundPlayer;
        public int PlayingSoundLen = 0;
        public bool _isplaysound = false;
        public bool MediaPlayerEndFlag = false;//判断媒体播放是否播放完成的标志
        /// <summary>
        /// While the counter is below the slider maximum, each tick adds one second, fires every
        /// visible mark whose begin-length text equals the counter, and updates the slider and both
        /// time labels. Example: with a maximum of 125, ticks 1 to 125 advance the counter, and the
        /// 126th tick runs the end path even if the player is still running.
        /// </summary>
        private void StartPlaySoundTimer(object sender, EventArgs e)
        {
            try
            {
                if ((_noteBookPage.GeneralSounder.GeneralPlaySoundSlider.Maximum) > PlayingSoundLen)
                {
                    PlayingSoundLen++;
                    if (this._currentClassroomMarks != null)
                    {
                        foreach (ClassroomMark mark in _currentClassroomMarks)
                        {
                            // Begin lengths are compared as decimal text, so a stored "012" never
                            // matches 12.
                            if (mark.ClassroomRecordBeginLength.Equals("" + PlayingSoundLen))
                            {
                                if (mark.Visibility == Visibility.Visible)
                                {
                                    mark.IsPlaying = true;
                                    mark.Marktc_OnMouseDown(null, null);
                                }
                            }
                            // The counter is incremented before the match, so a mark at "0" would
                            // never match. It is fired on the first tick instead.
                            if (PlayingSoundLen == 1)
                            {
                                if (mark.ClassroomRecordBeginLength == (0+""))
                                {
                                    if (mark.Visibility == Visibility.Visible)
                                    {
                                        mark.IsPlaying = true;
                                        mark.Marktc_OnMouseDown(null, null);
                                    }
                                }
                            }
                        }
                    }                 
                    _noteBookPage.GeneralSounder.GeneralPlaySoundSlider.Value = this.PlayingSoundLen;
                    _noteBookPage.GeneralSounder.GeneralRecordTime.Text = GetAllTime(PlayingSoundLen);
                    playsoundslidertext.Text = GetAllTime(PlayingSoundLen);
                }
                else
                {
                    // The end path keeps the general sounder visible but shows its play button
                    // again, then reverts any mark playback.
                    MediaPlayerEndFlag = true;
                    recordstop_Click(null, null);
                    _noteBookPage.GeneralSounder.generalRecordPlay.Visibility = Visibility.Visible;
                    _noteBookPage.GeneralSounder.generalRecordPlayingBtn.Visibility = Visibility.Hidden;

                    if (this._noteBookPage.ClassroomMarkPlayer != null)
                    {
                        this._noteBookPage.ClassroomMarkPlayer.RevertClassroomMark();
                    }

                    this.SetNewMargin(0);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("StartPlaySoundTimer Exception: " + ex);
            }
        }
        /// <summary>
        /// Stops the timer and resets the counter, slider and label to 0. The general time text
        /// returns to "00:00:00" only when it had reached the full length, so a partial position
        /// stays visible.
        /// </summary>
        private void StopPlaySoundTimer()
        {
            if (_soundplaytimer != null)
            {
                _soundplaytimer.Stop();
                if (_noteBookPage.GeneralSounder.GeneralRecordTime.Text.Equals(_noteBookPage.GeneralSounder.GeneralRecordAllTime.Text))
                {
                    _noteBookPage.GeneralSounder.GeneralRecordTime.Text = "00:00:00";
                }
            }
            PlayingSoundLen = 0;
            _noteBookPage.GeneralSounder.GeneralPlaySoundSlider.Value = PlayingSoundLen;
            playsoundslidertext.Text = GetAllTime(PlayingSoundLen);
        }
        /// <summary>
        /// Set by the touch play and stop handlers to request a mark revert. recordplay_Click
        /// clears it in its else branch, and recordstop_Click clears it only when it reverts a
        /// playing mark.
        /// </summary>
        public bool StopClassroomMarkFlag = false;
        /// <summary>
        /// Reached from the stop button and programmatically with a null sender. Only a call with a
        /// sender clears HaveRecordingFlag.
        /// </summary>
        public void recordstop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _isplaysound = false;
                recordclose.Visibility = Visibility.Hidden;
                recordplay.Visibility = Visibility.Visible;
                recordstop.Visibility = Visibility.Hidden;
                playRecordtext.Visibility = Visibility.Hidden;
                if (sender != null)
                {
                    RecordTurnPageFlag.HaveRecordingFlag = false;
                }

                // The player is stopped, not closed, so the next play reuses it from the start.
                if (this.SoundPlayer != null)
                {
                    this.SoundPlayer.Stop();
                }
                StopPlaySoundTimer();
                recordplaytime.Visibility = Visibility.Visible;
                playsoundslidertext.Visibility = Visibility.Hidden;

                // Marks are reverted only while the mark player is actually playing. The touch and
                // lock-screen flags are cleared only in that case, so otherwise they stay set for
                // the next call.
                if (StopClassroomMarkFlag || sender != null || _noteBookPage.LockScreenStopPlayRecord)
                {
                    if (this._noteBookPage.ClassroomMarkPlayer != null && this._noteBookPage.ClassroomMarkPlayer.IsPlaying)
                    {//当函数从调用本函数时,需要结束标志播放
                        _noteBookPage.ClassroomMarkPlayer.RevertClassroomMark();
                        StopClassroomMarkFlag = false;
                        _noteBookPage.LockScreenStopPlayRecord = false;
                    }
                }
                //播放结束区分主动停止播放，媒体播放完毕，停止播放
                if (!MediaPlayerEndFlag)
                {
                    _noteBookPage.GeneralSounder.Visibility = Visibility.Hidden;
                }
                MediaPlayerEndFlag = false;

                stopingtext.Visibility = Visibility.Hidden;
                playRecordtext.Visibility = Visibility.Hidden;
                _noteBookPage.GeneralSounder.generalRecordPlay.Visibility = Visibility.Visible;
                _noteBookPage.GeneralSounder.generalRecordPlayingBtn.Visibility = Visibility.Hidden;
                _noteBookPage.GeneralSounder.GeneralPlaySoundSlider.Value = 0;
                recordingBorder.BorderBrush = Brushes.LightGray;
                this.SetNewMargin(0);
            }
            catch (Exception)
            {
                
            }
        }


        private void recordclose_Click(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps the close-button press from being treated as a press
            // that starts a drag.
            e.Handled = true;
            OnClose();
        }

        #region Mouse
        private void recordtc_MouseDown(object sender, MouseButtonEventArgs e)
        {
            g_zIndexCount++;
            Panel.SetZIndex(this, g_zIndexCount);
            recordtc.Focus();

            // A press during a drag that is already running changes only the z-order and starts no
            // new drag.
            if (!m_mousedown && !m_touchdown)
            {
                m_mousedown = true;
                FrameworkElement rd = this.Parent as FrameworkElement;

                Point p1 = e.GetPosition(recordtc);
                var tf = recordtc.TransformToAncestor(rd);//首先表示移动

                mouseDownPoint = tf.Transform(p1);

                mouseDownCent = tf.Transform(new Point(recordtc.ActualWidth / 2, recordtc.ActualHeight / 2));

                m_marleft = recordtc.Margin.Left;
                m_martop = recordtc.Margin.Top;
                this.Cursor = Cursors.Hand;
                // Capturing the mouse keeps move and release events coming when the pointer leaves
                // the widget during a drag.
                recordtc.CaptureMouse();
            }
            e.Handled = true;
        }

        private void recordtc_MouseMove(object sender, MouseEventArgs e)
        {
            // No drag happens during playback, and the mouse path ignores moves while a touch drag
            // is active.
            if (m_mousedown && !m_touchdown && (!_isplaysound))
            {
                Point p1 = e.GetPosition(recordtc);
                Grid rd = this.Parent as Grid;
                var tf = recordtc.TransformToAncestor(rd);
                var movePoint = tf.Transform(p1);

                var mx = movePoint.X - mouseDownPoint.X;
                // The right edge is limited with the fixed width 153.6, not the widget's actual
                // width. Example: in a grid 1920 wide with a start left of 1700 and mx = 100,
                // 1953.6 ≥ 1920, so mx becomes 66.4 and the left becomes 1766.4.
                if (m_marleft + mx + 153.6 >= rd.ActualWidth)
                {
                    mx = rd.ActualWidth - m_marleft - 153.6;
                }
                var my = movePoint.Y - mouseDownPoint.Y;
                if (Math.Abs(my) > 5 || Math.Abs(mx) > 5)
                {
                    _ismove = true;
                }
                // The bottom limit uses the actual height, and the left and top limits stop the
                // margin at 0.
                if (m_martop + my + recordtc.ActualHeight >= rd.ActualHeight)
                {
                    my = rd.ActualHeight - m_martop - recordtc.ActualHeight;
                }
                if (mx + m_marleft <= 0)
                {//左
                    mx = -m_marleft;
                }
                if (my + m_martop <= 0)
                {//上
                    my = -m_martop;
                }

                recordtc.Margin = new Thickness(m_marleft + mx, m_martop + my, 0, 0);
            }
            e.Handled = true;
        }

        private void recordtc_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("recordtc_MouseUp");
            this.Cursor = Cursors.Arrow;
            // Capture is released on every button-up, even without an active drag.
            recordtc.ReleaseMouseCapture();
            if (m_mousedown)
            {
                m_mousedown = false;
                this.Cursor = Cursors.Arrow;
            }
            e.Handled = true;
        }
        #endregion

        #region Touch
        private void recordtc_TouchDown(object sender, TouchEventArgs e)
        {
            _soundsave = true;

            g_zIndexCount++;
            Panel.SetZIndex(this, g_zIndexCount);
            recordtc.Focus();

            // A touch that began on one of the buttons sets the flag in that button's handler, so
            // the widget's own TouchDown returns here and no drag starts.
            if (m_buttonTouched)
            {
                m_buttonTouched = false;
                return;
            }
            // The first touched widget becomes the general sounder's origin only while the origin
            // is still unset.
            if (_noteBookPage.GeneralSounder.GeneralOriginSoundTc == null)
            {
                _noteBookPage.GeneralSounder.GeneralOriginSoundTc = this;
            }
            m_touchdown = true;
            FrameworkElement rd = this.Parent as FrameworkElement;

            Point p1 = e.GetTouchPoint(recordtc).Position;
            var tf = recordtc.TransformToAncestor(rd);//首先表示移动

            mouseDownPoint = tf.Transform(p1);

            mouseDownCent = tf.Transform(new Point(recordtc.ActualWidth / 2, recordtc.ActualHeight / 2));
            var w = p1.X;
            var ww = recordtc.ActualWidth;
            var y = p1.Y;
            var wh = recordtc.ActualHeight;

            m_marleft = recordtc.Margin.Left;
            m_martop = recordtc.Margin.Top;
            this.Cursor = Cursors.Hand;
            // Capturing this touch device keeps its moves coming to the widget when the finger
            // leaves its bounds.
            recordtc.CaptureTouch(e.TouchDevice);
            e.Handled = true;
        }

        private void recordtc_TouchMove(object sender, TouchEventArgs e)
        {
            if (m_touchdown &&(!_isplaysound))
            {
                Point p1 = e.GetTouchPoint(recordtc).Position;
                Grid rd = this.Parent as Grid;
                var tf = recordtc.TransformToAncestor(rd);//首先表示移动
                var testp0 = tf.Transform(new Point(0, 0));
                var testp1 = tf.Transform(new Point(recordtc.ActualWidth, 0));
                var testp2 = tf.Transform(new Point(0, recordtc.ActualHeight));
                var testp3 = tf.Transform(new Point(recordtc.ActualWidth, recordtc.ActualHeight));
                var movePoint = tf.Transform(p1);
                double offx = (mouseDownCent.X - mouseDownPoint.X + movePoint.X) * 2 - rd.ActualWidth;
                double offy = (mouseDownCent.Y - mouseDownPoint.Y + movePoint.Y) * 2 - rd.ActualHeight;

                if (offx < recordtc.ActualWidth - rd.ActualWidth)
                {
                    offx = recordtc.ActualWidth - rd.ActualWidth;
                }
                if (offx > (rd.ActualWidth - recordtc.ActualWidth))
                {
                    offx = rd.ActualWidth - recordtc.ActualWidth;
                }
                if (offy < (recordtc.ActualHeight - rd.ActualHeight))
                {
                    offy = recordtc.ActualHeight - rd.ActualHeight;
                }
                if (offy > (rd.ActualHeight - recordtc.ActualHeight))
                {
                    offy = rd.ActualHeight - recordtc.ActualHeight;
                }

                // The margin follows the same delta and clamping rules as recordtc_MouseMove,
                // including the fixed 153.6 right-edge width.
                var mx = movePoint.X - mouseDownPoint.X;
                if (m_marleft + mx + 153.6 >= rd.ActualWidth)
                {
                    mx = rd.ActualWidth - m_marleft - 153.6;
                }
                var my = movePoint.Y - mouseDownPoint.Y;
                if(Math.Abs(my)>5 || Math.Abs(mx) > 5)
                {
                    _ismove = true;
                }
                if (m_martop + my + recordtc.ActualHeight >= rd.ActualHeight)
                {
                    my = rd.ActualHeight - m_martop - recordtc.ActualHeight;
                }
                if (mx + m_marleft <= 0)
                {//左

                    mx = -m_marleft;
                }
                if (my + m_martop <= 0)
                {//上

                    my = -m_martop;
                }

                recordtc.Margin = new Thickness(m_marleft + mx, m_martop + my, 0, 0);
            }
            _soundsave = true;
            e.Handled = true;
        }
        private void recordtc_TouchUp(object sender, TouchEventArgs e)
        {
            // Only a release during an active touch drag frees the capture.
            if (m_touchdown )
            {
                m_touchdown = false;
                recordtc.ReleaseTouchCapture(e.TouchDevice);
                this.Cursor = Cursors.Arrow;
            }
            e.Handled = true;
        }


        #endregion

        private void recordtc_LostFocus(object sender, RoutedEventArgs e)
        {
            // The close button shown by a right-click stays visible only until focus leaves the
            // widget.
            recordclose.Visibility = Visibility.Hidden;
        }

        private void Recordtc_OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            recordtc.Focus();
            recordclose.Visibility = Visibility.Visible;
        }

        private void Recording_OnTouchDown(object sender, TouchEventArgs e)
        {
            _soundsave = true;
            recordclose.Visibility = Visibility.Hidden;
            // Blocks the drag that recordtc_TouchDown would otherwise start for this touch.
            m_buttonTouched = true;
            if (_noteBookPage.GeneralSounder.GeneralOriginSoundTc == null)
            {
                _noteBookPage.GeneralSounder.GeneralOriginSoundTc = this;
            }
            RecordTurnPageFlag.HaveRecordingFlag = false;
            StopRecording();
        }

        private void Recordplay_OnTouchDown(object sender, TouchEventArgs e)
        {
            recordclose.Visibility = Visibility.Hidden;
            m_buttonTouched = true;
            // Makes recordplay_Click revert any marks that are playing. The non-null sender also
            // makes this widget the general sounder's origin.
            StopClassroomMarkFlag = true;
            if (_noteBookPage.GeneralSounder.GeneralOriginSoundTc == null)
            {
                _noteBookPage.GeneralSounder.GeneralOriginSoundTc = this;
            }
            recordplay_Click(sender, null);
        }

        private void Recordstop_OnTouchDown(object sender, TouchEventArgs e)
        {
            recordclose.Visibility = Visibility.Hidden;
            m_buttonTouched = true;
            StopClassroomMarkFlag = true;
            // A null sender leaves HaveRecordingFlag set, while the flag set above still makes
            // recordstop_Click revert playing marks.
            recordstop_Click(null, null);
        }
        private void OnClose()
        {
            // Drag state and captures are cleared before the modal dialog opens, so no drag
            // continues after it closes.
            m_touchdown = false;
            recordtc.ReleaseMouseCapture();
            recordtc.ReleaseAllTouchCaptures();
            // Mode 0 leaves the dialog's panels as the XAML declares them. The widget is deleted
            // only when the user confirms.
            ConfirmBox confirmBox = new ConfirmBox(0);
            confirmBox.record.Visibility = Visibility.Visible;
            if (Window1.s_notePageWin != null)
            {
                confirmBox.Owner = Window1.s_notePageWin;
            }
            confirmBox.ShowDialog();
            if (confirmBox.IsConfirmed)
            {
                this.DeleteSound();
            }
        }
        /// <summary>
        /// 当前正在录制音乐
        /// </summary>
        public void CurrentRecording()
        {
            // The border animation auto-reverses and runs 1.5 times. Its completion handler
            // restores a 2 px light-gray border. Removing the handler before adding it keeps one
            // subscription across repeated calls.
            Storyboard story = this.FindResource("borderStory") as Storyboard;
            if (story != null)
            {
                story.AutoReverse = true;
                story.RepeatBehavior = new RepeatBehavior(1.5);
                story.Completed -= Storyboard_Completed;
                story.Completed += Storyboard_Completed;
                story.Begin();
            }
        }
        private void recordcloseimg_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            OnClose();
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            recordingBorder.BorderThickness = new Thickness(2);
            recordingBorder.BorderBrush = Brushes.LightGray;
        }

        /// <summary>
        /// Pauses without resetting: the timer and player stop, but PlayingSoundLen keeps its
        /// value, and the slider and labels show it so PlayStopingSound can resume there.
        /// </summary>
        public void StopPlayingSound()
        {
            if (_soundplaytimer != null)
            {
                _soundplaytimer.Stop();
            }
            stopingtext.Visibility = Visibility.Visible;
            playRecordtext.Visibility = Visibility.Collapsed;
            recordplay.Visibility = Visibility.Visible;
            recordstop.Visibility = Visibility.Collapsed;
            _noteBookPage.GeneralSounder.GeneralPlaySoundSlider.Value = PlayingSoundLen;
            _noteBookPage.GeneralSounder.GeneralRecordTime.Text = GetAllTime(PlayingSoundLen);
            playsoundslidertext.Text = GetAllTime(PlayingSoundLen);
            if (this.SoundPlayer != null)
            {
                this.SoundPlayer.Stop();
            }
        }
       
        /// <summary>
        /// Resumes from the slider position, cut to whole seconds. Example: a slider value of 42.7
        /// sets PlayMark to 42 and raises the page flag, so recordplay_Click seeks the player to 42
        /// s and starts the counter at 42. A slider at 0 sets PlayMark to 0 and plays from the
        /// start.
        /// </summary>
        public void PlayStopingSound()
        {
            if (_noteBookPage.GeneralSounder.GeneralPlaySoundSlider.Value == 0)
            {
                this.PlayMark = 0;
            }
            else 
            {
                recordplay.Visibility = Visibility.Hidden;
                recordstop.Visibility = Visibility.Visible;
                stopingtext.Visibility = Visibility.Hidden;
                playRecordtext.Visibility = Visibility.Visible;
                this.PlayMark = (int)_noteBookPage.GeneralSounder.GeneralPlaySoundSlider.Value;
                _noteBookPage.ClassroomMarkPlayFlag = true;   
            }
            // Playback restarts on the general sounder's origin widget, which need not be this
            // one. The call throws if no origin has been set.
            _noteBookPage.GeneralSounder.GeneralOriginSoundTc.recordplay_Click(null, null);
        }
    }
}
