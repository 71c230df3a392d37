/*
 * A WinForms text box shows a hint in HintTextColor while it holds no real text. The
 * displayingHintText flag decides what the Text getter reports, which colour the Text setter
 * applies, and whether the password character is hidden. Typing a key, pasting or calling SetText
 * with text clears the hint. Losing focus with empty text restores the hint. Code that changes the
 * flag sets it before assigning Text, because the setter reads the flag to pick the colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VelriRen.PSA.Common
{
    public class TextBoxWithHintText : TextBox
    {
        /// <summary>
        /// True while base.Text holds the hint rather than user text.
        /// </summary>
        private bool displayingHintText;
        private string hintText;
        /// <summary>
        /// Holds the masking character that was cleared while the hint showed, so it can be
        /// restored afterwards.
        /// </summary>
        private char lastPasswordChar;
        private const int WM_PASTE = 0x0302;

        public Color HintTextColor { get; set; }
        public Color RegularForeColor { get; set; }

        public string HintText
        {
            get => hintText;
            set
            {
                hintText = value;
                if (displayingHintText)
                {
                    Text = value;
                }
            }
        }

        public event EventHandler Focus;
        public event EventHandler Blur;

        /// <summary>
        /// The hint only becomes visible once HintText is assigned, because its setter writes it to
        /// Text while this flag is true.
        /// </summary>
        public TextBoxWithHintText() => displayingHintText = true;

        protected override void OnGotFocus(EventArgs e)
        {
            // While the hint shows, base.OnGotFocus is skipped, but the Focus event is still
            // raised.
            if (displayingHintText)
            {
                Select(0, 0); // Move carat to first position
            }
            else
            {
                base.OnGotFocus(e);
            }
            Focus?.Invoke(this, e);
        }

        public void SetText(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                displayingHintText = false;
                Text = text;
            }
            else
            {
                showHintText();
            }
        }

        private void showHintText()
        {
            // With an empty HintText the flag stays false, so the getter returns the real, empty
            // text.
            displayingHintText = !string.IsNullOrEmpty(HintText);
            Text = HintText;
        }

        public override string Text
        {
            get
            {
                // The hint lives in base.Text, so callers see an empty string while it shows.
                if (displayingHintText)
                {
                    return string.Empty;
                }
                return base.Text;
            }
            set
            {
                ForeColor = displayingHintText ? HintTextColor : RegularForeColor;
                base.Text = value;
                swapPasswordChar();
            }
        }

        public new char PasswordChar
        {
            get => base.PasswordChar;
            set
            {
                base.PasswordChar = value;
                // Only swaps when the box has content.
                if (!string.IsNullOrEmpty(base.Text))
                {
                    swapPasswordChar();
                }
            }
        }

        private void swapPasswordChar()
        {
            // The mask is removed while the hint shows so the hint stays readable. It is put back
            // once real text returns.
            if (displayingHintText)
            {
                if (PasswordChar != '\0')
                {
                    lastPasswordChar = PasswordChar;
                    base.PasswordChar = '\0';
                }
            }
            else
            {
                if (lastPasswordChar != '\0')
                {
                    base.PasswordChar = lastPasswordChar;
                }
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_PASTE)
            {
                // The hint is cleared before base.WndProc runs, so the pasted text replaces the
                // hint instead of being inserted into it.
                if (displayingHintText)
                {
                    displayingHintText = false;
                    Text = "";
                }
            }

            base.WndProc(ref m);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (displayingHintText && isValidKey(e))
            {
                displayingHintText = false;
                Text = "";
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (displayingHintText && isValidKey(e))
            {
                displayingHintText = false;
                Text = "";
            }
            base.OnKeyUp(e);
        }

        private bool isValidKey(KeyEventArgs e)
        {
            // Modifier keys pressed alone, plain Tab and Return leave the hint in place.
            return e.KeyData != Keys.Tab &&
                    e.KeyCode != Keys.ShiftKey &&
                    e.KeyCode != Keys.ControlKey &&
                    e.KeyCode != Keys.Menu &&
                    e.KeyCode != Keys.Return;
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            // This uses the overridden getter, so a box already showing its hint also counts as
            // empty here.
            if (Text == "")
            {
                showHintText();
            }

            Blur?.Invoke(this, e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (displayingHintText)
            {
                Select(0, 0); // Move carat to first position
            }
            else
            {
                base.OnMouseClick(e);
            }
        }
    }
}
