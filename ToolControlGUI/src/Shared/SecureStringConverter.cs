using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Reads the text of a SecureString (a password typed into a PasswordBox) for the code that
    /// hashes it or sends it on.
    /// </summary>
    public static class SecureStringConverter
    {
        public static string SecureStringToString(SecureString value)
        {
            if (value == null)
            {
                return null;
            }
            IntPtr pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
