// Stand-in for the report renderer (Microsoft ReportViewer for WinForms): the viewer control.
// It does not lay out RDLC reports. RefreshReport shows a white page holding one titled grid
// (DataGridView) per bound data source (a DataTable). With nothing bound the page is blank.
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public class ReportViewer : UserControl
    {
        private readonly Panel _page;

        public ReportViewer()
        {
            BackColor = SystemColors.ControlDark;
            _page = new Panel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                BackColor = Color.White,
                Padding = new Padding(16)
            };
            Controls.Add(_page);
            LocalReport = new LocalReport();
            ServerReport = new ServerReport();
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ProcessingMode ProcessingMode { get; set; } = ProcessingMode.Local;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ZoomMode ZoomMode { get; set; } = ZoomMode.Percent;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DisplayMode DisplayMode { get; private set; } = DisplayMode.Normal;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LocalReport LocalReport { get; private set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ServerReport ServerReport { get; private set; }

        /// <summary>Drops the report definition, data sources and server settings, and clears the page.</summary>
        public void Reset()
        {
            LocalReport = new LocalReport();
            ServerReport = new ServerReport();
            ProcessingMode = ProcessingMode.Local;
            ZoomMode = ZoomMode.Percent;
            DisplayMode = DisplayMode.Normal;
            ClearPage();
        }

        public void SetDisplayMode(DisplayMode mode)
        {
            DisplayMode = mode;
        }

        /// <summary>Shows the current report on the page.</summary>
        public void RefreshReport()
        {
            ClearPage();
            _page.SuspendLayout();
            // Controls docked to the top stack in reverse order of adding, so add the last first.
            foreach (var source in LocalReport.DataSources.Reverse())
            {
                _page.Controls.Add(MakeGrid(source.Value));
                _page.Controls.Add(new Label
                {
                    Text = source.Name,
                    Font = new Font(Font, FontStyle.Bold),
                    AutoSize = true,
                    Dock = DockStyle.Top,
                    Padding = new Padding(0, 8, 0, 4)
                });
            }
            _page.ResumeLayout();
        }

        private void ClearPage()
        {
            foreach (Control control in _page.Controls.Cast<Control>().ToList())
            {
                _page.Controls.Remove(control);
                control.Dispose();
            }
        }

        private DataGridView MakeGrid(object value)
        {
            var grid = new DataGridView
            {
                Dock = DockStyle.Top,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                BackgroundColor = Color.White,
                AutoSizeColumnsMode = ZoomMode == ZoomMode.PageWidth
                    ? DataGridViewAutoSizeColumnsMode.Fill
                    : DataGridViewAutoSizeColumnsMode.AllCells
            };

            int rowCount;
            switch (value)
            {
                case DataTable table:
                    grid.DataSource = table;
                    rowCount = table.Rows.Count;
                    break;
                default:
                    rowCount = 0;
                    break;
            }

            // Tall enough to show every row, so the page (not the grid) scrolls.
            grid.Height = grid.ColumnHeadersHeight + (rowCount + 1) * grid.RowTemplate.Height;
            return grid;
        }
    }
}
