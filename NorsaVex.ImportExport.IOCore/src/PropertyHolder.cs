/*
 * Reflection wrappers that read and write one named property (PropertyHolder) or one named field
 * (FieldHolder) of a given object and raise a Change event after each write.
 */
using System.Reflection;

namespace NorsaVex.ImportExport.IOCore
{
    public delegate void ChangeHandler();

    public class PropertyHolder
    {
        private object obj;
        private PropertyInfo prop;

        public event ChangeHandler Change;

        public PropertyHolder(object o, string propertyName)
        {
            obj = o;
            prop = obj.GetType().GetProperty(propertyName);
        }

        public object Value
        {
            get { return prop.GetValue(obj, null); }
            // Change fires on every set, whether or not the value differs from the old one.
            set { prop.SetValue(obj, value, null);
            if (Change != null)
                Change(); }
        }
    }

    public class FieldHolder
    {
        private object obj;
        private FieldInfo field;

        public event ChangeHandler Change;

        public FieldHolder(object o, string fieldName)
        {
            obj = o;
            field = obj.GetType().GetField(fieldName);
        }

        public object Value
        {
            get 
            {
                // When no field of that name exists and the object is a boxed value type, the
                // object itself stands in as the value.
                if(field != null)
                    return field.GetValue(obj);
                else if (obj.GetType().IsValueType)
                    return obj;
                else
                    return null;
               
            }
            set 
            {
                if (field != null)
                    field.SetValue(obj, value);
                else if (obj.GetType().IsValueType && obj.GetType() == value.GetType())
                    obj = value;
                
                if (Change != null)
                    Change();
            }
        }
    }
}
