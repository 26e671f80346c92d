/*
 * Helpers for passing strings and callbacks to native code: reading a NUL-terminated UTF-8 string,
 * getting a delegate's function pointer, and NativeUtf8String, which owns an unmanaged UTF-8 copy
 * of a string until it is disposed.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Net
{
    public static class WaykMarshaller
    {
        public static string GetUtf8String(IntPtr ptr)
        {
            return Marshal.PtrToStringUTF8(ptr);
        }

        public static IntPtr GetDelegateAddress(Delegate @delegate)
        {
            // The delegate must stay referenced for as long as native code may call the pointer.
            return @delegate == null ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(@delegate);
        }
    }

    public sealed class NativeUtf8String : IDisposable
    {
        public IntPtr Handle { get; private set; }

        public static explicit operator NativeUtf8String(string str)
        {
            // A null string gives a zero Handle. The memory is freed only by Dispose.
            return new NativeUtf8String { Handle = Marshal.StringToCoTaskMemUTF8(str) };
        }

        public void Dispose()
        {
            Marshal.FreeCoTaskMem(Handle);
            Handle = IntPtr.Zero;
        }
    }
}
