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
            var i = new Identifier { IdName = propertyInfo.Name, IdType = propertyInfo.PropertyType, IdValue = "Undefined" };
            if(Attr.HasHeaderAttribute(propertyInfo))
                i.IdQualifier = Qualifier.Header;
            else if (Attr.HasReadOnlyAttribute(propertyInfo))
                i.IdQualifier = Qualifier.Readonly;
            else
                i.IdQualifier = Qualifier.Normal;
            return i;
        }

        public override bool Equals(object obj)
        {
            ReflectChanges ch = new ReflectChanges(this, obj);
            string[] changedFields;
            return !ch.HasChanged(out changedFields);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }
}
