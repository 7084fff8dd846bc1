/*
 * Runs the built launcher under mono with --preview, a target PNG path and a palette name, then
 * loads the written image; it checks that both palettes give the same window size but a different
 * sky pixel.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Xunit;

namespace StardevLauncher.Tests
{
    public class PreviewTests
    {
        // Runs the built exe under Mono as a user would; LD_LIBRARY_PATH must hold stubs/libuser32.so.
        private static Bitmap Preview(string palette)
        {
            // A random file name gives each call its own output file.
            var png = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            var exe = typeof(MainForm).Assembly.Location;
            using (var process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --preview \"{png}\" {palette}") { UseShellExecute = false }))
            {
                // WaitForExit returns false after 60 seconds, so a hung process fails the test
                // instead of blocking it.
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
            // Loading from copied bytes means the Bitmap does not keep the PNG file open.
            return new Bitmap(new MemoryStream(File.ReadAllBytes(png)));
        }

        [Fact]
        public void PreviewWritesTheWindowInTheChosenPalette()
        {
            using (var night = Preview("gece"))
            using (var day = Preview("gunduz"))
            {
                Assert.Equal(new Size(780, 540), night.Size);
                Assert.Equal(new Size(780, 540), day.Size);
                // The sky corner below the title bar follows the palette.
                Assert.NotEqual(night.GetPixel(20, 60), day.GetPixel(20, 60));
            }
        }
    }
}
