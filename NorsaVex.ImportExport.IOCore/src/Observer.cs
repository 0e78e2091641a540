/*
 * Thin wrappers that read and write one named member of an object. Observer works through
 * PropertyHolder for a property and FieldObserver through FieldHolder for a field. Both forward
 * Value straight to the holder, which raises its Change event on each write.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;
using log4net;

namespace NorsaVex.ImportExport.IOCore
{
    public class Observer
    {       
        private PropertyHolder prop;

        public Observer(object obj, string property)
        {
            prop = new PropertyHolder(obj, property);
        }

        public object Value
        {
            get { return prop != null ? prop.Value : null; }
            set { if (prop != null)
                prop.Value = value;
            }
        }
    }

    public class FieldObserver
    {
        private FieldHolder prop;

        public FieldObserver(object obj, string property)
        {
            prop = new FieldHolder(obj, property);
        }

        public object Value
        {
            // The value comes from the holder, so a boxed value-type object with no matching field
            // reads back as itself.
            get { return prop != null ? prop.Value : null; }
            set
            {
                if (prop != null)
                    prop.Value = value;
            }
        }
    }
}
