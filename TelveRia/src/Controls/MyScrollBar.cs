/*
 * A shelf scrollbar that moves in animated steps of ScrollOffset and mirrors its position onto the
 * enclosing scroll viewer and onto the main window's edge shadows. OnApplyTemplate finds the line
 * buttons and wires LineLeft2Command and LineRight2Command to OnLineLeft and OnLineRight, which
 * start a 500 ms storyboard on Value. When the storyboard completes, its end value is written into
 * Value. Each change of Value then routes a horizontal-offset command upward, hides the line
 * button at an end that has been reached and refreshes the shadow images.
 */
namespace TelveRia.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using KTCore.MVVM;
    using KTPenEngine.Extension;

    internal class MyScrollBar : ScrollBar
    {
        public ICommand LineLeft2Command
        {
            get { return (ICommand)GetValue(LineLeft2CommandProperty); }
            set { SetValue(LineLeft2CommandProperty, value); }
        }

        public static readonly DependencyProperty LineLeft2CommandProperty =
            DependencyProperty.Register("LineLeft2Command", typeof(ICommand),
            typeof(MyScrollBar), new PropertyMetadata(null));

        public ICommand LineRight2Command
        {
            get { return (ICommand)GetValue(LineRight2CommandProperty); }
            set { SetValue(LineRight2CommandProperty, value); }
        }

        public static readonly DependencyProperty LineRight2CommandProperty =
            DependencyProperty.Register("LineRight2Command", typeof(ICommand),
            typeof(MyScrollBar), new PropertyMetadata(null));

        public double ScrollOffset
        {
            get { return (double)GetValue(ScrollOffsetProperty); }
            set { SetValue(ScrollOffsetProperty, value); }
        }

        public static readonly DependencyProperty ScrollOffsetProperty =
            DependencyProperty.Register("ScrollOffset",
            typeof(double),
            typeof(MyScrollBar), new PropertyMetadata(1d));

        private RepeatButton _left;
        private RepeatButton _right;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this._left = this.GetTemplateChild("PART_LineLeftButton") as RepeatButton;
            this._right = this.GetTemplateChild("PART_LineRightButton") as RepeatButton;

            if (this._left != null)
            {
                this._left.Visibility = Visibility.Hidden;
            }
            // Both commands are created here, so they stay null until the template is applied.
            this.LineLeft2Command = new DelegateCommand(this.OnLineLeft);
            this.LineRight2Command = new DelegateCommand(this.OnLineRight);
        }

        private Storyboard _sb;
        private DoubleAnimation _animation;
        /// <summary>
        /// True while no animation runs. OnLineLeft and OnLineRight ignore clicks until
        /// _sb_Completed sets it back, so presses during the 500 ms are dropped.
        /// </summary>
        private bool _idle = true;
        private void ScrollTo(bool left)
        {
            // The storyboard is built once and reused. FillBehavior.Stop releases the animated
            // value on completion, which is why _sb_Completed writes the end value into Value to
            // keep it.
            if (_sb == null)
            {
                _sb = new Storyboard();
                _sb.FillBehavior = FillBehavior.Stop;
                _animation = new DoubleAnimation();
                _animation.Duration = TimeSpan.FromMilliseconds(500);
                _sb.Children.Add(_animation);
                Storyboard.SetTarget(_animation, this);
                Storyboard.SetTargetProperty(_animation, new PropertyPath("Value"));
                _sb.Completed += _sb_Completed;
            }
            if (_idle)
            {
                _animation.From = this.Value;
            }
            else
            {
                _animation.From = _animation.To;
            }
            double? value;
            if (left)
            {
                // Moves one step left, snapping to 0 when within half a step: with ScrollOffset
                // 100, Value 150 gives 50 and stays there, while Value 140 gives 40 and snaps to
                // 0.
                _animation.To = Math.Max(this.Minimum, this.Value - this.ScrollOffset);
                value = _animation.To;
                if (value < this.ScrollOffset / 2f)
                {
                    _animation.To = 0;
                }
            }
            else
            {

                // The same rule applies on the right: with Maximum 1000 and ScrollOffset 100,
                // Value 880 gives 980, which is above 950 and so snaps to 1000.
                _animation.To = Math.Min(this.Maximum, this.Value + this.ScrollOffset);
                value = _animation.To;
                if (value > this.Maximum - this.ScrollOffset / 2f)
                {
                    _animation.To = this.Maximum;
                }
            }
            _idle = false;
            _sb.Begin();
        }

        void _sb_Completed(object sender, EventArgs e)
        {
            if (_animation.To != null)
            {
                this.Value = _animation.To.Value;
            }
            _idle = true;
        }

        private void OnLineRight()
        {
            if (_idle)
                this.ScrollTo(false);
        }

        private void OnLineLeft()
        {
            if (_idle)
                this.ScrollTo(true);
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            // Routed up the tree so the enclosing ScrollViewer scrolls to the new value. The
            // direct cast below requires the scrollbar to sit inside a MainWindow.
            ScrollBar.ScrollToHorizontalOffsetCommand.Execute(newValue, this);
            var win = (MainWindow)Window.GetWindow(this);
            // Each side's shadow is hidden only when that side's line button exists and its end is
            // reached. Away from the ends, both branches rerun AlterBookShelfRollShadeVisibility.
            if (newValue == this.Minimum)
            {
                if (this._left != null)
                {
                    this._left.Visibility = Visibility.Hidden;
                    win.img_leftshade.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (this._left != null)
                {
                    this._left.Visibility = Visibility.Visible;

                    AlterBookShelfRollShadeVisibility();
                }
            }


            if (newValue == this.Maximum)
            {
                if (this._right != null)
                {
                    this._right.Visibility = Visibility.Hidden;
                    win.img_rightshade.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (this._right != null)
                {
                    this._right.Visibility = Visibility.Visible;
                    AlterBookShelfRollShadeVisibility();
                }
            }
        }

        /// <summary>
        /// Shows on each edge a shadow image of the book just beyond the one under a fixed probe
        /// point, unless the window's bookShelfRollShadeVisibility flag is false.
        /// </summary>
        public void AlterBookShelfRollShadeVisibility()
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);

            if (!win._view.bookShelfRollShadeVisibility) return;

            // The hit-test point is in BooksListBox coordinates. The visual that is hit is walked
            // up to its ListBoxItem, and that item's Book is found by reference in Items, with the
            // last match winning.
            Point p1 = new Point(DP.CalcValue(330), DP.CurHeight / 2);
            HitTestResult htr = VisualTreeHelper.HitTest(win.BooksListBox, p1);
            ;
            if (htr != null)
            {
                ListBoxItem item = Utils.FindVisualParent<ListBoxItem>(htr.VisualHit);
                if (item != null)
                {
                    int firstIndex = -1;
                    Book book = item.Content as Book;
                    for (int i = 0; i < win.BooksListBox.Items.Count; i++)
                    {
                        if (win.BooksListBox.Items[i] == book)
                            firstIndex = i;
                    }
                    // The left shadow shows the previous book: a hit on index 3 shows index 2,
                    // while a hit on index 0, or a book that is not found (index -1), hides it.
                    if (firstIndex >= 1)
                    {
                        firstIndex--;
                        win.img_leftshade.Source = ((Book)win.BooksListBox.Items[firstIndex]).ImageSource;
                        win.img_leftshade.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        win.img_leftshade.Visibility = Visibility.Hidden;
                    }
                }
            }

            Point p2 = new Point(DP.CurWidth - DP.CalcValue(360), DP.CurHeight / 2);
            HitTestResult htr1 = VisualTreeHelper.HitTest(win.BooksListBox, p2);

            if (htr1 != null)
            {

                ListBoxItem item = Utils.FindVisualParent<ListBoxItem>(htr1.VisualHit);
                if (item != null)
                {
                    int lastIndex = -1;
                    Book book = item.Content as Book;

                    for (int i = 0; i < win.BooksListBox.Items.Count; i++)
                    {
                        if (win.BooksListBox.Items[i] == book)
                            lastIndex = i;
                    }
                    // The right shadow shows the next book; on the last book it is hidden. A book
                    // that is not found (-1) becomes index 0.
                    if (lastIndex < win.BooksListBox.Items.Count - 1)
                    {
                        lastIndex++;
                        win.img_rightshade.Visibility = Visibility.Visible;
                        win.img_rightshade.Source = ((Book)win.BooksListBox.Items[lastIndex]).ImageSource;
                    }
                    else
                    {
                        win.img_rightshade.Visibility = Visibility.Hidden;
                    }
                }
            }
        }
    }
}
