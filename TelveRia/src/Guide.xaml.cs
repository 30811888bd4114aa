/*
 * A WPF window that pages through a four-step guide, numbered 0 to 3, by switching which named
 * elements are visible for each step. Left and right buttons, and horizontal touch swipes, all go
 * through left_click and right_click. These handlers work out the current step as forward clicks
 * minus back clicks, then call ShowStep. The left button is hidden at step 0 and the right button
 * at step 3, and swipes only act when the matching button is visible, so the step stays in range.
 * Closing the window clears the cartoon elements' sources.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using System.Windows.Input;
using System.Windows.Media.Animation;
using KTPenEngine;
using TelveRia.Setting;

namespace TelveRia
{
    /// <summary>
    /// guide.xaml 的互動邏輯
    /// </summary>
    public partial class Guide : Window
    {
        string m_vidopath;
        /// <summary>
        /// Back and forward presses are counted separately and never decremented, so the step is
        /// their difference: after 3 forward and 1 back presses the step is 2.
        /// </summary>
        private int backCount;
        private int forwardCount;
        private int m_step;
        /// <summary>
        /// Filled from the touch-move handler only while a touch is held down.
        /// </summary>
        private System.Windows.Input.TouchPointCollection m_swipePoints;
        private bool isTouchDown;
        /// <summary>
        /// Positions of the touch at down and up, taken relative to the element named Window, used
        /// to measure a swipe.
        /// </summary>
        private TouchPoint startPoint, endPoint;

        public Guide()
        {
            InitializeComponent();
            // Directory that holds the entry assembly; the path built from it points to a
            // "content" folder beside the executable.
            string SystemPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            m_vidopath = System.IO.Path.Combine(SystemPath, "content");
            WindowEx.RegisterRotation(this);
        }

        private void ImageButton1_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // Zeroing both counters puts the step back to 0.
            backCount = 0;
            forwardCount = 0;
        }
        
        private void mediaguide_Loaded(object sender, RoutedEventArgs e)
        {
       
        }

        private void mediaguide_MediaEnded(object sender, RoutedEventArgs e)
        {
           
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void left_click(object sender, RoutedEventArgs e)
        {
        
            // A back press raises backCount instead of lowering forwardCount. For example, forward
            // 2 and back 0 becomes back 1, so m_step is 1 and step 1 is shown.
            backCount++;
            m_step = forwardCount - backCount;
            if (m_step == 0)
            {
                ShowStep(0);
                // Hiding the back button at step 0 stops the step from going negative.
                leftbutton.Visibility = Visibility.Collapsed;
            }
            if(m_step == 1)
            {
                ShowStep(1);
                // Coming back from step 3 restores the right button, which right_click hid there.
                rightbutton.Visibility= Visibility.Visible;
            }
            if (m_step == 2)
            {
                ShowStep(2);
                rightbutton.Visibility = Visibility.Visible;
            }
            if (m_step == 3)
            {
                ShowStep(3);
            }          
         
        }

        private void right_click(object sender, RoutedEventArgs e)
        {

            // From zero counts, the first forward press gives step 1 and reveals the back button.
            forwardCount++;
            m_step = forwardCount - backCount;

            if (m_step == 1)
            {
                ShowStep(1);
                leftbutton.Visibility = Visibility.Visible;
            }
            if (m_step == 2)
            {
                ShowStep(2);
            }
            if (m_step == 3)
            {
                ShowStep(3);
                // Hiding the forward button at step 3 stops the step from passing 3.
                rightbutton.Visibility = Visibility.Collapsed;
            }
            
        }
        /// <summary>
        /// Each branch sets every element's visibility, so what appears does not depend on the step
        /// shown before. A value outside 0–3 changes nothing.
        /// </summary>
        void ShowStep(int num)
        {
            // Step 0 shows Lockscr and cartoon1; step 1 shows Quickt, Penman2 and cartoon2; step 2
            // shows Penman and cartoon3; step 3 shows Penman3 and cartoon4. Each step also shows
            // its own mix of the num markers.
            if (num == 0)
            {
                Lockscr.Visibility = Visibility.Visible;
                Quickt.Visibility = Visibility.Collapsed;
                Penman.Visibility = Visibility.Collapsed;
                Penman2.Visibility = Visibility.Collapsed;
                Penman3.Visibility = Visibility.Collapsed;
                num1.Visibility = Visibility.Visible;
                num2.Visibility = Visibility.Collapsed;
                num3.Visibility = Visibility.Collapsed;
                num4.Visibility = Visibility.Visible;
                num5.Visibility = Visibility.Collapsed;
                num6.Visibility = Visibility.Visible;
                num7.Visibility = Visibility.Collapsed;
                num8.Visibility = Visibility.Visible;
                cartoon1.Visibility = Visibility.Visible;
                cartoon2.Visibility = Visibility.Collapsed;
                cartoon3.Visibility = Visibility.Collapsed;
                cartoon4.Visibility = Visibility.Collapsed;
            }
            else if(num == 1)
            {
                Lockscr.Visibility = Visibility.Collapsed;
                Quickt.Visibility = Visibility.Visible;
                Penman.Visibility = Visibility.Collapsed;
                Penman2.Visibility = Visibility.Visible;
                Penman3.Visibility = Visibility.Collapsed;
                num1.Visibility = Visibility.Collapsed;
                num2.Visibility = Visibility.Visible;
                num3.Visibility = Visibility.Visible;
                num4.Visibility = Visibility.Collapsed;
                num5.Visibility = Visibility.Collapsed;
                num6.Visibility = Visibility.Visible;
                num7.Visibility = Visibility.Collapsed;
                num8.Visibility = Visibility.Visible;
                cartoon1.Visibility = Visibility.Collapsed;
                cartoon2.Visibility = Visibility.Visible;
                cartoon3.Visibility = Visibility.Collapsed;
                cartoon4.Visibility = Visibility.Collapsed;
            }
            else if (num == 2)
            {
                Lockscr.Visibility = Visibility.Collapsed;
                Quickt.Visibility = Visibility.Collapsed;
                Penman.Visibility = Visibility.Visible;
                Penman2.Visibility = Visibility.Collapsed;
                Penman3.Visibility = Visibility.Collapsed;
                num1.Visibility = Visibility.Collapsed;
                num2.Visibility = Visibility.Visible;
                num3.Visibility = Visibility.Collapsed;
                num4.Visibility = Visibility.Visible;
                num5.Visibility = Visibility.Visible;
                num6.Visibility = Visibility.Collapsed;
                num7.Visibility = Visibility.Collapsed;
                num8.Visibility = Visibility.Visible;
                cartoon1.Visibility = Visibility.Collapsed;
                cartoon2.Visibility = Visibility.Collapsed;
                cartoon3.Visibility = Visibility.Visible;
                cartoon4.Visibility = Visibility.Collapsed;
            }
            else if(num == 3)
            {
                Lockscr.Visibility = Visibility.Collapsed;
                Quickt.Visibility = Visibility.Collapsed;
                Penman.Visibility = Visibility.Collapsed;
                Penman2.Visibility = Visibility.Collapsed;
                Penman3.Visibility = Visibility.Visible;
                num1.Visibility = Visibility.Collapsed;
                num2.Visibility = Visibility.Visible;
                num3.Visibility = Visibility.Collapsed;
                num4.Visibility = Visibility.Visible;
                num5.Visibility = Visibility.Collapsed;
                num6.Visibility = Visibility.Visible;
                num7.Visibility = Visibility.Visible;
                num8.Visibility = Visibility.Collapsed;
                cartoon1.Visibility = Visibility.Collapsed;
                cartoon2.Visibility = Visibility.Collapsed;
                cartoon3.Visibility = Visibility.Collapsed;
                cartoon4.Visibility = Visibility.Visible;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Does the same counter reset as ImageButton1_Click, but before closing instead of
            // after.
            backCount = 0;
            forwardCount = 0;
            Close();
        }
        public void setofffontsize(TextBlock ui)
        {
        }

        private void on_load(object sender, RoutedEventArgs e)
        {
            // The counters start at zero, which is step 0, so there is nowhere to go back to yet.
            leftbutton.Visibility = Visibility.Collapsed;
        }

        private void Guide_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Guide_OnTouchMove(object sender, TouchEventArgs e)
        {
            if (isTouchDown)
            {
                // Touch moves are ignored unless a touch-down has been seen and no touch-up has
                // followed.
                m_swipePoints = e.GetIntermediateTouchPoints(Window);
            }
        }
        private void Guide_OnTouchDown(object sender, TouchEventArgs e)
        {
            startPoint = e.GetTouchPoint(Window);
            // Marks a gesture as started, so the move and up handlers treat later events as part
            // of it.
            isTouchDown = true;
        }
        private void Guide_OnTouchUp(object sender, TouchEventArgs e)
        {
            isTouchDown = false;
            endPoint = e.GetTouchPoint(Window);
           
            // Net movement of the gesture, in the same coordinate space as the start point.
            double x = endPoint.Position.X - startPoint.Position.X;
            double y = endPoint.Position.Y - startPoint.Position.Y;

            // Only gestures that are mostly horizontal count as swipes. A larger vertical movement
            // is ignored.
            if (Math.Abs(x) > Math.Abs(y))
            {
                // A swipe to the right of more than 100 units means "back". For example, a start x
                // of 200 and an end x of 350 give x = 150, which calls left_click.
                if (x > 100)
                {
                    // Checking the button's visibility keeps swipes within the same 0–3 limits as
                    // the buttons.
                    if (leftbutton.Visibility == Visibility.Visible)
                    {
                        left_click(sender, e);
                    }
                }
                // A swipe to the left of more than 100 units means "forward". For example, a start
                // x of 400 and an end x of 250 give x = -150.
                if (x < -100)
                {
                    if (rightbutton.Visibility == Visibility.Visible)
                    {
                        right_click(sender, e);
                    }
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Each cartoon element's source is set to null when the window closes.
            cartoon1.Source = null;
            cartoon2.Source = null;
            cartoon3.Source = null;
            cartoon4.Source = null;
        }
    }
}
