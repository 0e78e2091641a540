/*
 * Defines the serializable input modes, with Disabled as the zero default.
 */
using System;
using log4net;


namespace NorsaVex.ImportExport.OpcClientModule
{
    [Serializable]
    public enum InputType { Disabled = 0, OPCCallbackRequest, OPCReadRequest, RandomTest }

}
