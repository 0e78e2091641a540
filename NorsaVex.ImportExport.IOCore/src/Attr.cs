/*
 * Reads the GUI marker attributes off reflected properties and fields so callers can classify
 * members. ImportClient.CreateIdentifier uses the property overloads and
 * MeasurementTag.CreateIdentifier uses the field overloads to choose a Qualifier and a format
 * string. Each method scans the member's custom attributes, passing true for inherit, and stops at
 * the first match. The string getters return string.Empty when no matching attribute is present.
 */
using System;
using System.Reflection;

namespace NorsaVex.ImportExport.IOCore
{
    public class Attr
    {
        public static bool HasHeaderAttribute(PropertyInfo propertyInfo)
        {
            object[] customAttributes = propertyInfo.GetCustomAttributes(true);
            // Each object from GetCustomAttributes is an Attribute, so the cast in this foreach
            // holds for every element.
            foreach (Attribute attribute in customAttributes)
                if (attribute is GuiHeaderAttribute) return true;
            return false;
        }

        public static bool HasReadOnlyAttribute(PropertyInfo propertyInfo)
        {
            object[] customAttributes = propertyInfo.GetCustomAttributes(true);
            foreach (Attribute attribute in customAttributes)
                if (attribute is GuiReadonlyAttribute) return true;
            return false;
        }

        public static bool HasHiddenAttribute(PropertyInfo propertyInfo)
        {
            object[] customAttributes = propertyInfo.GetCustomAttributes(true);
            foreach (Attribute attribute in customAttributes)
                if (attribute is GuiHiddenAttribute) return true;
            return false;
        }

        /// <summary>
        /// The first GuiDisplay attribute found decides the text.
        /// </summary>
        public static string GetDispFromAttribute(PropertyInfo propertyInfo)
        {
            object[] customAttributes = propertyInfo.GetCustomAttributes(true);
            foreach (Attribute attribute in customAttributes)
                if (attribute is GuiDisplayAttribute) return (attribute as GuiDisplayAttribute).DisplayText;
            // Empty string, not null, signals that no display attribute is present.
            return string.Empty;
        }

        public static bool HasHeaderAttribute(FieldInfo fieldInfo)
        {
            object[] customAttributes = fieldInfo.GetCustomAttributes(true);
            foreach (Attribute attribute in customAttributes)
                if (attribute is GuiHeaderAttribute) return true;
            return false;
        }

        public static bool HasReadOnlyAttribute(FieldInfo fieldInfo)
        {
            object[] customAttributes = fieldInfo.GetCustomAttributes(true);
            foreach (Attribute attribute in customAttributes)
                if (attribute is GuiReadonlyAttribute) return true;
            return false;
        }

        public static bool HasHiddenAttribute(FieldInfo fieldInfo)
        {
            object[] customAttributes = fieldInfo.GetCustomAttributes(true);
            foreach (Attribute attribute in customAttributes)
                if (attribute is GuiHiddenAttribute) return true;
            return false;
        }

        public static string GetDispFromAttribute(FieldInfo fieldInfo)
        {
            object[] customAttributes = fieldInfo.GetCustomAttributes(true);
            foreach (Attribute attribute in customAttributes)
                if (attribute is GuiDisplayAttribute) return (attribute as GuiDisplayAttribute).DisplayText;
            return string.Empty;
        }

        /// <summary>
        /// Only a field overload exists. MeasurementTag.CreateIdentifier stores the result in
        /// Identifier.FormatString, so a field without GuiFormat gets an empty format.
        /// </summary>
        public static string GetFormatFromAttribute(FieldInfo fieldInfo)
        {
            object[] customAttributes = fieldInfo.GetCustomAttributes(true);
            foreach (Attribute attribute in customAttributes)
                if (attribute is GuiFormatAttribute) return (attribute as GuiFormatAttribute).FormatText;
            return string.Empty;
        }
    }
}
