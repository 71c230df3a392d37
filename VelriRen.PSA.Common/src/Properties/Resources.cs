/*
 * Reads files embedded in the assembly by manifest resource name, giving two as images and one
 * font as raw bytes; each property access reads and decodes the resource again.
 */
using System.Drawing;
using System.IO;

namespace VelriRen.PSA.Common.Properties
{
    /// <summary>
    /// The files in Resources/, embedded in the assembly.
    /// </summary>
    internal static class Resources
    {
        internal static Image close_button_white => Image.FromStream(new MemoryStream(read("close_button_white.png")));

        internal static Image loading_spinner => Image.FromStream(new MemoryStream(read("loading_spinner.png")));

        internal static byte[] Roboto_Regular => read("Roboto-Regular.ttf");

        private static byte[] read(string name)
        {
            // A name that is not found gives a null stream, so CopyTo then throws.
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream(name))
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
