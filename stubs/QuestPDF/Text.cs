// Part of a stand-in for the QuestPDF library (not the real library).
// Rich text: spans with their own style (or the page's DefaultTextStyle), word wrapping, explicit
// line breaks, line clamping with an ellipsis, page-number spans, per-character font
// fallback, and splitting by lines across pages.

using System.Text;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Rendering;

/// <summary>
/// Turns the spans into atoms (runs of one font face, either all spaces or no spaces), groups them
/// into word tokens, space tokens and null line breaks, and lets BreakLines pack them greedily:
/// spaces are held as pending and dropped when a word wraps, a word wider than the line is cut
/// between runes, and MaxLines keeps the first lines and ends the last with Ellipsis. Lines caches
/// that result by rounded width, and also by page number and total only when a page-number span is
/// present. Walk serves both Measure and Draw from that list starting at _line, but only Draw moves
/// _line past the lines that fit, so measuring can be repeated before drawing, and Reset goes back
/// to the first line whatever its argument. Under ctx.Force the first remaining line is taken even
/// if taller than h, and the height reported is capped at h. A MaxLines of zero or less leaves no
/// lines, so Walk returns Plan.Empty at once.
/// </summary>
internal enum SpanKind { Text, PageNumber, TotalPages }

internal sealed class TextSpanData
{
    public string? Text;
    public SpanKind Kind;
    public readonly TextStyle Style = new();
}

internal sealed class TextElement : Element
{
    public readonly List<TextSpanData> Spans = new();
    public int? MaxLines;
    public string Ellipsis = "…";

    private int _line;
    private (float W, int Page, int Total)? _cacheKey;
    private List<Line>? _cache;

    private sealed class Atom
    {
        public required string Text;
        public required XFont Font;
        public required string Color;
        public float Width, Ascent, Descent;
        public bool Space;
    }

    private sealed class Line
    {
        public readonly List<Atom> Atoms = new();
        public float Width, Ascent, Descent;
        public float Height => Ascent + Descent;
        public void Add(Atom a)
        {
            Atoms.Add(a);
            Width += a.Width;
            Ascent = Math.Max(Ascent, a.Ascent);
            Descent = Math.Max(Descent, a.Descent);
        }
    }

    private bool Dynamic => Spans.Any(s => s.Kind != SpanKind.Text);

    // ---------------------------------------------------------------- measure / draw

    public override Plan Measure(RenderContext ctx, float w, float h) => Walk(ctx, 0, 0, w, h, false);
    public override void Draw(RenderContext ctx, float x, float y, float w, float h) => Walk(ctx, x, y, w, h, true);
    public override void Reset(bool all) => _line = 0;

    private Plan Walk(RenderContext ctx, float x, float y, float w, float h, bool draw)
    {
        var lines = Lines(ctx, w);
        if (_line >= lines.Count) return Plan.Empty;
        float used = 0, width = 0;
        int fitted = 0;
        for (int i = _line; i < lines.Count; i++)
        {
            var line = lines[i];
            if (used + line.Height > h + Eps && !(ctx.Force && fitted == 0)) break;
            if (draw) DrawLine(ctx, line, x, y + used);
            used += line.Height;
            width = Math.Max(width, line.Width);
            fitted++;
        }
        int remaining = lines.Count - _line;
        if (fitted == 0) return Plan.Wrap;
        if (draw) _line += fitted;
        return new Plan(fitted == remaining ? Fit.Full : Fit.Partial, Math.Min(width, w), Math.Min(used, Math.Max(h, 0)));
    }

    private void DrawLine(RenderContext ctx, Line line, float x, float y)
    {
        var gfx = ctx.Gfx;
        if (gfx == null) return;
        float cx = x;
        float baseline = y + line.Ascent;
        int i = 0;
        while (i < line.Atoms.Count)
        {
            // Consecutive pieces in the same font and colour are drawn as one string.
            var first = line.Atoms[i];
            var sb = new StringBuilder(first.Text);
            float runWidth = first.Width;
            int j = i + 1;
            while (j < line.Atoms.Count && line.Atoms[j].Font == first.Font && line.Atoms[j].Color == first.Color)
            {
                sb.Append(line.Atoms[j].Text);
                runWidth += line.Atoms[j].Width;
                j++;
            }
            var text = sb.ToString();
            if (text.Trim().Length > 0)
                gfx.DrawString(text, first.Font, new XSolidBrush(ColorParser.Parse(first.Color)), cx, baseline, XStringFormats.BaseLineLeft);
            cx += runWidth;
            i = j;
        }
    }

    // ---------------------------------------------------------------- line breaking

