/*
 * Pairs a command with its input argument; the constructor leaves OutPut null.
 */
namespace NorsaVex.ImportExport.OpcClientModule
{
    public class OpcRequest
    {
        public Command Cmd;
        public object Input;
        public object OutPut;

        public OpcRequest(Command c, object par)
        {
            Cmd = c;
            Input = par;
        }
    }
}
