/*
 * A WPF marker for a classroom recording on a note page, rotated to match the display orientation
 * when it is created. It is placed into a Grid either fresh (SetMarkPosition) or from saved data
 * (SetLoadRecordTcInfo), and SaveRecord writes its position back as a PageRecInfo. A click or
 * touch finds the SoundTc whose record path matches, loads it into the page's shared
 * GeneralSounder, and starts playback. BookPage.ClassroomMarkPlayer holds the mark currently
 * playing, so that starting one mark resets the visuals of the one before it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LeNoteApi;
using static LeNoteApi.BookClass;
using TelveRia.Helpers;
using TelveRia.NotePage;

namespace TelveRia.SoundClass
{
    public partial class ClassroomMark
    {
        private readonly int _classRoomCount;
        public int SoundIndex;
        public bool HaveSaveMark { set; get; }
        public NotePage.NoteBookPage BookPage;

        public string SoundTcPath;
        public string ClassroomRecordBeginLength { get; set; }
        /// <summary>
        /// SaveRecord adds SoundIndex to this base to form RecIndex; for example, SoundIndex 3
        /// gives int.MaxValue - 97.
        /// </summary>
        private readonly int _maxMarkIndex = int.MaxValue - 100;



        public System.Windows.Media.Animation.Storyboard SmallIconStoryboard;
        public System.Windows.Media.Animation.Storyboard BigIconStoryboard;

        public SoundTc ParentSoundTc { set; get; }
        public bool IsPlaying;
        public ClassroomMark(NotePage.NoteBookPage bookPage, int count, int soundindex, string recordPath,
            string length)
        {
            InitializeComponent();
            _classRoomCount = count;
            this.BookPage = bookPage;
            this.SoundIndex = soundindex;
            HaveSaveMark = true;
            this.SoundTcPath = recordPath;
            this.ClassroomRecordBeginLength = length;

            // Rotation codes 0, 1, 2 and 3 map to 0, 270, 180 and 90 degrees; any other code
            // leaves the angle as the XAML sets it.
            var rotationType = SNoteAPI.GetDisplayAutoRotation();
            if (rotationType == 0)
            {
                ClassroomMarkAngle.Angle = 0;
            }
            else if (rotationType == 1)
            {
                ClassroomMarkAngle.Angle = 270;
            }
            else if (rotationType == 2)
            {
                ClassroomMarkAngle.Angle = 180;
            }
            else if (rotationType == 3)
            {
                ClassroomMarkAngle.Angle = 90;
            }

        }

        /// <summary>
        /// 将标记插入到容器中并设置其位置。
        /// </summary>
        public void SetMarkPosition(Grid gd, double left, double top)
        {
            try
            {
                // The insert index is _classRoomCount - 1, so a count of 0 or one larger than the
                // grid's child count throws. The catch swallows that, and the margin below is then
                // left unset.
                gd.Children.Insert(_classRoomCount - 1, this);
                marktc.HorizontalAlignment = HorizontalAlignment.Left;
                marktc.VerticalAlignment = VerticalAlignment.Top;
                marktc.Margin=new Thickness(left,top,0,0);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// 切换页码保存当前页码录音信息。
        /// </summary>
        public int SaveRecord(List<PageRecInfo> pageRecInfo, int isclose = 0)
        {
            // The mark must already sit in a Panel. Its top-left corner relative to that panel is
            // divided by the primary screen size to give a fraction; for example, X 960 on a
            // 1920-wide screen gives RecX 0.5.
            var mw = Parent as Panel;
            var visual = marktc.TransformToAncestor(mw);
            var mwt = mw.ActualWidth;
            var mwh = mw.ActualHeight;
            var screenWidth = SystemParameters.PrimaryScreenWidth;
            var screenHeight = SystemParameters.PrimaryScreenHeight;
            var newP = visual.Transform(new Point(0, 0));


            var rcindex = _maxMarkIndex + SoundIndex;
            var pageRecInfo1 = new PageRecInfo
            {
                RecIndex = rcindex,
                RecId = SoundIndex,
                RecX = newP.X / screenWidth,
                RecY = newP.Y / screenHeight,
                IsMove = this.Visibility == Visibility.Visible,
                RecPath = SoundTcPath,
                RecLenth = Convert.ToString(ClassroomRecordBeginLength)
            };
            // The panel counts as landscape only when it is strictly wider than tall, so a square
            // panel is stored as 0.
            if (mwt > mwh)
            {
                pageRecInfo1.Transverse = 1; // 横屏
            }
            else
            {
                pageRecInfo1.Transverse = 0;

            }

            // Margin.Left is stored in RecHeight and Margin.Top in RecWidth. SetLoadRecordTcInfo
            // reads them back in the same pairing, so the two must change together.
            pageRecInfo1.RecHeight = marktc.Margin.Left;
            pageRecInfo1.RecWidth = marktc.Margin.Top;


            // Duplicates are detected only as far as PageRecInfo's equality defines them.
            if (!pageRecInfo.Contains(pageRecInfo1)) // 避免重复插入
            {
                pageRecInfo.Add(pageRecInfo1);
            }

            HaveSaveMark = true;
            return 1;



        }


        /// <summary>
        /// Restores the idle look and stops both icon animations started by Marktc_OnMouseDown.
        /// </summary>
        public void RevertClassroomMark()
        {
            this.StopMarkGrid.Visibility = Visibility.Visible;
            this.PlayMarkGrid.Visibility = Visibility.Hidden;
            this.PlayClassroomBack.Visibility = Visibility.Collapsed;
            this.NormalClassroomBack.Visibility = Visibility.Visible;
            if (SmallIconStoryboard != null) SmallIconStoryboard.Stop();
            if (BigIconStoryboard != null) BigIconStoryboard.Stop();
            IsPlaying = false;


        }


        public void SetLoadRecordTcInfo(PageRecInfo PageRecInfo, Grid gd, double mwt, double mwh)
        {
            mwt = SystemParameters.PrimaryScreenWidth;
            mwh = SystemParameters.PrimaryScreenHeight;
            if (gd == null)
            {
                // With no grid given, the current parent is used. Adding to a grid throws if the
                // mark is still a child of another element.
                gd = Parent as Grid;
            }
            gd.Children.Add(this);

            marktc.HorizontalAlignment = HorizontalAlignment.Left;
            marktc.VerticalAlignment = VerticalAlignment.Top;
            marktc.Visibility = Visibility.Visible;
            this.SoundIndex = PageRecInfo.RecId;
            // Restores the saved margin, with left from RecHeight and top from RecWidth, as
            // SaveRecord wrote them.
            marktc.Margin = new Thickness(PageRecInfo.RecHeight, PageRecInfo.RecWidth, 0, 0);


        }
        public void Marktc_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (StopMarkGrid.Visibility == Visibility.Visible)
            {
                StopMarkGrid.Visibility = Visibility.Hidden;

            }
            this.PlayMarkGrid.Visibility = Visibility.Visible;
            this.PlayClassroomBack.Visibility = Visibility.Visible;
            this.NormalClassroomBack.Visibility = Visibility.Collapsed;


            SmallIconStoryboard =
                FindResource("smallIconStoryboard") as
                    System.Windows.Media.Animation.Storyboard;
            if (SmallIconStoryboard != null)
            {
                SmallIconStoryboard.AutoReverse = true;
                SmallIconStoryboard.Begin();

            }
            BigIconStoryboard =
                FindResource("bigIconStoryboard") as
                    System.Windows.Media.Animation.Storyboard;
            if (BigIconStoryboard != null)
            {
                BigIconStoryboard.AutoReverse = true;
                BigIconStoryboard.Begin();

            }

            // These flags tell the page that mark playback, not recording, is under way.
            RecordTurnPageFlag.HaveRecordingFlag = false;
            BookPage.ClassroomMarkPlayFlag = true;
            var soundTc = BookPage.AllSoundList.Find(sound => sound.m_RecordPath.Equals(SoundTcPath));
            // When no sound matches the path, the method returns with the mark already showing its
            // playing visuals.
            if (soundTc == null) return;
            // AllTime is parsed as a time of day and turned into seconds for the slider maximum;
            // for example, "00:02:05" gives 125.
            var time1 = Convert.ToDateTime(soundTc.AllTime);
            var h = Convert.ToInt16(time1.Hour);
            var minute = Convert.ToInt16(time1.Minute);
            var second = Convert.ToInt16(time1.Second);
            var st = h*(60*60) + minute*(60) + second;

            // Playback starts at the begin length stored for this mark; a null string converts to
            // 0, and a non-numeric one throws.
            soundTc.PlayMark = Convert.ToInt32(ClassroomRecordBeginLength);


            BookPage.GeneralSounder.GeneralSoundBookPage = BookPage;
            BookPage.GeneralSounder.Visibility = Visibility.Visible;
            if (!BookPage.GeneralSoundPlayerTc.Children.Contains(BookPage.GeneralSounder))
            {
                BookPage.GeneralSoundPlayerTc.Children.Add(BookPage.GeneralSounder);
                BookPage.GeneralSounder.Visibility = Visibility.Visible;
            }


            BookPage.GeneralSounder.GeneralRecordCreateTime.Text = soundTc.recordCreateTime.Text;
            BookPage.GeneralSounder.GeneralPlaySoundSlider.Maximum = st;
           
            BookPage.GeneralSounder.GeneralRecordCreateTime.Visibility = Visibility.Visible;

            // Another mark that is still playing is reset before this one takes over as the page's
            // current player.
            if (BookPage.ClassroomMarkPlayer != null)
            {
                if (!Equals(BookPage.ClassroomMarkPlayer, this))
                {
                    if (BookPage.ClassroomMarkPlayer.IsPlaying)
                        BookPage.ClassroomMarkPlayer.RevertClassroomMark();
                }
            }
            
            BookPage.ClassroomMarkPlayer = this;
            BookPage.GeneralSounder.GeneralOriginSoundTc = soundTc;
            BookPage.GeneralSounder.GeneralOriginSoundTc.StopClassroomMarkFlag = false;
            // A null sender only prepares the shared player without starting playback; the touch
            // handler passes its sender, so a touch does start playback.
            if (sender == null) return;
           
            soundTc.recordplay_Click(null, null);
        }
        /// <summary>
        /// 触摸与鼠标点击相同。
        /// </summary>
        private void Marktc_OnTouchDown(object sender, TouchEventArgs e)
        {
            Marktc_OnMouseDown(sender, null);
        }
    }
}
