/*
 * Links an OPC server item handle to the measurement key its values use.
 */
namespace NorsaVex.ImportExport.OpcClientModule
{
    public class HandlePair
    {
        public int ServerHandle;
        public string CompassKey;
    }
}
