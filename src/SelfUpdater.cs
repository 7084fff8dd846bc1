/*
 * Replaces the launcher's own executable with a newer hash-checked build by renaming files around
 * the running exe, then starts the replacement. The running image moves aside to a .old name and
 * the downloaded bytes take its place. CleanupOldVersion deletes the .old file on a later start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace StardevLauncher
{
    internal static class SelfUpdater
    {
        private static string ExePath => Application.ExecutablePath;

        private static string OldExePath => ExePath + ".old";

        public static Version CurrentVersion
            => Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>Yeniden başlatma sonrası artakalan .old dosyasını temizler.</summary>
        public static void CleanupOldVersion()
        {
            try
            {
                if (File.Exists(OldExePath))
                    File.Delete(OldExePath);
            }
            catch
            {
                // çalışıyor olabilir; bir sonraki açılışta yine denenir
            }
        }

        public static bool IsNewer(LauncherInfo info)
        {
            return info != null && Version.TryParse(info.Version, out var v) && v > CurrentVersion;
        }

        /// <summary>İndirir, exe'yi değiştirir ve yeni sürümü başlatır.</summary>
        public static async Task UpdateAndRestartAsync(LauncherInfo info)
        {
            var bytes = await ModUpdater.DownloadVerifiedAsync(info.Url, info.Sha256);

            var newExe = ExePath + ".new";
            File.WriteAllBytes(newExe, bytes);

            // A stale .old file from an earlier update has to go first, because File.Move throws
            // when the destination exists.
            CleanupOldVersion();
            // Windows allows a running executable to be renamed, which frees the original path for
            // the new file.
            File.Move(ExePath, OldExePath);

            try
            {
                File.Move(newExe, ExePath);
            }
            catch
            {
                // geri al: yeni dosya yerleşmediyse eski haline dön
                File.Move(OldExePath, ExePath);
                // After the restore the original exception is rethrown so the caller sees the
                // failure. The .new file stays on disk.
                throw;
            }

            // Only starts the new process. The current one keeps running until the caller closes
            // it.
            Process.Start(ExePath);
        }
    }
}
