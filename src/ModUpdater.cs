/*
 * Downloads a JSON index of mods and of a launcher build from a base address, reads the versions
 * of mods already installed under the game's Mods folder, and installs mod packages whose SHA-256
 * hash matches the index. The index types map JSON keys to properties through data-contract
 * attributes. FetchIndexAsync supplies the ModInfo entries, and GetInstalledVersion reads the
 * local manifest version for an entry. InstallAsync downloads through DownloadVerifiedAsync, which
 * SelfUpdater also uses for launcher builds. All requests share one HttpClient with a five-minute
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace StardevLauncher
{
    /// <summary>Sunucudaki latest.json şeması.</summary>
    [DataContract]
    internal sealed class RemoteIndex
    {
        [DataMember(Name = "updated")]
        public string Updated { get; set; }

        [DataMember(Name = "mods")]
        public List<ModInfo> Mods { get; set; } = new List<ModInfo>();

        [DataMember(Name = "launcher")]
        public LauncherInfo Launcher { get; set; }
    }

    [DataContract]
    internal sealed class ModInfo
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "version")]
        public string Version { get; set; }

        [DataMember(Name = "folder")]
        public string Folder { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "sha256")]
        public string Sha256 { get; set; }
    }

    [DataContract]
    internal sealed class LauncherInfo
    {
        [DataMember(Name = "version")]
        public string Version { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "sha256")]
        public string Sha256 { get; set; }
    }

    internal enum ModState
    {
        Checking = 0,
        UpToDate = 1,
        Pending = 2,
        Installing = 3,
        Failed = 4,
    }

    internal static class ModUpdater
    {
        /// <summary>
        /// When the STARDEV_BASE_URL environment variable is set, it replaces the built-in address.
        /// It is read once, when the class initializes.
        /// </summary>
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("STARDEV_BASE_URL") ?? "https://mods.launcher-host.example";

        // HttpClient ömrü boyunca (uygulama kapanana dek) bir kez hazırlanır.
        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };

        public static async Task<RemoteIndex> FetchIndexAsync()
        {
            // Appending the current tick count makes each request URL distinct, so an HTTP cache
            // between client and server cannot serve an older index.
            var url = BaseUrl + "/latest.json?t=" + DateTime.UtcNow.Ticks;
            var json = await Http.GetByteArrayAsync(url);
            using (var stream = new MemoryStream(json))
            {
                return (RemoteIndex)new DataContractJsonSerializer(typeof(RemoteIndex)).ReadObject(stream);
            }
        }

        /// <summary>Mods\&lt;folder&gt;\manifest.json içindeki sürüm; yoksa null.</summary>
        public static string GetInstalledVersion(string gamePath, ModInfo mod)
        {
            var manifest = Path.Combine(gamePath, "Mods", mod.Folder, "manifest.json");
            if (!File.Exists(manifest))
                return null;

            // Takes the first "Version": "..." pair with a regex instead of parsing the JSON. The
            // key must match case exactly and the value must be a quoted string.
            var m = Regex.Match(File.ReadAllText(manifest), "\"Version\"\\s*:\\s*\"([^\"]+)\"");
            // A manifest with no matching Version yields "?", which stays distinct from the null
            // returned when the manifest is missing.
            return m.Success ? m.Groups[1].Value : "?";
        }

        /// <summary>Modu kurar/günceller. Eskiyi önce yedeğe almaz; doğrulanmış zip geldikten sonra değiştirir.</summary>
        public static async Task InstallAsync(string gamePath, ModInfo mod)
        {
            // The hash is checked before anything on disk is touched, so a corrupt download leaves
            // the installed mod unchanged.
            var zipBytes = await DownloadVerifiedAsync(mod.Url, mod.Sha256);

            var modsDir = Path.Combine(gamePath, "Mods");
            var target = Path.Combine(modsDir, mod.Folder);
            // For folder "Foo" the package unpacks into Mods\.stardev-Foo, and the mod must then
            // appear at Mods\.stardev-Foo\Foo.
            var staging = Path.Combine(modsDir, ".stardev-" + mod.Folder);

            // Clears anything left by an earlier attempt that threw partway through, because
            // extraction fails when a file it writes already exists.
            DeleteIfExists(staging);
            Directory.CreateDirectory(staging);

            using (var zip = new ZipArchive(new MemoryStream(zipBytes)))
                zip.ExtractToDirectory(staging);

            // zip kökünde mod klasörünün kendisi var (Mods\<folder>\... yapısı)
            var extracted = Path.Combine(staging, mod.Folder);
            if (!Directory.Exists(extracted))
                throw new InvalidDataException(mod.Name + " paketi beklenen klasörü içermiyor.");

            // Kullanıcının ayarladığı config korunur
            var oldConfig = Path.Combine(target, "config.json");
            // The old config.json overwrites any shipped copy in the new folder. This has to
            // happen before DeleteIfExists(target) below removes the old folder.
            if (File.Exists(oldConfig))
                File.Copy(oldConfig, Path.Combine(extracted, "config.json"), true);

            // Between this delete and the move the mod is absent. If the move throws, the staging
            // copy stays until the next install clears it.
            DeleteIfExists(target);
            Directory.Move(extracted, target);
            DeleteIfExists(staging);
        }

        /// <summary>
        /// The whole response is held in memory and hashed, so nothing reaches disk unless the hash
        /// matches.
        /// </summary>
        public static async Task<byte[]> DownloadVerifiedAsync(string url, string expectedSha256)
        {
            var bytes = await Http.GetByteArrayAsync(url);

            string actual;
            using (var sha = SHA256.Create())
                actual = BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();

            // The comparison ignores case, so an upper-case hash in the index also matches. A null
            // expected hash never matches, so the method throws.
            if (!string.Equals(actual, expectedSha256, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("İndirilen dosya bozuk görünüyor (doğrulama kodu uyuşmuyor). Tekrar dene.");

            return bytes;
        }

        private static void DeleteIfExists(string dir)
        {
            // The recursive delete removes the folder together with all of its contents.
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }
    }
}
