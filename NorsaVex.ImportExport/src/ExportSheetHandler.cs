using System;
using System.Reflection;
using Microsoft.Office.Interop.Excel;
using NorsaVex.ImportExport.IOCore;

namespace NorsaVex.ImportExport
{
    /// <summary>
    /// Keeps the exporter's sheet and its ExportClient in step: the client's values are written to
    /// the sheet, and an edited cell is written back into the client.
    /// </summary>
    internal class ExportSheetHandler : SheetHandler
    {
        /// <summary>
        /// Occurs when a cell edit has changed a value of the export client.
        /// </summary>
        public event DelegateForSheet ValueChanged;

        public ExportSheetHandler(IExportService objectToHandle, ExportClient clientobject)
        {
            CurrentExportService = objectToHandle;
            CurrentExportObject = clientobject;

            // As for the import sheets, the hidden template is copied while visible and the copy
            // is placed before it.
            Globals.BasicExportSheet.Visible = XlSheetVisibility.xlSheetVisible;
            Globals.BasicExportSheet.Copy(Globals.BasicExportSheet.InnerObject);
            Globals.BasicExportSheet.Visible = XlSheetVisibility.xlSheetHidden;
            Index = (Globals.BasicExportSheet.Index) - 1;
            CreateSheet();
        }

        /// <summary>
        /// Makes client the sheet's object and writes its values into the value cells.
        /// </summary>
        public void SetObjectValues(ExportClient client)
        {
            CurrentExportObject = client;
            CurrentSheet.Unprotect(Missing.Value);
            foreach (Range cell in PropertyTable.Keys)
                ExcelValue.Set(cell, PropertyTable[cell], CurrentExportObject);
            CurrentSheet.Protect(Type.Missing, Type.Missing, true);
        }

        public bool ObjectValuesChanged()
        {
            return SheetHasChanged;
        }

        protected override void CurrentSheet_Change(Range target)
        {
            base.CurrentSheet_Change(target);
            foreach (Range cell in PropertyTable.Keys)
            {
                if (cell.Row != target.Row || cell.Column != target.Column) continue;

                Identifier id = PropertyTable[cell];
                Object value = ExcelValue.Get(cell, id, CurrentExportObject);
                FieldInfo fieldInfo = CurrentExportObject.GetType().GetField(id.IdName);
                PropertyInfo pi = CurrentExportObject.GetType().GetProperty(id.IdName);

                if (fieldInfo != null) { fieldInfo.SetValue(CurrentExportObject, value); }
                else if (pi != null) { pi.SetValue(CurrentExportObject, value, null); }

                if (ValueChanged != null)
                    ValueChanged(id, value);
                return;
            }
        }
    }
}
