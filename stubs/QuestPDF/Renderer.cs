// Part of a stand-in for the QuestPDF library (not the real library).
// Pagination and output: each page set (one Page(...) call) is laid out page after page - header and
// footer on every page, content continuing where the previous page stopped - and written with
// PDFsharp. A first pass counts the pages so "Page X of Y" can be filled in on the second.

using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Fluent;

namespace QuestPDF.Rendering;

internal static class Renderer
{
    private const int MaxPages = 20000;
    private const float Unbounded = 1_000_000f;

    public static void Generate(Document document, Stream output)
    {
        FontStore.EnsureResolver();
        var measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
        var ctx = new RenderContext { Measure = measure };

        // Pass 1 counts pages; pass 2 draws. A count that changes (page numbers of another width can
        // re-wrap a footer) is settled by drawing again.
        int total = Layout(document, ctx, null, 0);
        for (int attempt = 0; ; attempt++)
        {
            using var pdf = new PdfDocument();
            pdf.Info.Creator = "QuestPDF stand-in (PDFsharp)";
            int drawn = Layout(document, ctx, pdf, total);
            if (drawn == total || attempt == 2)
            {
                if (pdf.PageCount == 0) pdf.AddPage();
                pdf.Save(output, closeStream: false);
                return;
            }
            total = drawn;
        }
    }

    /// <summary>Lays out every page set; draws into <paramref name="pdf"/> when given. Returns the page count.</summary>
    private static int Layout(Document document, RenderContext ctx, PdfDocument? pdf, int totalPages)
    {
        int pageNumber = 0;
        foreach (var page in document.Pages)
        {
            page.HeaderSlot.Reset(true);
            page.ContentSlot.Reset(true);
            page.FooterSlot.Reset(true);
            ctx.DefaultStyle = page.DefaultStyle;

            float width = page.PageSize.Width, height = page.PageSize.Height, margin = page.PageMargin;
            float innerW = Math.Max(0, width - 2 * margin), innerH = Math.Max(0, height - 2 * margin);

            while (true)
            {
                if (++pageNumber > MaxPages)
                    throw new InvalidOperationException("The document layout does not end (more than " + MaxPages + " pages).");
                ctx.PageNumber = pageNumber;
                ctx.TotalPages = totalPages > 0 ? totalPages : pageNumber;

                page.HeaderSlot.Reset(false);
                page.FooterSlot.Reset(false);
                float headerH = SlotHeight(ctx, page.HeaderSlot, innerW, innerH);
                float footerH = SlotHeight(ctx, page.FooterSlot, innerW, innerH - headerH);
                float contentH = Math.Max(0, innerH - headerH - footerH);
                var content = page.ContentSlot.Measure(ctx, innerW, contentH);
                if (content.Kind == Fit.Wrap)
                {
                    // Something is taller than a whole page: squeeze it in and cut it off (the real
                    // library throws here) so the rest of the content still follows.
                    ctx.Force = true;
                    content = page.ContentSlot.Measure(ctx, innerW, contentH);
                }

                XGraphics? gfx = null;
                if (pdf != null)
                {
                    var pdfPage = pdf.AddPage();
                    pdfPage.Width = XUnit.FromPoint(width);
                    pdfPage.Height = XUnit.FromPoint(height);
                    gfx = XGraphics.FromPdfPage(pdfPage);
                    if (page.Color != null)
                    {
                        var color = ColorParser.Parse(page.Color);
                        if (color.A > 0) gfx.DrawRectangle(new XSolidBrush(color), 0, 0, width, height);
                    }
                }
                ctx.Gfx = gfx;
                try
                {
                    DrawBand(ctx, page.HeaderSlot, margin, margin, innerW, headerH);
                    DrawBand(ctx, page.FooterSlot, margin, height - margin - footerH, innerW, footerH);
                    if (content.Kind == Fit.Wrap)
                    {
                        // Not even forcing helps (should not happen): draw the rest cut off and stop.
                        DrawClipped(ctx, page.ContentSlot, margin, margin + headerH, innerW, contentH,
                            page.ContentSlot.Measure(ctx, innerW, Unbounded).Height);
                        break;
                    }
                    if (ctx.Force) DrawClipped(ctx, page.ContentSlot, margin, margin + headerH, innerW, contentH, contentH);
                    else page.ContentSlot.Draw(ctx, margin, margin + headerH, innerW, contentH);
                }
                finally
                {
                    ctx.Force = false;
                    ctx.Gfx = null;
                    gfx?.Dispose();
                }
                if (content.Kind == Fit.Full) break;
            }
        }
        return pageNumber;
    }

    /// <summary>Natural height of a header/footer, at most the space given.</summary>
    private static float SlotHeight(RenderContext ctx, Slot slot, float w, float h)
    {
        var plan = slot.Measure(ctx, w, Math.Max(0, h));
        if (plan.Kind == Fit.Full) return plan.Height;
        return Math.Min(Math.Max(0, h), slot.Measure(ctx, w, Unbounded).Height);
    }

    /// <summary>Header/footer: drawn normally, or at natural size cut off at the band when too tall.</summary>
    private static void DrawBand(RenderContext ctx, Slot slot, float x, float y, float w, float h)
    {
        if (slot.Measure(ctx, w, h).Kind == Fit.Full) slot.Draw(ctx, x, y, w, h);
        else DrawClipped(ctx, slot, x, y, w, h, slot.Measure(ctx, w, Unbounded).Height);
    }

    /// <summary>Lays the slot out in <paramref name="layoutHeight"/> but shows only the w x h area.</summary>
    private static void DrawClipped(RenderContext ctx, Slot slot, float x, float y, float w, float h, float layoutHeight)
    {
        var state = ctx.Gfx?.Save();
        ctx.Gfx?.IntersectClip(new XRect(x, y, w, h));
        slot.Draw(ctx, x, y, w, layoutHeight);
        if (state != null) ctx.Gfx!.Restore(state);
    }
}
