using System;
using System.Globalization;
using System.Reflection;
using Microsoft.Office.Interop.Excel;
using NorsaVex.ImportExport.IOCore;

namespace NorsaVex.ImportExport
{
    /// <summary>
    /// Moves values between cells and identifiers: a value is written as text or number, a
    /// ClientCommand as a hyperlink showing its command text, and a cell is read back as the
    /// identifier's type.
    /// </summary>
    public static class ExcelValue
    {
        /// <summary>
        /// Writes the identifier's own value.
        /// </summary>
        public static void Set(Range range, Identifier id)
        {
            Write(range, id);
        }

        /// <summary>
        /// Writes the value of the owner's field or property that the identifier names.
        /// </summary>
        public static void Set(Range range, Identifier id, object owner)
        {
            Write(range, MemberValue(owner, id));
        }

        /// <summary>
        /// The cell's value as the identifier's type; a value that does not convert gives the
        /// identifier's own value.
        /// </summary>
        public static object Get(Range range, Identifier id)
        {
            return Convert(range.Value2, id.IdType, id.IdValue);
        }

        /// <summary>
        /// The cell's value as the identifier's type; a value that does not convert gives the
        /// owner's current value, so the edit is dropped.
        /// </summary>
        public static object Get(Range range, Identifier id, object owner)
        {
            object current = MemberValue(owner, id);
            Identifier currentId = current as Identifier;
            if (currentId == null || currentId is ClientCommand)
                return Convert(range.Value2, id.IdType, current);

            Identifier changed = (Identifier)currentId.Clone();
            changed.IdValue = (range.Value2 != null) ? range.Value2.ToString() : string.Empty;
            return changed;
        }

        private static object MemberValue(object owner, Identifier id)
        {
            FieldInfo fieldInfo = owner.GetType().GetField(id.IdName);
            if (fieldInfo != null) return fieldInfo.GetValue(owner);
            PropertyInfo pi = owner.GetType().GetProperty(id.IdName);
            return (pi != null) ? pi.GetValue(owner, null) : null;
        }

        private static void Write(Range range, object value)
        {
            ClientCommand command = value as ClientCommand;
            if (command != null)
            {
                range.Worksheet.Hyperlinks.Add(range, string.Empty, Missing.Value, command.ToolTip, command.CommandText);
                return;
            }
            if (value is Identifier) value = ((Identifier)value).IdValue;
            range.Value2 = (value == null || value is string || value.GetType().IsPrimitive) ? value : value.ToString();
        }

        private static object Convert(object value, Type type, object unchanged)
        {
            try
            {
                if (type == null || type == typeof(object)) return value;
                if (type.IsEnum) return Enum.Parse(type, value.ToString(), true);
                Type underlying = Nullable.GetUnderlyingType(type);
                if (underlying != null && value == null) return null;
                return System.Convert.ChangeType(value, underlying ?? type, CultureInfo.CurrentCulture);
            }
            catch (Exception)
            {
                return unchanged;
            }
        }
    }
}