    private List<Line> Lines(RenderContext ctx, float w)
    {
        var key = (MathF.Round(w, 2), Dynamic ? ctx.PageNumber : 0, Dynamic ? ctx.TotalPages : 0);
        if (_cache != null && _cacheKey == key) return _cache;
        _cache = BreakLines(ctx, w);
        _cacheKey = key;
        return _cache;
    }

    private List<Line> BreakLines(RenderContext ctx, float maxWidth)
    {
        var (tokens, baseAsc, baseDesc) = Tokenize(ctx);
        var lines = new List<Line>();
        var current = NewLine();
        var pending = new List<Atom>();
        bool wrapped = false;

        Line NewLine() => new() { Ascent = baseAsc, Descent = baseDesc };
        void Finish(bool byWrap)
        {
            lines.Add(current);
            current = NewLine();
            pending.Clear();
            wrapped = byWrap;
        }

        foreach (var token in tokens)
        {
            if (token == null) { Finish(false); continue; }                 // explicit line break
            if (token[0].Space)
            {
                if (current.Atoms.Count > 0) pending.AddRange(token);
                else if (!wrapped) foreach (var a in token) current.Add(a);  // leading spaces of a paragraph
                continue;
            }

            float wordWidth = token.Sum(a => a.Width);
            float spaceWidth = pending.Sum(a => a.Width);
            if (current.Atoms.Count > 0 && current.Width + spaceWidth + wordWidth > maxWidth + Eps)
                Finish(true);
            else
                foreach (var a in pending) current.Add(a);
            pending.Clear();

            if (current.Atoms.Count == 0 && wordWidth > maxWidth + Eps)
            {
                // A single word wider than the line is cut into pieces that fit.
                foreach (var piece in SplitWord(ctx, token, maxWidth))
                {
                    if (current.Atoms.Count > 0) Finish(true);
                    foreach (var a in piece) current.Add(a);
                }
            }
            else
                foreach (var a in token) current.Add(a);
        }
        lines.Add(current);

        if (MaxLines.HasValue && lines.Count > MaxLines.Value)
        {
            lines = lines.Take(Math.Max(0, MaxLines.Value)).ToList();
            if (lines.Count > 0) AddEllipsis(ctx, lines[^1], maxWidth);
        }
        return lines;
    }

    private IEnumerable<List<Atom>> SplitWord(RenderContext ctx, List<Atom> word, float maxWidth)
    {
        var piece = new List<Atom>();
        float pieceWidth = 0;
        foreach (var atom in word)
        {
            int start = 0;
            var runes = atom.Text.EnumerateRunes().Select(r => r.ToString()).ToList();
            for (int i = 0; i < runes.Count; i++)
            {
                var candidate = string.Concat(runes.Skip(start).Take(i - start + 1));
                if (pieceWidth + Width(ctx, candidate, atom.Font) > maxWidth + Eps && (pieceWidth > 0 || i > start))
                {
                    if (i > start) piece.Add(Copy(ctx, atom, string.Concat(runes.Skip(start).Take(i - start))));
                    yield return piece;
                    piece = new List<Atom>();
                    pieceWidth = 0;
                    start = i;
                }
            }
            var rest = Copy(ctx, atom, string.Concat(runes.Skip(start)));
            piece.Add(rest);
            pieceWidth += rest.Width;
        }
        if (piece.Count > 0) yield return piece;
    }

    private void AddEllipsis(RenderContext ctx, Line line, float maxWidth)
    {
        var template = line.Atoms.LastOrDefault(a => !a.Space) ?? line.Atoms.LastOrDefault();
        if (template == null) return;
        var ellipsis = Copy(ctx, template, Ellipsis);
        var atoms = line.Atoms.ToList();
        float width = atoms.Sum(a => a.Width);
        while (atoms.Count > 0 && width + ellipsis.Width > maxWidth + Eps)
        {
            var last = atoms[^1];
            atoms.RemoveAt(atoms.Count - 1);
            width -= last.Width;
            var runes = last.Text.EnumerateRunes().ToList();
            if (runes.Count > 1)
            {
                var shorter = Copy(ctx, last, string.Concat(runes.Take(runes.Count - 1)));
                atoms.Add(shorter);
                width += shorter.Width;
            }
        }
        while (atoms.Count > 0 && atoms[^1].Space) atoms.RemoveAt(atoms.Count - 1);
        line.Atoms.Clear();
        line.Width = 0;
        foreach (var a in atoms) line.Add(a);
        line.Add(ellipsis);
    }

    // ---------------------------------------------------------------- spans to atoms

