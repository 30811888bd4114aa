/*
 * A WPF user control that wraps one image element (Control.leimage) placed on a notebook page. It
 * handles placing, loading, saving, selecting, touch-moving and deleting that image. NewTC places
 * a picture from a file: it copies the file into the page folder as "<index>.png" and sizes and
 * centres it through SetNewTCInfo. NewLoadTC rebuilds a saved image from a PageImgInfo. SaveTC
 * turns the current position, size, crop and angle into a new PageImgInfo, with position and size
 * as fractions of the landscape screen size. The control must already be a child of a Panel before
 * ContainsPoint, SaveTC or DeleteTC are called, because they work through Parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using KTPenEngine.Extension;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.IO;
using Path = System.IO.Path;
using LeNoteApi;
using TelveRia.Helpers;
using System.Windows.Ink;

namespace PENAPIFUN
{
    /// <summary>
    /// MyTC.xaml 的交互逻辑
    /// </summary>
    public partial class MyTC : System.Windows.Controls.UserControl
    {
        private double mouseDownXscale2 = 1;
        private double mouseDownYscale2 = 1;
        private bool m_canundo;
        /// <summary>
        /// Type codes passed in as nTcType; image loading and display in this class run only for
        /// tctypeFile.
        /// </summary>
        public const UInt32 tctypeText=1;
        public const UInt32 tctypeFile=3;
        public const int default_frame_w = 300;
        public const int default_frame_h = 300;
        public const int default_image_w = 200;
        public const int default_image_h = 200;

        /// <summary>
        /// Size bounds checked in SetNewTCInfo and SetLoadTCInfo; the minimums also stop the shrink
        /// loop in SetNewTCInfo.
        /// </summary>
        public const int min_frame_w = 100;
        public const int min_frame_h = 100;
        public const int max_frame_w = 1300;
        public const int max_frame_h = 1000;

       public const UInt32 default_Font_Size = 15;
       public const UInt32 default_Font_Color = 0xff0000ff;
       public const UInt32 default_Font_HJG = 10;
       public const string default_FontName="simhei.ttf";

        private UInt32 m_tctype = tctypeFile;
        private UInt32 m_FontSize = default_Font_Size;
        public UInt32 m_FontColor = default_Font_Color;
        private UInt32 m_FontHJG = default_Font_HJG;
        private string m_FontName = default_FontName;
        public bool m_isneedsave;
        public bool m_issave;
        private int m_tcindex;
        private double m_angle;
        public static bool m_isframedit = false;

        /// <summary>
        /// The last display rotation mode read from SNoteAPI, shared by all instances; -1 means
        /// none has been read yet.
        /// </summary>
        static int mod = -1;
        static int m_modell=-1;
        static bool istext = false;
        /// <summary>
        /// Shared by every instance, so new and activated images each take a higher z-index and
        /// draw above the others. Loaded images raise it to at least their saved zindex.
        /// </summary>
        static int g_topZIndex = 1;
        public static bool ischanged = true;
        private int m_tuchstate;
        private bool m_touchdown4;
        private bool m_down4;
        private bool m_down;
        private Point mouseDownCent;
        private Point mouseDownPoint;
        private double mouseDownAngle;
        private string m_fileName;
        private string m_oldfileName;
        private string m_Savefileaddress;
        private string m_SaveImagePath;
        private bool isactive;

        public BitmapSource m_imgSource;
        private double _pmca;
        
        /// <summary>
        /// Set to 1 by deletion and consumed once by isedit.
        /// </summary>
        private int m_isDeleted = 0;
        public string m_mrtext;
        private System.Windows.Threading.DispatcherTimer timer = null;
        public bool timestart = false;
        public bool My_TouchSituation = true;
        public bool touchrota = false;
        private WriteableBitmap new_draimg;

        /// <summary>
        /// The index names the page-folder copy "&lt;index&gt;.png" and is saved as ImgId.
        /// </summary>
        public MyTC(int index)
        {
            InitializeComponent();
            Control.leimage.Width = default_frame_w;
            Control.leimage.Height = default_frame_h;
            m_tcindex = index;
        }

        private void MyTC_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Encodes the bitmap as a single-frame PNG; File.Create overwrites any existing file at
        /// that path.
        /// </summary>
        public void SaveImage(BitmapSource bitmapS, string fileName)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            //将要保存的图片压进去
            encoder.Frames.Add(BitmapFrame.Create(bitmapS));
            //最后创建一个文件瑞，图片要保存的路径
            using (Stream stream = File.Create(fileName))
            {
                //保存图片
                encoder.Save(stream);
                encoder = null;
            }
        }
        /// <summary>
        /// Mode 1 first commits the pending clip and marks the control as saved; any other mode
        /// only deselects.
        /// </summary>
        public void UnActive(int activemode=0)
        {
            if (activemode == 1)
            {
                Control.leimage.OnClipCompleted();
                m_issave=true;
            }
            Control.leimage.IsSelected = false;
        }

        /// <summary>
        /// Returns true once right after a deletion, resetting the flag so the next call falls
        /// through. Otherwise it returns true while the control is visible and m_isneedsave is set.
        /// </summary>
        public bool isedit()
        {
            if (m_isDeleted == 1)
            {
                m_isDeleted = 0;/////禁用isedit()在点图片时会弹出对话框的问题
                return true;
            }
            
            if (Control.Visibility == System.Windows.Visibility.Visible && m_isneedsave == true)
            {
                return true;
            }
            return false;
        }
        public void hidanjian()
        {

        }

        #region  设置图片信息
        //设置文本、图片信息
        public void SetNewTCInfo(Double[] dITTansforminfo, UInt32[] nTextFontInfo, string sfontname,
            string stext,BitmapSource imgSource,Grid gd)
        {
            // Half the work area, used as the screen centre when placing a new image.
            double scrw = SystemParameters.WorkArea.Width/2;;
            double scrh = SystemParameters.WorkArea.Height/2;
            // Either gd or the control's Parent must be a Grid, because its actual size is read
            // next.
            if (gd == null)
            {
                gd = Parent as Grid;
            }
           
            double frameW = gd.ActualWidth;
            double frameH = gd.ActualHeight;
            double textW = Control.leimage.ActualWidth;
            double textH = Control.leimage.ActualHeight;
            
            if (textW < min_frame_w || textW > max_frame_w)
                textW = scrw;
            if (textH < min_frame_h || textH > max_frame_h)
                textH = scrh;

            //从内存加载数据
            if (dITTansforminfo != null)
            {
              
                //控件左上角坐标x、y、所在显示层都是在窗体上的位置
                double ctrlLTx = dITTansforminfo[0] * frameW;
                // The transform array holds [0],[1] as the left-top fractions, [2],[3] as the
                // width and height fractions, [4] as the angle in degrees and [5],[6] as the
                // right-bottom fractions, all fractions of the grid's actual size. For example,
                // [0]=0.1 on a 1000-wide grid puts the left edge at 100.
                double ctrlLTy = dITTansforminfo[1] * frameH;
                double ctrlW = dITTansforminfo[2] * frameW;
                double ctrlH = dITTansforminfo[3] * frameH;
                double ctrlA = dITTansforminfo[4];
                double oldangle = m_angle;
                m_angle = dITTansforminfo[4];
                double ctrlRBx = dITTansforminfo[5] * frameW;
                double ctrlRBy = dITTansforminfo[6] * frameH;

                Control.leimage.Width = ctrlW;
                Control.leimage.Height = ctrlH;
                double ax = (ctrlLTx + ctrlRBx) / 2;
                double ay = (ctrlLTy + ctrlRBy) / 2;
                double txw = ctrlW / 2;
                double tyw = ctrlH / 2;

                System.Windows.Controls.Canvas.SetLeft(Control.leimage,ctrlLTx);
                System.Windows.Controls.Canvas.SetTop(Control.leimage,ctrlLTy);
                Control.leimage.RotateAngle = m_angle;
                
            }
            else
            {
                int ss = 0;

                if (imgSource != null)
                {
                    int pixelWidth = imgSource.PixelWidth;
                    int pixelHeight = imgSource.PixelHeight;

                    // Shrinks by 3/4 in integer steps until the image fits in half the work area.
                    // For example, 2000x1500 against 960x520 goes 1500x1125, 1125x843, 843x632,
                    // then 632x474, which fits.
                    while (pixelWidth > scrw || pixelHeight > scrh)
                    {
                        // This stops the loop once either side drops below 100. An extreme shape
                        // like 5000x50 breaks at once and keeps its full size.
                        if (pixelWidth < min_frame_w || pixelHeight < min_frame_h)
                        {
                            break;
                        }
                        pixelWidth = pixelWidth * 3 / 4;
                        pixelHeight = pixelHeight * 3 / 4;
                    }

                    // The frame is 40 larger than the scaled pixels; the 632x474 example gives a
                    // 672x514 frame.
                    Control.leimage.Width = pixelWidth + 40;
                    Control.leimage.Height = pixelHeight + 40;
                }
                else
                {
                    Control.leimage.Width = default_frame_w;
                    Control.leimage.Height = default_frame_h;
                }

                // Modes 1 and 3 swap the half-width and half-height when centring; modes 0 and 2
                // use them as they are. Any other value leaves the Canvas position untouched.
                ss = SNoteAPI.GetDisplayAutoRotation();
                if (ss != mod)
                {
                    mod = ss;
                }

                if (ss == 0)
                {
                    System.Windows.Controls.Canvas.SetLeft(Control.leimage, scrw - Control.leimage.Width / 2);
                    System.Windows.Controls.Canvas.SetTop(Control.leimage, scrh - Control.leimage.Height / 2);
                    
                }
                else if (ss == 1)
                {
                    System.Windows.Controls.Canvas.SetLeft(Control.leimage, scrh - Control.leimage.Width / 2);
                    System.Windows.Controls.Canvas.SetTop(Control.leimage, scrw - Control.leimage.Height / 2);
                    
                }
                else if (ss == 2)
                {
                    System.Windows.Controls.Canvas.SetLeft(Control.leimage, scrw - Control.leimage.Width / 2);
                    System.Windows.Controls.Canvas.SetTop(Control.leimage, scrh - Control.leimage.Height / 2);
                    
                }
                else if (ss == 3)
                {
                    System.Windows.Controls.Canvas.SetLeft(Control.leimage, scrh - Control.leimage.Width / 2);
                    System.Windows.Controls.Canvas.SetTop(Control.leimage, scrw - Control.leimage.Height / 2);
                }
                // A new image keeps the current m_angle rather than reading one from SNoteAPI.
                Control.leimage.RotateAngle = m_angle;
                
            }


            // This is set after sizing in both branches, so a null imgSource leaves a
            // default-sized frame with no picture.
            Control.leimage.Image = imgSource;


            Control.Visibility = Visibility.Visible;

            m_tuchstate = 0;


        }


        //设置图片的附加信息
        public void SetLoadTCInfo(BookClass.PageImgInfo PageImgInfo, double[] dITTansforminfo, UInt32[] nTextFontInfo, string sfontname,
            string stext, BitmapSource imgSource,Grid gd, double mwt, double mwh, bool islist = false)
        {
            // List thumbnails drop the minimum size so they can render smaller than the normal
            // frame.
            if (islist)
            {
                Control.leimage.MinHeight = 0;
                Control.leimage.MinWidth = 0;
            }
            // A NaN size falls back to the primary screen size, ordered so width is the larger. A
            // 1080x1920 screen becomes 1920x1080, the same orientation SaveTC divides by.
            if (double.IsNaN(mwt) || double.IsNaN(mwh))
            {//如果是空的需要取计算机的屏幕宽高
                mwt = SystemParameters.PrimaryScreenWidth;
                mwh = SystemParameters.PrimaryScreenHeight;
                //如果横屏中 需要宽高调换
                if (mwt < mwh)
                {
                    //宽高调换
                    double t = mwh;
                    mwh = mwt;
                    mwt = t;
                }
            }
            double scrw = SystemParameters.WorkArea.Width / 2;
            double scrh = SystemParameters.WorkArea.Height /2;
            if (gd == null)
            {
                gd = Parent as Grid;
            }

            double frameW = mwt;
            double frameH = mwh;
            double textW = Control.leimage.ActualWidth;
            double textH = Control.leimage.ActualHeight;


            if (textW < min_frame_w || textW > max_frame_w)
                textW = scrw;
            if (textH < min_frame_h || textH > max_frame_h)
                textH = scrh;

            
            // Only the file type assigns the image and makes the control visible; for other types
            // both are left as they were.
            if (m_tctype == tctypeFile)
            {
               
                Control.leimage.Image = imgSource;


                Control.Visibility = Visibility.Visible;
            }

            //控件左上角坐标x、y、所在显示层都是在窗体上的位置
            double ctrlLTx = PageImgInfo.ImgLX * frameW;//左上角坐标
            double ctrlLTy = PageImgInfo.ImgLY * frameH;//左上角坐标
            // Position and size are stored fractions scaled by the frame size. The crop rectangle
            // is used as stored, in source pixels as SaveTC writes them.
            double ctrlLTRecx = PageImgInfo.ImgRecX;//左上角坐标(矩形框比例)
            double ctrlLTRecy = PageImgInfo.ImgRecY;//左上角坐标(矩形框比例)
            double ctrlW = PageImgInfo.ImgWidth * frameW;//宽(比例)
            double ctrlH = PageImgInfo.ImgHeight * frameH;//高(比例)
            double ctrlRecW = PageImgInfo.ImgRecWidth;//矩形框的宽
            double ctrlRecH = PageImgInfo.ImgRecHeight;//矩形框的高
            double ctrlA = PageImgInfo.ImgAngle;//旋转角度
            double oldangle = m_angle;
            m_angle = PageImgInfo.ImgAngle;
            
            System.Windows.Controls.Canvas.SetLeft(Control.leimage, ctrlLTx);
            System.Windows.Controls.Canvas.SetTop(Control.leimage, ctrlLTy);
            Control.leimage.CropRect = new Rect(ctrlLTRecx, ctrlLTRecy, ctrlRecW,ctrlRecH);
            Control.leimage.Width = ctrlW;
            Control.leimage.Height = ctrlH;
            Control.leimage.RotateAngle = m_angle;

            m_tuchstate = 0;
            // Loaded images start deselected.
            Control.leimage.IsSelected = false;
        }

        #endregion

        //新建图片
        public void NewTC(Grid gd, Double[] dITTansforminfo, UInt32[] nTextFontInfo, string sfontname,
            string stext, string sfilename, UInt32 nTcType, long notebookid, long pageid, int category)
        {

            m_issave = true;
            m_mrtext = stext;
            BitmapSource imgSource = null;
            //分文本和图片
            m_tctype = nTcType;
            if (m_tctype == tctypeFile)
            {
                m_fileName = BookClass.GetPagePath(notebookid, pageid) + "\\" +
                                 sfilename;
                
                if (m_fileName != null)
                {
                    // The category goes in as the second argument with angle 0. _pmca records the
                    // SNoteAPI angle at creation; SaveTC saves it as ca, and it is passed back on
                    // reload.
                    imgSource = GetNewBitmapSource(m_fileName, category,0);
                    _pmca = SNoteAPI.getangle();
                }
                   
            }

            // Adding to the grid sets Parent, which later calls such as SaveTC, ContainsPoint and
            // DeleteTC rely on.
            gd.Children.Add(this);
            if (notebookid != 0)
            {
                // The caller's file name is kept as the original (saved as ImgOldPath); the
                // working copy is named after the index, e.g. index 3 gives "3.png".
                m_Savefileaddress = sfilename;
                m_SaveImagePath = m_tcindex + ".png";
            }
            else
            {
                m_Savefileaddress = sfilename;
                m_SaveImagePath = m_tcindex + ".png";
            }
            
            // The full path of the original inside the page folder; deletion removes this file
            // too.
            m_oldfileName = Path.Combine(BookClass.GetPagePath(notebookid, pageid), m_Savefileaddress);

            // The copy is made only if "<index>.png" does not exist yet, and only then does
            // m_fileName switch to it; otherwise it keeps pointing at the original.
            if (File.Exists(m_fileName))
            {
                string copypath = Path.Combine(BookClass.GetPagePath(notebookid, pageid), m_SaveImagePath);
                if (!File.Exists(copypath))
                {
                    File.Copy(m_fileName, copypath);
                    m_fileName = copypath;
                }
            }
            // Post-increment: this image takes the current top value, and the counter moves past
            // it for the next one.
            Panel.SetZIndex(this, g_topZIndex++);
            SetNewTCInfo(dITTansforminfo, nTextFontInfo, sfontname, stext, imgSource,gd);
            // Marks the image as unsaved so isedit reports true while it is visible.
            m_isneedsave = true;
        }

        public Rect GetImageRect()
        {
            return Rect.Empty;
        }
        public bool ContainsPoint(Point p)
        {
            // The image rectangle is grown by a handle margin on every side so touches on the
            // corner handles count as hits. Its four corners are mapped into the parent's
            // coordinates.
            double handleMargin = DP.CalcValueByWidth(42);

            // Parent must be a Panel that is an ancestor of leimage, or TransformToAncestor cannot
            // map the corners.
            Panel parentGrid = Parent as Panel;
            GeneralTransform transform = Control.leimage.TransformToAncestor(parentGrid);
            int ss = 0;
            //图片四个角的坐标尺标
            Point point1 = transform.Transform(new Point(0-handleMargin, 0-handleMargin));
            Point point2 = transform.Transform(new Point(Control.leimage.ActualWidth + handleMargin, 0-handleMargin));
            Point point3 = transform.Transform(new Point(Control.leimage.ActualWidth + handleMargin, Control.leimage.ActualHeight + handleMargin));
            Point point4 = transform.Transform(new Point(0-handleMargin, Control.leimage.ActualHeight + handleMargin));

            //横竖屏状态
            ss = SNoteAPI.GetDisplayAutoRotation();
            
            Point point = p;
            if (ss != m_modell)
            {
                m_modell = ss;
            }

            // The touch point is remapped for rotated displays. In mode 1, (x,y) becomes (y,
            // screenWidth-x), so (100,200) on a 1920-wide screen becomes (200,1820). Mode 3 gives
            // (screenHeight-y, x); modes 0 and 2 keep the point.
            if (ss == 0)
            {
                point = p;
            }
            else if (ss == 1)
            {
                point.X = p.Y;
                point.Y = SystemParameters.PrimaryScreenWidth - p.X;
            }
            else if (ss == 2)
            {
                point = p;
            }
            else if (ss == 3)
            {
                point.X = SystemParameters.PrimaryScreenHeight - p.Y;
                point.Y = p.X;
            }
            List<Point> pointlist = new List<Point>();
            pointlist.Add(point1);
            pointlist.Add(point2);
            pointlist.Add(point3);
            pointlist.Add(point4);
            // The corners are in order top-left, top-right, bottom-right, bottom-left, forming a
            // closed quadrilateral.
            return IsInPolygon2(point, pointlist);
        }

        /// <summary>
        /// 判断一个点是否在多边形区域内。
        /// </summary>
        /// <param name="checkPoint">检测点</param>
        /// <param name="polygonPoints">多边形坐标集合</param>
        /// <returns>true在，false不在</returns>
        public static bool IsInPolygon2(Point checkPoint, List<Point> polygonPoints)
        {
            // Ray casting to the right: an odd number of edge crossings means inside. For the
            // square (0,0),(10,0),(10,10),(0,10) and point (5,5), only the right edge is crossed,
            // so the count is 1 and the result is true.
            int intersectionCount = 0;//交点总数
            int pCount = polygonPoints.Count;
            // The list must hold at least one point, since index 0 is read unconditionally.
            Point p1 = polygonPoints[0];

            // i runs to pCount with modulo, so the last pass closes the edge from the final point
            // back to the first.
            for (int i = 1; i <= pCount; i++)
            {
                Point p2 = polygonPoints[i % pCount];
                //p5纵坐标一定要在多边形端点纵坐标之间
                if (checkPoint.Y <= Math.Max(p1.Y, p2.Y) && checkPoint.Y > Math.Min(p1.Y, p2.Y))
                {
                    //p5横坐标小于线段x1和x2大值
                    if (checkPoint.X <= Math.Max(p1.X, p2.X))
                    {
                        //除去水平线的情况
                        if (p1.Y != p2.Y)
                        {
                            //射线与线段交点的x坐标
                            double intersectionX = (checkPoint.Y - p1.Y) * (p2.X - p1.X) / (p2.Y - p1.Y) + p1.X;
                            //边是垂线或者交点的x在checkpoint的右边
                            if (p1.X == p2.X || checkPoint.X <= intersectionX)
                            {
                                intersectionCount++;
                            }
                        }
                    }
                }
                p1 = p2;
            }
            if (intersectionCount % 2 == 0)
                return false;
            return true;
        }
        public BitmapSource GetNewBitmapSource(string filepath,int n,double _ymg=0)
        {
            // _ymg is passed as the angle-like third argument; the last two arguments are always
            // 0.
            return SNoteAPI.api_PathToImgControlAddPic(filepath,n,_ymg, 0, 0);
        }
        //加载图片
        public BitmapSource NewLoadTC(string sfilename, UInt32 nTcType, int nTcImageId,
            BookClass.PageImgInfo PageImgInfo, long noteid, long pageid)
        {
            BitmapSource imgSource = null;
            //分文本和图片
            m_tctype = nTcType;
            if (m_tctype == tctypeFile)
            {
                // The image is decoded from the original file (ImgOldPath), not from the
                // "<index>.png" copy named by sfilename, and the stored ca is passed along.
                string s = BookClass.GetPagePath(noteid, pageid);

                s = s + "\\" + sfilename;
                m_SaveImagePath = sfilename;
                m_Savefileaddress = PageImgInfo.ImgOldPath;
                // With a null ImgOldPath, m_fileName and m_oldfileName keep their previous values;
                // on a fresh control those are null, so no image is loaded.
                if (m_Savefileaddress != null)
                {
                    m_fileName =s;
                    m_oldfileName = Path.Combine(BookClass.GetPagePath(noteid, pageid),
                                   m_Savefileaddress);
                }
                    
                if (m_fileName != null)
                {
                    _pmca = PageImgInfo.ca;
                    imgSource = GetNewBitmapSource(m_oldfileName, 0,_pmca);
                }                    
            }
            return imgSource;
        }
        //加载图片文件
        public void NewLoadTC(Grid gd, Double[] dITTansforminfo, UInt32[] nTextFontInfo, string sfontname,
            string stext, BookClass.PageImgInfo PageImgInfo, double wt, double wh, BitmapSource imgSource, bool islist=false)
        {
            
            m_mrtext = stext;
            gd.Children.Add(this);
            // Keeps the shared top value at least as high as any loaded image, so a later
            // activation draws above everything already on the page.
            if (PageImgInfo.zindex > g_topZIndex)
                g_topZIndex = PageImgInfo.zindex;
            Panel.SetZIndex(this, PageImgInfo.zindex);
            SetLoadTCInfo(PageImgInfo, dITTansforminfo, nTextFontInfo, sfontname, stext, imgSource, gd,wt,wh, islist);
            
            m_isneedsave = true;
        }
        //加载图片文件
        public void NewLoadTC(Grid gd, Double[] dITTansforminfo, UInt32[] nTextFontInfo, string sfontname,
            string stext,string sfilename, UInt32 nTcType, int nTcImageId,
            BookClass.PageImgInfo PageImgInfo,double wt,double wh,long noteid, long pageid, bool islist = false)
        {
            // Decodes the image first, then places it through the other overload.
            BitmapSource imgSource = NewLoadTC(sfilename, nTcType, nTcImageId, PageImgInfo, noteid,pageid);
            NewLoadTC( gd, dITTansforminfo,  nTextFontInfo,  sfontname,  stext,
             PageImgInfo,  wt,  wh,  imgSource, islist);
        }
        //保存图片信息
        public int SaveTC(List<BookClass.PageImgInfo> PImgInfo, long noteid,long mpageid)
        {
            // Sizes are divided by the primary screen size ordered landscape, matching the
            // fallback in SetLoadTCInfo.
            Panel parentGrid = Parent as Panel;
            GeneralTransform transform = Control.leimage.TransformToAncestor(parentGrid);
            double scrw = SystemParameters.PrimaryScreenWidth;
            double scrh = SystemParameters.PrimaryScreenHeight;
            //如果横屏中 需要宽高调换
            if (scrw < scrh)
            {
                //宽高调换
                double t = scrh;
                scrh = scrw;
                scrw = t;
            }

            // A hidden control adds nothing to the list and still returns 1.
            if (Control.Visibility == System.Windows.Visibility.Visible)
            {
                double[] dITTansforminfo = new double[20];
                UInt32[] nTextFontInfo = new UInt32[20];
                UInt32[] spareInfo = new UInt32[2];
                //控件左上角坐标x、y、所在显示层都是在窗体上的位置
                Point point1 = transform.Transform(new Point(0, 0));
                Point point2 = transform.Transform(new Point(Control.leimage.ActualWidth,
                                      Control.leimage.ActualHeight));
                dITTansforminfo[0] = point1.X / scrw;
                dITTansforminfo[1] = point1.Y / scrh;
                dITTansforminfo[2] = Control.leimage.ActualWidth / scrw;
                dITTansforminfo[3] = Control.leimage.ActualHeight / scrh;
                dITTansforminfo[5] = point2.X / scrw;
                dITTansforminfo[6] = point2.Y / scrh;
                
                dITTansforminfo[4] = m_angle;

                BookClass.PageImgInfo pImgInfo = new BookClass.PageImgInfo();

                
                // The stored fractions come from the Canvas position and actual size. On a
                // 1920x1080 screen, a left of 480 is saved as 0.25, and SetLoadTCInfo multiplies
                // it back by the frame width.
                pImgInfo.ImgLX = System.Windows.Controls.Canvas.GetLeft(Control.leimage)/scrw;
                pImgInfo.ImgLY = System.Windows.Controls.Canvas.GetTop(Control.leimage)/scrh;
                pImgInfo.ImgWidth = Control.leimage.ActualWidth/scrw;
                pImgInfo.ImgHeight = Control.leimage.ActualHeight/scrh;
                pImgInfo.zindex = Panel.GetZIndex(this);

                // With no crop, the full pixel size of the image is saved, so Image must be
                // non-null here.
                if (!Control.leimage.CropRect.HasValue)
                {
                    pImgInfo.ImgRecX = 0;
                    pImgInfo.ImgRecY = 0;
                    pImgInfo.ImgRecWidth = Control.leimage.Image.PixelWidth;
                    pImgInfo.ImgRecHeight = Control.leimage.Image.PixelHeight;
                }
                else
                {
                    pImgInfo.ImgRecX = Control.leimage.CropRect.Value.X;
                    pImgInfo.ImgRecY = Control.leimage.CropRect.Value.Y;
                    pImgInfo.ImgRecWidth = Control.leimage.CropRect.Value.Width;
                    pImgInfo.ImgRecHeight = Control.leimage.CropRect.Value.Height;
                }
                pImgInfo.ImgAngle = Control.leimage.RotateAngle;
                // The copy is made in the page folder given here, so saving to another page also
                // creates "<index>.png" there if it is missing.
                if (File.Exists(m_fileName))
                {
                    

                    string copypath = Path.Combine(BookClass.GetPagePath(noteid,mpageid), m_SaveImagePath);
                    if (!File.Exists(copypath))
                    {
                        File.Copy(m_fileName, copypath);
                    }
                }

                // The original name and the copy name are stored separately; NewLoadTC reads
                // ImgOldPath back to decode and ImgPath as the copy name.
                pImgInfo.ImgOldPath = m_Savefileaddress;
                
                
                pImgInfo.ImgPath = m_SaveImagePath;
                pImgInfo.ImgId = m_tcindex;//记录图片下标
                pImgInfo.ca = _pmca;
                PImgInfo.Add(pImgInfo);

                int ss = m_tcindex;
                // Cleared so isedit reports no pending changes after this save.
                m_isneedsave = false;
            }
            return 1;
        }

        //加载图片文件
        public void LoadTC(Grid gd)
        {
            Double[] dITTansforminfo = new Double[20];
            UInt32[] nTextFontInfo = new UInt32[20];
            UInt32[] nTextFontc = new UInt32[20];
            UInt32[] spareInfo = new UInt32[20];
            int nBUFFERSIZE = 260;
            StringBuilder stemp = new StringBuilder(nBUFFERSIZE);
            int nBUFFERSIZE2 = 1048576;
            StringBuilder stbFile2 = new StringBuilder(nBUFFERSIZE2);
            StringBuilder stbFileName = new StringBuilder(nBUFFERSIZE);
            UInt32[] nTcType = new UInt32[2];
        }
        /// <summary>
        /// Euclidean length of the vector (dx, dy).
        /// </summary>
        public static double getlen(double dx, double dy)
        {
            return Math.Sqrt(dx * dx + dy * dy);
        }
        //得到角度
        public static double getangle(double dx, double dy)
        {
            // Converts atan2 to degrees, roughly -180 to 180, using 3.14159 for pi, so
            // getangle(0,1) is about 90.
            return (Math.Atan2(dy, dx) * 180d / 3.14159);
        }
        private void doMouseDown(Point ptXYFram)
        {

        }

        private void doMouseUp()
        {
        }
        private void doMouseMove(Point ptXYFram)
        {
        }
        public void Active()
        {
            
        }
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
        }


        //激活 替换
        public void ActiveTC()
        {
            m_issave = true;

            // Selection happens only in the normal state; ActiveTC_1 below selects
            // unconditionally.
            if (Control.leimage.IsNormal)
            {
                Control.leimage.IsSelected = true;
            }
            
            
            // Pre-increment: the counter is raised before use, so the activated image draws above
            // all others.
            g_topZIndex++;
            Panel.SetZIndex(this, g_topZIndex);
        }
        public void ActiveTC_1()
        {
            m_issave = true;

            Control.leimage.IsSelected = true;
            g_topZIndex++;
            Panel.SetZIndex(this, g_topZIndex);
        }
        /// <summary>
        /// Deletes both the original and the copy without removing the control, and sets the flag
        /// so the next isedit returns true.
        /// </summary>
        public void DeletePictureFiles()
        {
            m_isDeleted = 1;
            m_canundo = true;
            if (File.Exists(m_oldfileName))
            {
                File.Delete(m_oldfileName);
            }
            if (File.Exists(m_fileName))
            {
                File.Delete(m_fileName);
            }
        }
        /// <summary>
        /// Deselects every MyTC in the parent, including this one, using mode 0 so no clip is
        /// committed.
        /// </summary>
        public void UnActiveAll()
        {
            Panel parentGrid = Parent as Panel;
            if (parentGrid != null)
            {
                foreach (object oChild in parentGrid.Children)
                {
                    (oChild as MyTC)?.UnActive();
                }
            }
        }
        //删除
        public void DeleteTC()
        {
            // The loop finds this control among the parent's children. The page is flagged for
            // re-save, the control is removed and hidden, and both image files are deleted from
            // disk.
            m_isDeleted = 1;
            Panel parentGrid = Parent as Panel;
            if (parentGrid != null)
            {
                MyTC ct = null;
                foreach (object oChild in parentGrid.Children)
                {
                    MyTC c = oChild as MyTC;
                    if (c == this)
                    {
                        ct = c;
                        continue;
                    }
                }
                if (ct != null)
                {
                    //删除后页面须重新保存
                    var page = TelveRia.Utils.FindVisualParent<TelveRia.NotePage.NoteBookPage>(parentGrid);
                    // The enclosing page can be absent, in which case only the removal happens.
                    if (page != null)
                        page.IsNeedSave = true;
                    parentGrid.Children.Remove(ct);
                }
            }
            Root.Visibility = Visibility.Hidden;
            m_canundo = true;
            if (File.Exists(m_oldfileName))
            {
                File.Delete(m_oldfileName);
            }
            if (File.Exists(m_fileName))
            {
                File.Delete(m_fileName);
            }
        }

        /// <summary>
        /// Only a selected image in its normal state claims the gesture. Setting Root as the
        /// container makes deltas arrive in Root's coordinates, and Handled keeps the page from
        /// processing it.
        /// </summary>
        private void image_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            //未选中或正在裁剪时交给页面（点选图片）
            if (!Control.leimage.IsSelected || !Control.leimage.IsNormal)
                return;
            e.ManipulationContainer = Root;
            e.Handled = true;
            //裁剪/关闭按钮上的手指：取消操作，触摸提升为点击
            if (e.Manipulators.FirstOrDefault() is TouchDevice touch && TelveRia.Utils.FindVisualParent<ButtonBase>(touch.DirectlyOver as DependencyObject) != null)
            {
                e.Cancel();
                return;
            }
            // With more than one finger this only records the flag and returns; the manipulation
            // is already claimed, so it still proceeds.
            if (e.Manipulators.Count() > 1)
            {
                My_TouchSituation = false;
                return;
            }
            else
                My_TouchSituation = true;
        }

        //选中的图片：单指移动，双指旋转
        private void image_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Ignores manipulations this control did not claim in ManipulationStarting.
            if (e.ManipulationContainer != Root)
                return;
            LeNoteCtrls.LayoutControl.Instance.Move(Control.leimage, e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y, true);
            // m_angle is kept equal to RotateAngle, which SaveTC saves as ImgAngle.
            m_angle = Control.leimage.RotateAngle + e.DeltaManipulation.Rotation;
            Control.leimage.RotateAngle = m_angle;
            m_issave = true;
            e.Handled = true;
        }

        private void image_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Completion is swallowed only for gestures this control claimed.
            if (e.ManipulationContainer == Root)
                e.Handled = true;
        }

        private void UIElement_OnTouchDown(object sender, TouchEventArgs e)
        {
            // A touch, a mouse press or focus each select the image.
            Control.leimage.IsSelected = true;
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Control.leimage.IsSelected = true;
        }

        private void Image_OnGotFocus(object sender, RoutedEventArgs e)
        {
            Control.leimage.IsSelected = true;
        }

        private void Leimage_OnOnClosed(object sender, EventArgs e)
        { 
            // Closing deletes the whole control and its image files, then clears the selection.
            DeleteTC();
            Control.leimage.IsSelected = false;
        }

        private void Leimage_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus only deselects; no clip is committed.
            UnActive();   
        }

        private void Leimage_OnTouchDown(object sender, TouchEventArgs e)
        {
        }

        private void Leimage_OnOnLostFocus(object sender, EventArgs e)
        {
           
        }

        private void UIElement_OnLostFocus(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
