using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace NorsaVex.ImportExport
{
    using Microsoft.Office.Interop.Excel;

    using NorsaVex.ImportExport.IOCore;

    /// <summary>
    /// Provides methods for the sheet handler for the import sheets
    /// </summary>
    /// <remarks>
    /// The sheet handler keeps the connection between the actual values in Excel and the runtime objects in
    /// the system. It is constructed when a new sheet is added.
    /// </remarks>
    internal class ImportSheetHandler : SheetHandler
    {
        /// <summary>
        /// Occurs when object value is changed.
        /// </summary>
        public event DelegateForClient ValueChanged;
        /// <summary>
        /// Contains a flag indicating if the sheet value has changed
        /// </summary>
        private bool sheetNeedsUpdate;
        /// <summary>
        /// Contains a flag indicating if the current change has been handled.
        /// </summary>
        private Boolean changeFound = false;

        /// <summary>
        /// Contains a list of the Excel ranges where updates has been made.
        /// </summary>
        private Dictionary<Range, Identifier> updateSet = new Dictionary<Range, Identifier>();

        /// <summary>
        /// Handler for the application log
        /// </summary>
        private static EventLogHandler Logger
        {
            get { return MainGuiHandler.Instance.Logger; }
        }

        /// <summary>
        /// Creates a new sheet handler for an import sheet
        /// </summary>
        /// <param name="objectToHandle">Reference to the object to support import from</param>
        /// <param name="clientobject">Reference to the Excel client object delivered to the object</param>
        public ImportSheetHandler(IImportService objectToHandle, ImportClient clientobject)
            : base()    // Default constructor, it's "overriden" by the inherited class
        {
            CurrentImportService = objectToHandle;
            CurrentImportObject = clientobject;

            // Excel copies only a visible sheet in a usable state, so the template is shown for
            // the copy and hidden again after.
            Globals.BasicImportSheet.Visible = XlSheetVisibility.xlSheetVisible;
            // Create a copy of the basic sheet
            Globals.BasicImportSheet.Copy(Globals.BasicImportSheet.InnerObject);
            // Don't let the user see the basic one
            Globals.BasicImportSheet.Visible = XlSheetVisibility.xlSheetHidden;
            // The new sheet is inserted before the basic one, find index of new sheet.
            Index = (Globals.BasicImportSheet.Index) - 1;
            CreateSheet();

        }

        public Boolean Rename(String newName)
        {
            Worksheet sheet = null;
            // The indexer throws when no sheet has that name, so the exception means the name is
            // free.
            try { sheet = Globals.ThisWorkbook.Sheets[newName] as Worksheet; }
            catch { }
            if (sheet != null) // we cannot have two sheets with same name
            {
                MessageBox.Show(newName + " is invalid - please use another name");
                return false;
            }
            if (CurrentSheet != null)
            {
                CurrentSheet.Name = newName;
                // The sheet is unprotected before the header is written, and CloseSheet runs after
                // UpdateHeader.
                CurrentSheet.Unprotect(Missing.Value); //get writing access to the correct sheet.
                OpenSheet();
                UpdateHeader(newName);

                CloseSheet();
                return true;
            }

            // Returns false without a message when no sheet is attached.
            return false;
        }

        /// <summary>
        /// Sets the cells displaying the object values to the actual value of the object
        /// </summary>
        public void SetObjectValues()
        {
            foreach (Range cell in this.PropertyTable.Keys)
                ExcelValue.Set(cell, this.PropertyTable[cell],this.CurrentImportObject);
        }

        /// <summary>
        /// Clears all tag values of the sheet
        /// </summary>
        public void ClearTagArea()
        {
            // The cleared block runs from tag row 3 to row 4000 and from column 1 to FreeIndex,
            // which covers the largest tag count the sheet allows.
            Range allTags = CurrentSheet.Range[Tagstart[3, 1], Tagstart[4000, FreeIndex]]; // based on the maximum number of tags allowed
            allTags.Clear();
            return;
        }

        /// <summary>
        /// Sets the Excel cells belonging to the supplied tag and the line it refers to to the actual value of the tag.
        /// </summary>
        /// <param name="tag">Reference to the tag to output</param>
        /// <param name="tagIndex">Index into ordered list of tags from the object</param>
        /// <remarks>
        /// The implementation depends on web of comapct protocol between sheet handler and client callbacks.
        /// That is, the implementation knows the details about how the client will react when its callback function
        /// is called - and this implementation depends on it. Ideally the compact protocol could be backed by some 
        /// interfaces so the client handler could be replaced.
        /// </remarks>
        public void SetTagValue(MeasurementTag tag, int tagIndex)
        {
            Logger.ReportDebug("Start writing tags line: " + tagIndex, null);
            Range rangeRow = Tagstart;
            if (rangeRow == null)
            {
                Logger.ReportError("Tagstart Range is null ", null);
                return;
            }
                    
            if (tag.Input != null)
            {
                // Tag lines start at row 3 of Tagstart, so tag index 0 is written on row 3.
                for (int i = 0; i < tag.Input.Identifiers.Length; i++)
                {
                    ExcelValue.Set(Tagstart[(3 + tagIndex), (1 + i)] as Range, tag.Input.Identifiers[i]);
                    // Read-only identifiers are always locked; other cells follow the tag's
                    // protection state.
                    if (tag.Input.Identifiers[i].IdQualifier == Qualifier.Readonly)
                        (Tagstart[(3 + tagIndex), (1 + i)] as Range).Locked = true;
                    else
                        (Tagstart[(3 + tagIndex), (1 + i)] as Range).Locked = tag.IsProtected();
                }
            }
            if (tag.Output != null)
            {
                for (int i = 0; i < tag.Output.Identifiers.Length; i++)
                {
                    // The output column is 1 + input count + i; with 2 inputs, output 0 goes in
                    // column 3. With no input, output i goes in column 1 + i.
                    ExcelValue.Set(Tagstart[(3 + tagIndex), (1 + (tag.Input != null ? tag.Input.Identifiers.Length : 0) + i)] as Range, tag.Output.Identifiers[i]);
                    if (tag.Output.Identifiers[i].IdQualifier == Qualifier.Readonly)
                        (Tagstart[(3 + tagIndex), (1 + (tag.Input != null ? tag.Input.Identifiers.Length : 0) + i)] as Range).Locked = true;
                    else
                        (Tagstart[(3 + tagIndex), (1 + (tag.Input != null ? tag.Input.Identifiers.Length : 0) + i)] as Range).Locked = tag.IsProtected();
                }
            }
            // Aux range pointing to the input range
            foreach (Identifier auxId in AuxTagTable.Keys)
            {
                Range first = AuxTagTable[auxId][1 + tagIndex, 1] as Range;
                // A passthrough identifier shows the tag's own Identifier field of the same name
                // if there is one, and the aux key itself otherwise.
                if (auxId.Passthrough)
                {
                    Object fieldValue = null;
                    FieldInfo fieldInfo = tag.GetType().GetField(auxId.IdName);
                    if (fieldInfo != null)
                        fieldValue = fieldInfo.GetValue(tag);
                    ExcelValue.Set(first, (fieldValue as Identifier) ?? auxId);
                    first.Locked = tag.IsProtected();
                }
                else
                {
                    ExcelValue.Set(first, auxId, tag);
                    // Non-passthrough aux cells are locked when they are read-only or when the tag
                    // is protected.
                    first.Locked = auxId.IdQualifier == Qualifier.Readonly || tag.IsProtected();
                }
            }
            Logger.ReportDebug("End writing tags line: " + tagIndex, null);
        }

        public bool ObjectValuesChanged()
        {
            return SheetHasChanged;
        }

        override protected void CurrentSheet_Change(Microsoft.Office.Interop.Excel.Range target)
        {
            // The value is read before the base handler runs, so callbacks receive the value the
            // user actually entered.
            Object newValue = target.Value2;
            base.CurrentSheet_Change(target); //check if ok to edit sheet
            // Both flags are reset on every change event; ValueChanged is raised at the end only
            // if a callback ran during this event.
            sheetNeedsUpdate = false;
            changeFound = false; // marker for breaking loop

            for (int row = 0; row < target.Rows.Count; row++) //should always be one - but cells can be merged so implement as if 1 or more
            {
                changeFound = false;
                int currentRow = target.Row + row;
                // The client object is fetched again for every row, because setting properties can
                // make the service create a new client object and the code relies on the current
                // reference.
                ImportClient client = CurrentImportService.GetClentObject();
                //Current client object, has to be fetched each time as setting properties make the client object create new object - and we relie on reference


                // We basically cover property cells, import cells, export cells and read-only cells

                //Found changed property
                //
                foreach (Range cell in PropertyTable.Keys)
                {
                    Identifier propertyId = PropertyTable[cell];
                    // Only a cell in the same row and column as the edited cell counts as a
                    // property change; a match stops the tag search for this row.
                    if (cell != null && cell.Row == currentRow && cell.Column == target.Column)
                    {
                        changeFound = true;
                        Object value = ExcelValue.Get(cell, PropertyTable[cell], client);
                        FieldInfo fieldInfo = CurrentImportObject.GetType().GetField(propertyId.IdName);
                        PropertyInfo pi = CurrentImportObject.GetType().GetProperty(propertyId.IdName);

                        // A public field takes precedence over a property of the same name; if
                        // neither exists the edited value is dropped without notice.
                        if (fieldInfo != null) { fieldInfo.SetValue(CurrentImportObject, value); }
                        else if (pi != null) { pi.SetValue(CurrentImportObject, value, null); }
                    }
                }
                int currentTagRow = 2; // we have to offset based on which tagline we are checking

                //Found change in input/output table
                //
                if (!changeFound)
                {
                    foreach (MeasurementTag tag in CurrentImportObject.Tags)
                    {
                        int colcount = 0;
                        int colcount2 = 0;

                        if (tag.Input != null)
                        {
                            foreach (Identifier id in tag.Input.Identifiers)
                            {
                                // Input cells of a tag line start at column 1 of the tag area;
                                // currentTagRow starts at 2, so the first tag is checked against
                                // row 3, the same row SetTagValue writes for tag index 0.
                                Range current = Tagstart[currentTagRow + 1, colcount + 1] as Range; //no 'not null' check needed

                                if (current != null)
                                {
                                    if (current.Row == currentRow && current.Column == target.Column)
                                    {
                                        changeFound = true;
                                        if (id.CallBack != null)
                                        {
                                            // The callback gets the raw Excel value, the import
                                            // object, the tag, the identifier and the Excel window
                                            // handle; the returned identifier must not be null,
                                            // because it is dereferenced right away.
                                            Identifier idnew = id.CallBack(newValue, CurrentImportObject, tag, id, Globals.ThisWorkbook.Application.Hwnd);
                                            System.Diagnostics.Debug.WriteLine(idnew.IdValue);
                                            sheetNeedsUpdate = true;
                                            // Only the most recent callback cell is kept in
                                            // updateSet.
                                            updateSet.Clear();
                                            updateSet.Add(current, id);
                                        }
                                        // The identifier value is stored from the cell after any
                                        // callback has run, and an empty cell becomes an empty
                                        // string.
                                        Object cellValue = ExcelValue.Get(current, id);
                                        id.IdValue = ((cellValue != null) ? cellValue.ToString() : string.Empty);
                                        break;
                                    }
                                }
                                colcount++;
                            }
                        }
                        if (tag.Output != null)//No problem with that this is used instead of else if - if tag.input is null it will be the same result
                        {
                            foreach (Identifier id in tag.Output.Identifiers)
                            {
                                // Once an input cell has matched, the output identifiers are
                                // skipped, and so is the colcount2 increment.
                                if (!changeFound) //check if input tags contained any changes - continue if no changes found
                                {
                                    // Output cells follow directly after the input cells of the
                                    // same line, so the column is offset by the number of input
                                    // identifiers already passed.
                                    Range current = Tagstart[currentTagRow + 1, colcount + colcount2 + 1] as Range;
                                    if (current != null)
                                    {
                                        if (current.Row == currentRow && current.Column == target.Column)
                                        {
                                            changeFound = true;
                                            if (id.CallBack != null)
                                            {
                                                Identifier idnew = id.CallBack(newValue, CurrentImportObject, tag, id, Globals.ThisWorkbook.Application.Hwnd);
                                                System.Diagnostics.Debug.WriteLine(idnew.IdValue);
                                                sheetNeedsUpdate = true;
                                                updateSet.Clear();
                                                updateSet.Add(current, id);
                                            }
                                            Object cellValue = ExcelValue.Get(current, id);
                                            id.IdValue = ((cellValue != null) ? cellValue.ToString() : string.Empty);
                                            break;
                                        }
                                    }
                                    colcount2++;
                                }
                            }
                        }

                        // Aux range pointing to the input range - not invessigating the value as this is just a "translation" the actual (input) value can be found by referencing the corresponding tag cell
                        if (!changeFound) // the "translation cell" is not biased by output cells
                        {
                            foreach (Identifier auxId in AuxTagTable.Keys)
                            {
                                // Aux ranges are indexed from 1 with the first tag on row 1, so
                                // currentTagRow - 1 gives the same row that SetTagValue writes as
                                // 1 + tagIndex.
                                Range first = AuxTagTable[auxId][currentTagRow - 1, 1] as Range;
                                if (first != null)
                                {
                                    if (first.Row == currentRow && first.Column == target.Column)
                                    {
                                        changeFound = true;

                                        Object fieldValue = null;

                                        FieldInfo fieldInfo = tag.GetType().GetField(auxId.IdName);

                                        if (fieldInfo != null) { fieldValue = fieldInfo.GetValue(tag); }

                                        Identifier tagId = fieldValue as Identifier;
                                        // If the aux identifier has a callback and the tag holds a
                                        // matching Identifier field, only the callback runs; the
                                        // cell value is not written back to the tag.
                                        if (tagId != null && auxId.CallBack != null)
                                        {
                                            Identifier idnew = auxId.CallBack(newValue, CurrentImportObject, tag, tagId, Globals.ThisWorkbook.Application.Hwnd);
                                            sheetNeedsUpdate = true;
                                            updateSet.Clear();
                                            // Here the identifier returned by the callback is
                                            // stored, not the aux key, unlike the input and output
                                            // branches.
                                            updateSet.Add(first, idnew);
                                            break;
                                        }
                                        Object value = ExcelValue.Get(first, auxId, tag);
                                        fieldInfo = tag.GetType().GetField(auxId.IdName);

                                        PropertyInfo pi = tag.GetType().GetProperty(auxId.IdName);

                                        if (fieldInfo != null) { fieldInfo.SetValue(tag, value); }
                                        else if (pi != null) { pi.SetValue(tag, value, null); }
                                        break;
                                    }
                                }
                            }
                        }

                        // Only one cell per row can match, so the tag loop ends at the first
                        // match; otherwise currentTagRow moves on to the next tag line.
                        if (changeFound) //break loop if change is found
                        {
                            break;
                        }

                        currentTagRow++;
                    }

                }
            }

            if (sheetNeedsUpdate && ValueChanged != null)
                ValueChanged(this.CurrentImportObject);
        }
    }
}
