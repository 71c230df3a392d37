using System;
using System.Drawing;
using System.Windows.Forms;

namespace VelriRen.PSA.Common
{
    /// <summary>
    /// A borderless window behind a form, in the form shadow color, that follows the form's
    /// position, size and visibility and closes with it.
    /// </summary>
    public class Dropshadow : Form
    {
        /// <summary>
        /// Keeps the shadow out of the taskbar and Alt+Tab on Windows.
        /// </summary>
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        /// <summary>
        /// With ShowWithoutActivation, showing or clicking the shadow never takes focus from the
        /// form.
        /// </summary>
        private const int WS_EX_NOACTIVATE = 0x08000000;

        private readonly Form form;

        public Dropshadow(Form form)
        {
            this.form = form;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackColor = PsaStyle.FormShadowColor;

            form.Move += onFormChanged;
            form.Resize += onFormChanged;
            form.VisibleChanged += onFormChanged;
            form.Activated += onFormChanged;
            // Mono raises VisibleChanged before the form's window is mapped, when it cannot be brought to front yet
            form.Shown += onFormChanged;
            form.FormClosed += onFormClosed;
        }

        protected override bool ShowWithoutActivation => true;

        protected override CreateParams CreateParams
        {
            get
            {
                var createParams = base.CreateParams;
                createParams.ExStyle |= WS_EX_NOACTIVATE;
                // under X11 Mono makes a tool window a utility window, which window managers such as Openbox keep
                // above the program's other windows, the form among them
                if (Environment.OSVersion.Platform != PlatformID.Unix)
                {
                    createParams.ExStyle |= WS_EX_TOOLWINDOW;
                }
                return createParams;
            }
        }

        private void onFormChanged(object sender, EventArgs e)
        {
            // Setting Bounds or calling Show on a disposed window would throw.
            if (IsDisposed)
            {
                return;
            }
            // The shadow extends this many pixels past each edge; e.g. if blur plus spread were 6,
            // a 100x50 form would get a 112x62 shadow.
            var size = PsaStyle.FormShadowBlur + PsaStyle.FormShadowSpread;
            // Bounds follow the form even while hidden, so the first Show already sits in the
            // right place.
            Bounds = Rectangle.Inflate(form.Bounds, size, size);
            if (!form.Visible)
            {
                Hide();
                return;
            }
            if (!Visible)
            {
                // Sharing the form's owner keeps the shadow in the same stacking group as the
                // form.
                Owner = form.Owner;
                Show();
            }
            // keep the shadow behind the form
            form.BringToFront();
        }

        /// <summary>
        /// The shadow never outlives its form.
        /// </summary>
        private void onFormClosed(object sender, FormClosedEventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            // Unhooked here because the form may outlive this window and would otherwise keep
            // calling into it.
            if (disposing)
            {
                form.Move -= onFormChanged;
                form.Resize -= onFormChanged;
                form.VisibleChanged -= onFormChanged;
                form.Activated -= onFormChanged;
                form.Shown -= onFormChanged;
                form.FormClosed -= onFormClosed;
            }
            base.Dispose(disposing);
        }
    }
}
