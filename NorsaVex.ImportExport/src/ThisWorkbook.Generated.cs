using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;

namespace NorsaVex.ImportExport
{
    /// <summary>
    /// The generated half of the workbook host item: the runtime constructs it when the document
    /// opens, Initialize creates the sheets' host items and FinishInitialization runs
    /// InternalStartup.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
    public sealed partial class ThisWorkbook : WorkbookBase
    {
        internal Microsoft.Office.Interop.Excel.Application ThisApplication;

        public ThisWorkbook(Factory factory, System.IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "ThisWorkbook", "ThisWorkbook")
        {
            Globals.Factory = factory;
        }

        protected override void Initialize()
        {
            base.Initialize();
            ThisApplication = Application;
            Globals.ThisWorkbook = this;
            Globals.Overview = new Overview(Globals.Factory, null);
            Globals.BasicImportSheet = new BasicImportSheet(Globals.Factory, null) { Visible = XlSheetVisibility.xlSheetHidden };
            Globals.BasicExportSheet = new BasicExportSheet(Globals.Factory, null) { Visible = XlSheetVisibility.xlSheetHidden };
            Globals.EnumDefinitions = new EnumDefinitions(Globals.Factory, null) { Visible = XlSheetVisibility.xlSheetHidden };
            AddSheet(Globals.Overview);
            AddSheet(Globals.BasicImportSheet);
            AddSheet(Globals.BasicExportSheet);
            AddSheet(Globals.EnumDefinitions);
            Globals.Overview.Select(true);
        }

        protected override void FinishInitialization()
        {
            InternalStartup();
        }
    }

    internal sealed partial class Globals
    {
        private static ThisWorkbook _ThisWorkbook;
        private static Overview _Overview;
        private static BasicImportSheet _BasicImportSheet;
        private static BasicExportSheet _BasicExportSheet;
        private static EnumDefinitions _EnumDefinitions;
        private static Factory _factory;
        private static ThisRibbonCollection _ThisRibbonCollection;
    }

    internal sealed partial class ThisRibbonCollection
    {
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
        {
        }
    }

    public partial class BasicImportSheet : WorksheetBase
    {
        public BasicImportSheet(Factory factory, System.IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "BasicImportSheet", "BasicImportSheet")
        {
        }
    }

    public partial class BasicExportSheet : WorksheetBase
    {
        public BasicExportSheet(Factory factory, System.IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "BasicExportSheet", "BasicExportSheet")
        {
        }
    }

    public partial class EnumDefinitions : WorksheetBase
    {
        public EnumDefinitions(Factory factory, System.IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "EnumDefinitions", "EnumDefinitions")
        {
        }
    }

    public partial class Overview : WorksheetBase
    {
        public Overview(Factory factory, System.IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "Overview", "Overview")
        {
        }
    }
}
