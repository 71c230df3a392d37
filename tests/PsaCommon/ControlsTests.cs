/*
 * Drives the VelriRen.PSA.Common WinForms controls inside UiThread.Run, which runs each test body
 * and hands back its result. Layout and painting are read back directly: header positions and
 * column widths, the close panel and drop shadow of PsaForm, pixels of a progress bar drawn to a
 * bitmap, and pixels copied off the screen. Modal forms go through showDialog, which runs the
 * checks from the form's Shown event and closes the form when one fails, so a failure ends the
 * dialog instead of leaving it open.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VelriRen.PSA.Common;
using VelriRen.Tests.Support;
using Xunit;

namespace VelriRen.Tests.PsaCommon
{
    public class ControlsTests
    {
        /// <summary>
        /// A grid's filter box, as the grid hands it in.
        /// </summary>
        private class TextFilter : TextBox, IFilter
        {
            public Point OriginalPosition { get; set; }
            public bool IsDefault => Text == "";
            public string FieldName { get; set; }
            public void SetDefault() => Text = "";
            public string GetValue() => Text;
            public void ClearValue() => Text = "";
            public void SetFocus() => Focus();
        }

        [Fact]
        public void ColumnHeaderPlacesItsFilterAndSizesItsColumn()
        {
            UiThread.Run(() =>
            {
                var column = new DataGridTextBoxColumn();
                // A header carries its column, its position, and the field name shown when no
                // caption is set.
                var header = new ColumnHeaderInfo { Position = new Point(120, 4), col = column, Name = "TicketNumber" };
                var filter = new TextFilter();

                // Assigning the filter moves it to the header's position and records that point as
                // OriginalPosition; the Width set next is written through to the column.
                header.Filter = filter;
                header.Width = 85;

                Assert.Equal(new Point(120, 4), filter.Location);
                Assert.Equal(new Point(120, 4), filter.OriginalPosition);
                Assert.Same(filter, header.Filter);
                Assert.Equal(85, column.Width);
                Assert.Equal(85, header.Width);
                // Without a Caption the header names itself by Name in brackets, and a Caption
                // replaces that.
                Assert.Equal("[TicketNumber]", header.ToString());
                header.Caption = "Ticket #";
                Assert.Equal("Ticket #", header.ToString());
                // These two lines have no asserts: removing the filter, and setting a width on a
                // header without a column, must simply not throw.
                header.Filter = null;
                new ColumnHeaderInfo { Width = 40 };
            });
        }

        /// <summary>
        /// Shows the form modally, doing something once it is shown.
        /// </summary>
        private static DialogResult showDialog(Func<PsaForm> newForm, Action<PsaForm> whenShown)
        {
            return UiThread.Run(() =>
            {
                var form = newForm();
                Exception error = null;
                // Shown fires inside the modal loop, so an assertion failure there is caught and
                // stored, and the form is closed; without the Close, ShowDialog would not return
                // and the test would hang.
                form.Shown += (sender, e) =>
                {
                    try
                    {
                        whenShown(form);
                    }
                    catch (Exception exception)
                    {
                        error = exception;
                        form.Close();
                    }
                };
                var result = form.ShowDialog();
                if (error != null)
                {
                    // The failure is rethrown only after ShowDialog returns, wrapped so the
                    // original stays as InnerException.
                    throw new Exception("while the form was shown", error);
                }
                return result;
            });
        }

        /// <summary>
        /// Reads what is actually displayed at a screen point by copying that one pixel into a 1 by
        /// 1 bitmap, and returns it as ARGB so it compares with Color.ToArgb.
        /// </summary>
        private static int screenColor(int x, int y)
        {
            using (var pixel = new Bitmap(1, 1))
            {
                using (var graphics = Graphics.FromImage(pixel))
                {
                    graphics.CopyFromScreen(x, y, 0, 0, new Size(1, 1));
                }
                return pixel.GetPixel(0, 0).ToArgb();
            }
        }

        [Fact]
        public void PsaFormOpensStyledAndTheCloseButtonCancelsIt()
        {
            var result = showDialog(() => new PsaForm { Size = new Size(400, 300) }, shown =>
            {
                Assert.Equal("Roboto", shown.Font.Name);
                Assert.Equal(PsaStyle.TextColor, shown.ForeColor);
                var close = shown.Controls["pnlClose"];
                // For the 400-pixel-wide form, the close panel lands at x = 400 - 9 - 15 = 376, y
                // = 9.
                Assert.Equal(new Point(400 - 9 - 15, 9), close.Location);
                Assert.Equal(new Size(17, 17), close.Size);
                // Single fails if the form opened no shadow or more than one.
                var shadow = Application.OpenForms.OfType<Dropshadow>().Single();
                Assert.True(shadow.Visible);
                // The shadow is the form's bounds grown by 7 pixels on each side, so a 400 by 300
                // form gets a 414 by 314 shadow.
                Assert.Equal(Rectangle.Inflate(shown.Bounds, 7, 7), shadow.Bounds);
                // on the screen the form stands above its shadow
                for (var i = 0; i < 10; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(30);
                }
                // Pumping messages for about 300 ms lets both windows paint first. Then the form's
                // centre at (200, 150) must show the background colour, and a point 3 pixels left
                // of the form, inside the 7-pixel margin, must show the shadow colour.
                Assert.Equal(PsaStyle.BackgroundColor.ToArgb(), screenColor(shown.Left + 200, shown.Top + 150));
                Assert.Equal(PsaStyle.FormShadowColor.ToArgb(), screenColor(shown.Left - 3, shown.Top + 150));
                // OnClick is protected, so it is called through reflection to act as a click on
                // the close panel; the dialog then ends with Cancel and its shadow closes too.
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(close, new object[] { EventArgs.Empty });
            });

            Assert.Equal(DialogResult.Cancel, result);
            // Open forms are listed on the UI thread after the dialog has returned, and no shadow
            // may remain.
            Assert.Empty(UiThread.Run(() => Application.OpenForms.OfType<Dropshadow>().ToList()));
        }

        [Fact]
        public void PsaFormClosesOnEscape()
        {
            var result = showDialog(() => new PsaForm(), shown =>
            {
                var message = new Message();
                // ProcessCmdKey is protected and is called through reflection with an empty
                // Message. A true result means Escape was handled, and the dialog then ends with
                // Cancel.
                Assert.True((bool)typeof(Form).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(shown, new object[] { message, Keys.Escape }));
            });

            Assert.Equal(DialogResult.Cancel, result);
        }

        [Fact]
        public void ProgressBarPaintsItsValueAndText()
        {
            UiThread.Run(() =>
            {
                // Value 25, with Min left unset and Max 100, fills a quarter of the 200-pixel bar,
                // so x 25 lies in the fill and x 150 outside it.
                var bar = new PsaProgressBar { Size = new Size(200, 24), BackColor = Color.White, BarColor = Color.Red, DarkBarColor = Color.DarkRed, Max = 100, Value = 25, Text = "25%" };
                var picture = new Bitmap(200, 24);

                bar.DrawToBitmap(picture, new Rectangle(0, 0, 200, 24));

                // A loose check that matches both BarColor and DarkBarColor, since either may be
                // painted across the fill.
                Func<int, int, bool> isRed = (x, y) => picture.GetPixel(x, y).R > 100 && picture.GetPixel(x, y).G < 60;
                Assert.True(isRed(25, 12));
                Assert.False(isRed(150, 12));
                Assert.Equal(Color.White.ToArgb(), picture.GetPixel(150, 6).ToArgb());
                // The text is expected near the middle, so dark pixels are counted in the box x 80
                // to 119, y 4 to 19; more than 10 means "25%" was drawn.
                var dark = Enumerable.Range(80, 40).SelectMany(x => Enumerable.Range(4, 16).Select(y => picture.GetPixel(x, y))).Count(pixel => pixel.R < 80 && pixel.G < 80 && pixel.B < 80);
                Assert.True(dark > 10, "no text was drawn");

                // the filled part starts at Min
                bar = new PsaProgressBar { Size = new Size(200, 24), BackColor = Color.White, BarColor = Color.Red, DarkBarColor = Color.DarkRed, Min = 50, Max = 150, Value = 100 };
                bar.DrawToBitmap(picture, new Rectangle(0, 0, 200, 24));
                // Min 50, Max 150 and Value 100 put the fill halfway, ending near x 100, so x 90
                // is filled and x 110 is not.
                Assert.True(isRed(90, 12));
                Assert.False(isRed(110, 12));

                // without a dark bar colour
                bar = new PsaProgressBar { Size = new Size(200, 24), BackColor = Color.White, BarColor = Color.Red, Max = 100, Value = 50 };
                bar.DrawToBitmap(picture, new Rectangle(0, 0, 200, 24));
                // Without DarkBarColor the fill is still painted, and beyond it the bar stays
                // white.
                Assert.NotEqual(Color.White.ToArgb(), picture.GetPixel(30, 12).ToArgb());
                Assert.Equal(Color.White.ToArgb(), picture.GetPixel(150, 12).ToArgb());
            });
        }

        [Fact]
        public void BrowserFillsItsParentAndTakesNoDrops()
        {
            UiThread.Run(() =>
            {
                using (var form = new Form { ClientSize = new Size(320, 240) })
                {
                    var browser = new PsaWebBrowser();
                    form.Controls.Add(browser);

                    // Once added to a form, the browser takes the whole client area and refuses
                    // drops from outside.
                    Assert.Equal(form.ClientRectangle, browser.Bounds);
                    Assert.False(browser.AllowExternalDrop);
                }
            });
        }

        /// <summary>
        /// Exposes the protected key and focus handlers, so tests can act as a user without real
        /// input.
        /// </summary>
        private class TypedTextBox : TextBoxWithHintText
        {
            public void Press(Keys key) => OnKeyDown(new KeyEventArgs(key));
            public void LoseFocus() => OnLostFocus(EventArgs.Empty);
        }

        [Fact]
        public void HintTextShowsUntilTypingAndThePasswordCharOnlyOnRealText()
        {
            UiThread.Run(() =>
            {
                // PasswordChar '*' is given here, yet it is switched off while the hint shows so
                // the hint reads as plain text.
                var box = new TypedTextBox { HintTextColor = Color.Gray, RegularForeColor = Color.Black, PasswordChar = '*' };
                box.HintText = "Password";
                // Lines gives what the box displays, while Text gives only what was entered, which
                // is "" while the hint shows.
                Func<string> shown = () => string.Join("\n", box.Lines);

                Assert.Equal("", box.Text);
                Assert.Equal("Password", shown());
                Assert.Equal(Color.Gray, box.ForeColor);
                Assert.Equal('\0', box.PasswordChar);

                // Tab leaves the hint in place; a character key such as S clears it and restores
                // the regular colour and the password char.
                box.Press(Keys.Tab);
                Assert.Equal("Password", shown());
                box.Press(Keys.S);
                Assert.Equal("", shown());
                Assert.Equal(Color.Black, box.ForeColor);
                Assert.Equal('*', box.PasswordChar);
                box.Text = "s3cret";
                Assert.Equal("s3cret", box.Text);

                // Emptying the box and losing focus brings back the hint and the plain password
                // char.
                box.Text = "";
                box.LoseFocus();
                Assert.Equal("", box.Text);
                Assert.Equal("Password", shown());
                Assert.Equal('\0', box.PasswordChar);
                // SetText switches state directly: real text restores the password char, and an
                // empty string shows the hint again without any focus change.
                box.SetText("typed");
                Assert.Equal("typed", box.Text);
                Assert.Equal('*', box.PasswordChar);
                box.SetText("");
                Assert.Equal("", box.Text);
                Assert.Equal("Password", shown());
            });
        }
    }
}
