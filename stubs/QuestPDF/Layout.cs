// Part of a stand-in for the QuestPDF library (not the real library).
// The layout tree: every fluent call adds one of these elements. Layout is done in two steps per page:
// Measure (pure: how much of the element fits in the space left) and Draw (draws that much and moves
// the element's own "how far have I got" state on, so the rest continues on the next page).

using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Rendering;

internal enum Fit { Full, Partial, Wrap }

/// <summary>Result of a measurement: whether everything (Full), some (Partial) or nothing (Wrap) fits, and the size used.</summary>
internal readonly record struct Plan(Fit Kind, float Width, float Height)
{
    public static readonly Plan Wrap = new(Fit.Wrap, 0, 0);
    public static Plan Empty => new(Fit.Full, 0, 0);
    public Plan With(float width, float height) => new(Kind, width, height);
}

internal sealed class RenderContext
{
    public required XGraphics Measure { get; init; }
    public XGraphics? Gfx { get; set; }
    public int PageNumber { get; set; }
    public int TotalPages { get; set; }
    public TextStyle DefaultStyle { get; set; } = new();

    /// <summary>
    /// Set while laying out a page that would otherwise take nothing (something is taller than a whole
    /// page): the first blocking item is then squeezed into the space and cut off instead of waiting
    /// for a page that never comes. Columns and tables pass it to their first item/row only.
    /// </summary>
    public bool Force { get; set; }

    public T Unforced<T>(bool keep, Func<T> action)
    {
        var saved = Force;
        Force = saved && keep;
        try { return action(); }
        finally { Force = saved; }
    }
}

internal abstract class Element
{
    public const float Eps = 0.01f;
    public abstract Plan Measure(RenderContext ctx, float w, float h);
    public abstract void Draw(RenderContext ctx, float x, float y, float w, float h);

    /// <summary>Rewinds paging state. With <paramref name="all"/> false, ShowOnce keeps its "already shown" mark.</summary>
    public virtual void Reset(bool all) { }

    protected static void Fill(RenderContext ctx, string? color, float x, float y, float w, float h)
    {
        if (ctx.Gfx == null || w <= 0 || h <= 0) return;
        var c = ColorParser.Parse(color);
        if (c.A == 0) return;
        ctx.Gfx.DrawRectangle(new XSolidBrush(c), x, y, w, h);
    }
}

/// <summary>The IContainer implementation: a place for exactly one child element.</summary>
internal class Slot : Element, IContainer
{
    public Element? Child;
    public Element? Owner;

    public override Plan Measure(RenderContext ctx, float w, float h) => Child?.Measure(ctx, w, h) ?? Plan.Empty;
    public override void Draw(RenderContext ctx, float x, float y, float w, float h) => Child?.Draw(ctx, x, y, w, h);
    public override void Reset(bool all) => Child?.Reset(all);

    public static Slot Of(IContainer container) =>
        container as Slot ?? throw new ArgumentException("Only containers created by this library can be used.");

    public T Set<T>(T element) where T : Element
    {
        Child = element;
        return element;
    }
}

internal sealed class TableCellSlot : Slot, ITableCellContainer
{
    public int Span = 1;
    public int Row, Column;
}

/// <summary>An element with a single child slot.</summary>
internal abstract class Decorator : Element
{
    public readonly Slot Inner;
    protected Decorator() => Inner = new Slot { Owner = this };
    public override void Reset(bool all) => Inner.Reset(all);
}

internal sealed class PaddingElement(float left, float top, float right, float bottom) : Decorator
{
    public override Plan Measure(RenderContext ctx, float w, float h)
    {
        if (top + bottom > h + Eps && !ctx.Force) return Plan.Wrap;
        var p = Inner.Measure(ctx, Math.Max(0, w - left - right), Math.Max(0, h - top - bottom));
        return p.Kind == Fit.Wrap ? p : p.With(p.Width + left + right, Math.Min(p.Height + top + bottom, ctx.Force ? h : float.MaxValue));
    }

