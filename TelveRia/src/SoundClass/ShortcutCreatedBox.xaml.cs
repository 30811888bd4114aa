/*
 * Fades the window out and then closes it. The constructor builds a 150 ms dispatcher timer, and
 * the Loaded handler starts it. Each tick lowers the opacity until the sixteenth tick stops the
 * timer and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using KTControls;
using System.Timers;
using System.Windows.Threading;

namespace TelveRia.SoundClass
{
    /// <summary>
    /// ShortcutCreatedBox.xaml 的交互逻辑
    /// </summary>
    public partial class ShortcutCreatedBox : Window
    {
        DispatcherTimer m_fadeTimer;
        int _count = 0;
        public ShortcutCreatedBox(int mode=0)
        {
            this.InitializeComponent();
            if (m_fadeTimer == null)
            {
                m_fadeTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(150) };
                m_fadeTimer.Tick += new System.EventHandler(this.OnFadeTimer_Tick);
            }
            this.Opacity = 1;
        }
        void OnFadeTimer_Tick(object sender, EventArgs e)
        {
            _count = _count+1;
            // Sixteen steps of 0.0625 take the opacity from 1 to 0. The window is therefore fully
            // transparent at the closing tick, about 2.4 seconds (16 × 150 ms) after loading.
            this.Opacity = this.Opacity - 0.0625;
            if (_count >= 16)
            {
                if (m_fadeTimer != null) { m_fadeTimer.Stop(); }
                _count = 0;
                this.Close();
            }
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e) { this.Close(); }

        private void ShortcutCreatedBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (m_fadeTimer != null) { m_fadeTimer.Start(); }
        }


    }
}
