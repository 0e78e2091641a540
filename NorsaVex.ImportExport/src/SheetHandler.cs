/*
 * Builds and manages one Excel worksheet for an import or export client. CreateSheet reflects over
 * the client's public properties and lays them out as a label/value form anchored at C3, with
 * ClientCommand properties in their own column pair, and records each value cell's Identifier in
 * PropertyTable. CreateTags then places a tag table below the form, with Input, Output and Aux
 * column groups side by side, and records each aux column's first data cell in AuxTagTable. The
 * hyperlink handler uses both tables to map a clicked cell back to an Identifier and run its
 * callback. Callers wrap edits in OpenSheet and CloseSheet, and the change handler sets a dirty
 * flag that ClearDirty resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using NorsaVex.ImportExport.IOCore;
using System.Reflection;
using System.Drawing;

namespace NorsaVex.ImportExport
{
    public partial class SheetHandler
    {
        #region protected members
        /// <summary>
        /// The import pair and the export pair are alternatives: wherever the code must pick one,
        /// the import object wins if it is non-null, and IsImportSheet or IsExportSheet needs both
        /// the object and its service set.
        /// </summary>
        protected IImportService CurrentImportService;
        protected ImportClient CurrentImportObject;

        protected IExportService CurrentExportService;
        protected ExportClient CurrentExportObject;

        /// <summary>
        /// Set by CurrentSheet_Change on any cell edit and reset only by ClearDirty.
        /// </summary>
        protected bool SheetHasChanged = false;
        protected Worksheet CurrentSheet;

        /// <summary>
        /// One-based position in the workbook's Worksheets collection of the sheet that CreateSheet
        /// takes over and renames.
        /// </summary>
        protected int Index;
        /// <summary>
        /// PropertyIndex and CommandIndex are row offsets relative to the C3 anchor, so the
        /// starting value 2 puts the first entry on row 4. After CreateSheet, PropertyIndex is one
        /// past the last form row, and CreateTags uses it to place the tag table.
        /// </summary>
        protected int PropertyIndex;
        protected int CommandIndex;
        /// <summary>
        /// Column numbers relative to Tagstart, set by CreateTags. With 2 input, 3 output and 1 aux
        /// identifiers, OutIndex is 3, AuxIndex is 6 and FreeIndex is 6, the count of used tag
        /// columns.
        /// </summary>
        public int AuxIndex { get; private set; }
        public int FreeIndex { get; private set; }
        public int OutIndex { get; private set; }

        /// <summary>
        /// Top-left cell of the tag table: row 1 holds the group headers, row 2 the identifier
        /// names, and tag data starts on row 3.
        /// </summary>
        protected Range Tagstart;

        /// <summary>
        /// C3, the anchor for the form: column offset 1 is the label column C, 2 the value column
        /// D, and 5 and 6 are the command columns G and H.
        /// </summary>
        private Range where;
        private Range header;

        /// <summary>
        /// Maps each form value cell to the Identifier it edits; the hyperlink handler matches
        /// entries by row and column, not by looking up target.Range as a key.
        /// </summary>
        protected Dictionary<Range, Identifier> PropertyTable = new Dictionary<Range, Identifier>();
        /// <summary>
        /// Maps each aux Identifier to the row-3 cell of its column, the first data row of the tag
        /// table.
        /// </summary>
        protected Dictionary<Identifier, Range> AuxTagTable = new Dictionary<Identifier, Range>();

        /// <summary>
        /// Resolved through MainGuiHandler on every access rather than stored.
        /// </summary>
        private static EventLogHandler Logger { get { return MainGuiHandler.Instance.Logger; } }
        #endregion

        #region event handling
        /// <summary>
        /// Form cells are checked first and the first match ends the search, so a click on a form
        /// cell never reaches the tag-table search below it.
        /// </summary>
        protected virtual void CurrentSheet_FollowHyperlink(Microsoft.Office.Interop.Excel.Hyperlink target)
        {
            foreach (var cell in PropertyTable.Keys)
            {
                if (cell.Row == target.Range.Row && cell.Column == target.Range.Column)
                {
                    var id = PropertyTable[cell];

                    if (id.CallBack != null)
                    {
                        try
                        {
                            // A form cell has no tag, so the tag argument is null; the workbook
                            // window handle is passed along so the callback can use it as an owner
                            // window.
                            id.CallBack(null, CurrentImportObject, null, id, Globals.ThisWorkbook.Application.Hwnd);
                        }

                        catch (Exception ex)
                        {
                            Logger.ReportError("ClientCommand Callback failed", ex);
                        }
                    }

                    // Returns even when there is no callback, so the aux-tag loop is skipped for
                    // any form cell.
                    return;
                }
            }

            // if not, check aux tags for hyperlink clicked
            int offset = 2;

            foreach (var tag in this.CurrentImportObject.Tags)
            {
                foreach (var auxId in AuxTagTable.Keys)
                {
                    var range = AuxTagTable[auxId][offset - 1, 1] as Range;

                    if (range != null && range.Row == target.Range.Row && range.Column == target.Range.Column)
                    {
                        if (auxId.CallBack != null)
                        {
                            try
                            {
                                auxId.CallBack(null, CurrentImportObject, tag, auxId, Globals.ThisWorkbook.Application.Hwnd);
                            }
                            catch (Exception ex)
                            {
                                Logger.ReportError("ClientCommand Callback failed", ex);
                            }
                        }

                        return;
                    }
                }

                offset++;
            }
        }
        #endregion


        #region public methods
        /// <summary>
        /// Must come before editing an existing sheet; CloseSheet undoes each of these steps in
        /// reverse order.
        /// </summary>
        public void OpenSheet()
        {
            this.DisableChange();
            Globals.ThisWorkbook.ThisApplication.ScreenUpdating = false; // turn off screen updates to prevent flashing
            CurrentSheet.Unprotect(System.Reflection.Missing.Value);
        }


        public void SelctSheet()
        {
            CurrentSheet.Select(true);
        }

        public void CloseSheet()
        {
            // Row 1 from A through AN; AutoFit on EntireColumn sizes those 40 whole columns to
            // their contents.
            Range c = CurrentSheet.Range[CurrentSheet.Cells[1, 1], CurrentSheet.Cells[1, 40]];
            c.EntireColumn.AutoFit();
            // The third argument is Excel's Contents flag, which makes the Locked settings chosen
            // in CreateSheet take effect.
            CurrentSheet.Protect(Type.Missing, Type.Missing, true, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            Globals.ThisWorkbook.ThisApplication.ScreenUpdating = true;
            this.EnableChange();
        }

        #endregion

        #region protected methods

        protected void CreateSheet()
        {
            // The sheet stays hidden until the layout is complete and is shown at the end of this
            // method.
            CurrentSheet = Globals.ThisWorkbook.Worksheets[Index] as Worksheet;

            if (CurrentSheet != null)
            {
                CurrentSheet.Visible = XlSheetVisibility.xlSheetHidden;
                // The sheet takes the client's Name, which GetRangeFromLocalName later relies on
                // to qualify sheet-scoped names.
                CurrentSheet.Name = Name;
                where = CurrentSheet.Cells[3, 3] as Range;
                header = CurrentSheet.Range["c3", "d3"];
            }

            else
            {
                Logger.ReportError("Failed to create Sheet with index: " + Index, null);
                return;
            }

            Type type = this.Type;
            // The client object is passed to GetValue below, so header values are read from this
            // instance.
            var client = (CurrentImportObject != null) ? (IIoClient)CurrentImportObject : CurrentExportObject;
            var properties = type.GetProperties();

            PropertyIndex = 2;
            CommandIndex = 2;

            foreach (var p in properties)
            {
                // Array properties get no row and no Identifier.
                if (p.PropertyType.IsArray) continue;

                var id = client.CreateIdentifier(p);
                var custAtts = p.GetCustomAttributes(true);

                if (custAtts.Length > 0)
                {
                    // Hidden properties are skipped only here, inside the attributes branch; a
                    // property with no custom attributes takes the plain layout in the else
                    // branch.
                    if (Attr.HasHiddenAttribute(p))
                        continue;

                    if (Attr.HasHeaderAttribute(p))
                    {
                        // The header property's value becomes the sheet title in C3 and is also
                        // stored as the Identifier's IdValue. It gets no PropertyTable entry and
                        // does not advance PropertyIndex.
                        id.IdValue = p.GetValue(client, null) as string;

                        if (where != null)
                        {
                            where[1,1].Value2 = p.GetValue(client, null);
                            where[1,1].Style = Globals.ThisWorkbook.Styles["HeaderStyle"];
                            where[1,1].Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(153, 204, 255));
                            where[1,1].ColumnWidth = 50;
                            where[1,2].ColumnWidth = 50;
                        }

                        // Merges C3 and D3 so the title spans the label and value columns.
                        header.Merge(Missing.Value);
                        SetBorder(header, XlLineStyle.xlContinuous, XlBorderWeight.xlMedium);
                    }

                    else if (Attr.HasReadOnlyAttribute(p))
                    {
                        // Read-only rows differ from editable rows only by the grey fill and
                        // Locked = true, which blocks editing once the sheet is protected.
                        if (where != null)
                        {
                            where[PropertyIndex,1].Value2 = Attr.GetDispFromAttribute(p) != string.Empty ? Attr.GetDispFromAttribute(p) : p.Name;
                            where[PropertyIndex, 1].Style = Globals.ThisWorkbook.Styles["FieldStyle"];
                            where[PropertyIndex, 1].Interior.Color = ColorTranslator.ToOle(Color.FromArgb(204, 255, 204));
                            where[PropertyIndex, 2].Interior.Color = ColorTranslator.ToOle(Color.FromArgb(204, 204, 204));
                            where[PropertyIndex, 2].HorizontalAlignment = XlHAlign.xlHAlignCenter;
                            where[PropertyIndex, 2].Locked = true;

                            SetBorder(where[PropertyIndex,1] as Range, XlLineStyle.xlContinuous, XlBorderWeight.xlMedium);
                            SetBorder(where[PropertyIndex,2] as Range, XlLineStyle.xlContinuous, XlBorderWeight.xlMedium);
                            this.PropertyTable.Add(where[PropertyIndex ,2] as Range, id);

                            PropertyIndex++;
                        }
                    }

                    else
                    {
                        if (where != null)
                        {
                            // ClientCommand properties use CommandIndex, so commands fill G/H from
                            // row 4 independently of how many form rows C/D hold.
                            if (p.PropertyType == typeof(ClientCommand))
                            {
                                where[CommandIndex, 5].Value2 = Attr.GetDispFromAttribute(p) != string.Empty ? Attr.GetDispFromAttribute(p) : p.Name;
                                where[CommandIndex, 5].Style = Globals.ThisWorkbook.Styles["FieldStyle"];
                                where[CommandIndex, 5].Interior.Color = ColorTranslator.ToOle(Color.FromArgb(204, 255, 204));
                                where[CommandIndex, 6].Interior.Color = ColorTranslator.ToOle(Color.White);
                                where[CommandIndex, 6].HorizontalAlignment = XlHAlign.xlHAlignCenter;
                                where[CommandIndex, 6].Locked = false;

                                SetBorder(where[CommandIndex, 5] as Range,
                                    XlLineStyle.xlContinuous, XlBorderWeight.xlMedium);

                                SetBorder(where[CommandIndex, 6] as Range,
                                    XlLineStyle.xlContinuous, XlBorderWeight.xlMedium);

                                this.PropertyTable.Add(where[CommandIndex, 6] as Range, id);

                                CommandIndex++;
                            }
                            else
                            {
                                where[PropertyIndex, 1].Value2 = Attr.GetDispFromAttribute(p) != string.Empty ? Attr.GetDispFromAttribute(p) : p.Name;
                                where[PropertyIndex, 1].Style = Globals.ThisWorkbook.Styles["FieldStyle"];
                                where[PropertyIndex, 1].Interior.Color = ColorTranslator.ToOle(Color.FromArgb(204, 255, 204));
                                where[PropertyIndex, 2].Interior.Color = ColorTranslator.ToOle(Color.White);
                                where[PropertyIndex, 2].HorizontalAlignment = XlHAlign.xlHAlignCenter;
                                where[PropertyIndex, 2].Locked = false;

                                SetBorder(where[PropertyIndex, 1] as Range,
                                    XlLineStyle.xlContinuous, XlBorderWeight.xlMedium);

                                SetBorder(where[PropertyIndex, 2] as Range,
                                    XlLineStyle.xlContinuous, XlBorderWeight.xlMedium);

                                this.PropertyTable.Add(where[PropertyIndex, 2] as Range, id);

                                PropertyIndex++;
                            }
                        }
                    }
                }

                else
                {
                    // Properties without custom attributes are labelled by their plain name, since
                    // there is no display attribute to read.
                    if (where != null)
                    {
                        where[PropertyIndex, 1].Value2 = p.Name;
                        where[PropertyIndex, 1].Style = Globals.ThisWorkbook.Styles["FieldStyle"];
                        where[PropertyIndex, 1].Interior.Color = ColorTranslator.ToOle(Color.FromArgb(204, 255, 204));
                        where[PropertyIndex, 2].Interior.Color = ColorTranslator.ToOle(Color.White);
                        where[PropertyIndex, 2].HorizontalAlignment = XlHAlign.xlHAlignCenter;
                        where[PropertyIndex, 2].Locked = false;

                        SetBorder(where[PropertyIndex, 1] as Range,
                            XlLineStyle.xlContinuous, XlBorderWeight.xlMedium);

                        SetBorder(where[PropertyIndex, 2] as Range,
                            XlLineStyle.xlContinuous, XlBorderWeight.xlMedium);

                        this.PropertyTable.Add(where[PropertyIndex, 2] as Range, id);
                    }

                    PropertyIndex++;
                }
            }

            if (CurrentSheet != null)
                CurrentSheet.Protect(Type.Missing, Type.Missing, true, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            // Shown only after the layout is done.
            CurrentSheet.Visible = XlSheetVisibility.xlSheetVisible;
        }
        /// <summary>
        /// Changes only the title cell C3; the worksheet's own name set in CreateSheet stays as it
        /// was.
        /// </summary>
        public void UpdateHeader(string newName)
        {
            if (where != null)
            {
                where[1, 1].Value2 = newName;
            }
        }


        public void PrintSheet(int tagLength)
        {
            // Excel applies FitToPagesWide and FitToPagesTall only when Zoom is false.
            CurrentSheet.PageSetup.Zoom = false;
            CurrentSheet.PageSetup.FitToPagesWide = 1;
            // 50 tag rows a page: 1 to 50 tags take one page, 120 take three, and the same value is
            // the last page printed below.
            int pages = (tagLength + 49) / 50;
            CurrentSheet.PageSetup.FitToPagesTall = pages;
            // Prints pages 1 through pages, one copy, with preview enabled.
            this.CurrentSheet.PrintOut(1, pages, 1, true, Missing.Value, false, false, Missing.Value);
        }

        public virtual void ClearDirty()
        {
            this.SheetHasChanged = false;
        }

        #region tag helper

        /// <summary>
        /// Uses PropertyIndex as left by CreateSheet: the last form row is PropertyIndex + 1, so
        /// the table starts at row PropertyIndex + 6 in column C, leaving four empty rows between
        /// them.
        /// </summary>
        public Worksheet CreateTags()
        {
            CurrentSheet.Unprotect(System.Reflection.Missing.Value);
            this.Tagstart = CurrentSheet.Cells[PropertyIndex + 6, 3] as Range;

            if (this.Tagstart == null)
            {
                // Logs but continues; most later steps check Tagstart for null before writing.
                Logger.ReportError("Error creating tag area on sheet:" + CurrentSheet.Name, null);
            }
            var measurementTag = this.CurrentImportObject.GetMeasurementObject();
            InputTag inputTag = measurementTag.Input;
            OutputTag outputTag = measurementTag.Output;
            int inputLenth = 0;
            int outputLenth = 0;
            // sum is a one-based column counter shared by the input, output and aux loops, so the
            // three groups sit in adjacent columns in that order.
            int sum = 1;

            if (inputTag != null && inputTag.Identifiers.Length > 0)
            {
                inputLenth = inputTag.Identifiers.Length;
                SetHeader(Tagstart, inputLenth, "Input Tag");

                foreach (Identifier id in inputTag.Identifiers)
                    if (Tagstart != null)
                        SetSubHeader(Tagstart[2, sum++] as Range, id.IdName);
            }

            if (outputTag != null && outputTag.Identifiers.Length > 0)
            {
                outputLenth = outputTag.Identifiers.Length;
                if (Tagstart != null)
                {
                    // The output header starts one column after the last input column, at 1 +
                    // inputLenth.
                    SetHeader(Tagstart.Cells[1, 1 + inputLenth] as Range, outputLenth, "Output Tag");
                    foreach (Identifier id in outputTag.Identifiers)
                        SetSubHeader(Tagstart[2, sum++] as Range, id.IdName);
                }
            }

            // Aux columns come from the measurement object's public fields, not from its
            // properties.
            var fields = measurementTag.GetType().GetFields();
            int auxTagCount = 0;

            foreach (var field in fields)
            {
                if (Attr.HasHiddenAttribute(field)) continue;
                if (Attr.HasHeaderAttribute(field)) continue;
                if (field.FieldType.IsArray) continue;
                // Of the class-typed fields, only string, Identifier and types whose direct base
                // is Identifier are kept; value-typed fields pass this test.
                if (field.FieldType.IsClass && field.FieldType != typeof(string)
                     && field.FieldType != typeof(Identifier) && field.FieldType.BaseType != typeof(Identifier))

                    continue;

                if (field.FieldType == typeof(InputTag)) continue;
                if (field.FieldType == typeof(OutputTag)) continue;

                // A field typed exactly Identifier supplies its stored instance; any other kept
                // field, including an Identifier subclass, gets a new one from CreateIdentifier. A
                // null result gets no column and is not counted.
                Identifier id = (field.FieldType == typeof(Identifier)) ? field.GetValue(measurementTag) as Identifier
                    : measurementTag.CreateIdentifier(field);

                if (Tagstart != null && id != null)
                {
                    SetSubHeader(Tagstart[2, sum] as Range, Attr.GetDispFromAttribute(field) != string.Empty ? Attr.GetDispFromAttribute(field) : field.Name);
                    // The row-3 cell is stored so the hyperlink handler can find the data rows in
                    // this aux column.
                    AuxTagTable.Add(id, Tagstart[3, sum++] as Range);
                    auxTagCount++;
                }
            }

            this.OutIndex = 1 + inputLenth;
            this.AuxIndex = 1 + inputLenth + outputLenth;
            this.FreeIndex = inputLenth + outputLenth + auxTagCount;

            if (auxTagCount > 0)
                if (Tagstart != null)
                    SetHeader(Tagstart.Cells[1, 1 + inputLenth + outputLenth] as Range, auxTagCount, "Aux Tag");

            // remove interior from freeindex
            if (Tagstart != null)
            {
                // Clears fill from the data rows, 3 through 4000, of every used tag column, then
                // fits those columns to their contents.
                var range = CurrentSheet.Range[Tagstart[3, 1], Tagstart[4000, inputLenth + outputLenth + auxTagCount]];
                range.Interior.Pattern = XlPattern.xlPatternNone;
                range.EntireColumn.AutoFit();
            }

            // Returns the reprotected sheet with Contents protection turned back on.
            CurrentSheet.Protect(Type.Missing, Type.Missing, true, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            return CurrentSheet;
        }

        #endregion


        #endregion

        #region private methods

        #region private properties
        /// <summary>
        /// Name and Type both prefer the import object; if neither client object is set, either
        /// getter throws a NullReferenceException.
        /// </summary>
        private string Name
        {
            get
            {
                return this.CurrentImportObject != null
                       ? this.CurrentImportObject.Name : this.CurrentExportObject.Name;
            }
        }

        private Type Type
        {
            get
            {
                return this.CurrentImportObject != null
                       ? this.CurrentImportObject.GetType() : this.CurrentExportObject.GetType();
            }
        }
        #endregion

        /// <summary>
        /// formats the Sheet, so the tag/value table looks nice
        /// </summary>
        private static void SetSubHeader(Range range, string name)
        {
            range.Value2 = name;
            range.ColumnWidth = 20;
            range.Style = Globals.ThisWorkbook.Styles["SubHeaderStyle"];
            range.Interior.Color = ColorTranslator.ToOle(Color.FromArgb(204, 255, 204));

            SetBorder(range,
                XlLineStyle.xlContinuous, XlBorderWeight.xlMedium);
        }


        /// <summary>
        /// columnWidth is the number of columns the header spans: range[1, 1] through range[1,
        /// columnWidth] are merged and styled as one block.
        /// </summary>
        private void SetHeader(Range range, int columnWidth, string headerName)
        {
            range.Value2 = headerName;
            var colHeader = CurrentSheet.Range[range[1, 1], range[1, columnWidth]];
            colHeader.Merge(Missing.Value);
            colHeader.Style = Globals.ThisWorkbook.Styles["HeaderStyle"];
            colHeader.Interior.Color = ColorTranslator.ToOle(Color.FromArgb(153, 204, 255));
            SetBorder(colHeader, XlLineStyle.xlContinuous, XlBorderWeight.xlMedium);
        }

        /// <summary>
        /// Sets the style and weight on every border of the range at once.
        /// </summary>
        private static void SetBorder(Range range, XlLineStyle linestyle, XlBorderWeight weight)
        {
            range.Borders.LineStyle = linestyle;
            range.Borders.Weight = weight;
        }

        /// <summary>
        /// The name is passed as Excel's NameLocal argument and the range as RefersToLocal, so the
        /// name is defined on this sheet.
        /// </summary>
        private void CreateLocalName(Range range, string name)
        {
            this.CurrentSheet.Names.Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                Missing.Value, Missing.Value, name, range, Missing.Value, Missing.Value, Missing.Value);
        }

        protected Range GetRangeFromGlobalName(string name)
        {
            var excelName = Globals.ThisWorkbook.Names.Item(name, Missing.Value, Missing.Value);
            return excelName.RefersToRange;
        }

        protected Range GetRangeFromLocalName(string localName)
        {
            // Sheet-level names are looked up as "SheetName!name", and CreateSheet gave the sheet
            // the client's Name.
            var excelName = CurrentSheet.Names.Item(Name + @"!" + localName, Missing.Value, Missing.Value);
            return excelName.RefersToRange;
        }

        /// <summary>
        /// Sets the dirty flag on every change event, including cell writes made while the event
        /// stays hooked.
        /// </summary>
        protected virtual void CurrentSheet_Change(Range target)
        {
            this.SheetHasChanged = true;
        }

        protected bool IsImportSheet()
        { return this.CurrentImportObject != null && this.CurrentImportService != null; }

        protected bool IsExportSheet()
        { return this.CurrentExportObject != null && this.CurrentExportService != null; }

        #endregion
    }
}
