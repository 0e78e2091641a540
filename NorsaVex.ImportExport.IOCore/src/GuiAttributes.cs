/*
 * Declares marker and value attributes that decide how members appear in a GUI. Attr reads Hidden,
 * Readonly, Header, Display and Format to classify members. Custom, Action and ReflectIgnore only
 * carry data or mark members in this code. The value attributes take their text in the constructor
 * and expose it through a protected setter.
 */
using System;

namespace NorsaVex.ImportExport.IOCore
{
    public class GuiHiddenAttribute : Attribute
    {
        public GuiHiddenAttribute()
        {

        }
    }

    public class GuiReadonlyAttribute : Attribute
    {
        public GuiReadonlyAttribute()
        {

        }
    }

    public class GuiHeaderAttribute : Attribute
    {
        public GuiHeaderAttribute()
        {

        }
    }

    public class GuiDisplayAttribute : Attribute
    {
        public GuiDisplayAttribute(string displaytext)
        {
            this.DisplayText = displaytext;
        }
        public string DisplayText { get; protected set; }
    }

    public class GuiFormatAttribute : Attribute
    {
        public GuiFormatAttribute(string formattext)
        {
            this.FormatText = formattext;
        }
        public string FormatText { get; protected set; }
    }


    public class GuiCustomAttribute : Attribute
    {
        public GuiCustomAttribute(string customname)
        {
            this.CustomName = customname;
        }
        public string CustomName { get; protected set; }
    }

    public class GuiActionAttribute : Attribute
    {
        /// <summary>
        /// Attribute arguments must be constants, typeof results or arrays of these, so this
        /// delegate can be supplied only when the attribute is constructed in code.
        /// </summary>
        public GuiActionAttribute(Identifier.IdCallback callback)
        {
            this.Callback = callback;
        }
        public Identifier.IdCallback Callback { get; protected set; }
    }

    public class ReflectIgnoreAttribute : Attribute
    {
        public ReflectIgnoreAttribute()
        {

        }       
    }
}