    public override void Draw(RenderContext ctx, float x, float y, float w, float h) =>
        Inner.Draw(ctx, x + left, y + top, Math.Max(0, w - left - right), Math.Max(0, h - top - bottom));
}

internal sealed class ConstrainedElement : Decorator
{
    public float? MinHeight, MaxHeight;

    public override Plan Measure(RenderContext ctx, float w, float h)
    {
        if ((MinHeight ?? 0) > h + Eps && !ctx.Force) return Plan.Wrap;
        var p = Inner.Measure(ctx, w, MaxHeight.HasValue ? Math.Min(h, MaxHeight.Value) : h);
        if (p.Kind == Fit.Wrap) return p;
        var height = Math.Max(p.Height, MinHeight ?? 0);
        if (MaxHeight.HasValue) height = Math.Min(height, MaxHeight.Value);
        if (ctx.Force) height = Math.Min(height, h);
        return p.With(p.Width, height);
    }

    public override void Draw(RenderContext ctx, float x, float y, float w, float h) =>
        Inner.Draw(ctx, x, y, w, MaxHeight.HasValue ? Math.Min(h, MaxHeight.Value) : h);
}

internal enum HAlign { Left, Center, Right }
internal enum VAlign { Top, Middle }

/// <summary>Places its child at its natural size inside the given area, on one axis.</summary>
internal sealed class AlignmentElement : Decorator
{
    public HAlign? Horizontal;
    public VAlign? Vertical;

    public override Plan Measure(RenderContext ctx, float w, float h) => Inner.Measure(ctx, w, h);

    public override void Draw(RenderContext ctx, float x, float y, float w, float h)
    {
        var p = Inner.Measure(ctx, w, h);
        if (p.Kind == Fit.Wrap) { Inner.Draw(ctx, x, y, w, h); return; }
        float cw = Horizontal.HasValue ? Math.Min(p.Width, w) : w;
        float ch = Vertical.HasValue ? Math.Min(p.Height, h) : h;
        float dx = Horizontal switch { HAlign.Center => (w - cw) / 2, HAlign.Right => w - cw, _ => 0 };
        float dy = Vertical switch { VAlign.Middle => (h - ch) / 2, _ => 0 };
        Inner.Draw(ctx, x + dx, y + dy, cw, ch);
    }
}

internal sealed class BackgroundElement(string color) : Decorator
{
    public override Plan Measure(RenderContext ctx, float w, float h) => Inner.Measure(ctx, w, h);

    public override void Draw(RenderContext ctx, float x, float y, float w, float h)
    {
        Fill(ctx, color, x, y, w, h);
        Inner.Draw(ctx, x, y, w, h);
    }
}

/// <summary>Border lines drawn centred on the edges of the child's area; they take no layout space.</summary>
internal sealed class BorderElement : Decorator
{
    public float Left, Top, Right, Bottom;
    public string Color = "#000000";

    public override Plan Measure(RenderContext ctx, float w, float h) => Inner.Measure(ctx, w, h);

    public override void Draw(RenderContext ctx, float x, float y, float w, float h)
    {
        Inner.Draw(ctx, x, y, w, h);
        float x0 = x - Left / 2, y0 = y - Top / 2;
        float fullW = w + Left / 2 + Right / 2, fullH = h + Top / 2 + Bottom / 2;
        if (Top > 0) Fill(ctx, Color, x0, y0, fullW, Top);
        if (Bottom > 0) Fill(ctx, Color, x0, y + h - Bottom / 2, fullW, Bottom);
        if (Left > 0) Fill(ctx, Color, x0, y0, Left, fullH);
        if (Right > 0) Fill(ctx, Color, x + w - Right / 2, y0, Right, fullH);
    }
}

