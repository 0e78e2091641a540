// Stand-in for Excel as the host of the workbook add-in (ImportExport.dll): opens the workbook on
// the Excel stand-in in an AppDomain named after the template, as Excel does, runs the add-in's
// startup and shows the Overview's controls and the active sheet's cells in a window. An edit
// raises the sheet's Change event, a click on a hyperlink cell its FollowHyperlink event.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Tools.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    /// <summary>
    /// Loads the first type in the add-in assembly that derives from WorkbookBase. The window then
    /// polls every 300 ms, refills the sheet list from the visible sheets, and rebuilds the grid
    /// only when the active sheet or its Version has changed, never during a cell edit or a Change
    /// handler.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            var setup = new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = Path.Combine(bin, "ImportExport.dll.config") };
            AppDomain.CreateDomain("GenericTemplate.xltx", null, setup).DoCallBack(Run);
        }

        private static void Run()
        {
            var window = new HostWindow();
            var application = new Excel.Application { ScreenUpdating = true, Hwnd = (int)window.Handle };
            window.ShowWorkbook(Open(Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImportExport.dll")), application));
            System.Windows.Forms.Application.Run(window);
        }

        /// <summary>
        /// Creates the add-in's workbook host item with the template's cell styles and opens it,
        /// which runs the add-in's startup.
        /// </summary>
        public static WorkbookBase Open(Assembly addin, Excel.Application application)
        {
            Type type = addin.GetTypes().First(t => typeof(WorkbookBase).IsAssignableFrom(t));
            var workbook = (WorkbookBase)Activator.CreateInstance(type, new Factory(application), null);
            foreach (string style in new[] { "HeaderStyle", "SubHeaderStyle", "FieldStyle" }) workbook.Styles.Add(style);
            workbook.Open();
            return workbook;
        }
    }

    public class HostWindow : Form
    {
        private readonly Panel controls = new Panel { Dock = DockStyle.Left, Width = 330 };
        private readonly ComboBox sheetChoice = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
        private readonly Timer redraw = new Timer { Interval = 300 };
        private WorkbookBase workbook;
        private Excel.Worksheet shown;
        private int shownVersion;
        private bool changing;

        public HostWindow()
        {
            Text = "Excel - GenericTemplate.xltx";
            Size = new Size(1200, 750);
            var right = new Panel { Dock = DockStyle.Fill };
            right.Controls.Add(grid);
            right.Controls.Add(sheetChoice);
            Controls.Add(right);
            Controls.Add(controls);
            sheetChoice.DisplayMember = "Name";
            sheetChoice.SelectionChangeCommitted += (sender, e) => ((Excel.Worksheet)sheetChoice.SelectedItem).Select(true);
            grid.CellEndEdit += CellEdited;
            grid.CellClick += CellClicked;
            redraw.Tick += (sender, e) => Redraw();
            FormClosing += (sender, e) => workbook.Close();
        }

        public void ShowWorkbook(WorkbookBase opened)
        {
            workbook = opened;
            foreach (WorksheetBase sheet in workbook.Worksheets.OfType<WorksheetBase>())
                controls.Controls.AddRange(sheet.Controls.ToArray());
            redraw.Start();
            Redraw();
        }

        private void Redraw()
        {
            var visible = workbook.Worksheets.Where(s => s.Visible == Excel.XlSheetVisibility.xlSheetVisible).ToArray();
            if (!visible.SequenceEqual(sheetChoice.Items.Cast<Excel.Worksheet>()))
            {
                sheetChoice.Items.Clear();
                sheetChoice.Items.AddRange(visible);
            }
            sheetChoice.SelectedItem = workbook.ActiveSheet;
            Excel.Worksheet sheet = workbook.ActiveSheet;
            if (sheet == null || changing || grid.IsCurrentCellInEditMode || (sheet == shown && sheet.Version == shownVersion)) return;
            shown = sheet;
            shownVersion = sheet.Version;

            var used = sheet.UsedCells().Where(u => u.Value.Value != null || u.Value.Color != null).Select(u => u.Key).ToList();
            // At most 1000 rows are shown, while an Excel sheet has 1,048,576, so cells used
            // further down do not appear in this window.
            int rows = Math.Min(1000, Math.Max(30, used.Select(k => k.Item1).DefaultIfEmpty().Max() + 5));
            int columns = Math.Max(10, used.Select(k => k.Item2).DefaultIfEmpty().Max() + 2);
            grid.Rows.Clear();
            grid.ColumnCount = columns;
            for (int c = 0; c < columns; c++)
            {
                // After Z the headers start again at A, so column 27 is shown as A, unlike Excel,
                // which goes on with AA.
                grid.Columns[c].HeaderText = ((char)('A' + c % 26)).ToString();
                grid.Columns[c].Width = (int)(sheet.ColumnWidth(c + 1) * 7);
                grid.Columns[c].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            grid.RowCount = rows;
            for (int r = 0; r < rows; r++)
            {
                grid.Rows[r].HeaderCell.Value = (r + 1).ToString(CultureInfo.InvariantCulture);
                for (int c = 0; c < columns; c++)
                {
                    Excel.Cell cell = sheet.GetCell(r + 1, c + 1, false);
                    DataGridViewCell view = grid.Rows[r].Cells[c];
                    view.ReadOnly = sheet.ProtectContents && (cell == null || cell.Locked);
                    if (cell == null) continue;
                    view.Value = Convert.ToString(cell.Value, CultureInfo.CurrentCulture);
                    if (cell.Color != null && cell.Pattern != Excel.XlPattern.xlPatternNone) view.Style.BackColor = ColorTranslator.FromOle(cell.Color.Value);
                    if (cell.Hyperlink != null) view.Style.ForeColor = Color.Blue;
                    if (cell.Hyperlink != null) view.ToolTipText = cell.Hyperlink.ScreenTip;
                }
            }
        }

        /// <summary>Stores what the user typed as Excel does (a number, TRUE/FALSE or text) and raises Change.</summary>
        private void CellEdited(object sender, DataGridViewCellEventArgs e)
        {
            string text = Convert.ToString(grid[e.ColumnIndex, e.RowIndex].Value);
            double number;
            bool flag;
            object value = string.IsNullOrEmpty(text) ? null
                : double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number) ? number
                : bool.TryParse(text, out flag) ? (object)flag : text;
            Excel.Range target = shown.Cells[e.RowIndex + 1, e.ColumnIndex + 1];
            target.Value2 = value;
            // A Change that opens a dialog runs while the grid still ends its edit: no rebuild till then.
            changing = true;
            try { shown.OnChange(target); }
            finally { changing = false; }
        }

        private void CellClicked(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            Excel.Cell cell = shown.GetCell(e.RowIndex + 1, e.ColumnIndex + 1, false);
            if (cell != null && cell.Hyperlink != null) shown.OnFollowHyperlink(cell.Hyperlink);
        }
    }
}
