// Stand-in for the Visual Studio Tools for Office runtime (Microsoft.Office.Tools.Excel): the host
// items of a document-level add-in are the in-memory workbook and sheets of the Excel stand-in.
// ExcelHost creates them and raises Startup and Shutdown.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Office.Tools.Excel
{
    public class Factory
    {
        public Factory(Microsoft.Office.Interop.Excel.Application application) { Application = application; }
        public Microsoft.Office.Interop.Excel.Application Application { get; private set; }
        public Microsoft.Office.Tools.Ribbon.RibbonFactory GetRibbonFactory() { return new Microsoft.Office.Tools.Ribbon.RibbonFactory(); }
    }

    public class WorkbookBase : Microsoft.Office.Interop.Excel.Workbook
    {
        public WorkbookBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
            : base(factory.Application)
        {
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>Adds a host item sheet at the end of the workbook.</summary>
        public void AddSheet(Microsoft.Office.Interop.Excel.Worksheet sheet)
        {
            sheet.Parent = this;
            Worksheets.Add(sheet);
        }

        /// <summary>What the runtime does when the document opens: host items, InternalStartup, Startup.</summary>
        public void Open()
        {
            Initialize();
            FinishInitialization();
            if (Startup != null) Startup(this, EventArgs.Empty);
        }

        public void Close()
        {
            if (Shutdown != null) Shutdown(this, EventArgs.Empty);
        }

        protected virtual void Initialize() { }
        protected virtual void FinishInitialization() { }
    }

    public class WorksheetBase : Microsoft.Office.Interop.Excel.Worksheet
    {
        public WorksheetBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            Name = primaryCookie;
            Controls = new ControlCollection();
        }

        public Microsoft.Office.Interop.Excel.Worksheet InnerObject { get { return this; } }
        public ControlCollection Controls { get; private set; }
    }

    /// <summary>The WinForms controls placed on a sheet; the host shows them.</summary>
    public class ControlCollection : List<Control>
    {
        public Control AddControl(Control control, double left, double top, double width, double height, string name)
        {
            control.SetBounds((int)left, (int)top, (int)width, (int)height);
            control.Name = name;
            Add(control);
            return control;
        }
    }
}

namespace Microsoft.Office.Tools.Excel.Extensions
{
    internal static class Extensions { }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonFactory { }
}

namespace Microsoft.Office.Core
{
    internal static class Core { }
}
