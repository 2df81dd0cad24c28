// Part of a stand-in for the QuestPDF library (not the real library).
// Font handling: finds the system's TrueType files, serves them to PDFsharp through an IFontResolver,
// maps requested families (Arial, Segoe UI) to what is installed and picks fallback
// fonts for characters the chosen font lacks.

using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace QuestPDF.Rendering;

/// <summary>One TrueType face found on disk.</summary>
internal sealed class FontFace
{
    public required string Path { get; init; }
    public required string Family { get; init; }
    public bool Bold { get; init; }
    public bool Italic { get; init; }
    public int Weight { get; init; } = 400;

    private HashSet<int>? _coverage;

    /// <summary>Code points that map to a real glyph (read lazily from the cmap table).</summary>
    public bool Covers(int codePoint)
    {
        _coverage ??= TrueType.ReadCoverage(FontFiles.GetBytes(Path));
        return _coverage.Contains(codePoint);
    }
}

/// <summary>Scans the font folders once and chooses faces for family/style requests.</summary>
internal static class FontFiles
{
    private static readonly object Sync = new();
    private static List<FontFace>? _faces;
    private static HashSet<string>? _families;
    private static readonly Dictionary<string, byte[]> Bytes = new(StringComparer.Ordinal);
    private static readonly Dictionary<(string, bool, bool), FontFace> Chosen = new();

    private static readonly string[] SansChoices =
        { "Arial", "Liberation Sans", "DejaVu Sans", "Noto Sans", "FreeSans", "Open Sans", "Roboto", "Lato", "Verdana", "Segoe UI" };

    /// <summary>Families tried, in order, for characters the requested font has no glyph for.</summary>
    private static readonly string[] FallbackFamilies =
        { "DejaVu Sans", "Segoe UI Symbol", "Segoe UI Emoji", "Symbola", "Noto Sans Symbols2", "Noto Sans Symbols", "Noto Emoji", "Arial Unicode MS", "FreeSerif", "FreeSans", "DejaVu Serif" };

    public static List<FontFace> Faces
    {
        get
        {
            lock (Sync)
            {
                if (_faces != null) return _faces;
                var list = new List<FontFace>();
                foreach (var dir in FontDirectories().Where(Directory.Exists))
                {
                    IEnumerable<string> files;
                    try { files = Directory.EnumerateFiles(dir, "*.*", SearchOption.AllDirectories).ToList(); }
                    catch { continue; }
                    foreach (var file in files)
                    {
                        if (!file.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase)) continue;
                        var face = TrueType.ReadFace(file);
                        if (face != null) list.Add(face);
                    }
                }
                _faces = list;
                return list;
            }
        }
    }

    private static IEnumerable<string> FontDirectories()
    {
        if (OperatingSystem.IsWindows())
        {
            yield return Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            yield return System.IO.Path.Combine(local, "Microsoft", "Windows", "Fonts");
            yield break;
        }
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        yield return "/usr/share/fonts";
        yield return "/usr/local/share/fonts";
        yield return System.IO.Path.Combine(home, ".fonts");
        yield return System.IO.Path.Combine(home, ".local", "share", "fonts");
    }

    public static byte[] GetBytes(string path)
    {
        lock (Sync)
        {
            if (!Bytes.TryGetValue(path, out var data))
            {
                data = File.ReadAllBytes(path);
                Bytes[path] = data;
            }
            return data;
        }
    }

    /// <summary>Finds the installed face that best serves a family name and style.</summary>
    public static FontFace Choose(string? family, bool bold, bool italic)
    {
        var key = ((family ?? "").Trim().ToLowerInvariant(), bold, italic);
        lock (Sync)
        {
            if (Chosen.TryGetValue(key, out var known)) return known;
        }
        var face = ChooseUncached(family, bold, italic);
        lock (Sync) Chosen[key] = face;
        return face;
    }

    /// <summary>True when a face of exactly this family is installed.</summary>
    public static bool IsInstalled(string family)
    {
        var faces = Faces;
        lock (Sync) return (_families ??= new HashSet<string>(faces.Select(f => f.Family), StringComparer.OrdinalIgnoreCase)).Contains(family);
    }

    private static FontFace ChooseUncached(string? family, bool bold, bool italic)
    {
        var faces = Faces;
        if (faces.Count == 0)
            throw new InvalidOperationException(
                "No TrueType (.ttf) fonts were found. On Linux install one, e.g. 'apt-get install fonts-dejavu-core'.");

        var name = (family ?? "").Trim();
        var matches = FacesOf(name);
        if (matches.Count == 0)
        {
            foreach (var choice in SansChoices)
            {
                matches = FacesOf(choice);
                if (matches.Count > 0) break;
            }
            if (matches.Count == 0)
                matches = faces.GroupBy(f => f.Family).OrderByDescending(g => g.Count()).First().ToList();
        }

        var targetWeight = bold ? 700 : 400;
        return matches
            .OrderBy(f => (f.Italic == italic ? 0 : 2) + (f.Bold == bold ? 0 : 1))
            .ThenBy(f => Math.Abs(f.Weight - targetWeight))
            .First();
    }

    private static List<FontFace> FacesOf(string family) =>
        Faces.Where(f => string.Equals(f.Family, family, StringComparison.OrdinalIgnoreCase)).ToList();

    /// <summary>A face, other than the given one, that has a glyph for the code point; null if none does.</summary>
    public static FontFace? FallbackFor(int codePoint, bool bold, bool italic)
    {
        foreach (var family in FallbackFamilies)
        {
            if (!IsInstalled(family)) continue;
            var face = Choose(family, bold, italic);
            if (face.Covers(codePoint)) return face;
        }
        return null;
    }
}

