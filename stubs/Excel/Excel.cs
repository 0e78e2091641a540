// Stand-in for Microsoft Excel and its interop (Microsoft.Office.Interop.Excel): a plain in-memory
// workbook with sheets and cells, holding only the members the workbook add-in (003) calls. Events
// are raised by the caller (ExcelHost). There is no printer: PrintOut does nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSheetVisibility { xlSheetHidden = 0, xlSheetVisible = -1 }
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignGeneral = 1 }
    public enum XlLineStyle { xlContinuous = 1, xlLineStyleNone = -4142 }
    public enum XlBorderWeight { xlMedium = -4138, xlThin = 2 }
    public enum XlPattern { xlPatternNone = -4142, xlPatternSolid = 1 }

    public delegate void DocEvents_ChangeEventHandler(Range Target);
    public delegate void DocEvents_FollowHyperlinkEventHandler(Hyperlink Target);

    /// <summary>Named by the add-in's usings only.</summary>
    public class Shapes { }

    public class Application
    {
        public int Hwnd { get; set; }
        public bool ScreenUpdating { get; set; }
    }

    public class Workbook
    {
        public Workbook(Application application)
        {
            Application = application;
            Worksheets = new Sheets();
            Styles = new Styles();
            Names = new Names();
        }

        public Application Application { get; private set; }
        public Sheets Worksheets { get; private set; }
        public Sheets Sheets { get { return Worksheets; } }
        public Styles Styles { get; private set; }
        public Names Names { get; private set; }
        public Worksheet ActiveSheet { get; internal set; }
    }

    /// <summary>The sheets of a workbook; an index is 1-based or a sheet name.</summary>
    public class Sheets : List<Worksheet>
    {
        public Worksheet this[object index]
        {
            get
            {
                var name = index as string;
                if (name == null) return base[Convert.ToInt32(index) - 1];
                var sheet = this.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
                if (sheet == null) throw new ArgumentException("No sheet named " + name);
                return sheet;
            }
        }
    }

    public class Style
    {
        public string Name { get; set; }
    }

    public class Styles : Dictionary<string, Style>
    {
        public Style this[object name] { get { return base[(string)name]; } }
        public Style Add(string name)
        {
            var style = new Style { Name = name };
            base[name] = style;
            return style;
        }
    }

    public class Name
    {
        public string NameLocal { get; set; }
        public Range RefersToRange { get; set; }
    }

    public class Names : Dictionary<string, Name>
    {
        public Name Add(object Name, object RefersTo, object Visible, object MacroType, object ShortcutKey, object Category,
            object NameLocal, object RefersToLocal, object CategoryLocal, object RefersToR1C1, object RefersToR1C1Local)
        {
            // A formula text such as "=Sheet1!A1" given as RefersTo is not parsed here. Only a
            // Range object gives RefersToRange, although Excel accepts the formula.
            var name = new Name { NameLocal = (Name as string) ?? (string)NameLocal, RefersToRange = (RefersTo as Range) ?? (Range)RefersToLocal };
            this[name.NameLocal] = name;
            return name;
        }

        public Name Item(object Index, object IndexLocal, object RefersTo)
        {
            return this[(Index as string) ?? (string)IndexLocal];
        }
    }

    public class PageSetup
    {
        public object Zoom { get; set; }
        public object FitToPagesWide { get; set; }
        public object FitToPagesTall { get; set; }
    }

    public class Hyperlink
    {
        public Range Range { get; internal set; }
        public string Address { get; internal set; }
        public string ScreenTip { get; internal set; }
        public string TextToDisplay { get; internal set; }
    }

    public class Hyperlinks
    {
        public Hyperlink Add(object Anchor, string Address, object SubAddress, object ScreenTip, object TextToDisplay)
        {
            var range = (Range)Anchor;
            var link = new Hyperlink { Range = range, Address = Address, ScreenTip = ScreenTip as string, TextToDisplay = (TextToDisplay as string) ?? Address };
            range.Value2 = link.TextToDisplay;
            range.Each(c => c.Hyperlink = link);
            return link;
        }
    }

    /// <summary>What one cell holds.</summary>
    public class Cell
    {
        public object Value;
        public Style Style;
        public int? Color;
        /// <summary>
        /// Cells here start with a solid pattern, while an Excel cell with no fill reports
        /// xlPatternNone. Setting Interior.Color below leaves Pattern as it is.
        /// </summary>
        public XlPattern Pattern = XlPattern.xlPatternSolid;
        public XlLineStyle LineStyle = XlLineStyle.xlLineStyleNone;
        public XlBorderWeight Weight = XlBorderWeight.xlThin;
        public XlHAlign HorizontalAlignment = XlHAlign.xlHAlignGeneral;
        public bool Locked = true;
        public Hyperlink Hyperlink;

        public Cell Clone() { return (Cell)MemberwiseClone(); }
    }

    public class Worksheet
    {
        public const int MaxRows = 1048576, MaxColumns = 16384;
        internal readonly Dictionary<long, Cell> cells = new Dictionary<long, Cell>();
        internal readonly Dictionary<int, double> columnWidths = new Dictionary<int, double>();

        public Worksheet()
        {
            Visible = XlSheetVisibility.xlSheetVisible;
            Names = new Names();
            Hyperlinks = new Hyperlinks();
            PageSetup = new PageSetup();
        }

        public event DocEvents_ChangeEventHandler Change;
        public event DocEvents_FollowHyperlinkEventHandler FollowHyperlink;

        public Workbook Parent { get; internal set; }
        public string Name { get; set; }
        public XlSheetVisibility Visible { get; set; }
        public bool ProtectContents { get; private set; }
        public Names Names { get; private set; }
        public Hyperlinks Hyperlinks { get; private set; }
        public PageSetup PageSetup { get; private set; }
        /// <summary>Counts the writes to cells, so a viewer sees when to redraw.</summary>
        public int Version { get; internal set; }
        public int Index { get { return Parent.Worksheets.IndexOf(this) + 1; } }
        public Range Cells { get { return new Range(this, 1, 1, MaxRows, MaxColumns); } }
        public RangeIndexer Range { get { return new RangeIndexer(this); } }

        public Cell GetCell(int row, int column, bool create)
        {
            Cell cell;
            long key = (long)row * MaxColumns + column;
            if (!cells.TryGetValue(key, out cell) && create) cells[key] = cell = new Cell();
            return cell;
        }

        public IEnumerable<KeyValuePair<Tuple<int, int>, Cell>> UsedCells()
        {
            return cells.Select(c => new KeyValuePair<Tuple<int, int>, Cell>(Tuple.Create((int)(c.Key / MaxColumns), (int)(c.Key % MaxColumns)), c.Value));
        }

        public double ColumnWidth(int column)
        {
            double width;
            return columnWidths.TryGetValue(column, out width) ? width : 8.43;
        }

        /// <summary>Inserts a copy of this sheet, cells included, before Before (or after After).</summary>
        public void Copy(object Before, object After = null)
        {
            // The copy is always named " (2)", even when that name is taken, and it does not
            // become the active sheet; Excel numbers on and activates the copy. With neither
            // Before nor After, the copy goes first here instead of into a new workbook.
            var copy = new Worksheet { Name = Name + " (2)", Parent = Parent };
            foreach (var c in cells) copy.cells[c.Key] = c.Value.Clone();
            foreach (var w in columnWidths) copy.columnWidths[w.Key] = w.Value;
            var anchor = (Worksheet)(Before ?? After);
            Parent.Worksheets.Insert(Parent.Worksheets.IndexOf(anchor) + (Before != null ? 0 : 1), copy);
        }

        public void Delete()
        {
            // The last sheet is removed too, where Excel refuses to delete it.
            Parent.Worksheets.Remove(this);
            if (Parent.ActiveSheet == this) Parent.ActiveSheet = Parent.Worksheets.FirstOrDefault();
        }

        public void Select(object Replace)
        {
            Parent.ActiveSheet = this;
        }

        public void Protect(object Password, object DrawingObjects, object Contents, params object[] options)
        {
            // A missing Contents argument leaves the contents unprotected here, while Excel
            // protects them by default. The password is ignored, and no cell write checks
            // ProtectContents.
            ProtectContents = Contents is bool && (bool)Contents;
        }

        public void Unprotect(object Password)
        {
            ProtectContents = false;
        }

        public void PrintOut(object From, object To, object Copies, object Preview, object ActivePrinter, object PrintToFile, object Collate, object PrToFileName)
        {
        }

        /// <summary>Raised by the host after the user changed a cell.</summary>
        public void OnChange(Range target)
        {
            if (Change != null) Change(target);
        }

        /// <summary>Raised by the host after the user clicked a hyperlink.</summary>
        public void OnFollowHyperlink(Hyperlink target)
        {
            if (FollowHyperlink != null) FollowHyperlink(target);
        }
    }

    /// <summary>Worksheet.Range["A1", "B2"] or Range[cell1, cell2]: the block between two corners.</summary>
    public class RangeIndexer
    {
        private readonly Worksheet sheet;
        public RangeIndexer(Worksheet sheet) { this.sheet = sheet; }

        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                var first = Corner(Cell1);
                var last = Cell2 == null ? first : Corner(Cell2);
                return new Range(sheet, first.Row, first.Column, last.Row - first.Row + 1, last.Column - first.Column + 1);
            }
        }

        private Range Corner(object cell)
        {
            var range = cell as Range;
            if (range != null) return range;
            // Only plain addresses such as "B7" are read. "$B$7" or "A1:B2" fail here, though
            // Excel takes them.
            var address = ((string)cell).ToUpperInvariant();
            int column = 0, i = 0;
            for (; i < address.Length && char.IsLetter(address[i]); i++) column = column * 26 + address[i] - 'A' + 1;
            return new Range(sheet, int.Parse(address.Substring(i), CultureInfo.InvariantCulture), column, 1, 1);
        }
    }

    /// <summary>A block of cells; its indexer counts from its top-left cell, [1, 1] being that cell.</summary>
    public class Range
    {
        private readonly int rowCount, columnCount;

        public Range(Worksheet sheet, int row, int column, int rows, int columns)
        {
            Worksheet = sheet;
            Row = row;
            Column = column;
            rowCount = rows;
            columnCount = columns;
        }

        public Worksheet Worksheet { get; private set; }
        public int Row { get; private set; }
        public int Column { get; private set; }
        public long Count { get { return (long)rowCount * columnCount; } }
        public Range Cells { get { return this; } }
        /// <summary>
        /// This covers only the first column of the block, whereas Excel's Rows spans all its
        /// columns.
        /// </summary>
        public Range Rows { get { return new Range(Worksheet, Row, Column, rowCount, 1); } }
        public Range EntireColumn { get { return new Range(Worksheet, 1, Column, Worksheet.MaxRows, columnCount); } }
        public Interior Interior { get { return new Interior(this); } }
        public Borders Borders { get { return new Borders(this); } }

        public Range this[object row, object column]
        {
            // A column given as a letter such as "B" fails in Convert.ToInt32, where Excel accepts
            // it.
            get { return new Range(Worksheet, Row + Convert.ToInt32(row) - 1, Column + Convert.ToInt32(column) - 1, 1, 1); }
        }

        public object Value2
        {
            // The getter reads only the top-left cell, where Excel gives a 2-D array for a larger
            // block. An array set here is stored whole in every cell.
            get { var cell = Worksheet.GetCell(Row, Column, false); return cell == null ? null : cell.Value; }
            set { Each(c => c.Value = value); }
        }

        public Style Style
        {
            get { return Worksheet.GetCell(Row, Column, true).Style; }
            set { Each(c => c.Style = value); }
        }

        public XlHAlign HorizontalAlignment
        {
            get { return Worksheet.GetCell(Row, Column, true).HorizontalAlignment; }
            set { Each(c => c.HorizontalAlignment = value); }
        }

        public bool Locked
        {
            get { return Worksheet.GetCell(Row, Column, true).Locked; }
            set { Each(c => c.Locked = value); }
        }

        public double ColumnWidth
        {
            get { return Worksheet.ColumnWidth(Column); }
            set { for (int c = Column; c < Column + columnCount; c++) Worksheet.columnWidths[c] = value; }
        }

        /// <summary>Runs the action on every cell of the block; a large block only on the cells in use.</summary>
        public void Each(Action<Cell> action)
        {
            Worksheet.Version++;
            // Above 10000 cells, empty cells get no format. A cell written later inside such a
            // block therefore shows the defaults, unlike in Excel.
            if (Count <= 10000)
            {
                for (int r = Row; r < Row + rowCount; r++)
                    for (int c = Column; c < Column + columnCount; c++) action(Worksheet.GetCell(r, c, true));
                return;
            }
            foreach (var used in Worksheet.UsedCells().ToList())
                if (Contains(used.Key.Item1, used.Key.Item2)) action(used.Value);
        }

        public bool Contains(int row, int column)
        {
            return row >= Row && row < Row + rowCount && column >= Column && column < Column + columnCount;
        }

        /// <summary>Keeps the top-left value of the block, as Excel does when it merges.</summary>
        public void Merge(object Across)
        {
            // Across is ignored and no merged area is recorded, so each cell stays separately
            // writable.
            var value = Value2;
            Each(c => c.Value = null);
            Worksheet.GetCell(Row, Column, true).Value = value;
        }

        public void Clear()
        {
            Worksheet.Version++;
            foreach (var used in Worksheet.UsedCells().ToList())
                if (Contains(used.Key.Item1, used.Key.Item2)) Worksheet.cells.Remove((long)used.Key.Item1 * Worksheet.MaxColumns + used.Key.Item2);
        }

        /// <summary>Sets each column of the block as wide as its longest text.</summary>
        public void AutoFit()
        {
            // The width is the character count plus 2, never below 8.43, and it is taken from
            // every row of the column, not only the block's rows. Excel measures the font and may
            // also narrow a column.
            for (int c = Column; c < Column + columnCount; c++)
            {
                int column = c;
                var texts = Worksheet.UsedCells().Where(u => u.Key.Item2 == column && u.Value.Value != null).Select(u => u.Value.Value.ToString().Length);
                if (texts.Any()) Worksheet.columnWidths[c] = Math.Max(8.43, texts.Max() + 2);
            }
        }
    }

    public class Interior
    {
        private readonly Range range;
        public Interior(Range range) { this.range = range; }

        public int Color
        {
            get { return range.Worksheet.GetCell(range.Row, range.Column, true).Color ?? 0xFFFFFF; }
            set { range.Each(c => c.Color = value); }
        }

        public XlPattern Pattern
        {
            get { return range.Worksheet.GetCell(range.Row, range.Column, true).Pattern; }
            set { range.Each(c => c.Pattern = value); }
        }
    }

    public class Borders
    {
        private readonly Range range;
        public Borders(Range range) { this.range = range; }

        public XlLineStyle LineStyle
        {
            get { return range.Worksheet.GetCell(range.Row, range.Column, true).LineStyle; }
            set { range.Each(c => c.LineStyle = value); }
        }

        public XlBorderWeight Weight
        {
            get { return range.Worksheet.GetCell(range.Row, range.Column, true).Weight; }
            set { range.Each(c => c.Weight = value); }
        }
    }
}
