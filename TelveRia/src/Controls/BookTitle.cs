/*
 * A TextBox for a book title that enters an EditMode flag on a left press, keeps its text to three
 * lines and refuses characters listed in disallowstr. Several hooks share state: OnPreviewKeyDown
 * saves the text and caret into pretext and nowSelectionStart, and OnPreviewTextInput restores
 * that copy when it refuses a character. OnTextInput trims typed text that spills onto a fourth
 * line. OnTextChanged does the same for text pasted with Ctrl+V, which is flagged in isPaste. On
 * losing focus the control restores a blanked title from its focus-time copy, trims it, closes the
 * on-screen keyboard, leaves edit mode and runs TextChangedCommand with itself as the parameter.
 */
namespace TelveRia.Controls
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Input;

    internal class BookTitle : System.Windows.Controls.TextBox
    {
        /// <summary>
        /// Any typed text found in this string is refused by OnPreviewTextInput.
        /// </summary>
        private string disallowstr = "/\\:*?\"<>|";
        private bool ismousedown;
        private bool isrightmousedown;
        private bool isleftmousedown;
        private bool isstylusdown;
        private bool isspace;
        private bool isspace1;
        private bool isPaste;

        public ICommand TextChangedCommand
        {
            get { return (ICommand)GetValue(TextChangedCommandProperty); }
            set { SetValue(TextChangedCommandProperty, value); }
        }

        public static readonly DependencyProperty TextChangedCommandProperty =
            DependencyProperty.Register("TextChangedCommand", typeof(ICommand),
            typeof(BookTitle), new PropertyMetadata(null));

        public bool EditMode
        {
            get { return (bool)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        public static readonly DependencyProperty EditModeProperty =
            DependencyProperty.Register("EditMode",
            typeof(bool),
            typeof(BookTitle), new PropertyMetadata(false));

        public bool MenuMode
        {
            get { return (bool)GetValue(MenuModeProperty); }
            set { SetValue(MenuModeProperty, value); }
        }

        public static readonly DependencyProperty MenuModeProperty =
            DependencyProperty.Register("MenuMode",
            typeof(bool),
            typeof(BookTitle), new PropertyMetadata(false));

        #region private int m_istextChanged;

        private int m_istextChanged = 0;

        #endregion private int m_istextChanged;

        #region private string pretext;
        /// <summary>
        /// Text saved at every preview key-down. When OnPreviewTextInput refuses a character it
        /// puts this text back, with nowSelectionStart as the caret.
        /// </summary>
        private string pretext;
        /// <summary>
        /// Text saved when focus arrives; OnLostFocus puts it back if the box is left blank.
        /// </summary>
        private string focusText;
        #endregion private string pretext;

        #region private int maxSelectionStart;
        private int maxSelectionStart = 0;
        #endregion private int maxSelectionStart;

        #region private int nowSelectionStart;
        private int nowSelectionStart = 0;
        #endregion private int nowSelectionStart;

        #region [DllImport("User32.dll", EntryPoint = "FindWindow")]
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(
          string lpClassName,
          string lpWindowName);

        #endregion [DllImport("User32.dll", EntryPoint = "FindWindow")]

        #region [DllImport("User32.dll", EntryPoint = "PostMessage")]
        [DllImport("User32.dll", EntryPoint = "PostMessage")]
        public static extern int PostMessage(
          IntPtr wnd,
          int msg,
          int wP,
          int lP);

        #endregion [DllImport("User32.dll", EntryPoint = "PostMessage")]

        #region private void closeKeyboard()
        /// <summary>
        /// Finds the on-screen keyboard window by class name and posts it WM_SYSCOMMAND with
        /// SC_CLOSE. PostMessage queues the request and returns without waiting.
        /// </summary>
        private void closeKeyboard()
        {
            const int WM_SYSCOMMAND = 0x112;
            const uint SC_CLOSE = 0xF060;
            IntPtr hWndKeyboard = FindWindow("IPTip_Main_Window", null);
            PostMessage(hWndKeyboard, WM_SYSCOMMAND, unchecked((int)SC_CLOSE), 0x0);
        }
        #endregion private void closeKeyboard()

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Runs before base handling, so a title left as only CR, LF or spaces reverts to its
            // focus-time text instead of being committed empty.
            if (this.Text.Trim(new char[] { '\r', '\n', ' ' }) == "" && focusText != "")
                this.Text = focusText;

            base.OnLostFocus(e);

            this.Text = this.Text.Trim();
            this.closeKeyboard();
            this.EditMode = false;
            if (this.TextChangedCommand != null)
            {
                this.TextChangedCommand.Execute(this);
            }
            // Cleared so that, after the next focus, right presses are blocked again until a left
            // press enters edit mode.
            isrightmousedown = false;
            isleftmousedown = false;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            this.Focus();
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            e.Handled = true;
            focusText = this.Text;
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonDown(e);
            isrightmousedown = true;
            // The right press is marked handled unless a left press already entered edit mode
            // during this focus.
            if (!isleftmousedown)
                e.Handled = true;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (!this.EditMode)
            {
                isleftmousedown = true;
                this.EditMode = true;
                this.Focus();
            }
        }

        #region private bool CheckInput(System.Windows.Input.Key key)
        /// <summary>
        /// True means the key is blocked: only Return, and only once the box already has three or
        /// more lines.
        /// </summary>
        private bool CheckInput(Key key)
        {
            if (this.LineCount >= 3 && key == Key.Return)
            {
                return true;
            }
            return false;
        }
        #endregion private bool CheckInput(System.Windows.Input.Key key)

        /// <summary>
        /// When the text runs past three lines, this keeps only what comes before the fourth line
        /// and moves the caret. Example: in "ab\r\ncd\r\nef\r\ngh" the fourth line starts at 12,
        /// and the "\r\n" before it moves the cut to 10. With the caret at 5, the text becomes
        /// "ab\r\ncd\r\nef" and the caret returns to 5. With the caret at or past the cut, the text
        /// is kept as it is and the caret goes one past the cut.
        /// </summary>
        public void SetSelectCursor()
        {
            try
            {
                if (this.LineCount > 3)
                {

                    lock (this)
                    {
                        int max = this.GetCharacterIndexFromLineIndex(3);
                        maxSelectionStart = max;
                        if (max > 2 && String.Compare(this.Text.Substring(max - 2, 2), "\r\n") == 0)
                        {
                            max = max - 2;
                        }
                        int pre = this.SelectionStart;
                        if (pre < max)
                        {
                            this.Text = this.Text.Substring(0, max);
                        }
                        if (this.Text.Length > max)
                            this.SelectionStart = max + 1;
                        else
                            this.SelectionStart = pre;
                    }
                }
            }
            catch (Exception ex)
            {

                KTCore.Log.Error(ex);
            }

        }

        /// <summary>
        /// True when the caret's line, without CR/LF, plus str is longer than 7 characters: a
        /// 6-character line plus 2 new ones gives 8, so it returns true. Null or empty str returns
        /// false.
        /// </summary>
        private bool CheckInput(string str)
        {
            if (String.IsNullOrEmpty(str))
            {
                return false;
            }
            int index = this.GetLineIndexFromCharacterIndex(this.CaretIndex); ;

            var lineText = this.GetLineText(index).Trim(new char[] { '\r', '\n' });
            var maxInput = 7;
            if (lineText.Length + str.Length > maxInput)
            {
                return true;
            }
            return false;
        }

        #region protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Ctrl+V is only flagged here; OnTextChanged trims the pasted text once it has been
            // inserted.
            if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                && e.Key == Key.V)
            {
                isPaste = true;
            }


            String prestr = "";
            String nextstr = "";
            if (this.SelectionStart > 0)
                prestr = this.Text.Substring(this.SelectionStart - 1, 1);

            if (this.Text.Length > this.SelectionStart)
                nextstr = this.Text.Substring(this.SelectionStart, 1);

            if (SelectionStart == 0)
            {
                e.Handled = CheckInput(e.Key);
            }

            if (nextstr.Trim() == "" && this.Text.Length > this.SelectionStart)
            {
                e.Handled = CheckInput(e.Key);
            }

            if (prestr.Trim() == "" && this.SelectionStart > 0)
            {
                e.Handled = CheckInput(e.Key);
            }


            // This last assignment overrides the earlier ones for every key but Space, and for
            // Space those earlier calls already give false. The net effect is that Return is
            // blocked at three or more lines and every other key passes.
            if (e.Key != Key.Space)
            {
                e.Handled = CheckInput(e.Key);
            }
            pretext = this.Text;
            nowSelectionStart = this.SelectionStart;
        }
        #endregion protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)

        #region protected override void OnKeyUp(System.Windows.Input.KeyEventArgs e)
        protected override void OnKeyUp(KeyEventArgs e)
        {
        }
        #endregion protected override void OnKeyUp(System.Windows.Input.KeyEventArgs e)

        #region protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

        }
        #endregion protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)

        #region protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            try
            {
                // Only flagged pastes are trimmed here: text from the start of the fourth line on,
                // and the line breaks before it, is dropped and the caret is put back. A paste that fits within three lines
                // leaves isPaste set until a later change overflows.
                if (this.LineCount > 3 && isPaste)
                {
                    maxSelectionStart = this.GetCharacterIndexFromLineIndex(3);
                    nowSelectionStart = this.SelectionStart;
                    this.Text = this.Text.Substring(0, maxSelectionStart).TrimEnd('\r', '\n');
                    this.SelectionStart = nowSelectionStart;
                    isPaste = false;
                }
                var first = e.Changes.First();
            }
            catch (Exception ex)
            {
                KTCore.Log.Error(ex);
            }
        }
        #endregion protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)

        #region private string GetNewString(string strIn)
        /// <summary>
        /// Splits on each '\r' and '\n' character separately and joins the non-empty pieces, so
        /// "a\r\nb" becomes "ab". Because strNew starts as null, input with no other characters,
        /// such as "" or "\r\n", returns null rather than an empty string.
        /// </summary>
        private string GetNewString(string strIn)
        {
            string[] strArray = strIn.Split("\r\n".ToArray());
            string strNew = null;
            int len = strArray.Count();
            int i;
            for (i = 0; i < len; i++)
            {
                string s = strArray[i];
                if (s != "")
                {
                    strNew += s;
                }
            }
            return strNew;
        }
        #endregion private string GetNewString(string strIn)

        #region protected override void OnTextInput(System.Windows.Input.TextCompositionEventArgs e)
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            // Runs after the base has inserted the typed text. If that reached a fourth line, the
            // text is cut at that line's first character and the caret is restored.
            if (this.LineCount > 3)
            {
                maxSelectionStart = this.GetCharacterIndexFromLineIndex(3);
                nowSelectionStart = this.SelectionStart;
                this.Text = this.Text.Substring(0, maxSelectionStart);
                this.SelectionStart = nowSelectionStart;
            }
        }
        #endregion protected override void OnTextInput(System.Windows.Input.TextCompositionEventArgs e)

        #region protected override void OnPreviewTextInput(System.Windows.Input.TextCompositionEventArgs e)
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            try
            {
                e.Handled = CheckInput(e.Text);

                // IndexOf matches the whole input, so a single typed character is refused when it
                // appears in disallowstr. Marking the event handled keeps the character from being
                // inserted.
                if (this.disallowstr.IndexOf(e.Text) != -1)
                {
                    this.Text = pretext;
                    this.SelectionStart = nowSelectionStart;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                KTCore.Log.Error(ex);
            }
        }
        #endregion protected override void OnPreviewTextInput(System.Windows.Input.TextCompositionEventArgs e)
    }

}