/// <summary>PDFsharp font resolver backed by <see cref="FontFiles"/>. Face names are file paths.</summary>
internal sealed class SystemFontResolver : IFontResolver
{
    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
    {
        var face = FontFiles.Choose(familyName, bold, italic);
        return new FontResolverInfo(face.Path, bold && !face.Bold, italic && !face.Italic);
    }

    public byte[]? GetFont(string faceName) => FontFiles.GetBytes(faceName);
}

/// <summary>Installs the resolver once per process and caches XFont objects.</summary>
internal static class FontStore
{
    private static readonly object Sync = new();
    private static bool _installed;
    private static readonly Dictionary<(string, float, bool, bool), XFont> Cache = new();
    private static readonly XPdfFontOptions Options = new(PdfFontEncoding.Unicode);

    /// <summary>
    /// This stub hands fonts to PDFsharp through a process-wide resolver, whereas QuestPDF itself
    /// renders with Skia and uses no PDFsharp resolver.
    /// </summary>
    public static void EnsureResolver()
    {
        lock (Sync)
        {
            if (_installed) return;
            _installed = true;
            // PDFsharp accepts the resolver only once per process and the host program may have set
            // its own already; in that case theirs is kept.
            if (GlobalFontSettings.FontResolver != null) return;
            try { GlobalFontSettings.FontResolver = new SystemFontResolver(); }
            catch (InvalidOperationException) { }
        }
    }

    /// <summary>An XFont for a concrete face (its exact family name is what the resolver receives).</summary>
    public static XFont Get(FontFace face, float size, bool bold, bool italic)
    {
        lock (Sync)
        {
            var key = (face.Family, size, bold, italic);
            if (!Cache.TryGetValue(key, out var font))
            {
                var style = (bold ? XFontStyleEx.Bold : 0) | (italic ? XFontStyleEx.Italic : 0);
                font = new XFont(face.Family, size, style, Options);
                Cache[key] = font;
            }
            return font;
        }
    }
}

/// <summary>Just enough TrueType parsing: family name and style from 'name'/'head'/'OS/2', coverage from 'cmap'.</summary>
internal static class TrueType
{
    public static FontFace? ReadFace(string path)
    {
        try
        {
            using var fs = File.OpenRead(path);
            var header = ReadAt(fs, 0, 12);
            var version = U32(header, 0);
            if (version != 0x00010000 && version != 0x74727565) return null; // TrueType outlines only
            int numTables = U16(header, 4);
            var dir = ReadAt(fs, 12, numTables * 16);
            var tables = new Dictionary<string, (int Offset, int Length)>();
            for (int i = 0; i < numTables; i++)
            {
                var tag = Encoding.ASCII.GetString(dir, i * 16, 4);
                tables[tag] = ((int)U32(dir, i * 16 + 8), (int)U32(dir, i * 16 + 12));
            }
            if (!tables.ContainsKey("glyf") || !tables.TryGetValue("name", out var nameT) || !tables.TryGetValue("cmap", out _))
                return null;

            var name = ReadAt(fs, nameT.Offset, nameT.Length);
            var family = ReadName(name, 1);
            if (string.IsNullOrWhiteSpace(family)) return null;

            bool bold = false, italic = false;
            int weight = 400;
            if (tables.TryGetValue("head", out var headT))
            {
                var head = ReadAt(fs, headT.Offset, Math.Min(headT.Length, 54));
                int macStyle = U16(head, 44);
                bold = (macStyle & 1) != 0;
                italic = (macStyle & 2) != 0;
                weight = bold ? 700 : 400;
            }
            if (tables.TryGetValue("OS/2", out var os2T) && os2T.Length >= 64)
            {
                var os2 = ReadAt(fs, os2T.Offset, 64);
                weight = U16(os2, 4);
                int fsSelection = U16(os2, 62);
                italic |= (fsSelection & 1) != 0;
                bold |= (fsSelection & 32) != 0;
            }
            return new FontFace { Path = path, Family = family.Trim(), Bold = bold, Italic = italic, Weight = weight };
        }
        catch
        {
            return null;
        }
    }

