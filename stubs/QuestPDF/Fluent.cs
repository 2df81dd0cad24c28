// Part of a stand-in for the QuestPDF library (not the real library).
// The fluent surface the program calls: Document, page/column/row/table/text/image descriptors
// and the IContainer extension methods. Each call adds an element to the layout tree (Layout.cs).

using PdfSharp.Drawing;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using QuestPDF.Rendering;

namespace QuestPDF.Fluent;

public sealed class Document : IDocument
{
    internal readonly List<PageDescriptor> Pages = new();

    private Document() { }

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var document = new Document();
        handler(new DocumentContainer(document));
        return document;
    }

    private sealed class DocumentContainer(Document document) : IDocumentContainer
    {
        public Document Document { get; } = document;
    }

    internal static Document Of(IDocumentContainer container) =>
        (container as DocumentContainer)?.Document ?? throw new ArgumentException("Unknown document container.");
}

public static class DocumentExtensions
{
    public static IDocumentContainer Page(this IDocumentContainer container, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        Document.Of(container).Pages.Add(page);
        return container;
    }

    /// <summary>Lays the document out and writes it as a PDF file (overwriting it).</summary>
    public static void GeneratePdf(this IDocument document, string filePath)
    {
        using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
        Renderer.Generate((Document)document, stream);
    }
}

public sealed class PageDescriptor
{
    internal PageSize PageSize = PageSizes.A4;
    internal float PageMargin;
    internal string? Color;
    internal TextStyle DefaultStyle = new();
    internal readonly Slot HeaderSlot = new(), ContentSlot = new(), FooterSlot = new();

    internal PageDescriptor() { }

    public void Size(PageSize pageSize) => PageSize = pageSize;
    public void Margin(float value) => PageMargin = value;
    public void PageColor(string color) => Color = color;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => DefaultStyle = handler(new TextStyle());

    /// <summary>Repeated at the top of every page.</summary>
    public IContainer Header() => HeaderSlot;

    /// <summary>Flows over as many pages as it needs.</summary>
    public IContainer Content() => ContentSlot;

    /// <summary>Repeated at the bottom of every page.</summary>
    public IContainer Footer() => FooterSlot;
}

public sealed class ColumnDescriptor
{
    internal readonly ColumnElement Element = new();
    internal ColumnDescriptor() { }

    public IContainer Item()
    {
        var slot = new Slot();
        Element.Items.Add(slot);
        return slot;
    }
}

public sealed class RowDescriptor
{
    internal readonly RowElement Element = new();
    internal RowDescriptor() { }

    private IContainer Add(RowItemKind kind, float size)
    {
        var slot = new Slot();
        Element.Items.Add((kind, size, slot));
        return slot;
    }

    public IContainer RelativeItem(float size = 1) => Add(RowItemKind.Relative, size);
    public IContainer ConstantItem(float size) => Add(RowItemKind.Constant, size);
}

public sealed class TableColumnsDefinitionDescriptor
{
    internal readonly TableElement Table;
    internal TableColumnsDefinitionDescriptor(TableElement table) => Table = table;

    public void ConstantColumn(float width) => Table.Columns.Add((false, width));
    public void RelativeColumn(float width = 1) => Table.Columns.Add((true, width));
}

public sealed class TableCellDescriptor
{
    internal readonly TableElement Table;
    internal TableCellDescriptor(TableElement table) => Table = table;

    public ITableCellContainer Cell()
    {
        var cell = new TableCellSlot();
        Table.HeaderCells.Add(cell);
        return cell;
    }
}

public sealed class TableDescriptor
{
    internal readonly TableElement Element = new();
    internal TableDescriptor() { }

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) =>
        handler(new TableColumnsDefinitionDescriptor(Element));

    /// <summary>Header rows, repeated at the top of every page the table continues on.</summary>
    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(Element));

    /// <summary>The next cell; cells fill left to right and wrap to the next row.</summary>
    public ITableCellContainer Cell()
    {
        var cell = new TableCellSlot();
        Element.Cells.Add(cell);
        return cell;
    }
}

public class TextSpanDescriptor
{
    internal readonly TextSpanData Span;
    internal TextSpanDescriptor(TextSpanData span) => Span = span;
}

public sealed class TextPageNumberDescriptor : TextSpanDescriptor
{
    internal TextPageNumberDescriptor(TextSpanData span) : base(span) { }
}

/// <summary>A text made of one span (from <c>Text(string)</c>); styling calls apply to that span.</summary>
public sealed class TextBlockDescriptor : TextSpanDescriptor
{
    internal readonly TextElement Element;
    internal TextBlockDescriptor(TextElement element, TextSpanData span) : base(span) => Element = element;

