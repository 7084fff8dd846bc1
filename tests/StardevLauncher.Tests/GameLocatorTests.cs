using System.IO;
using Microsoft.Win32;
using Xunit;

namespace StardevLauncher.Tests
{
    // HOME and the application data folder are the test run's own (see the project file), so the
    // saved path and Mono's file-backed registry written here are never the user's.
    public class GameLocatorTests
    {
        internal static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        private static string GameIn(string path)
        {
            Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, "Stardew Valley.dll"), "");
            return path;
        }

        // Steam's folder in the registry, with a second library listed in its libraryfolders.vdf
        // that holds the game.
        private static string SteamLibraryGame()
        {
            var steam = NewFolder();
            var library = NewFolder();
            Directory.CreateDirectory(Path.Combine(steam, "steamapps"));
            File.WriteAllText(Path.Combine(steam, "steamapps", "libraryfolders.vdf"),
                "\"libraryfolders\"\n{\n\t\"0\"\n\t{\n\t\t\"path\"\t\t\"" + steam + "\"\n\t}\n\t\"1\"\n\t{\n\t\t\"path\"\t\t\"" + library + "\"\n\t}\n}\n");
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Valve\Steam"))
                key.SetValue("SteamPath", steam);
            return GameIn(Path.Combine(library, "steamapps", "common", "Stardew Valley"));
        }

        [Fact]
        public void SavedPathWinsWhileItHoldsTheGame()
        {
            SteamLibraryGame();
            var saved = GameIn(NewFolder());
            Settings.SaveGamePath(saved + "\n");
            Assert.Equal(saved, GameLocator.Find());
        }

        [Fact]
        public void SteamLibraryFromTheRegistryIsFoundWhenTheSavedPathIsGone()
        {
            var game = SteamLibraryGame();
            Settings.SaveGamePath(NewFolder());
            Assert.Equal(game, GameLocator.Find());
        }
    }
}
