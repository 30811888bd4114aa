/*
 * Turns mouse drags into a rectangular selection over an image, which a user can move or resize. A
 * press on one of eight handle images, or on the selection rectangle `sletrect`, stores the
 * pointer position and `sletrect`'s four margins, captures the mouse on `pic` and records the
 * dragged part in `_dragOrigin`. Each later mouse move sends the clamped pointer to one of the Set
 * methods. That method rebuilds `sletrect.Margin` from the stored margins plus the total pointer
 * offset, then shifts the handles by the margin change of that move. `OnMouseMove` then resizes
 * four surrounding rectangles and updates `SelectedRect`, and mouse-up ends the drag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TelveRia.NotePage
{
    /// <summary>
    /// Interaction logic for RectBorderUser.xaml
    /// </summary>
    public partial class RectBorderUser : UserControl
    {
        public RectBorderUser()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Chooses which Set method `OnMouseMove` calls during a drag. Mouse-up puts it back to
        /// None.
        /// </summary>
        private DownOrigin _dragOrigin;
        /// <summary>
        /// Gates all work in `OnMouseMove`. It is set only by the two mouse-down handlers and
        /// cleared on mouse-up.
        /// </summary>
        private bool _isMouseDown = false;
        /// <summary>
        /// Filled only on the first press the control ever gets. Later presses and mouse-up do not
        /// change it.
        /// </summary>
        private Point? _firstDownPoint = null;
        /// <summary>
        /// Pointer position at the press, in `pic` coordinates and clamped to `pic`'s size. Every
        /// Set method measures its offset from this point.
        /// </summary>
        private Point _starpot = new Point();
        private double _selectionWidth = 0;
        private double _selectionHeight = 0;
        /// <summary>
        /// These four margins are a snapshot of `sletrect.Margin` taken at the press. Each Set
        /// method builds the new margin from this snapshot plus the total offset, not from the
        /// margin of the previous move, so small steps do not add up error over a long drag.
        /// </summary>
        private double _seletmargleft = 0;
        private double _seletmargtop = 0;
        private double _seletmargright = 0;
        private double _seletmargbottom = 0;

        /// <summary>
        /// 用于保存图片的尺寸
        /// </summary>
        public Int32Rect SelectedRect;

        /// <summary>
        /// Mouse下去过
        /// </summary>
        bool _ismovedown = false;

        /// <summary>
        /// Names the part being dragged. The eight handle values match the `Name` strings checked
        /// in `Tmup_MouseDown`, and Moveing is set when `sletrect` itself is pressed.
        /// </summary>
        public enum DownOrigin
        {
            /// <summary>
            /// 无
            /// </summary>
            None,

            /// <summary>
            /// 左上角
            /// </summary>
            TopLeft,

            TopCenter,

            /// <summary>
            /// 右上方
            /// </summary>
            TopRight,

            CenterLeft,

            CenterRight,

            /// <summary>
            /// 左下角
            /// </summary>
            BottomLeft,

            BottomCenter,

            /// <summary>
            /// 右下角
            /// </summary>
            BottomRight,

            /// <summary>
            /// 移动
            /// </summary>
            Moveing

        }


        /// <summary>
        /// 四边形的Mousedown
        /// </summary>
        private void Tmup_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The sender must be an `Image`, or the cast throws. Its `Name` decides the handle.
            var ctltag = ((System.Windows.Controls.Image)sender).Name;
            // The press point is clamped into [0, `ActualWidth`] × [0, `ActualHeight`] of `pic`.
            // For example, a press at x = -7 is stored as x = 0.
            this._starpot = e.GetPosition(this.pic);
            if (_starpot.X <= 0)
                _starpot.X = 0;

            if (_starpot.X >= this.pic.ActualWidth)
                _starpot.X = this.pic.ActualWidth;

            if (_starpot.Y <= 0)
                _starpot.Y = 0;

            if (_starpot.Y >= pic.ActualHeight)
                _starpot.Y = this.pic.ActualHeight;

            if (!_firstDownPoint.HasValue)
            {
                _firstDownPoint = _starpot;
            }
            // Takes the margin snapshot that the Set methods rebuild from during this drag.
            _selectionHeight = sletrect.Height;
            this._seletmargleft = sletrect.Margin.Left;
            this._seletmargtop = sletrect.Margin.Top;
            this._seletmargright = sletrect.Margin.Right;
            this._seletmargbottom = sletrect.Margin.Bottom;



            _isMouseDown = true;
            // Capturing on `pic` keeps mouse events routed to it while the pointer leaves the
            // handle. They bubble up to this control's `OnMouseMove` and `OnMouseUp`.
            this.pic.CaptureMouse();

            // If the name matches no case, `_dragOrigin` keeps its value, which is None after any
            // earlier mouse-up. The following moves then change nothing.
            switch (ctltag)
            {
                case "TopLeft":
                    _dragOrigin = DownOrigin.TopLeft;
                    break;
                case "TopCenter":
                    _dragOrigin = DownOrigin.TopCenter;
                    break;
                case "TopRight":
                    _dragOrigin = DownOrigin.TopRight;
                    break;
                case "CenterLeft":
                    _dragOrigin = DownOrigin.CenterLeft;
                    break;
                case "CenterRight":
                    _dragOrigin = DownOrigin.CenterRight;
                    break;
                case "BottomLeft":
                    _dragOrigin = DownOrigin.BottomLeft;
                    break;
                case "BottomCenter":
                    _dragOrigin = DownOrigin.BottomCenter;
                    break;
                case "BottomRight":
                    _dragOrigin = DownOrigin.BottomRight;
                    break;
            }
        }
        /// <summary>
        /// 图片点击拖动
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_isMouseDown)
            {
                // The move point is clamped to `pic`'s bounds just like the press point, so the
                // offsets from `_starpot` stay within the image's extent.
                var endPotin = e.GetPosition(this.pic);
                if (endPotin.X <= 0)
                    endPotin.X = 0;

                if (endPotin.X >= this.pic.ActualWidth)
                    endPotin.X = this.pic.ActualWidth;

                if (endPotin.Y <= 0)
                    endPotin.Y = 0;

                if (endPotin.Y >= pic.ActualHeight)
                    endPotin.Y = pic.ActualHeight;

                switch (_dragOrigin)
                {
                    case DownOrigin.TopLeft:
                        this.SetTopLeft(endPotin);
                        break;
                    case DownOrigin.TopCenter:
                        this.SetTopCenter(endPotin);
                        break;
                    case DownOrigin.TopRight:
                        this.SetTopRight(endPotin);
                        break;
                    case DownOrigin.CenterLeft:
                        this.SetLeftCenter(endPotin);
                        break;
                    case DownOrigin.CenterRight:
                        this.SetRightCenter(endPotin);
                        break;
                    case DownOrigin.BottomLeft:
                        this.SetBottomLeft(endPotin);
                        break;
                    case DownOrigin.BottomCenter:
                        this.SetBottomCenter(endPotin);
                        break;
                    case DownOrigin.BottomRight:
                        this.SetBottomRight(endPotin);
                        break;
                    case DownOrigin.Moveing:
                        this.SetPicMove(endPotin);
                        break;
                    case DownOrigin.None:
                        break;

                }
                // Forces layout so that `sletrect`'s `ActualWidth`/`ActualHeight` and its
                // transform reflect the margin the Set method has just assigned.
                this.sletrect.UpdateLayout();
                //四个方块
                GeneralTransform gtf = this.sletrect.TransformToAncestor(this.picrq);
                // These are `sletrect`'s top-left (p), top-right (p1) and bottom-right (p3)
                // corners, expressed in `picrq` coordinates. The bottom-left corner (p2) is
                // computed but not read below.
                Point p = gtf.Transform(new Point(0, 0));
                Point p1 = gtf.Transform(new Point(this.sletrect.ActualWidth, 0));
                Point p2 = gtf.Transform(new Point(0, this.sletrect.ActualHeight));
                Point p3 = gtf.Transform(new Point(this.sletrect.ActualWidth, this.sletrect.ActualHeight));

                // The corners are clamped to `picrq`'s size only on the sides that are used below,
                // so the mask sizes do not exceed the container.
                if (p.Y <= 0)
                    p.Y = 0;

                if (p.Y >= this.picrq.ActualHeight)
                    p.Y = this.picrq.ActualHeight;

                if (p1.X >= this.picrq.ActualWidth)
                    p1.X = this.picrq.ActualWidth;

                if (p3.Y >= this.picrq.ActualHeight)
                    p3.Y = this.picrq.ActualHeight;

                // Sizes the four masks from the corners. For a 400×300 `picrq` with the selection
                // at (50,40) and size 100×80: top is 150×40, left is 50×260, bottom is 350×180 and
                // right is 250×120. Top width plus right width and left width plus bottom width
                // both equal the container width, and top height plus left height equals its
                // height.
                this.toprect.Width = p1.X;
                this.toprect.Height = p.Y;
                this.leftrect.Height = this.picrq.ActualHeight - this.toprect.Height;
                this.leftrect.Width = p.X;
                this.bottonrect.Width = this.picrq.ActualWidth - this.leftrect.Width;
                this.bottonrect.Height = this.picrq.ActualHeight - p3.Y;
                this.rightrect.Height = this.picrq.ActualHeight - this.bottonrect.Height;
                this.rightrect.Width = this.picrq.ActualWidth - this.toprect.Width;
                // `SelectedRect` is the selection inset by 5 on every side. A margin of (50,40)
                // with size 100×80 gives X = 55, Y = 45, Width = 90, Height = 70. The int casts
                // truncate fractions.
                this.SelectedRect.X = (int)sletrect.Margin.Left + 5;
                this.SelectedRect.Y = (int)sletrect.Margin.Top + 5;
                this.SelectedRect.Width = (int)sletrect.ActualWidth - 10;
                this.SelectedRect.Height = (int)sletrect.ActualHeight - 10;
            }
        }

        /// <summary>
        /// 鼠标弹起
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // Ends any drag. Later moves do nothing until a new mouse-down sets the flag again.
            if (_isMouseDown)
            {
                _isMouseDown = false;
                _dragOrigin = DownOrigin.None;
            }
            if (_ismovedown)
            {
                _ismovedown = false;
            }

            // Capture is released on every mouse-up, whether or not a drag was in progress.
            this.pic.ReleaseMouseCapture();
        }

        /// <summary>
        /// 移动选框
        /// </summary>
        public void SetPicMove(Point movepoint)
        {
            // Total pointer offset since the press. Positive values mean right or down.
            double movewt = movepoint.X - this._starpot.X;

            double moveht = movepoint.Y - this._starpot.Y;

            // Margins before this move, used afterwards to get how far the selection actually
            // moved this time.
            double lw1 = sletrect.Margin.Left;
            double tw1 = sletrect.Margin.Top;

            // Adding the offset to Left/Top and subtracting it from Right/Bottom moves the
            // rectangle without changing its size.
            sletrect.Margin = new Thickness(_seletmargleft + movewt, _seletmargtop + moveht, _seletmargright - movewt, _seletmargbottom - moveht);
            double wwmovefix = 0;
            // A negative margin means the rectangle has passed an edge. It is pushed back and the
            // overshoot is taken off the opposite margin, so the size is kept. For example, in a
            // 400-wide container with L = 20, R = 280 and dx = -50, the margins become L = -30, R
            // = 330 and then L = 0, R = 300, so the width stays 100.
            if (sletrect.Margin.Left < 0)
            {
                wwmovefix = sletrect.Margin.Left - 0;
                sletrect.Margin = new Thickness(0, sletrect.Margin.Top, sletrect.Margin.Right + wwmovefix, sletrect.Margin.Bottom);
            }
            if (sletrect.Margin.Right < 0)
            {
                wwmovefix = sletrect.Margin.Right;
                sletrect.Margin = new Thickness(sletrect.Margin.Left + wwmovefix, sletrect.Margin.Top, 0, sletrect.Margin.Bottom);
            }

            if (sletrect.Margin.Top < 0)
            {
                wwmovefix = sletrect.Margin.Top;
                sletrect.Margin = new Thickness(sletrect.Margin.Left, 0, sletrect.Margin.Right, sletrect.Margin.Bottom + wwmovefix);
            }
            if (sletrect.Margin.Bottom < 0)
            {
                wwmovefix = sletrect.Margin.Bottom;
                sletrect.Margin = new Thickness(sletrect.Margin.Left, sletrect.Margin.Top + wwmovefix, sletrect.Margin.Right, 0);
            }
            // The real change of Left and Top this move, after clamping. It is the step all eight
            // handles must follow.
            lw1 = sletrect.Margin.Left - lw1;
            tw1 = sletrect.Margin.Top - tw1;
            // Each of the eight handles shifts by the same step, so they travel with the
            // selection.
            this.SetMoveingMargin(this.TopRight, lw1, tw1);
            this.SetMoveingMargin(this.TopLeft, lw1, tw1);
            this.SetMoveingMargin(this.TopCenter, lw1, tw1);
            this.SetMoveingMargin(this.CenterLeft, lw1, tw1);
            this.SetMoveingMargin(this.CenterRight, lw1, tw1);
            this.SetMoveingMargin(this.BottomLeft, lw1, tw1);
            this.SetMoveingMargin(this.BottomCenter, lw1, tw1);
            this.SetMoveingMargin(this.BottomRight, lw1, tw1);

        }

        /// <summary>
        /// 设置底部右
        /// </summary>
        public void SetBottomRight(Point movepoint)
        {
            double movewt = movepoint.X - this._starpot.X;

            double moveht = movepoint.Y - this._starpot.Y;

            double lw = sletrect.Margin.Bottom;
            double tw = sletrect.Margin.Right;

            // Only Right and Bottom move. Dragging right or down shrinks those margins and so
            // enlarges the selection.
            sletrect.Margin = new Thickness(_seletmargleft, _seletmargtop, _seletmargright - movewt, _seletmargbottom - moveht);
            if (sletrect.Margin.Bottom < 0)//y
            {
                sletrect.Margin = new Thickness(_seletmargleft, _seletmargtop, sletrect.Margin.Right, 0);
            }
            // Left/Top plus the opposite margin may not reach `picrq`'s size minus 30, which keeps
            // the selection at least 30 high and 30 wide. With a height of 400, Top = 50 and
            // Bottom = 340, the sum 390 is ≥ 370, so Bottom becomes 320, leaving a height of 30.
            if (sletrect.Margin.Bottom + _seletmargtop >= this.picrq.ActualHeight - 30)
            {
                sletrect.Margin = new Thickness(_seletmargleft, _seletmargtop, sletrect.Margin.Right, this.picrq.ActualHeight - 30 - _seletmargtop);
            }
            if (sletrect.Margin.Right <= 0)//x
            {
                sletrect.Margin = new Thickness(_seletmargleft, _seletmargtop, 0, sletrect.Margin.Bottom);
            }
            if (sletrect.Margin.Right + _seletmargleft >= this.picrq.ActualWidth - 30)
            {
                sletrect.Margin = new Thickness(_seletmargleft, _seletmargtop, this.picrq.ActualWidth - 30 - _seletmargleft, sletrect.Margin.Bottom);
            }
            // Change of Right and Bottom since the previous move, after clamping. It is applied to
            // the listed handles through `SetBottomRightMargin`.
            tw = sletrect.Margin.Right - tw;
            lw = sletrect.Margin.Bottom - lw;
            this.SetBottomRightMargin(this.TopRight, tw, lw);
            this.SetBottomRightMargin(this.TopCenter, tw, lw);
            this.SetBottomRightMargin(this.BottomRight, tw, lw);
            this.SetBottomRightMargin(this.CenterLeft, tw, lw);
            this.SetBottomRightMargin(this.BottomLeft, tw, lw);
            this.SetBottomRightMargin(this.BottomCenter, tw, lw);
            this.SetBottomRightMargin(this.CenterRight, tw, lw);

        }

        /// <summary>
        /// 设置底部左
        /// </summary>
        public void SetBottomLeft(Point movepoint)
        {
            double movewt = movepoint.X - this._starpot.X;

            double moveht = movepoint.Y - this._starpot.Y;


            double lw = sletrect.Margin.Bottom;
            double tw = sletrect.Margin.Left;
            // Left follows the pointer's x and Bottom follows its y, with the same zero and
            // 30-pixel limits as the other corners.
            sletrect.Margin = new Thickness(_seletmargleft + movewt, _seletmargtop, _seletmargright, _seletmargbottom - moveht);
            if (sletrect.Margin.Bottom < 0)
            {
                sletrect.Margin = new Thickness(sletrect.Margin.Left, _seletmargtop, _seletmargright, 0);
            }
            if (sletrect.Margin.Bottom + _seletmargtop >= this.picrq.ActualHeight - 30)
            {
                sletrect.Margin = new Thickness(sletrect.Margin.Left, _seletmargtop, _seletmargright, this.picrq.ActualHeight - 30 - _seletmargtop);
            }
            if (sletrect.Margin.Left <= 0)
            {
                sletrect.Margin = new Thickness(0, _seletmargtop, _seletmargright, sletrect.Margin.Bottom);
            }
            if (sletrect.Margin.Left + _seletmargright >= this.picrq.ActualWidth - 30)
            {
                sletrect.Margin = new Thickness(this.picrq.ActualWidth - 30 - _seletmargright, _seletmargtop, _seletmargright, sletrect.Margin.Bottom);
            }
            // Change of Left and Bottom this move. The listed handles get it through
            // `SetBottomLeftMargin`.
            tw = sletrect.Margin.Left - tw;
            lw = sletrect.Margin.Bottom - lw;
            this.SetBottomLeftMargin(this.TopLeft, tw, lw);
            this.SetBottomLeftMargin(this.TopCenter, tw, lw);
            this.SetBottomLeftMargin(this.BottomRight, tw, lw);
            this.SetBottomLeftMargin(this.CenterLeft, tw, lw);
            this.SetBottomLeftMargin(this.BottomLeft, tw, lw);
            this.SetBottomLeftMargin(this.BottomCenter, tw, lw);
            this.SetBottomLeftMargin(this.CenterRight, tw, lw);

        }

        /// <summary>
        /// 左上角
        /// </summary>
        public void SetTopLeft(Point movepoint)
        {
            double movewt = movepoint.X - this._starpot.X;

            double moveht = movepoint.Y - this._starpot.Y;


            double lw = sletrect.Margin.Top;
            double tw = sletrect.Margin.Left;
            // Left and Top follow the pointer, so dragging left or up enlarges the selection.
            // Right and Bottom stay at their snapshot.
            sletrect.Margin = new Thickness(_seletmargleft + movewt, _seletmargtop + moveht, _seletmargright, _seletmargbottom);
            if (sletrect.Margin.Top < 0)
            {
                sletrect.Margin = new Thickness(sletrect.Margin.Left, 0, _seletmargright, _seletmargbottom);
            }
            if (_seletmargbottom + sletrect.Margin.Top >= this.picrq.ActualHeight - 30)
            {
                sletrect.Margin = new Thickness(sletrect.Margin.Left, this.picrq.ActualHeight - 30 - _seletmargbottom, _seletmargright, _seletmargbottom);
            }
            if (sletrect.Margin.Left <= 0)
            {
                sletrect.Margin = new Thickness(0, sletrect.Margin.Top, _seletmargright, _seletmargbottom);
            }
            if (sletrect.Margin.Left + _seletmargright >= this.picrq.ActualWidth - 30)
            {
                sletrect.Margin = new Thickness(this.picrq.ActualWidth - 30 - _seletmargright, sletrect.Margin.Top, _seletmargright, _seletmargbottom);
            }
            // Change of Left and Top this move, passed on to the listed handles.
            tw = sletrect.Margin.Left - tw;
            lw = sletrect.Margin.Top - lw;
            this.SetTopLeftMargin(this.TopLeft, tw, lw);
            this.SetTopLeftMargin(this.TopCenter, tw, lw);
            this.SetTopLeftMargin(this.TopRight, tw, lw);
            this.SetTopLeftMargin(this.CenterLeft, tw, lw);
            this.SetTopLeftMargin(this.BottomLeft, tw, lw);
            this.SetTopLeftMargin(this.BottomCenter, tw, lw);
            this.SetTopLeftMargin(this.CenterRight, tw, lw);

        }

        /// <summary>
        /// 右上方
        /// </summary>
        public void SetTopRight(Point movepoint)
        {
            double movewt = movepoint.X - this._starpot.X;

            double moveht = movepoint.Y - this._starpot.Y;

            double lw = sletrect.Margin.Top;
            double tw = sletrect.Margin.Right;
            // Top follows the pointer's y, and Right shrinks as the pointer moves right.
            sletrect.Margin = new Thickness(_seletmargleft, _seletmargtop + moveht, _seletmargright - movewt, _seletmargbottom);
            if (sletrect.Margin.Top < 0)
            {
                sletrect.Margin = new Thickness(_seletmargleft, 0, sletrect.Margin.Right, _seletmargbottom);
            }
            if (_seletmargbottom + sletrect.Margin.Top >= this.picrq.ActualHeight - 30)
            {
                sletrect.Margin = new Thickness(_seletmargleft, this.picrq.ActualHeight - 30 - _seletmargbottom, sletrect.Margin.Right, _seletmargbottom);
            }
            if (sletrect.Margin.Right <= 0)
            {
                sletrect.Margin = new Thickness(_seletmargleft, sletrect.Margin.Top, 0, _seletmargbottom);
            }
            if (sletrect.Margin.Right + _seletmargleft >= this.picrq.ActualWidth - 30)
            {
                sletrect.Margin = new Thickness(_seletmargleft, sletrect.Margin.Top, this.picrq.ActualWidth - 30 - _seletmargleft, _seletmargbottom);
            }
            // Change of Right and Top this move, passed to the listed handles through
            // `SetTopRightMargin`.
            tw = sletrect.Margin.Right - tw;
            lw = sletrect.Margin.Top - lw;
            this.SetTopRightMargin(this.TopLeft, tw, lw);
            this.SetTopRightMargin(this.TopCenter, tw, lw);
            this.SetTopRightMargin(this.TopRight, tw, lw);
            this.SetTopRightMargin(this.CenterLeft, tw, lw);
            this.SetTopRightMargin(this.BottomRight, tw, lw);
            this.SetTopRightMargin(this.BottomCenter, tw, lw);
            this.SetTopRightMargin(this.CenterRight, tw, lw);

        }

        public void SetTopCenter(Point movepoint)
        {
            // Only the vertical offset counts: the top edge moves while the other three margins
            // stay at their snapshot.
            double moveht = movepoint.Y - this._starpot.Y;

            double lw = sletrect.Margin.Top;
            sletrect.Margin = new Thickness(_seletmargleft, _seletmargtop + moveht, _seletmargright, _seletmargbottom);
            if (sletrect.Margin.Top < 0)
            {
                sletrect.Margin = new Thickness(_seletmargleft, 0, _seletmargright, _seletmargbottom);
            }
            if (_seletmargbottom + sletrect.Margin.Top >= this.picrq.ActualHeight - 30)
            {
                sletrect.Margin = new Thickness(_seletmargleft, this.picrq.ActualHeight - 30 - _seletmargbottom, _seletmargright, _seletmargbottom);
            }
            // Change of Top this move. Only the five handles listed below have their Top shifted.
            lw = sletrect.Margin.Top - lw;
            this.SetTopCentMargin(this.TopLeft, lw);
            this.SetTopCentMargin(this.TopCenter, lw);
            this.SetTopCentMargin(this.TopRight, lw);
            this.SetTopCentMargin(this.CenterLeft, lw);
            this.SetTopCentMargin(this.CenterRight, lw);

        }

        public void SetBottomCenter(Point movepoint)
        {
            double moveht = movepoint.Y - this._starpot.Y;

            double lw = sletrect.Margin.Bottom;
            // Bottom shrinks as the pointer moves down. It is held at or above zero and bounded so
            // the height stays at least 30.
            sletrect.Margin = new Thickness(_seletmargleft, _seletmargtop, _seletmargright, _seletmargbottom - moveht);
            if (sletrect.Margin.Bottom < 0)
            {
                sletrect.Margin = new Thickness(_seletmargleft, _seletmargtop, _seletmargright, 0);
            }
            if (_seletmargtop + sletrect.Margin.Bottom >= this.picrq.ActualHeight - 30)
            {
                sletrect.Margin = new Thickness(_seletmargleft, _seletmargtop, _seletmargright, this.picrq.ActualHeight + -30 - _seletmargtop);
            }
            lw = sletrect.Margin.Bottom - lw;
            this.SetBottomMargin(this.BottomCenter, lw);
            this.SetBottomMargin(this.BottomRight, lw);
            this.SetBottomMargin(this.BottomLeft, lw);
            this.SetBottomMargin(this.CenterLeft, lw);
            this.SetBottomMargin(this.CenterRight, lw);

        }

        public void SetLeftCenter(Point movepoint)
        {
            // Only the horizontal offset counts: the left edge follows the pointer, bounded by
            // zero and by the 30-pixel minimum width.
            double movewt = movepoint.X - this._starpot.X;

            double tw = sletrect.Margin.Left;
            sletrect.Margin = new Thickness(_seletmargleft + movewt, _seletmargtop, _seletmargright, _seletmargbottom);
            if (sletrect.Margin.Left < 0)
            {
                sletrect.Margin = new Thickness(0, _seletmargtop, _seletmargright, _seletmargbottom);
            }
            if (sletrect.Margin.Left + _seletmargright >= this.picrq.ActualWidth - 30)
            {
                sletrect.Margin = new Thickness(this.picrq.ActualWidth - 30 - _seletmargright, _seletmargtop, _seletmargright, _seletmargbottom);
            }
            tw = sletrect.Margin.Left - tw;
            this.SetLeftCentMargin(this.TopLeft, tw);
            this.SetLeftCentMargin(this.TopCenter, tw);
            this.SetLeftCentMargin(this.CenterLeft, tw);
            this.SetLeftCentMargin(this.BottomLeft, tw);
            this.SetLeftCentMargin(this.BottomCenter, tw);

        }
        public void SetRightCenter(Point movepoint)
        {
            double movewt = movepoint.X - this._starpot.X;

            double tw = sletrect.Margin.Right;
            // Right shrinks as the pointer moves right. Left, Top and Bottom stay at their
            // snapshot.
            sletrect.Margin = new Thickness(_seletmargleft, _seletmargtop, _seletmargright - movewt, _seletmargbottom);
            if (sletrect.Margin.Right < 0)
            {
                sletrect.Margin = new Thickness(_seletmargleft, _seletmargtop, 0, _seletmargbottom);
            }
            if (sletrect.Margin.Right + _seletmargleft >= this.picrq.ActualWidth - 30)
            {
                sletrect.Margin = new Thickness(_seletmargleft, _seletmargtop, this.picrq.ActualWidth - 30 - _seletmargleft, _seletmargbottom);
            }
            // Change of Right this move, added to the Right margin of the five listed handles.
            tw = sletrect.Margin.Right - tw;
            this.SetRightCentMargin(this.TopRight, tw);
            this.SetRightCentMargin(this.TopCenter, tw);
            this.SetRightCentMargin(this.CenterRight, tw);
            this.SetRightCentMargin(this.BottomRight, tw);
            this.SetRightCentMargin(this.BottomCenter, tw);
        }

        public void SetMoveingMargin(FrameworkElement ui, double movewt, double moveht)
        {
            // Shifts an element by (movewt, moveht) while keeping its size: the amount added to
            // Left/Top is taken off Right/Bottom.
            ui.Margin = new Thickness(ui.Margin.Left + movewt, ui.Margin.Top + moveht, ui.Margin.Right - movewt, ui.Margin.Bottom - moveht);
        }

        /// <summary>
        /// 右下角
        /// </summary>
        public void SetBottomRightMargin(FrameworkElement ui, double movewt, double moveht)
        {
            // The resize helpers add the step to the named margins only and leave the others
            // untouched. Here that is Right and Bottom.
            ui.Margin = new Thickness(ui.Margin.Left, ui.Margin.Top, ui.Margin.Right + movewt, ui.Margin.Bottom + moveht);
        }

        /// <summary>
        /// 左下角
        /// </summary>
        public void SetBottomLeftMargin(FrameworkElement ui, double movewt, double moveht)
        {
            // Adds the horizontal step to Left and the vertical step to Bottom.
            ui.Margin = new Thickness(ui.Margin.Left + movewt, ui.Margin.Top, ui.Margin.Right, ui.Margin.Bottom + moveht);
        }

        /// <summary>
        /// 右上角
        /// </summary>
        public void SetTopRightMargin(FrameworkElement ui, double movewt, double moveht)
        {
            // Adds the horizontal step to Right and the vertical step to Top.
            ui.Margin = new Thickness(ui.Margin.Left, ui.Margin.Top + moveht, ui.Margin.Right + movewt, ui.Margin.Bottom);
        }

        /// <summary>
        /// 左上角
        /// </summary>
        public void SetTopLeftMargin(FrameworkElement ui, double movewt, double moveht)
        {
            // Adds the horizontal step to Left and the vertical step to Top.
            ui.Margin = new Thickness(ui.Margin.Left + movewt, ui.Margin.Top + moveht, ui.Margin.Right, ui.Margin.Bottom);
        }

        /// <summary>
        /// 中间上
        /// </summary>
        public void SetTopCentMargin(FrameworkElement ui, double moveht)
        {
            // Adds the step to Top only.
            ui.Margin = new Thickness(ui.Margin.Left, ui.Margin.Top + moveht, ui.Margin.Right, ui.Margin.Bottom);
        }

        /// <summary>
        /// 中间下
        /// </summary>
        public void SetBottomMargin(FrameworkElement ui, double moveht)
        {
            // Adds the step to Bottom only.
            ui.Margin = new Thickness(ui.Margin.Left, ui.Margin.Top, ui.Margin.Right, ui.Margin.Bottom + moveht);
        }

        /// <summary>
        /// 中间左
        /// </summary>
        public void SetLeftCentMargin(FrameworkElement ui, double moveht)
        {
            // Adds the step to Left only. The parameter carries a horizontal change despite its
            // name.
            ui.Margin = new Thickness(ui.Margin.Left + moveht, ui.Margin.Top, ui.Margin.Right, ui.Margin.Bottom);
        }
        /// <summary>
        /// 中间右
        /// </summary>
        public void SetRightCentMargin(FrameworkElement ui, double moveht)
        {
            // Adds the step to Right only.
            ui.Margin = new Thickness(ui.Margin.Left, ui.Margin.Top, ui.Margin.Right + moveht, ui.Margin.Bottom);
        }




        /// <summary>
        /// Starts a move of the whole selection. It clamps the press point and takes the same
        /// snapshot as the handle press, then sets Moveing so `OnMouseMove` calls `SetPicMove`.
        /// </summary>
        private void sletrect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this._starpot = e.GetPosition(this.pic);
            if (_starpot.X <= 0)
                _starpot.X = 0;
            if (_starpot.X >= this.pic.ActualWidth)
                _starpot.X = this.pic.ActualWidth;

            if (_starpot.Y <= 0)
                _starpot.Y = 0;

            if (_starpot.Y >= pic.ActualHeight)
                _starpot.Y = this.pic.ActualHeight;
            if (!_firstDownPoint.HasValue)
            {
                _firstDownPoint = _starpot;
            }
            _selectionHeight = sletrect.Height;
            this._seletmargleft = sletrect.Margin.Left;
            this._seletmargtop = sletrect.Margin.Top;
            this._seletmargright = sletrect.Margin.Right;
            this._seletmargbottom = sletrect.Margin.Bottom;
            this.pic.CaptureMouse();
            _isMouseDown = true;
            _dragOrigin = DownOrigin.Moveing;
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Before any drag, `SelectedRect` covers the whole image from (0,0) at `pic`'s loaded
            // size, truncated to whole pixels.
            this.SelectedRect = new Int32Rect(0, 0, (int)this.pic.ActualWidth, (int)this.pic.ActualHeight);
        }


    }
}
