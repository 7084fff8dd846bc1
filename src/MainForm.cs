/*
 * A borderless launcher window that finds the game folder and downloads a mod index. It updates
 * the launcher itself when a newer one is listed, installs every mod whose installed version
 * differs from the index, and then starts the game through the mod loader executable. All drawing
 * is done by hand in a fixed 780×540 logical space scaled by screen DPI. The sky and hills are
 * rendered once into cached bitmaps, while stars, clouds, crops, panel and buttons are redrawn on
 * every tick of a 33 ms timer. RefreshAsync writes status, progress, index and modStates, and
 * Render reads them on the next repaint. Buttons are plain objects in a list that the form's own
 * mouse handlers hit-test and click.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace StardevLauncher;

/// <summary>
/// Owns both the update flow and the UI. All layout constants below are logical units, multiplied
/// by scale only through Graphics transforms or ToLogical.
/// </summary>
internal sealed class MainForm : Form
{
    /// <summary>
    /// Logical rectangle of the mod panel. The change button, header, rows, energy bar and status
    /// line are all placed relative to it.
    /// </summary>
    private static readonly RectangleF PanelRect = new(50, 156, 680, 226);
    /// <summary>
    /// Logical design width and height. The client size is these times the DPI scale, so 144 DPI
    /// gives 1170×810 pixels.
    /// </summary>
    private const int W = 780;
    private const int H = 540;
    private const int TitleBarHeight = 34;
    /// <summary>
    /// At most this many lines fit in the panel. When there are more mods, one line becomes a
    /// summary, so only MaxRows - 1 mod rows are drawn.
    /// </summary>
    private const int MaxRows = 3;

    /// <summary>
    /// Ratio of horizontal DPI to 96, read once in the constructor. It is never updated if the DPI
    /// changes later.
    /// </summary>
    private readonly float scale;
    private readonly Palette palette;
    /// <summary>
    /// Each cloud's start x, height, drift speed in units per second and size factor, generated
    /// once from a fixed seed.
    /// </summary>
    private readonly List<(float x, float y, float speed, float size)> clouds;
    private readonly List<PointF> stars;
    /// <summary>
    /// Built lazily by EnsureCaches in device pixels. They are drawn without scaling, so they must
    /// match ClientSize.
    /// </summary>
    private Bitmap? skyCache, hillsCache;

    private readonly PixelButton playButton, refreshButton, smapiButton, changeButton, closeButton, minimizeButton;
    /// <summary>
    /// hovered is the first visible button under the pointer. pressed is the one that took a left
    /// press, so a click needs both to match on release.
    /// </summary>
    private PixelButton? hovered, pressed;
    /// <summary>
    /// About 30 frames per second. Each tick only invalidates; all state changes happen elsewhere
    /// and appear on the next paint.
    /// </summary>
    private readonly System.Windows.Forms.Timer timer = new() { Interval = 33 };
    /// <summary>
    /// Supplies animation time in seconds since construction, so star, cloud and crop motion is
    /// continuous rather than per-frame.
    /// </summary>
    private readonly Stopwatch clock = Stopwatch.StartNew();

    private readonly Font titleFont = Fonts.Get(64), subFont = Fonts.Get(18), headerFont = Fonts.Get(24);
    private readonly Font bodyFont = Fonts.Get(19), smallFont = Fonts.Get(14), buttonFont = Fonts.Get(19), bigButtonFont = Fonts.Get(28);

    private string? gamePath;
    private RemoteIndex? index;
    private readonly Dictionary<string, ModState> modStates = new();
    /// <summary>
    /// Fraction of outdated mods installed so far, 0 to 1. DrawEnergyBar clamps anything above 1.
    /// </summary>
    private float progress;
    private string status = "Hazırlanıyor...";

    public MainForm(bool? forceNight = null)
    {
        // Night is chosen for hours 19 through 5 unless forceNight is given. The palette is fixed
        // for the form's lifetime, and the caches are built from it.
        palette = (forceNight ?? (DateTime.Now.Hour >= 19 || DateTime.Now.Hour < 6)) ? Palette.Night : Palette.Day;
        // Scale must be known before ClientSize is set and before any logical rectangle is
        // converted.
        using (var g = CreateGraphics()) scale = g.DpiX / 96f;

        Text = "Stardev Başlatıcı";
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size((int)(W * scale), (int)(H * scale));
        // UserPaint with double buffering lets OnPaint draw everything without background erase
        // flicker.
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        Icon = CreateIcon();
        // Lets OnKeyDown see Enter and Escape even though the form has no focusable child
        // controls.
        KeyPreview = true;

        // The fixed seed makes cloud and star layouts identical on every run.
        var random = new Random(7);
        // Four clouds: x in 0–779, y in 44–129 (the upper bound of Next is exclusive), speed 6–16,
        // size 3–5.
        clouds = Enumerable.Range(0, 4).Select(i => ((float)random.Next(0, W), (float)random.Next(44, 130), 6f + (float)random.NextDouble() * 10, 3f + (float)random.NextDouble() * 2)).ToList();
        // Forty stars placed below the title bar and above y 360, in the sky area the hills do not
        // cover.
        stars = Enumerable.Range(0, 40).Select(_ => new PointF(random.Next(0, W), random.Next(TitleBarHeight, 360))).ToList();

        // The buttons list is a field initializer, so it exists before this constructor body calls
        // AddButton. Insertion order is also draw order and hit-test priority.
        minimizeButton = AddButton("_", new RectangleF(702, 5, 34, 24), Palette.Hex("#c98a4a"), smallFont, () => WindowState = FormWindowState.Minimized);
        closeButton = AddButton("X", new RectangleF(740, 5, 34, 24), Palette.Hex("#d0503c"), smallFont, Close);

        // Placed from PanelRect: x = 730 - 26 - 92 = 612, y = 156 + 22 = 178. The folder is
        // re-checked only if the user picked a valid one.
        changeButton = AddButton("Değiştir", new RectangleF(PanelRect.Right - 26 - 92, PanelRect.Y + 22, 92, 30), Palette.Hex("#c98a4a"), smallFont, async () => { if (AskForGamePath()) await RefreshAsync(); });
        refreshButton = AddButton("Tekrar kontrol et", new RectangleF(50, 468, 196, 48), Palette.Hex("#c98a4a"), buttonFont, async () => await RefreshAsync());
        smapiButton = AddButton("SMAPI'yi indir", new RectangleF(260, 468, 176, 48), Palette.Hex("#e07b2a"), buttonFont, () => Process.Start(new ProcessStartInfo("https://smapi.io") { UseShellExecute = true }));
        playButton = AddButton("OYNA", new RectangleF(552, 456, 178, 62), Palette.Hex("#5aa84c"), bigButtonFont, LaunchGame);
        playButton.PlayIcon = true;
        // Play stays disabled until UpdateSmapiState finds the mod loader in a known game folder.
        playButton.Enabled = false;
        smapiButton.Visible = false;

        timer.Tick += (_, _) => Invalidate();
        // The first refresh starts only after the window is visible, so the folder dialog and
        // status text have an owner to show on.
        Shown += async (_, _) => { timer.Start(); await RefreshAsync(); };
        // Stops repainting while minimized and resumes when restored.
        Resize += (_, _) => timer.Enabled = WindowState != FormWindowState.Minimized;
    }

    /// <summary>
    /// Runs the whole check-and-install sequence. Every exit path, including early returns and
    /// errors, passes through finally, which re-enables refresh and change and recomputes the play
    /// state.
    /// </summary>
    private async Task RefreshAsync()
    {
        // Disabling refresh and change prevents a second overlapping run from the UI. Play is
        // re-enabled only by UpdateSmapiState.
        playButton.Enabled = refreshButton.Enabled = changeButton.Enabled = false;
        progress = 0;
        try
        {
            // Auto-detection runs only when no folder is known yet. A folder chosen earlier is
            // kept across refreshes.
            gamePath ??= GameLocator.Find();
            if (gamePath is null && !AskForGamePath())
            {
                status = "Stardew Valley klasörü seçilmedi.";
                return;
            }

            status = "Güncellemeler kontrol ediliyor...";
            index = await ModUpdater.FetchIndexAsync();

            string? selfUpdateError = null;
            // The launcher update is attempted before any mod work. On success the form closes and
            // mods are left for the next launcher instance.
            if (SelfUpdater.IsNewer(index.Launcher))
            {
                status = $"Başlatıcı {index.Launcher.Version} sürümüne güncelleniyor...";
                try
                {
                    await SelfUpdater.UpdateAndRestartAsync(index.Launcher);
                    Close();
                    return;
                }
                catch (Exception selfError)
                {
                    // Mods are the first-class concern — a launcher update failure must
                    // not block the player from playing.
                    selfUpdateError = selfError.GetBaseException().Message;
                }
            }

            var outdated = new List<ModInfo>();
            // Every indexed mod gets a state. Entries are overwritten, never cleared, so a folder
            // shared by two mods shares one state.
            foreach (var mod in index.Mods)
            {
                // Any difference from the index version counts as outdated, whether the installed
                // copy is older, newer or missing.
                var current = ModUpdater.GetInstalledVersion(gamePath!, mod) == mod.Version;
                modStates[mod.Folder] = current ? ModState.UpToDate : ModState.Pending;
                if (!current) outdated.Add(mod);
            }

            // Installs run one at a time in index order so the status line and progress match the
            // mod being installed.
            for (int i = 0; i < outdated.Count; i++)
            {
                var mod = outdated[i];
                status = $"{mod.Name} {mod.Version} kuruluyor...";
                modStates[mod.Folder] = ModState.Installing;
                try
                {
                    await ModUpdater.InstallAsync(gamePath!, mod);
                    modStates[mod.Folder] = ModState.UpToDate;
                }
                catch
                {
                    modStates[mod.Folder] = ModState.Failed;
                    // Rethrowing stops the loop. Mods after the failing one stay Pending, and the
                    // outer catch shows the error.
                    throw;
                }
                // Example: with 4 outdated mods, progress goes 0.25, 0.5, 0.75, 1 as each
                // finishes.
                progress = (i + 1f) / outdated.Count;
            }

            // Also fills the bar when nothing needed installing.
            progress = 1;
            status = outdated.Count > 0 ? $"{outdated.Count} mod güncellendi. İyi oyunlar!" : "Her şey güncel. İyi oyunlar!";
            // A failed launcher self-update replaces the success message, but mods are still
            // installed and play can still be enabled.
            if (selfUpdateError is not null)
                status = "Modlar hazır, ama başlatıcı kendini güncelleyemedi: " + selfUpdateError;
        }
        catch (Exception error)
        {
            status = "Güncelleme yapılamadı: " + error.GetBaseException().Message;
        }
        finally
        {
            refreshButton.Enabled = changeButton.Enabled = true;
            // Runs last, so its missing-loader message overrides any status set above, including
            // error messages.
            UpdateSmapiState();
        }
    }

    /// <summary>
    /// Play requires both a folder and the loader in it. The download button appears only when a
    /// folder is known but the loader is missing.
    /// </summary>
    private void UpdateSmapiState()
    {
        bool hasSmapi = gamePath is not null && GameLocator.HasSmapi(gamePath);
        playButton.Enabled = hasSmapi;
        smapiButton.Visible = gamePath is not null && !hasSmapi;
        if (gamePath is not null && !hasSmapi)
            status = "SMAPI kurulu değil. Önce SMAPI'yi kur, sonra tekrar kontrol et.";
    }

    /// <summary>
    /// Re-opens the dialog after each invalid choice until the user picks a valid folder or
    /// cancels. A valid choice is stored in gamePath and persisted through Settings.
    /// </summary>
    private bool AskForGamePath()
    {
        using var dialog = new FolderBrowserDialog { Description = "Stardew Valley'in kurulu olduğu klasörü seç" };
        while (dialog.ShowDialog(this) == DialogResult.OK)
        {
            if (GameLocator.IsGameFolder(dialog.SelectedPath))
            {
                gamePath = dialog.SelectedPath;
                Settings.SaveGamePath(gamePath);
                return true;
            }
            MessageBox.Show(this, "Bu klasörde Stardew Valley bulunamadı.", "Stardev", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        return false;
    }

    /// <summary>
    /// gamePath is non-null here because play is enabled only when UpdateSmapiState found a folder.
    /// The launcher closes once the process is started.
    /// </summary>
    private void LaunchGame()
    {
        Process.Start(new ProcessStartInfo(Path.Combine(gamePath!, "StardewModdingAPI.exe"))
        {
            WorkingDirectory = gamePath!,
            UseShellExecute = true
        });
        Close();
    }

    /// <summary>Renders one frame to a PNG.</summary>
    public void RenderPreview(string path)
    {
        // Fills every field the panel reads with fixed sample data, so one frame can be rendered
        // without network or disk access.
        gamePath = @"D:\SteamLibrary\steamapps\common\Stardew Valley";
        index = new RemoteIndex();
        index.Mods.Add(new ModInfo { Name = "Hello Mod", Version = "1.0.0", Folder = "a" });
        index.Mods.Add(new ModInfo { Name = "Çay Bahçesi", Version = "0.3.1", Folder = "b" });
        index.Mods.Add(new ModInfo { Name = "Yöresel Yemekler", Version = "1.2.0", Folder = "c" });
        index.Mods.Add(new ModInfo { Name = "Yıldız Yağmuru", Version = "0.1.0", Folder = "d" });
        modStates["a"] = ModState.UpToDate;
        modStates["b"] = ModState.UpToDate;
        modStates["c"] = ModState.Installing;
        modStates["d"] = ModState.Pending;
        progress = 0.62f;
        status = "Yöresel Yemekler 1.2.0 kuruluyor...";
        playButton.Enabled = true;
        // Forces the hover look on one button so the preview shows that state.
        hovered = refreshButton;
        using var bmp = new Bitmap(ClientSize.Width, ClientSize.Height);
        // A fixed time of 12.5 s makes the animated parts deterministic.
        using (var g = Graphics.FromImage(bmp)) Render(g, 12.5f);
        bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
    }

    // ------------------------------------------------------------------ painting

    protected override void OnPaint(PaintEventArgs e) => Render(e.Graphics, (float)clock.Elapsed.TotalSeconds);

    /// <summary>
    /// Draws back to front. The sky cache goes in device pixels, then stars and clouds in scaled
    /// logical units. The transform is reset so the hills cache covers the lower parts of the
    /// clouds. Everything else is then drawn scaled.
    /// </summary>
    private void Render(Graphics g, float time)
    {
        EnsureCaches();
        g.DrawImageUnscaled(skyCache!, 0, 0);

        g.ScaleTransform(scale, scale);
        // Nearest-pixel drawing with a half-pixel offset keeps the blocky shapes crisp. Text still
        // uses grid-fit antialiasing.
        g.SmoothingMode = SmoothingMode.None;
        g.PixelOffsetMode = PixelOffsetMode.Half;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

        if (palette.IsNight) DrawStars(g, time);
        DrawClouds(g, time);
        g.ResetTransform();

        g.DrawImageUnscaled(hillsCache!, 0, 0);

        g.ScaleTransform(scale, scale);
        DrawCrops(g, time);

        DrawTitle(g);
        DrawPanel(g, time);

        // Sits 14 units below the panel, at y = 382 + 14 = 396.
        var statusRect = new RectangleF(40, PanelRect.Bottom + 14, 700, 28);
        Pixel.OutlinedText(g, status, subFont, Color.White, Palette.Hex("#2d4a1e"),
            statusRect, Pixel.Align(StringAlignment.Center, StringAlignment.Center), 2);

        DrawTitleBar(g);
        // Only visible buttons are drawn, matching the visibility filter used in hit testing.
        foreach (var button in buttons.Where(b => b.Visible))
            DrawButton(g, button);

        using var border = new Pen(Pixel.Outline, 3);
        // A 3-unit pen centred 1.5 units in covers exactly the outer 3 units of the logical area.
        g.DrawRectangle(border, 1.5f, 1.5f, W - 3, H - 3);
    }

    /// <summary>
    /// Both caches are built together on first paint, so checking skyCache alone is enough.
    /// </summary>
    private void EnsureCaches()
    {
        if (skyCache is not null) return;
        var size = ClientSize;

        skyCache = new Bitmap(size.Width, size.Height);
        using (var g = Graphics.FromImage(skyCache))
        {
            g.ScaleTransform(scale, scale);
            // The gradient spans 420 units but fills the full height, so the bottom rows take the
            // end colour. The hills cover most of them anyway.
            using (var gradient = new LinearGradientBrush(new RectangleF(0, 0, W, 420), palette.SkyTop, palette.SkyBottom, LinearGradientMode.Vertical))
                g.FillRectangle(gradient, 0, 0, W, H);

            g.SmoothingMode = SmoothingMode.AntiAlias;
            var sun = new RectangleF(620, 54, 70, 70);
            using (var glow = new SolidBrush(Color.FromArgb(60, palette.Sun))) g.FillEllipse(glow, Pixel.Inset(sun, -12));
            using (var body = new SolidBrush(palette.Sun)) g.FillEllipse(body, sun);
            // At night a translucent dark ellipse offset to the lower right over the sun disc
            // turns it into a crescent.
            if (palette.IsNight)
                using (var crescent = new SolidBrush(Color.FromArgb(40, 0, 0, 30))) g.FillEllipse(crescent, new RectangleF(sun.X + 18, sun.Y + 6, 52, 58));
        }

        hillsCache = new Bitmap(size.Width, size.Height);
        using (var g = Graphics.FromImage(hillsCache))
        {
            g.ScaleTransform(scale, scale);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Three layers, far to near, each lower on screen so nearer hills overlap farther
            // ones.
            FillHill(g, palette.HillFar, 0, 120, new[] { 180f, 60, 360, 70, 540, 110, 720, 150, 900, 160, 1080, 100, 1260, 40, 1340, 60, 1440, 90 });
            FillHill(g, palette.HillMid, 0, 170, new[] { 220f, 120, 420, 140, 640, 170, 860, 200, 1060, 210, 1240, 160, 1420, 110, 1400, 140, 1440, 150 });
            FillHill(g, palette.HillNear, 0, 210, new[] { 300f, 185, 600, 200, 900, 215, 1200, 230, 1300, 205, 1440, 200 });
            using var soil = new SolidBrush(palette.Soil);
            // MapY(246) = 380 + 246 × 160 / 260 ≈ 531.4, so soil is the bottom strip of about 8.6
            // units.
            g.FillRectangle(soil, 0, MapY(246), W, H - MapY(246));
        }
    }

    /// <summary>
    /// Converts the 1440-wide hill design space to 780 logical units; MapX(1440) = 780.
    /// </summary>
    private static float MapX(float x) => x * W / 1440f;
    /// <summary>
    /// Maps the 260-tall hill design space onto logical y 380–540; MapY(0) = 380 and MapY(260) =
    /// 540.
    /// </summary>
    private static float MapY(float y) => 380 + y * 160f / 260f;

    /// <summary>
    /// Reads beziers six numbers at a time (two control points and an end point), so its length
    /// must be a multiple of six. The 18 values in the first call make three curves.
    /// </summary>
    private void FillHill(Graphics g, Color color, float startX, float startY, float[] beziers)
    {
        using var path = new GraphicsPath();
        var from = new PointF(MapX(startX), MapY(startY));
        for (int i = 0; i < beziers.Length; i += 6)
        {
            var c1 = new PointF(MapX(beziers[i]), MapY(beziers[i + 1]));
            var c2 = new PointF(MapX(beziers[i + 2]), MapY(beziers[i + 3]));
            var to = new PointF(MapX(beziers[i + 4]), MapY(beziers[i + 5]));
            path.AddBezier(from, c1, c2, to);
            from = to;
        }
        // Closes the shape down the right edge and along the bottom so the area under the curve is
        // filled to the window floor.
        path.AddLine(from, new PointF(W, H));
        path.AddLine(new PointF(W, H), new PointF(0, H));
        path.CloseFigure();
        using var brush = new SolidBrush(color);
        g.FillPath(brush, path);
    }

    private void DrawStars(Graphics g, float time)
    {
        for (int i = 0; i < stars.Count; i++)
        {
            // Alpha ranges from 45 to 255 and stays valid for FromArgb. The i × 1.3 phase makes
            // neighbouring stars twinkle out of step.
            var twinkle = (float)(150 + 105 * Math.Sin(time * 1.7 + i * 1.3));
            using var star = new SolidBrush(Color.FromArgb((int)twinkle, 255, 255, 240));
            // Every fifth star is 3×3, the rest 2×2.
            g.FillRectangle(star, stars[i].X, stars[i].Y, i % 5 == 0 ? 3 : 2, i % 5 == 0 ? 3 : 2);
        }
    }

    private void DrawClouds(Graphics g, float time)
    {
        using var cloud = new SolidBrush(Color.FromArgb(palette.IsNight ? 200 : 235, palette.Cloud));
        foreach (var (x, y, speed, size) in clouds)
        {
            // The wrap width adds room for the cloud's own width. A size-4 cloud cycles over 940
            // units, entering at x = -136 and leaving at 804.
            var span = W + 40 * size;
            using var path = Pixel.Cloud((x + time * speed) % span - 34 * size, y, size);
            g.FillPath(cloud, path);
        }
    }

    private void DrawCrops(Graphics g, float time)
    {
        // Eleven sprouts are spaced evenly, the first centred at 0.5 × 780 / 11 ≈ 35.5.
        for (int i = 0; i < 11; i++)
        {
            var x = (i + 0.5f) * W / 11f;
            var y = MapY(246) - 30;
            // A sprout is skipped when its centre point lies inside any visible button, so the
            // bottom buttons are not drawn over plants.
            var hidden = buttons.Any(b => b.Visible && b.Bounds.Contains(x + 12, y + 15));
            if (hidden) continue;
            // Saving and restoring the graphics state undoes the per-sprout translate and rotate
            // so later drawing keeps the plain scale transform.
            var state = g.Save();
            g.TranslateTransform(x + 12, y + 30);
            // Rotates about the sprout's base by up to ±4 degrees, with each sprout phase-shifted
            // by its index.
            g.RotateTransform((float)Math.Sin(time * 2 + i) * 4);
            Pixel.Sprout(g, -12, -30, 3);
            g.Restore(state);
        }
    }

    private void DrawTitle(Graphics g)
    {
        var titleRect = new RectangleF(0, 48, W, 80);
        var center = Pixel.Align(StringAlignment.Center, StringAlignment.Center);
        // Drawn twice: a dark copy 8 units lower acts as a drop shadow, then the cream copy is
        // drawn on top.
        Pixel.Text(g, "Stardev", titleFont, Palette.Hex("#7a3d12"), Pixel.Offset(titleRect, 0, 8), center);
        Pixel.Text(g, "Stardev", titleFont, Pixel.Cream, titleRect, center, Palette.Hex("#b4621f"), 4);
        Pixel.OutlinedText(g, "Modlar her zaman güncel. Sen sadece çiftliğine bak.", subFont, Color.White,
            palette.IsNight ? Palette.Hex("#0e1430") : Palette.Hex("#2f6f9e"),
            new RectangleF(0, 122, W, 28), center);
    }

    private void DrawPanel(Graphics g, float time)
    {
        Pixel.MenuBox(g, PanelRect);
        var left = PanelRect.X + 28;
        var right = PanelRect.Right - 28;

        Pixel.Text(g, "Modlar", headerFont, Pixel.Ink, new RectangleF(left, PanelRect.Y + 20, 160, 34),
            Pixel.Align(StringAlignment.Near, StringAlignment.Center));
        // The path ends 12 units before the change button, and EllipsisPath trims the middle of
        // long paths so the end stays visible.
        if (gamePath is not null)
            Pixel.Text(g, gamePath, smallFont, Pixel.InkSoft,
                new RectangleF(left + 110, PanelRect.Y + 22, changeButton.Bounds.X - left - 122, 30),
                Pixel.Align(StringAlignment.Far, StringAlignment.Center, StringTrimming.EllipsisPath));

        using (var fence = new Pen(Color.FromArgb(90, Pixel.Wood), 2) { DashPattern = new[] { 3f, 3f } })
            g.DrawLine(fence, left, PanelRect.Y + 60, right, PanelRect.Y + 60);

        float y = PanelRect.Y + 66;
        if (index is null)
        {
            // Shows 1 to 3 dots, advancing every half second.
            var dots = new string('.', 1 + (int)(time * 2) % 3);
            Pixel.Text(g, "Liste yükleniyor" + dots, bodyFont, Pixel.InkSoft, new RectangleF(left, y, right - left, 36), Pixel.Align(StringAlignment.Near, StringAlignment.Center));
        }
        else
        {
            var mods = index.Mods;
            // Example: with 4 mods, 2 rows are drawn and the third line summarises the other 2.
            int shown = mods.Count > MaxRows ? MaxRows - 1 : mods.Count;
            for (int i = 0; i < shown; i++)
            {
                DrawModRow(g, mods[i], left, right, y, time);
                y += 38;
            }
            if (mods.Count > shown)
            {
                // The summary counts only the hidden mods that are already up to date.
                var upToDate = mods.Skip(shown).Count(m => StateOf(m) == ModState.UpToDate);
                Pixel.Text(g, $"+ {mods.Count - shown} mod daha ({upToDate} tanesi güncel)", bodyFont, Pixel.InkSoft,
                    new RectangleF(left + 38, y, right - left - 38, 36), Pixel.Align(StringAlignment.Near, StringAlignment.Center));
            }
        }

        // The bar sits 44 units above the panel bottom, below the third row (222 + 2 × 38 + 36 =
        // 334).
        DrawEnergyBar(g, new RectangleF(left, PanelRect.Bottom - 44, right - left, 20));
    }

    /// <summary>
    /// Mods without an entry yet, such as before the first check, show as still being checked.
    /// </summary>
    private ModState StateOf(ModInfo mod) => modStates.TryGetValue(mod.Folder, out var state) ? state : ModState.Checking;

    private void DrawModRow(Graphics g, ModInfo mod, float left, float right, float y, float time)
    {
        Pixel.Chest(g, left, y + 4, 1.75f);
        Pixel.Text(g, mod.Name, bodyFont, Pixel.Ink, new RectangleF(left + 38, y, right - left - 280, 36), Pixel.Align(StringAlignment.Near, StringAlignment.Center));
        Pixel.Text(g, "v" + mod.Version, smallFont, Pixel.InkSoft, new RectangleF(right - 250, y, 110, 36), Pixel.Align(StringAlignment.Far, StringAlignment.Center));

        var state = StateOf(mod);
        (string text, Color color) = state switch
        {
            ModState.UpToDate => ("Güncel", Palette.Hex("#5aa84c")),
            ModState.Installing => ("Kuruluyor" + new string('.', 1 + (int)(time * 3) % 3), Palette.Hex("#e0a22a")),
            ModState.Pending => ("Sırada", Palette.Hex("#c98a4a")),
            ModState.Failed => ("Hata", Palette.Hex("#d0503c")),
            _ => ("Bakılıyor", Palette.Hex("#9a8f84")),
        };
        var badge = new RectangleF(right - 124, y + 6, 124, 26);
        // A darker notched badge with a lighter one inset 2 units gives a one-tone border.
        Pixel.FillNotched(g, Pixel.Darken(color, 0.35f), badge, 3);
        Pixel.FillNotched(g, color, Pixel.Inset(badge, 2), 2);
        Pixel.Text(g, text, smallFont, Color.White, badge, Pixel.Align(StringAlignment.Center, StringAlignment.Center),
            Color.FromArgb(90, 0, 0, 0), 1.5f);
    }

    /// <summary>
    /// Draws an outlined trough and fills it from the left in proportion to progress. Nothing is
    /// filled at zero.
    /// </summary>
    private void DrawEnergyBar(Graphics g, RectangleF r)
    {
        Pixel.FillNotched(g, Pixel.Outline, r, 3);
        var inner = Pixel.Inset(r, 3);
        using (var back = new SolidBrush(Palette.Hex("#3b2716"))) g.FillRectangle(back, inner);
        if (progress > 0)
        {
            var fill = new RectangleF(inner.X, inner.Y, inner.Width * Math.Min(1, progress), inner.Height);
            using var bar = new LinearGradientBrush(new RectangleF(inner.X, inner.Y - 1, inner.Width, inner.Height + 2), Palette.Hex("#9be07a"), Palette.Hex("#3f8a35"), LinearGradientMode.Vertical);
            g.FillRectangle(bar, fill);
            using var shine = new SolidBrush(Color.FromArgb(110, 255, 255, 255));
            g.FillRectangle(shine, fill.X, fill.Y + 2, fill.Width, 2);
        }
    }

    private void DrawTitleBar(Graphics g)
    {
        var strip = new RectangleF(0, 0, W, TitleBarHeight);
        using (var top = new SolidBrush(Palette.Hex("#6b3a17"))) g.FillRectangle(top, strip);
        using (var mid = new SolidBrush(Palette.Hex("#8a4f22"))) g.FillRectangle(mid, 0, 3, W, 3);
        using (var bottom = new SolidBrush(Pixel.Outline)) g.FillRectangle(bottom, 0, TitleBarHeight - 3, W, 3);

        Pixel.Sprout(g, 12, 6, 2.2f);
        Pixel.Text(g, "Stardev Başlatıcı  v" + SelfUpdater.CurrentVersion.ToString(3), smallFont, Pixel.Cream,
            new RectangleF(38, 0, 400, TitleBarHeight), Pixel.Align(StringAlignment.Near, StringAlignment.Center),
            Color.FromArgb(120, 0, 0, 0), 1.5f);
    }

    private void DrawButton(Graphics g, PixelButton b)
    {
        // The pressed look appears only while the pointer is still over the pressed button,
        // matching the click rule in OnMouseUp.
        var held = b == pressed && b == hovered;
        var hover = b == hovered && b.Enabled;
        var face = !b.Enabled ? Palette.Hex("#9a8f84") : hover ? Pixel.Lighten(b.Face, 0.15f) : b.Face;
        // Buttons taller than 30 units cast a 5-unit shadow; smaller ones, including the 30-unit
        // change button, cast 3.
        int depth = b.Bounds.Height > 30 ? 5 : 3;
        // When held, the face drops by depth - 1 and its shadow is omitted, so it looks pushed in.
        var area = held ? Pixel.Offset(b.Bounds, 0, depth - 1) : b.Bounds;

        if (!held)
            Pixel.FillNotched(g, Color.FromArgb(80, 0, 0, 0), Pixel.Offset(area, 0, depth), 4);

        Pixel.FillNotched(g, Pixel.Outline, area, 4);
        var inner = Pixel.Inset(area, 3);
        Pixel.FillNotched(g, face, inner, 2);
        using (var hi = new SolidBrush(Pixel.Lighten(face, 0.30f))) g.FillRectangle(hi, inner.X + 3, inner.Y, inner.Width - 6, 3);
        using (var sh = new SolidBrush(Pixel.Darken(face, 0.25f))) g.FillRectangle(sh, inner.X + 3, inner.Bottom - 4, inner.Width - 6, 4);

        var textColor = b.Enabled ? Color.White : Color.FromArgb(200, 240, 235, 230);
        var textRect = new RectangleF(area.X, area.Y - 1, area.Width, area.Height);
        if (b.PlayIcon)
        {
            var size = g.MeasureString(b.Text, b.Font);
            // The 16-unit triangle plus a 6-unit gap is centred together with the measured text.
            var totalWidth = 22 + size.Width;
            var startX = area.X + (area.Width - totalWidth) / 2;
            float cy = area.Y + area.Height / 2 - 1;
            using (var shadow = new SolidBrush(Color.FromArgb(110, 0, 0, 0)))
                g.FillPolygon(shadow, new[] { new PointF(startX + 1, cy - 10), new PointF(startX + 17, cy + 2), new PointF(startX + 1, cy + 12) });
            using (var head = new SolidBrush(textColor))
                g.FillPolygon(head, new[] { new PointF(startX, cy - 12), new PointF(startX + 16, cy), new PointF(startX, cy + 12) });
            textRect = new RectangleF(startX + 22, area.Y - 1, size.Width + 4, area.Height);
            Pixel.Text(g, b.Text, b.Font, textColor, textRect, Pixel.Align(StringAlignment.Near, StringAlignment.Center), Color.FromArgb(110, 0, 0, 0), 2);
            return;
        }
        Pixel.Text(g, b.Text, b.Font, textColor, textRect, Pixel.Align(StringAlignment.Center, StringAlignment.Center), Color.FromArgb(110, 0, 0, 0), 1.5f);
    }

    // ------------------------------------------------------------------ hit testing

    private readonly List<PixelButton> buttons = new();

    /// <summary>
    /// Registers a button for both drawing and hit testing and returns it so the constructor can
    /// keep a typed reference.
    /// </summary>
    private PixelButton AddButton(string text, RectangleF bounds, Color face, Font font, Action onClick)
    {
        var button = new PixelButton { Text = text, Bounds = bounds, Face = face, Font = font, OnClick = onClick };
        buttons.Add(button);
        return button;
    }

    /// <summary>
    /// Undoes the DPI scale so mouse positions can be compared with logical bounds.
    /// </summary>
    private PointF ToLogical(Point p) => new(p.X / scale, p.Y / scale);

    protected override void OnMouseMove(MouseEventArgs e)
    {
        var p = ToLogical(e.Location);
        // Disabled buttons are still tracked as hovered, but they get no hand cursor and no hover
        // colour.
        hovered = buttons.FirstOrDefault(b => b.Visible && b.Bounds.Contains(p));
        Cursor = hovered is { Enabled: true } ? Cursors.Hand : Cursors.Default;
    }

    protected override void OnMouseLeave(EventArgs e) => hovered = null;

    protected override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left) return;
        var p = ToLogical(e.Location);
        // A press on an enabled button only records it; the action runs on release.
        if (hovered is { Enabled: true })
        {
            pressed = hovered;
        }
        else if (p.Y < TitleBarHeight)
        {
            // A left press in the title strip that is not on an enabled button releases the
            // capture and posts a message to this window's handle.
            ReleaseCapture();
            SendMessage(Handle, 0xA1, (IntPtr)2, IntPtr.Zero);
        }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        // Clearing pressed before running the action leaves no button held while the action runs.
        var button = pressed;
        pressed = null;
        if (button is not null && button == hovered && button.Enabled)
            button.OnClick();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Enter follows the same rule as the play button and works only while it is enabled.
        if (e.KeyCode == Keys.Enter && playButton.Enabled) LaunchGame();
        else if (e.KeyCode == Keys.Escape) Close();
    }

    private static Icon CreateIcon()
    {
        using var bitmap = new Bitmap(32, 32);
        // The sprout is drawn at scale 3 into a 32×32 bitmap.
        using (var g = Graphics.FromImage(bitmap)) Pixel.Sprout(g, 4, 1, 3.0f);
        // The icon is copied from a GDI handle created from the bitmap, so it does not depend on
        // the bitmap being kept alive. The copy owns its own handle, so the borrowed one is
        // destroyed.
        var handle = bitmap.GetHicon();
        using var borrowed = Icon.FromHandle(handle);
        var icon = (Icon)borrowed.Clone();
        DestroyIcon(handle);
        return icon;
    }

    /// <summary>
    /// Native entry points for freeing the icon handle and for the title-strip press handling in
    /// OnMouseDown.
    /// </summary>
    [DllImport("user32.dll")] private static extern bool DestroyIcon(IntPtr hIcon);
    [DllImport("user32.dll")] private static extern bool ReleaseCapture();
    [DllImport("user32.dll")] private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
}