    private static string? ReadName(byte[] t, int nameId)
    {
        int count = U16(t, 2), strings = U16(t, 4);
        string? mac = null, other = null;
        for (int i = 0; i < count; i++)
        {
            int r = 6 + i * 12;
            int platform = U16(t, r), encoding = U16(t, r + 2), language = U16(t, r + 4), id = U16(t, r + 6);
            int length = U16(t, r + 8), offset = U16(t, r + 10);
            if (id != nameId || strings + offset + length > t.Length) continue;
            if (platform == 3 || platform == 0)
            {
                var s = Encoding.BigEndianUnicode.GetString(t, strings + offset, length);
                if (platform == 3 && language == 0x409) return s;
                other ??= s;
            }
            else if (platform == 1 && encoding == 0)
                mac ??= Encoding.Latin1.GetString(t, strings + offset, length);
        }
        return other ?? mac;
    }

    /// <summary>Every code point that maps to a non-zero glyph.</summary>
    public static HashSet<int> ReadCoverage(byte[] f)
    {
        var result = new HashSet<int>();
        int numTables = U16(f, 4), cmap = -1;
        for (int i = 0; i < numTables; i++)
            if (Encoding.ASCII.GetString(f, 12 + i * 16, 4) == "cmap")
                cmap = (int)U32(f, 12 + i * 16 + 8);
        if (cmap < 0) return result;

        int subtables = U16(f, cmap + 2), best = -1, bestScore = -1;
        for (int i = 0; i < subtables; i++)
        {
            int rec = cmap + 4 + i * 8;
            int platform = U16(f, rec), encoding = U16(f, rec + 2);
            int offset = cmap + (int)U32(f, rec + 4);
            int format = U16(f, offset);
            int score = format == 12 && (platform == 3 || platform == 0) ? 3
                : format == 4 && (platform == 3 && encoding == 1 || platform == 0) ? 2
                : format == 4 ? 1 : -1;
            if (score > bestScore) { bestScore = score; best = offset; }
        }
        if (best < 0) return result;

        if (U16(f, best) == 12)
        {
            long groups = U32(f, best + 12);
            for (int g = 0; g < groups; g++)
            {
                int p = best + 16 + g * 12;
                long start = U32(f, p), end = U32(f, p + 4), glyph = U32(f, p + 8);
                for (long c = start; c <= end && c <= 0x10FFFF; c++)
                    if (glyph + (c - start) != 0) result.Add((int)c);
            }
            return result;
        }

        int segCount = U16(f, best + 6) / 2;
        int ends = best + 14, starts = ends + segCount * 2 + 2, deltas = starts + segCount * 2, ranges = deltas + segCount * 2;
        for (int s = 0; s < segCount; s++)
        {
            int end = U16(f, ends + s * 2), start = U16(f, starts + s * 2);
            int delta = (short)U16(f, deltas + s * 2), rangeOffset = U16(f, ranges + s * 2);
            for (int c = start; c <= end && c != 0xFFFF; c++)
            {
                int glyph;
                if (rangeOffset == 0) glyph = (c + delta) & 0xFFFF;
                else
                {
                    int addr = ranges + s * 2 + rangeOffset + (c - start) * 2;
                    if (addr + 1 >= f.Length) continue;
                    glyph = U16(f, addr);
                    if (glyph != 0) glyph = (glyph + delta) & 0xFFFF;
                }
                if (glyph != 0) result.Add(c);
            }
        }
        return result;
    }

    private static byte[] ReadAt(FileStream fs, long offset, int length)
    {
        var buffer = new byte[length];
        fs.Seek(offset, SeekOrigin.Begin);
        fs.ReadExactly(buffer);
        return buffer;
    }

    private static int U16(byte[] b, int i) => (b[i] << 8) | b[i + 1];
    private static uint U32(byte[] b, int i) => (uint)((b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3]);
}
