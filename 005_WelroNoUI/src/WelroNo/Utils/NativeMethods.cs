/*
 * Exposes GDI's DeleteObject so managed code can free a GDI object handle.
 */
using System;
using System.Runtime.InteropServices;

namespace WelroNo.Utils
{
    public static class NativeMethods
    {
        [DllImport("gdi32")]
        public static extern int DeleteObject(IntPtr hObject);
    }
}
