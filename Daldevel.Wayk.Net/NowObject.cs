/*
 * Keeps a process-wide map from native handles to their managed wrappers, so a handle returned by
 * native code converts back to its wrapper through an explicit cast. NowChannel adds Start and
 * Stop to such a wrapper.
 */
using System;
using System.Collections.Concurrent;

namespace Daldevel.Wayk.Net
{
    public class NowObject
    {
        static readonly ConcurrentDictionary<IntPtr, NowObject> objects = new ConcurrentDictionary<IntPtr, NowObject>();

        readonly IntPtr handle;

        public NowObject(IntPtr handle)
        {
            this.handle = handle;
            // A later wrapper for the same handle replaces the earlier one. Nothing here removes
            // entries, so every wrapper stays reachable.
            objects[handle] = this;
        }

        public static explicit operator IntPtr(NowObject obj)
        {
            return obj.handle;
        }

        public static explicit operator NowObject(IntPtr handle)
        {
            // An unknown handle gives null.
            objects.TryGetValue(handle, out NowObject obj);
            return obj;
        }
    }

    public abstract class NowChannel : NowObject
    {
        protected NowChannel(IntPtr handle) : base(handle)
        {
        }

        public abstract void Start();

        public abstract void Stop();
    }
}