/// <summary>Shows its content on the first page it reaches only; afterwards it takes no space.</summary>
internal sealed class ShowOnceElement : Decorator
{
    private bool _shown;

    public override Plan Measure(RenderContext ctx, float w, float h) => _shown ? Plan.Empty : Inner.Measure(ctx, w, h);

    public override void Draw(RenderContext ctx, float x, float y, float w, float h)
    {
        if (_shown) return;
        var p = Inner.Measure(ctx, w, h);
        Inner.Draw(ctx, x, y, w, h);
        if (p.Kind == Fit.Full) _shown = true;
    }

    public override void Reset(bool all)
    {
        if (all) _shown = false;
        Inner.Reset(all);
    }
}

/// <summary>Items stacked vertically; breaks between items (or inside one that can split).</summary>
internal sealed class ColumnElement : Element
{
    public readonly List<Slot> Items = new();
    private int _next;

    private Plan Walk(RenderContext ctx, float x, float y, float w, float h, bool draw)
    {
        float used = 0, width = 0;
        bool any = false;
        for (int i = _next; i < Items.Count; i++)
        {
            var item = Items[i];
            float avail = Math.Max(0, h - used);
            var p = ctx.Unforced(!any, () => item.Measure(ctx, w, avail));
            if (p.Kind == Fit.Wrap)
                return any ? new Plan(Fit.Partial, width, used) : Plan.Wrap;
            if (draw)
            {
                float top = y + used;
                ctx.Unforced(!any, () => { item.Draw(ctx, x, top, w, p.Height); return 0; });
                if (p.Kind == Fit.Full) _next = i + 1;
            }
            used += p.Height;
            width = Math.Max(width, p.Width);
            any = true;
            if (p.Kind == Fit.Partial) return new Plan(Fit.Partial, width, used);
        }
        return new Plan(Fit.Full, width, used);
    }

    public override Plan Measure(RenderContext ctx, float w, float h) => Walk(ctx, 0, 0, w, h, false);
    public override void Draw(RenderContext ctx, float x, float y, float w, float h) => Walk(ctx, x, y, w, h, true);

    public override void Reset(bool all)
    {
        _next = 0;
        foreach (var item in Items) item.Reset(all);
    }
}

internal enum RowItemKind { Relative, Constant }

/// <summary>Items side by side: constant widths, relative items share the rest.</summary>
internal sealed class RowElement : Element
{
    public readonly List<(RowItemKind Kind, float Size, Slot Slot)> Items = new();
    private bool[] _done = Array.Empty<bool>();

    private float[] Widths(float w)
    {
        var widths = new float[Items.Count];
        float fixedTotal = 0, weights = 0;
        for (int i = 0; i < Items.Count; i++)
        {
            var (kind, size, _) = Items[i];
            if (kind == RowItemKind.Constant) { widths[i] = size; fixedTotal += size; }
            else if (kind == RowItemKind.Relative) weights += size;
        }
        float rest = Math.Max(0, w - fixedTotal);
        for (int i = 0; i < Items.Count; i++)
            if (Items[i].Kind == RowItemKind.Relative)
                widths[i] = weights > 0 ? rest * Items[i].Size / weights : 0;
        return widths;
    }

    private bool Done(int i) => i < _done.Length && _done[i];

    public override Plan Measure(RenderContext ctx, float w, float h)
    {
        var widths = Widths(w);
        float height = 0;
        bool partial = false;
        for (int i = 0; i < Items.Count; i++)
        {
            if (Done(i)) continue;
            var p = Items[i].Slot.Measure(ctx, widths[i], h);
            if (p.Kind == Fit.Wrap) return Plan.Wrap;
            partial |= p.Kind == Fit.Partial;
            height = Math.Max(height, p.Height);
        }
        bool relative = Items.Any(i => i.Kind == RowItemKind.Relative);
        float width = relative ? w : widths.Sum();
        return new Plan(partial ? Fit.Partial : Fit.Full, Math.Min(width, w), height);
    }

