/*
 * Wraps a raw window handle so it can be passed wherever WinForms expects an IWin32Window owner.
 */
using System;
using System.Windows.Forms;

namespace SyroVel.Services
{
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }

        private readonly IntPtr _hwnd;
    }
}
