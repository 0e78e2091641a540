/*
 * Abstract base for export modules shown in the configuration GUI. It builds identifiers from
 * reflected properties and defines equality as a field-by-field comparison through ReflectChanges.
 */
using System;
using System.Reflection;
using log4net;


namespace NorsaVex.ImportExport.IOCore
{
    [Serializable]
    public abstract class ExportClient : IIoClient
    {
        #region Properties
        [GuiHeader]
        public string Name {get; set;}

        [GuiHidden]
        public Type RequiredExportType {get; set;}
        #endregion

        #region methods
        public virtual Identifier CreateIdentifier(PropertyInfo propertyInfo)
        {
            // Every identifier starts with the value "Undefined". The header attribute takes
            // precedence over read-only when a property carries both.
            var ident = new Identifier { IdName = propertyInfo.Name, IdType = propertyInfo.PropertyType, IdValue = "Undefined" };
            if(Attr.HasHeaderAttribute(propertyInfo))
                ident.IdQualifier = Qualifier.Header;
            else if (Attr.HasReadOnlyAttribute(propertyInfo))
                ident.IdQualifier = Qualifier.Readonly;
            else
                ident.IdQualifier = Qualifier.Normal;
            return ident;
        }

        public override bool Equals(object obj)
        {
            ReflectChanges ch = new ReflectChanges(this, obj);
            string[] changedFields;
            // Equal when ReflectChanges finds no differing field; the list of changed field names
            // is discarded.
            return !ch.HasChanged(out changedFields);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }
}
