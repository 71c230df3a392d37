/*
 * Builds a text input from three nested controls, a glow box holding a rounded panel holding a
 * hint-text textbox. Text, password character, hint text and tab index pass straight through to
 * the inner textbox. When the textbox gains focus, the glow turns on and the border takes the
 * active color; losing focus reverses both. Key-down and text-changed events are raised again from
 * this control, so handlers attached here see them. The constructor must build the children first,
 * then wire events, then apply styles.
 */
using gGlowBox;
using System;
using System.Windows.Forms;

namespace VelriRen.PSA.Common
{
	public class PsaTextbox : UserControl
	{
		#region Controls
		private gGlowBox.gGlowBox glowBox;
		private RoundedCornerPanel rounded;
		private TextBoxWithHintText textBox;
		#endregion Controls
		
		#region Properties
		public string Text
		{
			get => textBox.Text;
			// Writes through SetText rather than the Text property, so the inner textbox decides
			// how a new value interacts with its hint text.
			set => textBox.SetText(value);
		}
		public char PasswordChar
		{
			get => textBox.PasswordChar;
			set => textBox.PasswordChar = value;
		}
		public string HintText
		{
			get => textBox.HintText;
			set => textBox.HintText = value;
		}
		public int TabIndex
		{
			get => textBox.TabIndex;
			// Sets the inner textbox and this control together, so both take part in tab order
			// with the same index.
			set => textBox.TabIndex = base.TabIndex = value;
		}
		#endregion Properties

		#region Constructor
		public PsaTextbox()
		{
			this.SetStyle(ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, false);
			this.SetStyle(ControlStyles.ResizeRedraw, true);
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			InitializeComponent();
			addEvents();
			// Runs after InitializeComponent so PsaStyle values overwrite the designer's
			// hard-coded colors, glow and curvature.
			applyStyle();
		}
		#endregion Constructor

		#region Initialisation and Styling
		private void applyStyle()
		{
			BackColor = System.Drawing.Color.Transparent;
			glowBox.GlowColor = PsaStyle.ActiveColor;
			glowBox.GlowFeather = PsaStyle.TextBoxGlowFeather;
			glowBox.GlowRadius = PsaStyle.TextBoxGlowRadius;
			rounded.BackColor = PsaStyle.TextBoxBackColor;
			rounded.BackColor2 = PsaStyle.TextBoxBackColor;
			rounded.BorderColor = PsaStyle.BorderColor;
			rounded.Curvature = PsaStyle.TextBoxBorderRadius;
			textBox.RegularForeColor = PsaStyle.TextBoxInputColor;
			textBox.HintTextColor = PsaStyle.HintTextColor;
			textBox.BackColor = PsaStyle.TextBoxBackColor;
		}
		private void InitializeComponent()
		{
			this.glowBox = new gGlowBox.gGlowBox();
			this.rounded = new VelriRen.PSA.Common.RoundedCornerPanel();
			this.textBox = new VelriRen.PSA.Common.TextBoxWithHintText();
			this.glowBox.SuspendLayout();
			this.rounded.SuspendLayout();
			this.SuspendLayout();
			// 
			// glowBox
			// 
			this.glowBox.BackColor = System.Drawing.Color.Transparent;
			this.glowBox.Controls.Add(this.rounded);
			this.glowBox.GlowColor = System.Drawing.Color.FromArgb(((int)(((byte)(216)))), ((int)(((byte)(118)))), ((int)(((byte)(38)))));
			this.glowBox.GlowFeather = 50;
			this.glowBox.GlowRadius = 15;
			this.glowBox.Location = new System.Drawing.Point(0, 0);
			this.glowBox.Name = "glowBox";
			this.glowBox.Size = new System.Drawing.Size(269, 31);
			this.glowBox.TabIndex = 0;
			// 
			// rounded
			// 
			this.rounded.BackColor = System.Drawing.Color.White;
			this.rounded.BackColor2 = System.Drawing.Color.White;
			this.rounded.BorderColor = System.Drawing.Color.LightGray;
			this.rounded.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.rounded.Controls.Add(this.textBox);
			this.rounded.Curvature = 5;
			this.rounded.Location = new System.Drawing.Point(4, 4);
			this.rounded.Name = "rounded";
			this.rounded.Size = new System.Drawing.Size(262, 24);
			this.rounded.TabIndex = 0;
			// 
			// textBox
			// 
			this.textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox.HintText = null;
			this.textBox.HintTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(166)))), ((int)(((byte)(168)))), ((int)(((byte)(171)))));
			this.textBox.Location = new System.Drawing.Point(5, 4);
			this.textBox.Name = "textBox";
			this.textBox.RegularForeColor = System.Drawing.Color.Black;
			this.textBox.Size = new System.Drawing.Size(252, 13);
			this.textBox.TabIndex = 0;
			// 
			// PsaTextbox
			// 
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.glowBox);
			this.Name = "PsaTextbox";
			this.Size = new System.Drawing.Size(269, 32);
			this.glowBox.ResumeLayout(false);
			this.rounded.ResumeLayout(false);
			this.rounded.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion Initialisation and Styling

		#region Events
		private void addEvents()
		{
			textBox.Focus += new EventHandler(fieldGotFocus);
			textBox.Blur += new EventHandler(fieldLostFocus);
			textBox.KeyDown += new KeyEventHandler(fieldKeyDown);
			textBox.TextChanged += new EventHandler(fieldTextChanged);
		}
		
		private void fieldGotFocus(object sender, EventArgs e)
		{
			glowBox.GlowOn = true;
			rounded.BorderColor = PsaStyle.BorderColorActive;
		}
		private void fieldLostFocus(object sender, EventArgs e)
		{
			glowBox.GlowOn = false;
			rounded.BorderColor = PsaStyle.BorderColor;
		}

		// Re-raise event as if it came from self
		private void fieldKeyDown(object sender, KeyEventArgs e)
		{
			this.OnKeyDown(e);
		}
		private void fieldTextChanged(object sender, EventArgs e)
		{
			this.OnTextChanged(e);
		}
		#endregion Events
	}
}
