/*
 * Defines the serializable output targets, with Disabled as the zero default.
 */
using System;
using log4net;

namespace NorsaVex.ImportExport.OpcClientModule
{
    [Serializable]
    public enum OutputType { Disabled = 0, Compass, Dtf }

}
