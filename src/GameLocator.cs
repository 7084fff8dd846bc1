/*
 * Finds the game's install folder, preferring a saved path and otherwise checking a lazily built
 * list of candidate folders in order for the game's executable or DLL. Candidates come from each
 * registry-listed Steam folder and the libraries in its libraryfolders.vdf, then another registry
 * value, then fixed default folders. Registry and file-read failures are swallowed, so a failed
 * lookup yields nothing instead of throwing.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace StardevLauncher
{
    static class GameLocator
    {
        public static bool IsGameFolder(string path)
        {
            return !string.IsNullOrEmpty(path) && (
                File.Exists(Path.Combine(path, "Stardew Valley.dll")) ||
                File.Exists(Path.Combine(path, "Stardew Valley.exe")));
        }

        /// <summary>
        /// Unlike IsGameFolder this has no null check, so a null gamePath makes Path.Combine throw.
        /// </summary>
        public static bool HasSmapi(string gamePath) =>
            File.Exists(Path.Combine(gamePath, "StardewModdingAPI.exe"));

        public static string Find()
        {
            string saved = Settings.LoadGamePath();
            if (IsGameFolder(saved)) return saved;
            // Candidates are yielded lazily, so FirstOrDefault stops at the first match and later
            // registry reads never run; null when nothing matches.
            return GetCandidates().FirstOrDefault(IsGameFolder);
        }

        static IEnumerable<string> GetCandidates()
        {
            foreach (string steam in GetSteamPaths())
                foreach (string library in GetSteamLibraries(steam))
                    yield return Path.Combine(library, "steamapps", "common", "Stardew Valley");

            var gog = ReadRegistry(RegistryHive.LocalMachine,
                @"SOFTWARE\WOW6432Node\GOG.com\Games\1453375253", "PATH");
            if (gog != null) yield return gog;

            yield return @"C:\Program Files (x86)\Steam\steamapps\common\Stardew Valley";
            yield return @"C:\Program Files\Steam\steamapps\common\Stardew Valley";
            yield return @"C:\GOG Games\Stardew Valley";
            foreach (char d in "DEFG")
                yield return $@"{d}:\SteamLibrary\steamapps\common\Stardew Valley";
        }

        static IEnumerable<string> GetSteamPaths()
        {
            var cu = ReadRegistry(RegistryHive.CurrentUser, @"Software\Valve\Steam", "SteamPath");
            // The current-user value is stored with forward slashes, which are converted before
            // paths are combined.
            if (cu != null) yield return cu.Replace('/', Path.DirectorySeparatorChar);
            var lm = ReadRegistry(RegistryHive.LocalMachine,
                @"SOFTWARE\WOW6432Node\Valve\Steam", "InstallPath");
            if (lm != null) yield return lm;
        }

        // Steam library folders are listed inside libraryfolders.vdf as
        // "path" "D:\\SteamLibrary" pairs; Stardew may live in any of them.
        static IEnumerable<string> GetSteamLibraries(string steamPath)
        {
            // The Steam folder is itself a library and is yielded even when the vdf is missing or
            // unreadable.
            yield return steamPath;
            string vdf = Path.Combine(steamPath, "steamapps", "libraryfolders.vdf");
            if (!File.Exists(vdf)) yield break;
            string text;
            try { text = File.ReadAllText(vdf); } catch { yield break; }
            foreach (Match m in Regex.Matches(text, "\"path\"\\s+\"([^\"]+)\""))
                yield return m.Groups[1].Value.Replace(@"\\", @"\");
        }

        static string ReadRegistry(RegistryHive hive, string key, string value)
        {
            try
            {
                // The 64-bit view is opened explicitly so WOW6432Node keys are read as written; a
                // missing key or non-string value gives null.
                using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
                using (var sub = baseKey.OpenSubKey(key))
                    return sub?.GetValue(value) as string;
            }
            catch { return null; }
        }
    }
}
