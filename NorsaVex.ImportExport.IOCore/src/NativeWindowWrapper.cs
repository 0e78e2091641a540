using System;
using System.Windows.Forms;

namespace NorsaVex.ImportExport.IOCore
{
    /// <summary>
    /// Wraps a raw window handle passed as an int so that it can serve as an IWin32Window, for
    /// example as the owner of a Windows Forms dialog.
    /// </summary>
    public class NativeWindowWrapper : IWin32Window
    {
        private readonly IntPtr handle;

        public NativeWindowWrapper(int hwnd)
        {
            handle = new IntPtr(hwnd);
        }

        #region IWin32Window Members
        public IntPtr Handle
        {
            get { return handle; }
        }
        #endregion
    }
}
