/*
 * Code-behind for a dialog that either creates a notebook or edits an existing one. The
 * constructor chooses the layout, then builds the view model and makes it the data context. The
 * title box is guarded in several steps. Key-down handlers take a snapshot of the text and caret,
 * text-input handlers restore that snapshot when a forbidden character arrives, and TextChanged
 * resizes MaxLength by measuring the text in a hidden box. Clicks or touches on the window close
 * the on-screen keyboard, and closing the dialog re-enables the main view window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.ComponentModel;

using System.Collections.Generic;

using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using KTCore;
using KTPenEngine.Extension;
using Log = KTCore.Log;


namespace TelveRia
{
    /// <summary>
    /// AddNewNoteBook.xaml 的交互逻辑
    /// </summary>
    public partial class AddNewNoteBook
    {
        /// <summary>
        /// True while MaxLength is being recalculated, so a nested TextChanged raised during that
        /// work returns at once.
        /// </summary>
        private bool _settingMaxLength;
        /// <summary>
        /// Title text saved on key down and restored when a forbidden character is typed.
        /// </summary>
        private string pretext;
        private string pretext1;
        private int maxSelectionStart;
        /// <summary>
        /// Caret position saved together with pretext and restored with it.
        /// </summary>
        private int nowSelectionStart;
        /// <summary>
        /// Set when Ctrl+V is pressed in the title box.
        /// </summary>
        private bool iscopy;
        public AddNewNoteBookViewModel _model
        {
            get;
            set;
        }
        /// <summary>
        /// Last display rotation mode read in Window_SizeChanged_1; -1 until the first size change.
        /// </summary>
        internal int _mode = -1;
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(//定位窗口
                string lpClassName,  // 类名
              string lpWindowName);  // 窗体名
        [DllImport("User32.dll", EntryPoint = "PostMessage")]
        public static extern int PostMessage(IntPtr wnd, int msg, int wP, int lP);
        /// <summary>
        /// Characters rejected in the title; these are the characters Windows does not allow in
        /// file names.
        /// </summary>
        private string disallowedChars = "/\\:*?\"<>|";
        /// <summary>
        /// A null selectbook keeps the XAML create layout. A book switches to the edit layout and
        /// prefills its title before the view model is created.
        /// </summary>
        public AddNewNoteBook(MainViewModel model, Book selectbook = null)
        {
            InitializeComponent();
            if (selectbook != null)
            {
                changebook.Visibility = Visibility.Visible;
                creatbook.Visibility = Visibility.Hidden;
                changbutton.Visibility = Visibility.Visible;
                creatbutton.Visibility = Visibility.Hidden;
                // Line breaks are removed so the stored title shows as one run; for example
                // "A\r\nB" becomes "AB".
                var bktitle = selectbook.Title.Replace("\n", string.Empty).Replace("\r", string.Empty);
                NoteBookTitle.Text = bktitle;
                if (selectbook.BookType == 1)//练习本不能设置页面设置
                {
                    // The title is locked for this type as well, and the paper controls are
                    // collapsed, not just disabled.
                    pagestack.IsEnabled = false;
                    NoteBookTitle.IsEnabled = false;
                    PaperLabel.Visibility = Visibility.Collapsed;
                    pagestack.Visibility = Visibility.Collapsed;
                }
                // The shortcut option appears only when creating a notebook.
                IsCreateShortcutChkBox.Visibility = Visibility.Collapsed;
                ShortcutLabel.Visibility = Visibility.Collapsed;
            }
            _model = new AddNewNoteBookViewModel(model, this);
            DataContext = _model;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void NoteBookTitle_KeyDown(object sender, KeyEventArgs e)
        {
        }

        public void Window_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            // Mode 1 rotates the grid by 90 and mode 3 by 270, modes 0 and 2 reset it to 0, and
            // any other value leaves the angle as it was.
            var mode = Helpers.SNoteAPI.GetDisplayAutoRotation();
            if (mode != this._mode)
            {
                this._mode = mode;
            }

            if (mode == 0)
            {
                this.GridAngle.Angle = 0;
            }
            else if (mode == 1)
            {
                this.GridAngle.Angle = 90;
            }
            else if (mode == 2)
            {
                this.GridAngle.Angle = 0;
            }
            else if (mode == 3)
            {
                this.GridAngle.Angle = 270;
            }
        }

        private void closeKeyboard()
        {
            // WM_SYSCOMMAND with SC_CLOSE asks the window with class IPTip_Main_Window to close,
            // as if its close command had been chosen; the window is found by class name alone.
            int WM_SYSCOMMAND = 0x112;
            uint SC_CLOSE = 0xF060;
            IntPtr ptrWnd = FindWindow("IPTip_Main_Window", null);
            PostMessage(ptrWnd, WM_SYSCOMMAND, (int)SC_CLOSE, 0);
        }

        private void NoteBookTitle_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // e.Text is looked up as a substring of the forbidden list, so any single forbidden
            // character matches. The text and caret then roll back to the key-down snapshot, and
            // the input is swallowed.
            if (this.disallowedChars.IndexOf(e.Text) != -1)
            {
                this.NoteBookTitle.Text = this.pretext;
                this.NoteBookTitle.SelectionStart = this.nowSelectionStart;
                e.Handled = true;
            }
        }
        private void NoteBookTitle_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.pretext = this.NoteBookTitle.Text;
            // Space is swallowed here, while NoteBookTitle_PreviewKeyDown also handles the same
            // box.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            this.nowSelectionStart = this.NoteBookTitle.SelectionStart;
        }

        private void AddNewNoteBook_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Moving focus to the grid takes it from the title box before the on-screen keyboard
            // is closed.
            this.mygrid.Focus();
            closeKeyboard();
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Focus();
        }

        private void Window_TouchDown(object sender, TouchEventArgs e)
        {
            this.mygrid.Focus();
            closeKeyboard();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // If _mainModel is null, nothing is re-enabled.
            if (this._model._mainModel != null)
            {
                this._model._mainModel._viewWindow.IsEnabled = true;
                this._model._mainModel._viewWindow.Activate();
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Centres the window on the primary screen after every state change; for example, a
            // screen 1080 high and a window 400 high give Top = 340.
            var screenHeight = SystemParameters.PrimaryScreenHeight;
            var screenWidth = SystemParameters.PrimaryScreenWidth;
            Top = screenHeight / 2 - Height / 2;
            Left = screenWidth / 2 - Width / 2;
        }

        private void NoteBookTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_settingMaxLength)
            {
                return;
            }
            _settingMaxLength = true;
            var text = NoteBookTitle.Text;
            int length = text.Length;
            int index = 0;
            if (this.TitleMeasure != null)
            {
                this.TitleMeasure.Text = text + "中中中中中中";
                if (this.TitleMeasure.LineCount > 3)
                {
                    index = this.TitleMeasure.GetCharacterIndexFromLineIndex(3);
                }
                if (index > 6)
                {
                    NoteBookTitle.MaxLength = index;
                }
                else
                {
                    NoteBookTitle.MaxLength = 80;
                }
                // bluetext mirrors the current title.
                this.bluetext.Text = text;
            }
            else
            {
                NoteBookTitle.MaxLength = 80;
            }
            _settingMaxLength = false;
        }
        private void NoteBookTitle_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leading and trailing spaces are removed once editing ends.
            this.NoteBookTitle.Text = this.NoteBookTitle.Text.Trim();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var text = NoteBookTitle.Text;
            int length = text.Length;
            int index = 0;
            if (this.TitleMeasure != null)
            {
                // Same measurement as in TextChanged, but with nine more padding characters, so a
                // long prefilled title gets a tighter starting limit.
                this.TitleMeasure.Text = text + "111111111中中中中中中";
                if (this.TitleMeasure.LineCount > 3)
                {
                    index = this.TitleMeasure.GetCharacterIndexFromLineIndex(3);
                }
                if (index > 6)
                {
                    NoteBookTitle.MaxLength = index;
                }
                else
                {
                    NoteBookTitle.MaxLength = 80;
                }
                this.bluetext.Text = text;
            }
            else
            {
                NoteBookTitle.MaxLength = 80;
            }

            try {
                // For proportion type 1, borders 1 to 4 found in AllCanvas get fixed left offsets
                // and border 0 is left alone. Any exception, such as finding fewer than five
                // borders, is swallowed and the layout is left unchanged.
                if (DP.ScreenProportionType == 1) {
                    Border lastBorder = new Border();
                    List<Visual> visuals = Utils.EnumVisual<Border>(this.AllCanvas, lastBorder);
                    Canvas.SetLeft(visuals[1] as Border, 204.5);
                    Canvas.SetLeft(visuals[2] as Border, 336);
                    Canvas.SetLeft(visuals[3] as Border, 463);
                    Canvas.SetLeft(visuals[4] as Border, 592);
                }
            }
            catch (Exception) {

            }
        }

        /// <summary>
        /// True only for Return once the title already spans three or more lines, which stops a
        /// fourth line from being started.
        /// </summary>
        private bool CheckInput(Key key)
        {
            if (this.NoteBookTitle.LineCount >= 3 && key == Key.Return)
            {
                return true;
            }
            return false;
        }

        private void NoteBookTitle_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+V only sets iscopy; the paste itself is not blocked here.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (e.Key == Key.V)
                {
                    this.iscopy = true;
                }
            }
            string str = "";
            string str2 = "";
            // Each branch below overwrites e.Handled, so the last one that applies wins. For any
            // key other than Space the final check decides. For Space, CheckInput is always false,
            // so this handler never blocks it.
            if (this.NoteBookTitle.SelectionStart == 0)
            {
                e.Handled = CheckInput(e.Key);
            }
            if (this.NoteBookTitle.SelectionStart > 0)
            {
                str = this.NoteBookTitle.Text.Substring(this.NoteBookTitle.SelectionStart - 1, 1);
            }
            if (this.NoteBookTitle.Text.Length > this.NoteBookTitle.SelectionStart)
            {
                str2 = this.NoteBookTitle.Text.Substring(this.NoteBookTitle.SelectionStart, 1);
            }
            if (str2.Trim() == "" && this.NoteBookTitle.Text.Length > this.NoteBookTitle.SelectionStart)
            {
                e.Handled = CheckInput(e.Key);
            }
            if (str.Trim() == "" && this.NoteBookTitle.SelectionStart > 0)
            {
                e.Handled = CheckInput(e.Key);
            }
            if (e.Key != Key.Space)
            {
                e.Handled = CheckInput(e.Key);
            }
            // The snapshot is refreshed after the checks, ready for the text-input filter.
            this.pretext = this.NoteBookTitle.Text;
            this.nowSelectionStart = this.NoteBookTitle.SelectionStart;
        }


        private void NoteBookTitle_TextInput(object sender, TextCompositionEventArgs e)
        {
        }

        private void NoteBookTitle_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {

                // Same filter as NoteBookTitle_OnPreviewTextInput, but here any exception from
                // restoring the snapshot is logged instead of thrown.
                if (this.disallowedChars.IndexOf(e.Text) != -1)
                {
                    this.NoteBookTitle.Text = this.pretext;
                    this.NoteBookTitle.SelectionStart = this.nowSelectionStart;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {

                Log.Error(ex);
            }
        }
    }
}