    public override void Draw(RenderContext ctx, float x, float y, float w, float h)
    {
        if (_done.Length != Items.Count) _done = new bool[Items.Count];
        var widths = Widths(w);
        float offset = 0;
        for (int i = 0; i < Items.Count; i++)
        {
            if (!_done[i])
            {
                var p = Items[i].Slot.Measure(ctx, widths[i], h);
                if (p.Kind != Fit.Wrap) Items[i].Slot.Draw(ctx, x + offset, y, widths[i], h);
                _done[i] = p.Kind == Fit.Full;
            }
            offset += widths[i];
        }
    }

    public override void Reset(bool all)
    {
        _done = Array.Empty<bool>();
        foreach (var item in Items) item.Slot.Reset(all);
    }
}

/// <summary>Grid of cells; cells fill left to right and wrap; header rows repeat on every page; breaks between rows.</summary>
internal sealed class TableElement : Element
{
    public readonly List<(bool Relative, float Size)> Columns = new();
    public readonly List<TableCellSlot> HeaderCells = new();
    public readonly List<TableCellSlot> Cells = new();
    private List<List<TableCellSlot>>? _headerRows, _rows;
    private int _next;
    private bool _complete;

    private static List<List<TableCellSlot>> Place(List<TableCellSlot> cells, int columns)
    {
        var rows = new List<List<TableCellSlot>>();
        int row = 0, col = 0;
        foreach (var cell in cells)
        {
            int span = Math.Clamp(cell.Span, 1, Math.Max(1, columns));
            if (col + span > columns && col > 0) { row++; col = 0; }
            cell.Row = row; cell.Column = col; cell.Span = span;
            while (rows.Count <= row) rows.Add(new List<TableCellSlot>());
            rows[row].Add(cell);
            col += span;
            if (col >= columns) { row++; col = 0; }
        }
        return rows;
    }

    private float[] Widths(float w)
    {
        float constant = Columns.Where(c => !c.Relative).Sum(c => c.Size);
        float weights = Columns.Where(c => c.Relative).Sum(c => c.Size);
        float rest = Math.Max(0, w - constant);
        return Columns.Select(c => c.Relative ? (weights > 0 ? rest * c.Size / weights : 0) : c.Size).ToArray();
    }

    private static float CellX(float[] widths, TableCellSlot c) => widths.Take(c.Column).Sum();
    private static float CellW(float[] widths, TableCellSlot c) => widths.Skip(c.Column).Take(c.Span).Sum();

    /// <summary>Height of a row if all its cells fit completely in the space left; null otherwise.</summary>
    private static float? RowHeight(RenderContext ctx, List<TableCellSlot> row, float[] widths, float available)
    {
        float height = 0;
        foreach (var cell in row)
        {
            var p = cell.Measure(ctx, CellW(widths, cell), Math.Max(0, available));
            if (p.Kind == Fit.Wrap || (p.Kind == Fit.Partial && !ctx.Force)) return null;
            height = Math.Max(height, p.Height);
        }
        if (ctx.Force) return Math.Min(height, Math.Max(0, available));
        return height > available + Eps ? null : height;
    }

