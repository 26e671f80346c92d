// Stand-in for the native Wayk runtime (its NowTie/WinPR library), which cannot be had: only the calls that
// NowClipboardChannel makes, working for real. WinPR events are Linux eventfds and file-descriptor events wrap
// a given fd; waits poll them. Callbacks are kept per object by name; the host (the remote peer) hands a message
// to the channel with NowTie_Call, so the channel's event handle is never signalled. Each message that the channel
// sends goes to the peer handler that the host gave to NowClipboardChannel_New.
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    public delegate int fnClipboardRecvFormatListReq(IntPtr ctx, IntPtr formatListReq);
    public delegate int fnClipboardRecvFormatDataReq(IntPtr ctx, IntPtr formatDataReq);
    public delegate int fnClipboardRecvFormatDataRsp(IntPtr ctx, IntPtr formatDataRsp);

    // the remote peer: gets each message that the channel sends, valid during the call only
    public delegate void NowPeerHandler(IntPtr channel, IntPtr msg);

    public static unsafe class NativeNow
    {
        const uint WAIT_TIMEOUT = 0x102;
        const int EFD_NONBLOCK = 0x800;
        const short POLLIN = 1;
        const short POLLOUT = 4;

        class WinPREvent
        {
            public int fd;
            public short events;
            public bool autoReset;
            public bool ownsFd;
        }

        class Channel
        {
            public NowPeerHandler peer;
            public IntPtr eventHandle;
        }

        struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        static readonly ConcurrentDictionary<IntPtr, object> handles = new ConcurrentDictionary<IntPtr, object>();
        static readonly ConcurrentDictionary<(IntPtr, string), IntPtr> callbacks = new ConcurrentDictionary<(IntPtr, string), IntPtr>();
        static long lastHandle = 0;

        [DllImport("libc")]
        static extern int eventfd(uint initval, int flags);

        [DllImport("libc")]
        static extern int poll(PollFd* fds, ulong nfds, int timeout);

        [DllImport("libc")]
        static extern long read(int fd, long* buf, ulong count);

        [DllImport("libc")]
        static extern long write(int fd, long* buf, ulong count);

        [DllImport("libc")]
        static extern int close(int fd);

        static IntPtr AddHandle(object obj)
        {
            IntPtr handle = (IntPtr)System.Threading.Interlocked.Increment(ref lastHandle);
            handles[handle] = obj;
            return handle;
        }

        static T GetHandle<T>(IntPtr handle) where T : class
        {
            handles.TryGetValue(handle, out object obj);
            return obj as T;
        }

        static void ResetEvent(int fd)
        {
            long value;
            read(fd, &value, 8);
        }

        public static IntPtr WinPR_CreateEvent(IntPtr attributes, bool manualReset, bool initialState, IntPtr name)
        {
            return AddHandle(new WinPREvent { fd = eventfd(initialState ? 1u : 0u, EFD_NONBLOCK), events = POLLIN, autoReset = !manualReset, ownsFd = true });
        }

        // mode: 1 read, 2 write
        public static IntPtr WinPR_CreateFileDescriptorEvent(IntPtr attributes, bool manualReset, bool initialState, int fd, int mode)
        {
            return AddHandle(new WinPREvent { fd = fd, events = (short)(((mode & 1) != 0 ? POLLIN : 0) | ((mode & 2) != 0 ? POLLOUT : 0)) });
        }

        public static bool WinPR_SetEvent(IntPtr handle)
        {
            long value = 1;
            return write(GetHandle<WinPREvent>(handle).fd, &value, 8) == 8;
        }

        public static bool WinPR_CloseHandle(IntPtr handle)
        {
            WinPREvent ev = GetHandle<WinPREvent>(handle);
            if (ev != null && ev.ownsFd)
            {
                close(ev.fd);
            }

            return handles.TryRemove(handle, out _);
        }

        // waits for any one of the handles (waitAll is not served); a closed handle is never signalled
        public static uint NowTie_WaitForMultipleObjects(uint count, IntPtr[] handles, bool waitAll, uint milliseconds)
        {
            WinPREvent[] events = new WinPREvent[count];
            PollFd* fds = stackalloc PollFd[(int)count];
            for (int i = 0; i < count; i++)
            {
                events[i] = GetHandle<WinPREvent>(handles[i]);
                fds[i] = new PollFd { fd = events[i]?.fd ?? -1, events = events[i]?.events ?? 0 };
            }

            if (poll(fds, count, (int)milliseconds) > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    if (fds[i].revents != 0)
                    {
                        if (events[i].autoReset)
                        {
                            ResetEvent(events[i].fd);
                        }

                        return (uint)i;
                    }
                }
            }

            return WAIT_TIMEOUT;
        }

        public static uint NowTie_WaitForSingleObject(IntPtr handle, uint milliseconds)
        {
            return NowTie_WaitForMultipleObjects(1, new[] { handle }, false, milliseconds);
        }

        public static int NowTie_SetCallback(IntPtr obj, IntPtr name, IntPtr callback)
        {
            var key = (obj, Marshal.PtrToStringUTF8(name));
            if (callback == IntPtr.Zero)
            {
                return callbacks.TryRemove(key, out _) ? 1 : 0;
            }

            callbacks[key] = callback;
            return 1;
        }

        // the host's way in: calls the callback that obj registered under name, 0 when there is none
        public static int NowTie_Call(IntPtr obj, string name, IntPtr arg)
        {
            return callbacks.TryGetValue((obj, name), out IntPtr callback) ? ((delegate* unmanaged<IntPtr, IntPtr, int>)callback)(obj, arg) : 0;
        }

        // the host's way to make a channel handle whose sent messages go to peer
        public static IntPtr NowClipboardChannel_New(NowPeerHandler peer)
        {
            return AddHandle(new Channel { peer = peer });
        }

        public static void NowClipboardChannel_Start(IntPtr channel)
        {
            GetHandle<Channel>(channel).eventHandle = WinPR_CreateEvent(IntPtr.Zero, true, false, IntPtr.Zero);
        }

        public static void NowClipboardChannel_Stop(IntPtr channel)
        {
            WinPR_CloseHandle(GetHandle<Channel>(channel).eventHandle);
        }

        public static IntPtr NowClipboardChannel_GetEventHandle(IntPtr channel)
        {
            return GetHandle<Channel>(channel).eventHandle;
        }

        // nothing is queued: the peer's messages come through NowTie_Call
        public static int NowClipboardChannel_CheckEventHandle(IntPtr channel)
        {
            return 1;
        }

        public static int NowClipboardChannel_SendFormatListReq(IntPtr channel, IntPtr msg)
        {
            return Send(channel, msg);
        }

        public static int NowClipboardChannel_SendFormatListRsp(IntPtr channel, IntPtr msg)
        {
            return Send(channel, msg);
        }

        public static int NowClipboardChannel_SendFormatDataReq(IntPtr channel, IntPtr msg)
        {
            return Send(channel, msg);
        }

        public static int NowClipboardChannel_SendFormatDataRsp(IntPtr channel, IntPtr msg)
        {
            return Send(channel, msg);
        }

        static int Send(IntPtr channel, IntPtr msg)
        {
            GetHandle<Channel>(channel).peer(channel, msg);
            return 1;
        }
    }
}
