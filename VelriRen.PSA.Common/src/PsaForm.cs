using System;
using System.Drawing;
using System.Windows.Forms;

namespace VelriRen.PSA.Common
{
    public class PsaForm : Form
    {
        protected Dropshadow ds;
        protected Panel pnlClose;
        protected bool closeOnEscape = true;

        public PsaForm()
        {
            addCloseButton();
            ds = new Dropshadow(this);
        }

        /// <summary>
        /// Raises the Load event.
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            BackColor = PsaStyle.BackgroundColor;
            Font = PsaStyle.GetFont(12);
            ForeColor = PsaStyle.TextColor;
            // Runs after base.OnLoad so the button uses the form's width at load; later resizes
            // don't move it.
            adjustCloseButton();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            // Drawn after the base fill so the border stays on top of the background.
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, PsaStyle.FormBorderColor, ButtonBorderStyle.Solid);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Form"/> and its child controls and performs additional cleanup.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            ds.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Add the close button to the form
        /// </summary>
        private void addCloseButton()
        {
            // Close button
            pnlClose = new Panel
            {
                BackColor = Color.Transparent,
                BackgroundImage = VelriRen.PSA.Common.Properties.Resources.close_button_white,
                BackgroundImageLayout = ImageLayout.Center,
                Cursor = Cursors.Hand,
                Name = "pnlClose",
                Size = new System.Drawing.Size(17, 17),
            };
            pnlClose.Click += onCloseClick;
            Controls.Add(pnlClose);
        }

        private void adjustCloseButton()
        {
            int margin = PsaStyle.FormCloseMargin;
            int marginTotal = margin + PsaStyle.FormShadowBlur;
            // Right edge minus margin and shadow blur, e.g. Width 400, margin 8, blur 10 gives x
            // 382.
            pnlClose.Location = new Point(Width - marginTotal, margin);
        }

        protected virtual void onCloseClick(object sender, EventArgs e)
        {
            // Setting DialogResult closes a form shown with ShowDialog; subclasses can override to
            // change close behaviour.
            DialogResult = DialogResult.Cancel;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape && closeOnEscape)
            {
                this.onCloseClick(this, EventArgs.Empty);
                // Returning true consumes Escape so child controls never see it.
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