    /// <summary>At most <paramref name="maxLines"/> lines; cut text ends with the ellipsis. 0 shows no line.</summary>
    public TextBlockDescriptor ClampLines(int maxLines, string ellipsis = "…")
    {
        if (maxLines < 0) throw new ArgumentOutOfRangeException(nameof(maxLines));
        Element.MaxLines = maxLines;
        Element.Ellipsis = ellipsis ?? "";
        return this;
    }
}

/// <summary>Builds a text from several spans (from <c>Text(Action&lt;TextDescriptor&gt;)</c>).</summary>
public sealed class TextDescriptor
{
    internal readonly TextElement Element = new();
    internal TextDescriptor() { }

    private TextSpanData Add(string? text, SpanKind kind)
    {
        var span = new TextSpanData { Text = text, Kind = kind };
        Element.Spans.Add(span);
        return span;
    }

    public TextSpanDescriptor Span(string? text) => new(Add(text, SpanKind.Text));
    public TextPageNumberDescriptor CurrentPageNumber() => new(Add(null, SpanKind.PageNumber));
    public TextPageNumberDescriptor TotalPages() => new(Add(null, SpanKind.TotalPages));
}

public sealed class ImageDescriptor
{
    internal readonly ImageElement Element;
    internal ImageDescriptor(ImageElement element) => Element = element;

    /// <summary>Scale to fit inside the box, keeping the aspect ratio.</summary>
    public ImageDescriptor FitArea()
    {
        Element.FitArea = true;
        return this;
    }
}

public static class TextStyleExtensions
{
    public static TextStyle FontFamily(this TextStyle style, params string[] families)
    {
        var copy = style.Copy();
        copy.Families = families is { Length: > 0 } ? families : null;
        return copy;
    }

    public static TextStyle FontSize(this TextStyle style, float size)
    {
        var copy = style.Copy();
        copy.Size = size;
        return copy;
    }

    public static TextStyle FontColor(this TextStyle style, string color)
    {
        var copy = style.Copy();
        copy.Color = color;
        return copy;
    }
}

public static class TextSpanDescriptorExtensions
{
    public static T FontSize<T>(this T descriptor, float size) where T : TextSpanDescriptor
    {
        descriptor.Span.Style.Size = size;
        return descriptor;
    }

    public static T FontColor<T>(this T descriptor, string color) where T : TextSpanDescriptor
    {
        descriptor.Span.Style.Color = color;
        return descriptor;
    }

    public static T Bold<T>(this T descriptor) where T : TextSpanDescriptor
    {
        descriptor.Span.Style.Bold = true;
        return descriptor;
    }

    /// <summary>Drawn with the bold face (the common fonts have no separate semibold file).</summary>
    public static T SemiBold<T>(this T descriptor) where T : TextSpanDescriptor
    {
        descriptor.Span.Style.Bold = true;
        return descriptor;
    }

    public static T Italic<T>(this T descriptor, bool value = true) where T : TextSpanDescriptor
    {
        descriptor.Span.Style.Italic = value;
        return descriptor;
    }

    /// <summary>Line height as a multiple of the font size; null restores the font's own spacing.</summary>
    public static T LineHeight<T>(this T descriptor, float? factor) where T : TextSpanDescriptor
    {
        descriptor.Span.Style.LineHeight = factor;
        return descriptor;
    }
}

public static class LineExtensions
{
    public static ILine LineColor(this ILine line, string color)
    {
        ((LineElement)line).Color = color;
        return line;
    }
}

public static class ContainerExtensions
{
    private static IContainer Add(IContainer container, Decorator element) => Slot.Of(container).Set(element).Inner;

    // ---------------------------------------------------------------- spacing and decoration

    private static IContainer Pad(IContainer c, float left, float top, float right, float bottom) =>
        Add(c, new PaddingElement(left, top, right, bottom));

    public static IContainer Padding(this IContainer container, float value) => Pad(container, value, value, value, value);
    public static IContainer PaddingTop(this IContainer container, float value) => Pad(container, 0, value, 0, 0);
    public static IContainer PaddingBottom(this IContainer container, float value) => Pad(container, 0, 0, 0, value);
    public static IContainer PaddingLeft(this IContainer container, float value) => Pad(container, value, 0, 0, 0);
    public static IContainer PaddingVertical(this IContainer container, float value) => Pad(container, 0, value, 0, value);
    public static IContainer PaddingHorizontal(this IContainer container, float value) => Pad(container, value, 0, value, 0);

