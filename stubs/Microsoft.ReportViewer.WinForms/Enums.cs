// Stand-in for the report renderer (Microsoft ReportViewer for WinForms): the option enums the
// program sets. Each holds the values the program uses plus the control's starting value.
namespace Microsoft.Reporting.WinForms
{
    /// <summary>Where the report is processed: from a local definition, or on a report server.</summary>
    public enum ProcessingMode
    {
        Local,
        Remote
    }

    /// <summary>How the report is shown on screen.</summary>
    public enum DisplayMode
    {
        Normal,
        PrintLayout
    }

    /// <summary>How the report is scaled.</summary>
    public enum ZoomMode
    {
        Percent,
        PageWidth
    }
}