    private Plan Walk(RenderContext ctx, float x, float y, float w, float h, bool draw)
    {
        if (_complete || Columns.Count == 0) return Plan.Empty;
        _headerRows ??= Place(HeaderCells, Columns.Count);
        _rows ??= Place(Cells, Columns.Count);
        var widths = Widths(w);
        float tableWidth = Columns.Any(c => c.Relative) ? w : Math.Min(w, widths.Sum());
        float used = 0;

        foreach (var row in _headerRows)
        {
            foreach (var cell in row) cell.Reset(false);
            var rh = ctx.Unforced(false, () => RowHeight(ctx, row, widths, h - used));
            if (rh == null) return Plan.Wrap;
            if (draw)
                foreach (var cell in row)
                    cell.Draw(ctx, x + CellX(widths, cell), y + used, CellW(widths, cell), rh.Value);
            used += rh.Value;
        }

        int fitted = 0;
        for (int r = _next; r < _rows.Count; r++)
        {
            var row = _rows[r];
            float top = y + used, avail = h - used;
            bool first = fitted == 0;
            var rh = ctx.Unforced(first, () => RowHeight(ctx, row, widths, avail));
            if (rh == null) break;
            if (draw)
                ctx.Unforced(first, () =>
                {
                    foreach (var cell in row)
                        cell.Draw(ctx, x + CellX(widths, cell), top, CellW(widths, cell), rh.Value);
                    return 0;
                });
            used += rh.Value;
            fitted++;
        }

        int remaining = _rows.Count - _next;
        if (fitted == 0 && remaining > 0) return Plan.Wrap;
        if (draw)
        {
            _next += fitted;
            _complete = _next >= _rows.Count;
        }
        return new Plan(fitted == remaining ? Fit.Full : Fit.Partial, tableWidth, used);
    }

    public override Plan Measure(RenderContext ctx, float w, float h) => Walk(ctx, 0, 0, w, h, false);
    public override void Draw(RenderContext ctx, float x, float y, float w, float h) => Walk(ctx, x, y, w, h, true);

    public override void Reset(bool all)
    {
        _next = 0;
        _complete = false;
        foreach (var cell in HeaderCells) cell.Reset(all);
        foreach (var cell in Cells) cell.Reset(all);
    }
}

/// <summary>An image scaled into the available box, keeping its aspect ratio.</summary>
internal sealed class ImageElement(XImage image) : Element
{
    public bool FitArea;

    private (float W, float H) Size(float w, float h, bool force)
    {
        float iw = Math.Max(1, image.PixelWidth), ih = Math.Max(1, image.PixelHeight);
        float scale = FitArea || force ? Math.Min(w / iw, h / ih) : w / iw;
        return (Math.Max(0, iw * scale), Math.Max(0, ih * scale));
    }

    public override Plan Measure(RenderContext ctx, float w, float h)
    {
        var (iw, ih) = Size(w, h, ctx.Force);
        return ih > h + Eps ? Plan.Wrap : new Plan(Fit.Full, iw, ih);
    }

    public override void Draw(RenderContext ctx, float x, float y, float w, float h)
    {
        var (iw, ih) = Size(w, h, ctx.Force);
        if (ctx.Gfx != null && iw > 0 && ih > 0) ctx.Gfx.DrawImage(image, x, y, iw, ih);
    }
}

internal sealed class LineElement(float thickness) : Element, ILine
{
    public string Color = "#000000";

    public override Plan Measure(RenderContext ctx, float w, float h) =>
        thickness > h + Eps ? Plan.Wrap : new Plan(Fit.Full, 0, thickness);

    public override void Draw(RenderContext ctx, float x, float y, float w, float h) =>
        Fill(ctx, Color, x, y, w, thickness);
}

internal static class ColorParser
{
    /// <summary>Accepts #RGB, #RRGGBB and #AARRGGBB; anything else is black. Alpha 0 means "no fill".</summary>
    public static XColor Parse(string? color)
    {
        // Any string this stub cannot read becomes black, whereas QuestPDF rejects a malformed hex
        // color with an exception.
        var s = (color ?? "").Trim().TrimStart('#');
        if (s.Length == 3) s = string.Concat(s.Select(c => $"{c}{c}"));
        if (s.Length == 6) s = "FF" + s;
        if (s.Length != 8 || !uint.TryParse(s, System.Globalization.NumberStyles.HexNumber, null, out var v))
            return XColors.Black;
        return XColor.FromArgb((int)(v >> 24), (int)((v >> 16) & 0xFF), (int)((v >> 8) & 0xFF), (int)(v & 0xFF));
    }
}