    /// <summary>Words (lists of atoms), space runs, and null for an explicit line break.</summary>
    private (List<List<Atom>?> Tokens, float Ascent, float Descent) Tokenize(RenderContext ctx)
    {
        var tokens = new List<List<Atom>?>();
        float baseAsc = 0, baseDesc = 0;
        bool haveBase = false;
        List<Atom>? word = null;

        foreach (var span in Spans)
        {
            var style = Resolve(span.Style, ctx.DefaultStyle);
            var primary = FontFiles.Choose(FirstInstalled(style.Families!), style.Bold == true, style.Italic == true);
            var text = span.Kind switch
            {
                SpanKind.PageNumber => ctx.PageNumber.ToString(),
                SpanKind.TotalPages => ctx.TotalPages.ToString(),
                _ => span.Text ?? ""
            };
            text = text.Replace("\r\n", "\n").Replace('\r', '\n').Replace('\t', ' ');

            var primaryFont = FontStore.Get(primary, style.Size!.Value, style.Bold == true, style.Italic == true);
            var (asc, desc) = Metrics(primaryFont, style);
            if (!haveBase) { baseAsc = asc; baseDesc = desc; haveBase = true; }

            var run = new StringBuilder();
            FontFace? runFace = null;
            bool runSpace = false;

            void FlushRun()
            {
                if (run.Length == 0 || runFace == null) { run.Clear(); return; }
                var font = runFace == primary ? primaryFont : FontStore.Get(runFace, style.Size!.Value, style.Bold == true, style.Italic == true);
                var (a, d) = Metrics(font, style);
                var atom = new Atom { Text = run.ToString(), Font = font, Color = style.Color!, Ascent = a, Descent = d, Space = runSpace };
                atom.Width = Width(ctx, atom.Text, font);
                if (runSpace) tokens.Add(new List<Atom> { atom });
                else (word ??= new List<Atom>()).Add(atom);
                run.Clear();
            }

            foreach (var rune in text.EnumerateRunes())
            {
                if (rune.Value == '\n')
                {
                    FlushRun();
                    if (word != null) { tokens.Add(word); word = null; }
                    tokens.Add(null);
                    continue;
                }
                bool space = rune.Value == ' ';
                var face = primary.Covers(rune.Value) || space ? primary
                    : FontFiles.FallbackFor(rune.Value, style.Bold == true, style.Italic == true);
                if (face == null) continue; // no installed font can draw it
                if (face != runFace || space != runSpace)
                {
                    FlushRun();
                    if (space && word != null) { tokens.Add(word); word = null; }
                    runFace = face;
                    runSpace = space;
                }
                run.Append(rune.ToString());
            }
            FlushRun();
        }
        if (word != null) tokens.Add(word);

        if (!haveBase)
        {
            var style = Resolve(new TextStyle(), ctx.DefaultStyle);
            var font = FontStore.Get(FontFiles.Choose(FirstInstalled(style.Families!), false, false), style.Size!.Value, false, false);
            (baseAsc, baseDesc) = Metrics(font, style);
        }
        return (tokens, baseAsc, baseDesc);
    }

    private static string FirstInstalled(string[] families) =>
        families.FirstOrDefault(FontFiles.IsInstalled)
        ?? families.FirstOrDefault() ?? "Lato";

    private static TextStyle Resolve(TextStyle span, TextStyle page) => new()
    {
        Families = span.Families ?? page.Families ?? new[] { "Lato" },
        Size = span.Size ?? page.Size ?? 12,
        Color = span.Color ?? page.Color ?? "#000000",
        Bold = span.Bold ?? page.Bold ?? false,
        Italic = span.Italic ?? page.Italic ?? false,
        LineHeight = span.LineHeight ?? page.LineHeight
    };

    private static (float Ascent, float Descent) Metrics(XFont font, TextStyle style)
    {
        var m = font.Metrics;
        float size = (float)font.Size;
        float asc = size * m.Ascent / m.UnitsPerEm, desc = size * Math.Abs(m.Descent) / m.UnitsPerEm;
        if (style.LineHeight is float factor)
        {
            float extra = size * factor - (asc + desc);
            asc += extra / 2;
            desc += extra / 2;
        }
        return (asc, desc);
    }

    private static float Width(RenderContext ctx, string text, XFont font) =>
        text.Length == 0 ? 0 : (float)ctx.Measure.MeasureString(text, font).Width;

    private static Atom Copy(RenderContext ctx, Atom template, string text) => new()
    {
        Text = text, Font = template.Font, Color = template.Color, Ascent = template.Ascent,
        Descent = template.Descent, Space = template.Space, Width = Width(ctx, text, template.Font)
    };
}
