/*
 * Loads an embedded TrueType font once into a private font collection and hands out pixel-sized
 * fonts built from that family. Family is set when the class first initializes, so every Get call
 * reuses the same loaded family or the fallback.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;

namespace StardevLauncher
{
    /// <summary>Stardew tarzı yazı tipi (proje zaten Pixelify Sans'ı kullanıyor).</summary>
    internal static class Fonts
    {
        /// <summary>
        /// Kept for the life of the process, because families taken from a private collection
        /// depend on the collection that holds them.
        /// </summary>
        private static readonly PrivateFontCollection Collection = new PrivateFontCollection();

        public static readonly FontFamily Family = Load();

        private static FontFamily Load()
        {
            try
            {
                using (var stream = System.Reflection.Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream("PixelifySans.ttf"))
                {
                    var data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    IntPtr ptr = Marshal.AllocCoTaskMem(data.Length);
                    Marshal.Copy(data, 0, ptr, data.Length);
                    Collection.AddMemoryFont(ptr, data.Length);
                    return Collection.Families[0];
                }
            }
            catch
            {
                // Any failure here, including a missing resource that leaves stream null, falls
                // back to the generic sans-serif family so that class initialization never fails.
                return FontFamily.GenericSansSerif;
            }
        }

        /// <summary>Pikselimsi/ağır yazı. pixels = piksel cinsinden boy (11..15 menü için).</summary>
        public static Font Get(float pixels)
            => new Font(Family, pixels, FontStyle.Regular, GraphicsUnit.Pixel);
    }
}
