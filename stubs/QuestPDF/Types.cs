// Part of a stand-in for the QuestPDF library (not the real library).
// Public types outside QuestPDF.Fluent: the licence setting, the container/document interfaces,
// TextStyle, page sizes and the Material colour constants the program uses.

namespace QuestPDF
{
    using QuestPDF.Infrastructure;

    public static class Settings
    {
        /// <summary>Kept for compatibility; this stand-in does not check it.</summary>
        public static LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community }

    public enum ImageScaling { FitArea }

    /// <summary>A place in the layout that takes exactly one child.</summary>
    public interface IContainer { }

    /// <summary>A table cell; <c>ColumnSpan</c> applies to it.</summary>
    public interface ITableCellContainer : IContainer { }

    /// <summary>A horizontal line; <c>LineColor</c> applies to it.</summary>
    public interface ILine { }

    public interface IDocumentContainer { }

    public interface IDocument { }

    /// <summary>Text style; built only through the Fluent extension methods.</summary>
    public sealed class TextStyle
    {
        internal string[]? Families { get; set; }
        internal float? Size { get; set; }
        internal string? Color { get; set; }
        internal bool? Bold { get; set; }
        internal bool? Italic { get; set; }
        internal float? LineHeight { get; set; }

        internal TextStyle() { }
        internal TextStyle Copy() => (TextStyle)MemberwiseClone();
    }
}

namespace QuestPDF.Helpers
{
    /// <summary>Page size in points (1/72 inch).</summary>
    public class PageSize
    {
        internal float Width { get; }
        internal float Height { get; }

        internal PageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }

    public static class PageSizes
    {
        public static PageSize A4 => new(595.4f, 842f);
    }

    public static class PageSizeExtensions
    {
        public static PageSize Portrait(this PageSize size) =>
            new(Math.Min(size.Width, size.Height), Math.Max(size.Width, size.Height));

        public static PageSize Landscape(this PageSize size) =>
            new(Math.Max(size.Width, size.Height), Math.Min(size.Width, size.Height));
    }

    /// <summary>Material palette colours as #AARRGGBB strings (only the ones the program uses).</summary>
    public static class Colors
    {
        public const string Black = "#FF000000";
        public const string White = "#FFFFFFFF";
        public const string Transparent = "#00000000";

        public static class Grey
        {
            public const string Lighten5 = "#FFFAFAFA";
            public const string Lighten3 = "#FFEEEEEE";
            public const string Lighten2 = "#FFE0E0E0";
            public const string Medium = "#FF9E9E9E";
            public const string Darken1 = "#FF757575";
            public const string Darken2 = "#FF616161";
            public const string Darken3 = "#FF424242";
            public const string Darken4 = "#FF212121";
        }

        public static class Blue
        {
            public const string Lighten2 = "#FF64B5F6";
            public const string Medium = "#FF2196F3";
            public const string Darken1 = "#FF1E88E5";
            public const string Darken2 = "#FF1976D2";
            public const string Darken3 = "#FF1565C0";
        }

        public static class Red
        {
            public const string Medium = "#FFF44336";
            public const string Darken2 = "#FFD32F2F";
        }

        public static class Orange
        {
            public const string Darken2 = "#FFF57C00";
        }

        public static class Green
        {
            public const string Darken2 = "#FF388E3C";
        }
    }
}
