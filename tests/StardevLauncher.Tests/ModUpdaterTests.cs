/*
 * Tests ModUpdater's index fetch, install and installed-version lookup against a loopback HTTP
 * server started once in the static constructor. Each test registers response bodies by path
 * through Serve, and the server answers 200 with that body or 404 for any path not registered. Zip
 * and Manifest build mod archives whose manifest.json carries a chosen version, and
 * GameWithHelloMod lays out a game folder holding version 1.0.0 and a player config, so a test can
 * check what an install replaces and what it keeps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace StardevLauncher.Tests
{
    public class ModUpdaterTests
    {
        // Path -> body, served on 127.0.0.1. ModUpdater reads STARDEV_BASE_URL once, so one server
        // serves every test of this class.
        private static readonly Dictionary<string, byte[]> Served = new Dictionary<string, byte[]>();
        private static readonly string Server;

        static ModUpdaterTests()
        {
            // Port 0 lets the OS pick a free port; the probe is stopped so HttpListener can bind
            // that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Server = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(Server + "/");
            listener.Start();
            // The serving loop is never awaited and runs for the rest of the test process.
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    byte[] body;
                    // Locked because this loop runs on a thread-pool thread while tests add
                    // entries through Serve.
                    lock (Served) Served.TryGetValue(context.Request.Url.AbsolutePath, out body);
                    // TryGetValue leaves body null for an unregistered path, which becomes a 404.
                    context.Response.StatusCode = body == null ? 404 : 200;
                    if (body != null) context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            // Set only after the listener has started, so the base URL always points at a live
            // server.
            Environment.SetEnvironmentVariable("STARDEV_BASE_URL", Server);
        }

        private static string Serve(string path, byte[] body)
        {
            // Registering the same path again replaces its body; the returned full URL is what a
            // ModInfo.Url or index entry uses.
            lock (Served) Served[path] = body;
            return Server + path;
        }

        /// <summary>
        /// Hex of the SHA-256, 64 characters with no dashes.
        /// </summary>
        private static string Sha256(byte[] data)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", ""); // uppercase: the check ignores case
        }

        private static string Manifest(string version) => "{ \"Name\": \"Hello Mod\", \"Version\": \"" + version + "\" }";

        private static byte[] Zip(string folder, string version)
        {
            var data = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the archive is disposed, and disposing
            // it first writes the central directory that ToArray needs.
            using (var zip = new ZipArchive(data, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(zip.CreateEntry(folder + "/manifest.json").Open()))
                writer.Write(Manifest(version));
            return data.ToArray();
        }

        // A game folder with HelloMod 1.0.0 installed and a config.json the player set.
        private static string GameWithHelloMod()
        {
            var game = GameLocatorTests.NewFolder();
            var mod = Directory.CreateDirectory(Path.Combine(game, "Mods", "HelloMod")).FullName;
            File.WriteAllText(Path.Combine(mod, "manifest.json"), Manifest("1.0.0"));
            File.WriteAllText(Path.Combine(mod, "config.json"), "{ \"Volume\": 3 }");
            return game;
        }

        [Fact]
        public async Task CheckInstallsTheOutdatedModAndKeepsItsConfig()
        {
            var game = GameWithHelloMod();
            var zip = Zip("HelloMod", "1.1.0");
            var url = Serve("/mods/HelloMod.zip", zip);
            // The single index entry's sha256 is computed from the very bytes served, so the hash
            // check passes.
            Serve("/latest.json", Encoding.UTF8.GetBytes("{ \"updated\": \"2026-12-14\", \"mods\": [ { \"id\": \"hello\", \"name\": \"Hello Mod\", \"version\": \"1.1.0\", \"folder\": \"HelloMod\", \"url\": \"" + url + "\", \"sha256\": \"" + Sha256(zip) + "\" } ] }"));

            var mod = (await ModUpdater.FetchIndexAsync()).Mods.Single();
            // Precondition: the installed 1.0.0 differs from the indexed 1.1.0.
            Assert.NotEqual(mod.Version, ModUpdater.GetInstalledVersion(game, mod));
            await ModUpdater.InstallAsync(game, mod);

            Assert.Equal("1.1.0", ModUpdater.GetInstalledVersion(game, mod));
            Assert.Equal("{ \"Volume\": 3 }", File.ReadAllText(Path.Combine(game, "Mods", "HelloMod", "config.json")));
            // Only the mod folder remains, so the install leaves no extra folder behind in Mods.
            Assert.Equal(new[] { "HelloMod" }, Directory.GetDirectories(Path.Combine(game, "Mods")).Select(Path.GetFileName));
        }

        [Fact]
        public async Task FailedInstallLeavesTheInstalledCopy()
        {
            var game = GameWithHelloMod();
            var good = Zip("HelloMod", "1.1.0");
            // The hash comes from an archive with a different version, so the downloaded bytes
            // never match it.
            var wrongHash = new ModInfo { Name = "Hello Mod", Folder = "HelloMod", Url = Serve("/good.zip", good), Sha256 = Sha256(Zip("HelloMod", "6.6.6")) };
            // Valid hash, but the archive's top folder is BaskaMod rather than the expected
            // HelloMod.
            var noFolder = Zip("BaskaMod", "1.1.0");
            var withoutFolder = new ModInfo { Name = "Hello Mod", Folder = "HelloMod", Url = Serve("/other.zip", noFolder), Sha256 = Sha256(noFolder) };

            foreach (var mod in new[] { wrongHash, withoutFolder })
            {
                await Assert.ThrowsAsync<InvalidDataException>(() => ModUpdater.InstallAsync(game, mod));
                Assert.Equal("1.0.0", ModUpdater.GetInstalledVersion(game, mod));
            }
        }

        [Fact]
        public void InstalledVersionComesFromTheManifest()
        {
            var game = GameWithHelloMod();
            var mod = new ModInfo { Folder = "HelloMod" };
            Assert.Equal("1.0.0", ModUpdater.GetInstalledVersion(game, mod));
            // A manifest without a version still counts as installed; no manifest is not installed.
            File.WriteAllText(Path.Combine(game, "Mods", "HelloMod", "manifest.json"), "{ \"Name\": \"Hello Mod\" }");
            // "?" marks a manifest that exists but carries no Version.
            Assert.Equal("?", ModUpdater.GetInstalledVersion(game, mod));
            Assert.Null(ModUpdater.GetInstalledVersion(game, new ModInfo { Folder = "YokMod" }));
        }
    }
}
