/*
 * Keeps an export client object and an Excel sheet in step through a single ExportSheetHandler,
 * which is created on first use and then reused for later clients. Each rebind turns change
 * notifications off and unhooks HandlerValueChanged, writes the client's values into the sheet,
 * then turns notifications on and hooks the handler again. This keeps exactly one subscription and
 * stops the sheet's own writes from firing the handler. Validation goes through the export
 * service, and change tracking goes through the handler.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.Security.Cryptography;
using NorsaVex.ImportExport;
using NorsaVex.ImportExport.IOCore;
using Microsoft.Office.Interop.Excel;
using System.Linq.Expressions;

namespace NorsaVex.ImportExport
{
   public delegate void DelegateForClient(IIoClient client);
   public delegate void DelegateForSheet(Identifier id, object newVvalue);
   public enum SheetType {InputSheet, OutputSheet}

   public class GuiExporter
   {
      readonly IExportService exporter;
      ExportClient clientObject;
      /// <summary>
      /// Stays null until the first create, update or put call, so ConfigurationChanged and
      /// ClearDirty need one of those calls first.
      /// </summary>
      ExportSheetHandler handler;
      public GuiExporter(IExportService exporterinstance )
      {exporter = exporterinstance;}

      /// <summary>
      /// Returns the list of validation messages for the current export client
      /// </summary>
      public List<string> GetErrorList()
      {          
         return exporter.Validate(clientObject);
      }

      public bool Validate()
      {
         // Only an empty message list counts as valid. This runs the service's validation again
         // rather than reusing an earlier GetErrorList result.
         if (exporter.Validate(clientObject).Count==0) return true; else return false;
      }

      public ExportClient CreateNewExportGui(IExportService parent)
      { 
          // Screen updating is turned back on before change events are re-enabled, so the redraw
          // happens while the sheet cannot raise edits.
          Globals.ThisWorkbook.ThisApplication.ScreenUpdating = false;
          clientObject = parent.CreateNewInstance();
          if (handler == null)
          {          
              handler = new ExportSheetHandler(exporter, clientObject);
              
          }
          else
          {
              // Unhooking before the += below keeps the handler subscribed once rather than twice.
              handler.DisableChange();
              handler.ValueChanged -= new DelegateForSheet(HandlerValueChanged);
          }
          handler.SetObjectValues(clientObject);
          Globals.ThisWorkbook.ThisApplication.ScreenUpdating = true;
          handler.EnableChange();
          handler.ValueChanged += new DelegateForSheet(HandlerValueChanged);
          return clientObject;
      }

      void HandlerValueChanged(Identifier id, object newVvalue)
      {
         // Rewrites the whole sheet from clientObject after each edit, with events off, so the
         // write-back does not re-enter this method.
         handler.DisableChange();
         handler.ValueChanged -=new DelegateForSheet(HandlerValueChanged);
         handler.SetObjectValues(clientObject);
         handler.EnableChange();
         handler.ValueChanged +=new DelegateForSheet(HandlerValueChanged);
      }

      public void UpdateConfiguration(ExportClient client)
      {
          Globals.ThisWorkbook.ThisApplication.ScreenUpdating = false;
          this.clientObject = client;
          // When a handler already exists, this only swaps clientObject and does not refresh the
          // sheet.
          if (handler == null)
          {
              handler = new ExportSheetHandler(exporter, clientObject);
              handler.SetObjectValues(client);

              handler.EnableChange();
              handler.ValueChanged += new DelegateForSheet(HandlerValueChanged);
          }
          Globals.ThisWorkbook.ThisApplication.ScreenUpdating = true;
      }

      public void PutConfiguration(ExportClient client)
      {
         clientObject = client;
         // Same rebind as CreateNewExportGui, but without suspending screen updating.
         if (handler == null) handler = new ExportSheetHandler(exporter,client);
         else 
         {
            handler.DisableChange();
            handler.ValueChanged -=new DelegateForSheet(HandlerValueChanged);
         }

         handler.SetObjectValues(client);
         handler.EnableChange();
         handler.ValueChanged +=new DelegateForSheet(HandlerValueChanged);
      }

      public bool ConfigurationChanged()
      {
         return handler.ObjectValuesChanged();
      }

      public void ClearDirty()
      {
         handler.ClearDirty();
      }

      public void RemoveExportClient()
      {
          // Does nothing if no handler was ever created.
          if (handler != null) handler.DeleteSheet();
      }

   }
}
