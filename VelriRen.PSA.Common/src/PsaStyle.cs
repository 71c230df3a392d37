/*
 * Shared colours, sizes and fonts for the custom forms and controls. Fonts come from a Roboto font
 * embedded as a resource, loaded into a private font collection the first time GetFont runs, which
 * already happens while StandardFont is initialised.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using VelriRen.PSA.Common.Properties;


namespace VelriRen.PSA.Common
{
    public static class PsaStyle
    {
        public static Color BackgroundColor = Color.White;
        public static Font StandardFont = GetFont(12);
        public static Color BorderColor = Color.LightGray;
        public static Color BorderColorActive = Color.FromArgb(208, 174, 107);
        public static Color ActiveColor = Color.FromArgb(216, 118, 38);
        public static Color ButtonColor = Color.FromArgb(3, 103, 174);
        public static Color TextColor = Color.FromArgb(109, 110, 112);
        public static Color TextColorError = Color.FromArgb(190, 30, 45);
        public static Color HintTextColor = Color.FromArgb(166, 168, 171);
        public static Color TextBoxInputColor = Color.Black;
        public static Color TextBoxBackColor = Color.White;

        public static int TextBoxBorderRadius = 5;
        public static int TextBoxGlowRadius = 15;
        public static int TextBoxGlowFeather = 50;

        public static int FormCloseMargin = 9;
        public static int FormShadowBlur = 15;
        public static int FormShadowSpread = -8;
        public static Color FormShadowColor = Color.FromArgb(136, 136, 136);
        public static Color FormBorderColor = Color.FromArgb(153, 153, 153);

        private static PrivateFontCollection privateFontCollection;

        [DllImport("gdi32.dll")]
        private static extern IntPtr AddFontMemResourceEx(IntPtr pbFont, uint cbFont, IntPtr pdv, [In] ref uint pcFonts);

        public static Font GetFont(int size)
        {
            if (privateFontCollection == null)
            {
                loadFontFromFile();
            }

            Font customFont = null;

            // Builds a font of the requested pixel size from each family until one whose name
            // matches the family's own name; with several families the first match wins, and with
            // none the result is null.
            foreach (FontFamily fontFamily in privateFontCollection.Families)
            {
                customFont = new Font(fontFamily, size, GraphicsUnit.Pixel);
                if (customFont.Name == fontFamily.GetName(0))
                {
                    break;
                }
            }

            return customFont;
        }

        private static void loadFontFromFile()
        {
            privateFontCollection = new PrivateFontCollection();
            var fontdata = Resources.Roboto_Regular;
            // The bytes are copied to unmanaged memory because both AddMemoryFont and the GDI call
            // take a raw pointer rather than a managed array.
            IntPtr fontMemPointer = Marshal.AllocCoTaskMem(fontdata.Length);
            Marshal.Copy(fontdata, 0, fontMemPointer, fontdata.Length);
            uint dummy = 0;
            privateFontCollection.AddMemoryFont(fontMemPointer, fontdata.Length);
            // Also registers the font with GDI for this process so text drawn through GDI, not
            // only GDI+, can find it; dummy receives the number of fonts added and is not read.
            AddFontMemResourceEx(fontMemPointer, (uint)fontdata.Length, IntPtr.Zero, ref dummy);
            // the collection reads the font from fontMemPointer for as long as it lives, so it is never freed
        }
    }
}
