using System;
using System.Xml.Serialization;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Tools.Excel.Extensions;
using Shapes = Microsoft.Office.Interop.Excel.Shapes;
using Microsoft.Office.Tools.Excel;

namespace NorsaVex.ImportExport {
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
    internal sealed partial class Globals {
        internal static BasicImportSheet BasicImportSheet
        {
            get { return _BasicImportSheet;}
            set { if (_BasicImportSheet == null) {_BasicImportSheet = value;} else {throw new System.NotSupportedException();}}
        }
        internal static Overview Overview
        {
            get { return _Overview;}
            set { if (_Overview == null) {_Overview = value;} else {throw new System.NotSupportedException();}}
        }
        internal static BasicExportSheet BasicExportSheet
        {
            get { return _BasicExportSheet;}
            set { if (_BasicExportSheet == null) {_BasicExportSheet = value;} else {throw new System.NotSupportedException();}}
        }
        internal static EnumDefinitions EnumDefinitions
        {
            get { return _EnumDefinitions;}
            set { if (_EnumDefinitions == null) {_EnumDefinitions = value;} else {throw new System.NotSupportedException();}}
        }
        private Globals()
        {
        }
        internal static ThisWorkbook ThisWorkbook {
            get {
                return _ThisWorkbook;
            }
            set {
                if ((_ThisWorkbook == null)) {
                    _ThisWorkbook = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        internal static Microsoft.Office.Tools.Excel.Factory Factory {
            get {
                return _factory;
            }
            set {
                if ((_factory == null)) {
                    _factory = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        internal static ThisRibbonCollection Ribbons {
            get {
                if ((_ThisRibbonCollection == null)) {
                    _ThisRibbonCollection = new ThisRibbonCollection(_factory.GetRibbonFactory());
                }
                return _ThisRibbonCollection;
            }
        }
    }
}
