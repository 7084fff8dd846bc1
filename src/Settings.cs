/*
 * Stores the chosen game folder as a single text file under the user's roaming application-data
 * folder.
 */
using System;
using System.IO;

namespace StardevLauncher
{
    internal static class Settings
    {
        private static readonly string Dir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "StardevLauncher");

        private static readonly string GamePathFile = Path.Combine(Dir, "game-path.txt");

        public static string LoadGamePath()
        {
            try
            {
                // Trims surrounding whitespace and newlines. A missing or unreadable file yields
                // null.
                return File.Exists(GamePathFile) ? File.ReadAllText(GamePathFile).Trim() : null;
            }
            catch
            {
                return null;
            }
        }

        public static void SaveGamePath(string path)
        {
            // Creates the folder on the first save. WriteAllText replaces any earlier content.
            Directory.CreateDirectory(Dir);
            File.WriteAllText(GamePathFile, path);
        }
    }
}
