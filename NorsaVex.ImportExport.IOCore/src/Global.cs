/*
 * Holds one process-wide ISynchronizeInvoke that Request uses to marshal state changes.
 */
using System.ComponentModel;

namespace NorsaVex.ImportExport.IOCore
{
    public static class Global
    {
        public static ISynchronizeInvoke threadsyn { get; set; }
    }
}