    /// <summary>The border element this container sits in, or a new one.</summary>
    private static IContainer Border(IContainer container, Action<BorderElement> change)
    {
        var slot = Slot.Of(container);
        if (slot.Owner is BorderElement existing)
        {
            change(existing);
            return container;
        }
        var border = new BorderElement();
        change(border);
        return Add(container, border);
    }

    public static IContainer Border(this IContainer container, float value) =>
        Border(container, b => b.Left = b.Top = b.Right = b.Bottom = value);
    public static IContainer BorderTop(this IContainer container, float value) => Border(container, b => b.Top = value);
    public static IContainer BorderBottom(this IContainer container, float value) => Border(container, b => b.Bottom = value);
    public static IContainer BorderColor(this IContainer container, string color) => Border(container, b => b.Color = color);

    public static IContainer Background(this IContainer container, string color) => Add(container, new BackgroundElement(color));

    // ---------------------------------------------------------------- alignment and size

    public static IContainer AlignLeft(this IContainer container) => Add(container, new AlignmentElement { Horizontal = HAlign.Left });
    public static IContainer AlignCenter(this IContainer container) => Add(container, new AlignmentElement { Horizontal = HAlign.Center });
    public static IContainer AlignRight(this IContainer container) => Add(container, new AlignmentElement { Horizontal = HAlign.Right });
    public static IContainer AlignMiddle(this IContainer container) => Add(container, new AlignmentElement { Vertical = VAlign.Middle });

    public static IContainer Height(this IContainer container, float value) =>
        Add(container, new ConstrainedElement { MinHeight = value, MaxHeight = value });
    public static IContainer MinHeight(this IContainer container, float value) =>
        Add(container, new ConstrainedElement { MinHeight = value });

    /// <summary>The content appears on the first page only; later pages leave it out.</summary>
    public static IContainer ShowOnce(this IContainer container) => Add(container, new ShowOnceElement());

    // ---------------------------------------------------------------- composition

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);
    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var descriptor = new ColumnDescriptor();
        handler(descriptor);
        Slot.Of(container).Set(descriptor.Element);
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var descriptor = new RowDescriptor();
        handler(descriptor);
        Slot.Of(container).Set(descriptor.Element);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var descriptor = new TableDescriptor();
        handler(descriptor);
        Slot.Of(container).Set(descriptor.Element);
    }

    public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint columns)
    {
        ((TableCellSlot)cell).Span = (int)Math.Max(1, columns);
        return cell;
    }

    // ---------------------------------------------------------------- content

    public static TextBlockDescriptor Text(this IContainer container, string? text)
    {
        var element = new TextElement();
        var span = new TextSpanData { Text = text };
        element.Spans.Add(span);
        Slot.Of(container).Set(element);
        return new TextBlockDescriptor(element, span);
    }

    public static void Text(this IContainer container, Action<TextDescriptor> content)
    {
        var descriptor = new TextDescriptor();
        content(descriptor);
        Slot.Of(container).Set(descriptor.Element);
    }

    /// <summary>Loads the image at once, so a missing or broken file throws here.</summary>
    public static ImageDescriptor Image(this IContainer container, string filePath) =>
        Image(container, File.ReadAllBytes(filePath));

    private static ImageDescriptor Image(this IContainer container, byte[] imageData)
    {
        var image = LoadImage(imageData);
        var element = Slot.Of(container).Set(new ImageElement(image));
        return new ImageDescriptor(element);
    }

    public static void Image(this IContainer container, string filePath, ImageScaling scaling)
    {
        var descriptor = Image(container, filePath);
        // Only FitArea changes anything in this stub; every other ImageScaling value is ignored,
        // unlike the real QuestPDF, which also acts on its other values (fit width, fit height,
        // resize).
        if (scaling == ImageScaling.FitArea) descriptor.FitArea();
    }

    private static XImage LoadImage(byte[] data)
    {
        XImage image;
        try
        {
            image = XImage.FromStream(new MemoryStream(data, writable: false));
            if (image.PixelWidth <= 0 || image.PixelHeight <= 0) throw new InvalidDataException("Image has no pixels.");
        }
        catch (Exception ex) when (ex is not InvalidDataException)
        {
            throw new InvalidDataException("The image could not be decoded: " + ex.Message, ex);
        }
        return image;
    }

    public static ILine LineHorizontal(this IContainer container, float thickness) =>
        Slot.Of(container).Set(new LineElement(thickness));
}
