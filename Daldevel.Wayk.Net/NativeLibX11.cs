/*
 * Declares P/Invoke bindings to Xlib and the XFixes extension for working with X selections. They
 * cover opening a display, creating a window that owns or requests a selection, reading and
 * writing window properties, sending and reading events, and watching selection owner changes. The
 * event structs mirror Xlib's C layouts on a 64-bit platform. XEvent overlays them at offset 0, so
 * one buffer can be read as whichever event its type names. Calls take the display pointer from
 * XOpenDisplay, and memory that Xlib returns is freed with XFree.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Net
{
    public static class NativeLibX11
    {
        const string libX11 = "libX11.so.6";
        const string libXfixes = "libXfixes.so.3";

        /// <summary>
        /// The values are the X core protocol's predefined atom ids, usable without XInternAtom.
        /// The ulong base makes Atom as wide as an Xlib Atom on 64-bit.
        /// </summary>
        public enum Atom : ulong
        {
            None = 0,
            Atom = 4,
            Integer = 19,
        }

        public enum PropMode
        {
            Replace = 0,
        }

        /// <summary>
        /// These are the values that XPropertyEvent.state carries.
        /// </summary>
        public enum PropertyNotification
        {
            NewValue = 0,
            Deleted = 1,
        }

        /// <summary>
        /// These are Xlib's event type codes. The enum is int-sized, like the type field of the C
        /// structs.
        /// </summary>
        public enum XEventName
        {
            PropertyNotify = 28,
            SelectionClear = 29,
            SelectionRequest = 30,
            SelectionNotify = 31,
        }

        /// <summary>
        /// Field order and sizes must follow Xlib's XSelectionEvent exactly. send_event is an Xlib
        /// Bool (an int), and the IntPtr fields hold Window, Atom and Time values, each 8 bytes on
        /// 64-bit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct XSelectionEvent
        {
            public XEventName type;
            public ulong serial;
            public int send_event;
            public IntPtr display;
            public IntPtr requestor;
            public IntPtr selection;
            public IntPtr target;
            public IntPtr property;
            public IntPtr time;
        }

        /// <summary>
        /// Same prefix as XSelectionEvent, with owner placed before requestor as in Xlib.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct XSelectionRequestEvent
        {
            public XEventName type;
            public ulong serial;
            public int send_event;
            public IntPtr display;
            public IntPtr owner;
            public IntPtr requestor;
            public IntPtr selection;
            public IntPtr target;
            public IntPtr property;
            public IntPtr time;
        }

        /// <summary>
        /// state holds a PropertyNotification value as a plain int.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct XPropertyEvent
        {
            public XEventName type;
            public ulong serial;
            public int send_event;
            public IntPtr display;
            public IntPtr window;
            public IntPtr atom;
            public IntPtr time;
            public int state;
        }

        /// <summary>
        /// type is an int rather than XEventName because XFixes event codes are offsets from the
        /// event base that XFixesQueryExtension returns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct XFixesSelectionNotifyEvent
        {
            public int type;
            public ulong serial;
            public int send_event;
            public IntPtr display;
            public IntPtr window;
            public int subtype;
            public IntPtr owner;
            public IntPtr selection;
            public IntPtr timestamp;
            public IntPtr selection_timestamp;
        }

        /// <summary>
        /// 24 * 8 = 192 bytes, the size of Xlib's XEvent union (24 longs) on 64-bit, so XNextEvent
        /// can write any event into it. Only the members declared here can be read directly.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 24 * 8)]
        public struct XEvent
        {
            [FieldOffset(0)] public XEventName type;
            [FieldOffset(0)] public XSelectionEvent SelectionEvent;
            [FieldOffset(0)] public XSelectionRequestEvent SelectionRequestEvent;
            [FieldOffset(0)] public XPropertyEvent PropertyEvent;
        }

        /// <summary>
        /// In a process that uses Xlib from more than one thread, this must be the first Xlib call.
        /// bool returns and parameters in these imports marshal as 4-byte ints, matching Xlib's
        /// Bool.
        /// </summary>
        [DllImport(libX11)]
        public static extern bool XInitThreads();

        [DllImport(libX11)]
        public static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport(libX11)]
        public static extern int XCloseDisplay(IntPtr display);

        [DllImport(libX11)]
        public static extern int XConnectionNumber(IntPtr display);

        [DllImport(libX11)]
        public static extern int XDefaultScreen(IntPtr display);

        [DllImport(libX11)]
        public static extern IntPtr XRootWindow(IntPtr display, int screen);

        /// <summary>
        /// Both sizes are in 4-byte units. The extended size is 0 when the server lacks the
        /// big-requests extension.
        /// </summary>
        [DllImport(libX11)]
        public static extern long XMaxRequestSize(IntPtr display);

        [DllImport(libX11)]
        public static extern long XExtendedMaxRequestSize(IntPtr display);

        [DllImport(libX11)]
        public static extern IntPtr XCreateSimpleWindow(IntPtr display, IntPtr parent, int x, int y, uint width, uint height,
            uint borderWidth, ulong border, ulong background);

        [DllImport(libX11)]
        public static extern int XDestroyWindow(IntPtr display, IntPtr window);

        [DllImport(libX11)]
        public static extern int XSelectInput(IntPtr display, IntPtr window, long eventMask);

        /// <summary>
        /// Returns Atom.None when onlyIfExists is true and the name has not been interned yet.
        /// </summary>
        [DllImport(libX11)]
        public static extern Atom XInternAtom(IntPtr display, string name, bool onlyIfExists);

        /// <summary>
        /// The returned C string must be freed with XFree.
        /// </summary>
        [DllImport(libX11)]
        public static extern IntPtr XGetAtomName(IntPtr display, Atom atom);

        /// <summary>
        /// format is 8, 16 or 32 bits per item, and nelements counts items, not bytes. With format
        /// 32, each item in data is a C long, which is 8 bytes on 64-bit.
        /// </summary>
        [DllImport(libX11)]
        public static extern int XChangeProperty(IntPtr display, IntPtr window, Atom property, Atom type, int format, int mode,
            IntPtr data, int nelements);

        [DllImport(libX11)]
        public static extern int XDeleteProperty(IntPtr display, IntPtr window, Atom property);

        /// <summary>
        /// offset and length are in 32-bit units. A bytesAfter above zero means more data remains,
        /// and the returned data must be freed with XFree.
        /// </summary>
        [DllImport(libX11)]
        public static extern int XGetWindowProperty(IntPtr display, IntPtr window, Atom property, long offset, long length,
            bool delete, Atom reqType, ref Atom actualType, ref int actualFormat, ref ulong nitems, ref ulong bytesAfter,
            ref IntPtr data);

        [DllImport(libX11)]
        public static extern int XSetSelectionOwner(IntPtr display, Atom selection, IntPtr owner, IntPtr time);

        [DllImport(libX11)]
        public static extern IntPtr XGetSelectionOwner(IntPtr display, Atom selection);

        [DllImport(libX11)]
        public static extern int XConvertSelection(IntPtr display, Atom selection, Atom target, Atom property,
            IntPtr requestor, IntPtr time);

        /// <summary>
        /// xEvent points to an unmanaged XEvent that the caller has already marshalled.
        /// </summary>
        [DllImport(libX11)]
        public static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, long eventMask, IntPtr xEvent);

        /// <summary>
        /// XPending returns the queued count without waiting, while XNextEvent blocks until an
        /// event arrives, so checking XPending first avoids blocking.
        /// </summary>
        [DllImport(libX11)]
        public static extern int XPending(IntPtr display);

        [DllImport(libX11)]
        public static extern int XNextEvent(IntPtr display, ref XEvent xEvent);

        [DllImport(libX11)]
        public static extern int XFlush(IntPtr display);

        [DllImport(libX11)]
        public static extern int XFree(IntPtr data);

        [DllImport(libXfixes)]
        public static extern bool XFixesQueryExtension(IntPtr display, ref int eventBase, ref int errorBase);

        [DllImport(libXfixes)]
        public static extern bool XFixesQueryVersion(IntPtr display, ref int major, ref int minor);

        /// <summary>
        /// Needs the extension to be present, as XFixesQueryExtension reports. eventMask selects
        /// which owner-change events are delivered.
        /// </summary>
        [DllImport(libXfixes)]
        public static extern void XFixesSelectSelectionInput(IntPtr display, IntPtr window, Atom selection, ulong eventMask);
    }
}
