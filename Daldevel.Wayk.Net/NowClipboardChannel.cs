/*
 * Bridges the local X11 CLIPBOARD selection and a remote peer's clipboard channel in both
 * directions. Native callbacks for format lists, data requests and data responses run under the
 * channelMre lock, while a worker thread started by Start waits on the stop, channel and X
 * connection handles and drains X events under the same lock. Peer formats map to local ids
 * through NowVirtualClipboard and the mappings table, and X requests needing peer data wait in
 * xselrsp until the peer answers. Payloads of maxDataSize bytes or more use the X INCR protocol
 * through pendingIncr. Initialize must run before the thread starts, and Stop joins it before X
 * resources are released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Daldevel.Wayk.Native;
using static Daldevel.Wayk.Native.NativeNow;
using static Daldevel.Wayk.Net.NativeLibX11;

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// Holds both the X11 connection state and the peer format mappings for one channel; the public
    /// OnEnter and OnLeave switch whether local clipboard changes are forwarded.
    /// </summary>
    public class NowClipboardChannel : NowChannel
    {
        public NowClipboardChannel(IntPtr context) : base(context)
        {
        }

        private delegate void OnChannelHandler();
        /// <summary>
        /// onStart and onStop stay null until Initialize and Uninitialize assign them, so Start and
        /// Stop invoke OnStart or OnStop only after those setup steps have run.
        /// </summary>
        private event OnChannelHandler onStart;
        private event OnChannelHandler onStop;

        /// <summary>
        /// Keeping the delegates in readonly fields keeps them reachable for as long as the channel
        /// lives, so the function pointers handed to native code in RegisterCallbacks stay valid.
        /// </summary>
        readonly fnClipboardRecvFormatDataReq onRecvFormatDataReq = OnRecvFormatDataReq;
        readonly fnClipboardRecvFormatListReq onRecvFormatListReq = OnRecvFormatListReq;
        readonly fnClipboardRecvFormatDataRsp onRecvFormatDataRsp = OnRecvFormatDataRsp;

        /// <summary>
        /// Serves as both the lock that serialises native callbacks with X event handling and a
        /// flag: callbacks set it while they run, and the worker thread spins until it is cleared
        /// before taking the lock.
        /// </summary>
        ManualResetEventSlim channelMre = new ManualResetEventSlim();

        /// <summary>
        /// These match the X11 StructureNotifyMask and PropertyChangeMask bits passed to
        /// XSelectInput.
        /// </summary>
        const long STRUCTURE_NOTIFY_MASK = 1L << 17;
        const long PROPERTY_CHANGE_MASK = 1L << 22;

        private NowVirtualClipboard vClipboard;

        /// <summary>
        /// Manual-reset and initially unsignaled; Stop signals it to end the worker loop, OnStop
        /// closes it, and Initialize creates a new one when it is zero so the channel can start
        /// again.
        /// </summary>
        IntPtr stopEvent = NativeNow.WinPR_CreateEvent(IntPtr.Zero, true, false, IntPtr.Zero);

        /// <summary>
        /// X connection file descriptor; Initialize wraps it in x11Event so the worker wakes when X
        /// data is readable.
        /// </summary>
        int xfds = 0;
        Thread thread;
        IntPtr x11Event = IntPtr.Zero;
        IntPtr channelEvent = IntPtr.Zero;
        IntPtr renderEvent = IntPtr.Zero;
        bool initialized = false;

        /// <summary>
        /// When false, incoming peer format lists do not claim the local selection, and local
        /// clipboard changes are counted in changeCount but not sent; OnEnter catches up.
        /// </summary>
        bool focus = true;
        /// <summary>
        /// changeCount increments each time TARGETS arrive from another owner; OnLeave copies it to
        /// ownerChangeCount so OnEnter can tell whether anything changed while focus was lost.
        /// </summary>
        int changeCount = 0;
        int ownerChangeCount = 0;
        /// <summary>
        /// Names advertised in reply to a local TARGETS request, rebuilt from peer formats by
        /// BuildTargetList or replaced with the local owner's list.
        /// </summary>
        string[] targets = new string[0];
        NowClipboardFormatMappings mappings;

        IntPtr window = IntPtr.Zero;
        IntPtr display = IntPtr.Zero;
        IntPtr owner = IntPtr.Zero;
        IntPtr root_window = IntPtr.Zero;
        /// <summary>
        /// Unmanaged copy of a SelectionNotify reply that is held back while the peer fetches the
        /// data; RecvFormatDataRsp sends it and frees it.
        /// </summary>
        IntPtr xselrsp = IntPtr.Zero;

        /// <summary>
        /// Local format id the peer last asked for; ProcessSelectionNotifyEvent and IncrRequest use
        /// it to convert and label the data returned to the peer.
        /// </summary>
        uint clientRequestedFormatId = 0;
        NativeLibX11.Atom clientRequestedFormatAtom = 0;
        uint numTargets = 0;
        /// <summary>
        /// Stamped into outgoing messages and advanced after each format list request is sent.
        /// </summary>
        ushort sequenceId = 0;
        uint renderFormatId = 0;
        uint renderFormatSize = 0;
        IntPtr renderFormatData = IntPtr.Zero;

        /// <summary>
        /// Chunk threshold for outgoing INCR transfers, set in Initialize from the server's maximum
        /// request size.
        /// </summary>
        long maxDataSize = 0L;

        /// <summary>
        /// XFixes event types are relative to xfixes_event_base, so its selection notify event is
        /// recognised as the base plus this offset.
        /// </summary>
        const int X_FIXES_SELECTION_NOTIFY = 0;
        const int X_FIXES_SELECTION_OWNER_NOTIFY = 0;
        /// <summary>
        /// Value returned by the wait functions when the handle is signaled.
        /// </summary>
        const uint WAIT_OBJECT_0 = 0;

        NativeLibX11.Atom atom_clipboard = NativeLibX11.Atom.None;
        NativeLibX11.Atom atom_timestamp = NativeLibX11.Atom.None;
        NativeLibX11.Atom atom_incr = NativeLibX11.Atom.None;
        NativeLibX11.Atom atom_targets = NativeLibX11.Atom.None;
        /// <summary>
        /// Atom of the property on our window where converted selections are delivered; it is also
        /// watched on the root window.
        /// </summary>
        NativeLibX11.Atom atom_property = NativeLibX11.Atom.None;
        NativeLibX11.Atom atom_identity = NativeLibX11.Atom.None;

        int xfixes_event_base = 0;
        int xfixes_error_base = 0;

        /// <summary>
        /// State of the one INCR transfer in progress, in either direction; status selects which
        /// PropertyNotify events drive it.
        /// </summary>
        NowClipboardIncrInfo pendingIncr;

        private void RegisterCallbacks()
        {
            // Names must match the callback names the native channel looks up; RemoveCallbacks
            // clears the same three.
            SetCallback("RecvFormatListReq", onRecvFormatListReq);
            SetCallback("RecvFormatDataReq", onRecvFormatDataReq);
            SetCallback("RecvFormatDataRsp", onRecvFormatDataRsp);
        }

        private void RemoveCallbacks()
        {
            RemoveCallback("RecvFormatListReq");
            RemoveCallback("RecvFormatDataReq");
            RemoveCallback("RecvFormatDataRsp");
        }

        /// <summary>
        /// Entry point for a peer data request. The context pointer is converted back to the
        /// channel; a null result returns 0, otherwise the request is handled under the channel
        /// lock and 1 is returned.
        /// </summary>
        static int OnRecvFormatDataReq(IntPtr ctx, IntPtr formatdatareq)
        {
            NowClipboardChannel ch = (NowClipboardChannel)(NowObject)ctx;
            if (ch == null) return 0;

            // Setting channelMre before handling makes the worker thread spin instead of competing
            // for the lock, and Reset lets it continue.
            lock (ch.channelMre)
            {
                ch.channelMre.Set();
                ch.RecvFormatDataReq(formatdatareq);
                ch.channelMre.Reset();
            }

            return 1;
        }

        /// <summary>
        /// Starts fetching local clipboard data for the peer: it maps the peer's format id to a
        /// local id and name, then asks the current X owner to convert CLIPBOARD into atom_property
        /// on our window. The data reaches the peer later, when ProcessSelectionNotifyEvent handles
        /// the resulting SelectionNotify.
        /// </summary>
        void RecvFormatDataReq(IntPtr formatdatareq)
        {
            NowClipboardFormatDataReqMsg dataReq = Marshal.PtrToStructure<NowClipboardFormatDataReqMsg>(formatdatareq);
            uint localId = 0, nextId = 0;
            String name = String.Empty;

            // With no mapping for the remote id, localId stays 0 and the name keeps its initial
            // value.
            var mapping = GetFormatMappingByRemoteId(dataReq.formatId);
            if (mapping != null)
            {
                localId = mapping.Value.localId;
                name = mapping.Value.name.ToString();
            }

            clientRequestedFormatId = localId;
            clientRequestedFormatAtom = XInternAtom(display, name, false);
            // When no atom is available the peer gets an immediate response with flags 0x80,
            // format id 0 and no data, and no X request is made.
            if (clientRequestedFormatAtom == NativeLibX11.Atom.None)
            {
                NowClipboardFormatDataRspMsg rspMsg = new NowClipboardFormatDataRspMsg
                {
                    subtype = (byte)NowClipboardSubType.FormatDataRsp,
                    flags = 0x80,
                    formatId = 0,
                    formatData = IntPtr.Zero,
                    formatSize = 0x00000000
                };
                SendFormatDataRsp(rspMsg);
                return;
            }

            IntPtr data = IntPtr.Zero;
            uint len = 0;
            // Calling ConvertDataFormat with no data only asks which local format should be
            // requested from X to produce the wanted one; data and len are not used afterward.
            nextId = vClipboard.ConvertDataFormat(clientRequestedFormatId, IntPtr.Zero, 0, ref data, ref len);
            NativeLibX11.Atom request_target = XInternAtom(display, vClipboard.GetFormatName(nextId), false);
            XConvertSelection(display, atom_clipboard, request_target,
                    atom_property, window, 0);
            XFlush(display);
        }

        /// <summary>
        /// Same lock and return pattern as OnRecvFormatDataReq, for the peer's data answering a
        /// local X request.
        /// </summary>
        static int OnRecvFormatDataRsp(IntPtr ctx, IntPtr formatdatarsp)
        {
            NowClipboardChannel ch = (NowClipboardChannel)(NowObject)ctx;
            if (ch == null) return 0;

            lock (ch.channelMre)
            {
                ch.channelMre.Set();
                ch.RecvFormatDataRsp(formatdatarsp);
                ch.channelMre.Reset();
            }

            return 1;
        }

        /// <summary>
        /// Finishes a local X SelectionRequest that ProcessSelectionRequestEvent deferred: it
        /// converts the peer's data to the format named by the saved event's target, writes it to
        /// the requestor's property directly or by starting an INCR send, then sends the saved
        /// SelectionNotify and frees it. Without a saved event the response is ignored.
        /// </summary>
        unsafe void RecvFormatDataRsp(IntPtr formatdatarsp)
        {
            NowClipboardFormatDataRspMsg dataRsp = Marshal.PtrToStructure<NowClipboardFormatDataRspMsg>(formatdatarsp);
            if (xselrsp == IntPtr.Zero)
            {
                return;
            }

            XEvent xEvent = Marshal.PtrToStructure<XEvent>(xselrsp);
            XSelectionEvent xSelectionEvent = xEvent.SelectionEvent;
            string targetName = GetXAtomName((NativeLibX11.Atom)(long)xSelectionEvent.target);

            renderFormatId = vClipboard.GetFormatId(targetName);
            // When ConvertDataFormat returns the same id it was given, the peer data is used as it
            // arrived.
            if (vClipboard.ConvertDataFormat(renderFormatId, dataRsp.formatData, dataRsp.formatSize, ref renderFormatData, ref renderFormatSize) == renderFormatId)
            {
                renderFormatData = dataRsp.formatData;
                renderFormatSize = dataRsp.formatSize;
            }

            // A zero property means the request was refused, so nothing is written but the notify
            // is still sent.
            if (xSelectionEvent.property != IntPtr.Zero)
            {
                // Payloads of maxDataSize bytes or more start an INCR send: the data is copied
                // into pendingIncr, the requestor's property gets type INCR holding the total
                // size, and each later Deleted notification on that window sends the next chunk
                // through IncrResponse. For example with maxDataSize 16383, a 20000-byte payload
                // goes by INCR while 16000 bytes are written in one property.
                if (renderFormatSize >= maxDataSize)
                {
                    if (pendingIncr.buffer != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(pendingIncr.buffer);
                    }

                    pendingIncr.buffer = Marshal.AllocHGlobal((int)renderFormatSize);
                    CopyMemory(renderFormatData, ref pendingIncr.buffer, renderFormatSize);
                    pendingIncr.buffer_mem = renderFormatSize;
                    pendingIncr.buffer_len = 0;
                    pendingIncr.status = (uint)NowClipboardIncrInfo.PendingIncrStatus.Send;
                    pendingIncr.window = xSelectionEvent.requestor;
                    pendingIncr.atom_property = xSelectionEvent.property;
                    pendingIncr.atom_target = xSelectionEvent.target;
                    // Property-change events on the requestor window let
                    // ProcessPropertyNotifyEvent see it delete the property.
                    XSelectInput(display, xSelectionEvent.requestor, PROPERTY_CHANGE_MASK);

                    long size = renderFormatSize;
                    XChangeProperty(display, xSelectionEvent.requestor, (NativeLibX11.Atom)(long)xSelectionEvent.property,
                        atom_incr, 32, (int)NativeLibX11.PropMode.Replace, new IntPtr(&size), 1);
                }
                else
                {
                    XChangeProperty(display, xSelectionEvent.requestor, (NativeLibX11.Atom)(long)xSelectionEvent.property,
                        (NativeLibX11.Atom)(long)xSelectionEvent.target, 8, (int)NativeLibX11.PropMode.Replace, renderFormatData, (int)renderFormatSize);
                }
            }

            xEvent.SelectionEvent = xSelectionEvent;
            IntPtr xEventPtr = Marshal.AllocHGlobal(Marshal.SizeOf(xEvent));
            Marshal.StructureToPtr(xSelectionEvent, xEventPtr, false);

            // The requestor learns the result from this event; afterwards the saved copy is freed
            // and renderFormatData cleared for the next request.
            XSendEvent(display, xSelectionEvent.requestor, false, 0, xEventPtr);
            XFlush(display);

            Marshal.FreeHGlobal(xEventPtr);

            Marshal.FreeHGlobal(xselrsp);
            xselrsp = IntPtr.Zero;
            renderFormatData = IntPtr.Zero;
        }

        /// <summary>
        /// Copies exactly size bytes from source to the address held in destination; destination
        /// itself is not changed.
        /// </summary>
        unsafe void CopyMemory(IntPtr source, ref IntPtr destination, uint size)
        {
            Buffer.MemoryCopy(source.ToPointer(), destination.ToPointer(), size, size);
        }

        /// <summary>
        /// Same lock and return pattern as the other callbacks, for a new format list from the
        /// peer.
        /// </summary>
        static int OnRecvFormatListReq(IntPtr ctx, IntPtr formatlistreq)
        {
            NowClipboardChannel ch = (NowClipboardChannel)(NowObject)ctx;
            if (ch == null) return 0;

            lock (ch.channelMre)
            {
                ch.channelMre.Set();
                ch.RecvFormatListReq(formatlistreq);
                ch.channelMre.Reset();
            }

            return 1;
        }

        /// <summary>
        /// Takes in the peer's advertised format list: each format is registered locally and
        /// recorded as a remote-to-local mapping, then, if focused, the local format set and
        /// TARGETS list are rebuilt and our window claims CLIPBOARD so local applications paste
        /// from the peer. A format list response echoing the request's sequence id is sent in every
        /// case.
        /// </summary>
        void RecvFormatListReq(IntPtr formatlistreq)
        {
            NowClipboardFormatListReqMsg formatListReq = Marshal.PtrToStructure<NowClipboardFormatListReqMsg>(formatlistreq);
            NowClipboardFormatListRspMsg formatListRsp = new NowClipboardFormatListRspMsg
            {
                subtype = (byte)NowClipboardSubType.FormatListRsp,
                flags = 0,
                sequenceId = formatListReq.sequenceId,
            };

            List<uint> localFormatIds = new List<uint>();
            NowClipboardFormatMapping[] formatMapping = new NowClipboardFormatMapping[256];

            // The mapping table is replaced, not merged; count restarts at zero.
            mappings.count = 0;

            // At most 256 formats are taken, and never more than the count or the items array
            // allow; for example a list claiming 300 formats fills 256 mappings.
            for (int index = 0; index < formatListReq.formats.count &&
                index < formatMapping.Length && index < formatListReq.formats.items.Length; index++)
            {
                var def = formatListReq.formats.items[index];
                NowClipboardFormatMapping mapping = new NowClipboardFormatMapping()
                {
                    name = def.name,
                    remoteId = def.id,
                };

                mapping.localId = vClipboard.RegisterFormat(mapping.name.ToString());
                localFormatIds.Add(mapping.localId);
                formatMapping[index] = mapping;
                mappings.count++;
            }

            mappings.items = formatMapping;

            // Without focus the mappings are still updated but the selection is not claimed.
            if (focus)
            {
                vClipboard.SetDataFormats(localFormatIds.ToArray());
                BuildTargetList();

                XSetSelectionOwner(display, atom_clipboard, window, 0);
                XFlush(display);
            }

            NowClipboardMsg clipboardMsg = new NowClipboardMsg()
            {
                formatListRsp = formatListRsp,
            };

            IntPtr clipboardMsgPtr = Marshal.AllocHGlobal(Marshal.SizeOf(clipboardMsg));
            Marshal.StructureToPtr(clipboardMsg, clipboardMsgPtr, false);

            NowClipboardChannel_SendFormatListRsp((IntPtr)this, clipboardMsgPtr);
            Marshal.FreeHGlobal(clipboardMsgPtr);
        }

        /// <summary>
        /// Fills targets with TIMESTAMP, TARGETS and each named local format, in that order. The
        /// array is sized count plus 2; duplicate and empty names are skipped, so their slots stay
        /// null at the end, and numTargets is the full array length. For example three formats
        /// where one name is empty give an array of 5 with one null slot and numTargets 5.
        /// </summary>
        void BuildTargetList()
        {
            uint count = 0;
            uint[] formatIds = new uint[256];
            int formatIndex = 0;

            count = vClipboard.GetDataFormats(formatIds, 256);
            targets = new string[count + 2]; // +2 for "TARGETS" and "TIMESTAMP" extra entries

            AddTargetToList("TIMESTAMP", ref formatIndex);
            AddTargetToList("TARGETS", ref formatIndex);

            for (int i = 0; i < count; i++)
            {
                var name = vClipboard.GetFormatName(formatIds[i]);
                if (!String.IsNullOrEmpty(name))
                {
                    AddTargetToList(name, ref formatIndex);
                }
            }

            numTargets = (uint)targets.Length;
        }

        /// <summary>
        /// Stores name at index and advances it, unless the name is already in the array.
        /// </summary>
        void AddTargetToList(String name, ref int index)
        {
            if (targets.Contains(name))
                return;

            targets[index++] = name;
        }

        /// <summary>
        /// Advertises the local X owner's formats to the peer. Each format with a name of 1 to 255
        /// characters becomes a definition carrying its id and a zero-terminated name in a 256-byte
        /// buffer; the mapping table is rebuilt from those definitions, the message is sent with
        /// the current sequenceId, and the id is advanced.
        /// </summary>
        unsafe void SendFormatListReq()
        {
            uint index;
            uint[] formatIds = new uint[256];
            NowClipboardFormatList formatList = new NowClipboardFormatList()
            {
                items = new NowClipboardFormatDef[256]
            };

            NowClipboardFormatListReqMsg formatListReq = new NowClipboardFormatListReqMsg
            {
                subtype = (byte)NowClipboardSubType.FormatListReq,
                flags = 0,
                sequenceId = this.sequenceId,
            };

            index = vClipboard.GetDataFormats(formatIds, 256);
            for (int i = 0; i < index; i++)
            {
                NowClipboardFormatDef fmt = new NowClipboardFormatDef();

                fmt.id = formatIds[i];
                String formatName = vClipboard.GetFormatName(fmt.id);
                if ((String.IsNullOrEmpty(formatName) == false) && (formatName.Length <= 0xff))
                {
                    fmt.name.len = (byte)formatName.Length;
                    fmt.name.str = new byte[256];
                    using (NativeUtf8String str = (NativeUtf8String)formatName)
                    {
                        fixed (byte* namePtr = fmt.name.str)
                        {
                            Buffer.MemoryCopy(str.Handle.ToPointer(), namePtr, fmt.name.str.Length, formatName.Length);
                        }
                    }

                    // len is at most 255, so the terminator always fits in the 256-byte buffer.
                    fmt.name.str[fmt.name.len] = 0;
                    formatList.items[formatList.count] = fmt;
                    formatList.count++;
                }
            }

            formatListReq.formats = formatList;
            // The mappings are rebuilt from what is advertised, with remoteId set to the
            // advertised id, so a later data request from the peer for one of these ids resolves
            // through GetFormatMappingByRemoteId.
            mappings.items = new NowClipboardFormatMapping[formatList.count];
            for (int i = 0; i < formatList.count; i++)
            {
                var remoteFormat = formatList.items[i];
                var mapping = new NowClipboardFormatMapping();

                mapping.remoteId = remoteFormat.id;
                mapping.name = remoteFormat.name;
                mapping.localId = vClipboard.RegisterFormat(remoteFormat.name.ToString());
                formatIds[index++] = mapping.localId;
                mappings.items[i] = mapping;
            }

            mappings.count = formatList.count;

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NowClipboardFormatListReqMsg)));
            Marshal.StructureToPtr(formatListReq, ptr, false);

            NowClipboardChannel_SendFormatListReq((IntPtr)this, ptr);
            // The modulo keeps the id below 0xFFFF: 65533 becomes 65534, and 65534 wraps to 0.
            sequenceId = (ushort)((sequenceId + 1) % 0xFFFF);

            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Marshals the message into temporary unmanaged memory, hands it to the native channel and
        /// frees it after the call returns.
        /// </summary>
        void SendFormatDataRsp(NowClipboardFormatDataRspMsg formatDataRsp)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NowClipboardFormatDataRspMsg)));
            Marshal.StructureToPtr(formatDataRsp, ptr, false);

            NowClipboardChannel_SendFormatDataRsp((IntPtr)this, ptr);
            Marshal.FreeHGlobal(ptr);
        }

        void SendFormatDataReq(NowClipboardFormatDataReqMsg formatDataReq)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NowClipboardFormatDataReqMsg)));
            Marshal.StructureToPtr(formatDataReq, ptr, false);

            NowClipboardChannel_SendFormatDataReq((IntPtr)this, ptr);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Receives one step of an incoming INCR transfer after the owner wrote a new chunk to our
        /// property. The format must be 8-bit, otherwise the property is deleted and nothing is
        /// kept. A zero-length chunk marks the end: the collected buffer is converted, sent to the
        /// peer as the data response and released. Otherwise the chunk is appended to
        /// pendingIncr.buffer, any remainder is read in further calls, and deleting the property
        /// asks the owner for the next chunk.
        /// </summary>
        unsafe void IncrRequest()
        {
            int format = 0;
            IntPtr data = IntPtr.Zero;
            NativeLibX11.Atom type = NativeLibX11.Atom.None;
            ulong itemCount = 0;
            ulong remainingBytes = 0;
            ulong offset = 0;

            // The length argument is in 32-bit units, so 4096 covers up to 16384 bytes per read.
            XGetWindowProperty(display, pendingIncr.window, (NativeLibX11.Atom)(long)pendingIncr.atom_property,
               0, 4096, false, (NativeLibX11.Atom)(long)pendingIncr.atom_target, ref type, ref format,
               ref itemCount, ref remainingBytes, ref data);

            if (format != 8)
            {
                XDeleteProperty(display, pendingIncr.window, (NativeLibX11.Atom)(long)pendingIncr.atom_property);
                XFlush(display);
                XFree(data);
                return;
            }

            if (itemCount == 0)
            {
                IntPtr clipData = IntPtr.Zero;
                uint clipLen = 0;

                // As elsewhere, an unchanged id from ConvertDataFormat means the collected bytes
                // are sent without conversion.
                if (vClipboard.ConvertDataFormat(clientRequestedFormatId, pendingIncr.buffer, (uint)pendingIncr.buffer_mem, ref clipData, ref clipLen) == clientRequestedFormatId)
                {
                    clipData = pendingIncr.buffer;
                    clipLen = (uint)pendingIncr.buffer_len;
                }

                NowClipboardFormatDataRspMsg datarsp = new NowClipboardFormatDataRspMsg()
                {
                    flags = 0,
                    subtype = (byte)NowClipboardSubType.FormatDataRsp,
                    sequenceId = this.sequenceId,
                    formatId = clientRequestedFormatId,
                    formatSize = clipLen,
                    formatData = clipData
                };

                SendFormatDataRsp(datarsp);
                pendingIncr.status = (uint)NowClipboardIncrInfo.PendingIncrStatus.Done;
                pendingIncr.buffer_len = 0;
                Marshal.FreeHGlobal(pendingIncr.buffer);
                pendingIncr.buffer = IntPtr.Zero;
                XFree(data);
                return;
            }

            // The first chunk sizes the buffer to the bytes reported for this property; later the
            // buffer grows only when already full, to the filled length plus this chunk's size.
            // For example a first chunk of 4000 bytes with 1000 remaining allocates 5000.
            if (pendingIncr.buffer == IntPtr.Zero)
            {
                pendingIncr.buffer_mem = itemCount + remainingBytes;
                pendingIncr.buffer = Marshal.AllocHGlobal((int)pendingIncr.buffer_mem);
                pendingIncr.buffer_len = 0;
            }
            else if (pendingIncr.buffer_len >= pendingIncr.buffer_mem)
            {
                ulong newSize = pendingIncr.buffer_len + itemCount + remainingBytes;
                IntPtr newBuffer = Marshal.AllocHGlobal((int)newSize);
                Buffer.MemoryCopy(pendingIncr.buffer.ToPointer(), newBuffer.ToPointer(), newSize, pendingIncr.buffer_len);
                Marshal.FreeHGlobal(pendingIncr.buffer);
                pendingIncr.buffer_mem = newSize;
                pendingIncr.buffer = newBuffer;
            }

            IntPtr incr = pendingIncr.buffer;
            incr += (int)pendingIncr.buffer_len;

            if (data != IntPtr.Zero)
            {
                Buffer.MemoryCopy(data.ToPointer(), incr.ToPointer(), itemCount, itemCount);
                pendingIncr.buffer_len += itemCount;
                incr += (int)itemCount;
                XFree(data);
            }

            // offset counts bytes already read; dividing it by 4 turns it into the 32-bit offset
            // XGetWindowProperty expects.
            offset = itemCount;

            while (remainingBytes > 0)
            {
                XFlush(display);

                XGetWindowProperty(display, pendingIncr.window, (NativeLibX11.Atom)(long)pendingIncr.atom_property,
                    (long)offset / 4, 4096, false, (NativeLibX11.Atom)(long)pendingIncr.atom_target, ref type,
                    ref format, ref itemCount, ref remainingBytes, ref data);

                offset += itemCount;
                Buffer.MemoryCopy(data.ToPointer(), incr.ToPointer(), itemCount, itemCount);
                pendingIncr.buffer_len += itemCount;
                incr += (int)itemCount;

                XFree(data);
            }

            // Deleting the property is the signal for the owner to write the next chunk.
            XDeleteProperty(display, pendingIncr.window, (NativeLibX11.Atom)(long)pendingIncr.atom_property);
            XFlush(display);
        }

        /// <summary>
        /// Sends the next outgoing INCR chunk after the requestor deleted the previous one. Each
        /// chunk is at most maxDataSize bytes; once everything is sent, the next call writes a
        /// zero-length property, which ends the transfer, and the buffer is freed. For example
        /// 40000 bytes with maxDataSize 16383 go as 16383, 16383 and 7234 bytes, then an empty
        /// chunk.
        /// </summary>
        unsafe void IncrResponse()
        {
            ulong len = Math.Min(pendingIncr.buffer_mem - pendingIncr.buffer_len, (ulong)maxDataSize);
            XChangeProperty(display, pendingIncr.window, (NativeLibX11.Atom)(long)pendingIncr.atom_property, (NativeLibX11.Atom)(long)pendingIncr.atom_target,
                8, (int)NativeLibX11.PropMode.Replace, pendingIncr.buffer + (int)pendingIncr.buffer_len, (int)len);
            XFlush(display);
            pendingIncr.buffer_len += len;

            if (len == 0)
            {
                pendingIncr.status = (uint)NowClipboardIncrInfo.PendingIncrStatus.Done;
                Marshal.FreeHGlobal(pendingIncr.buffer);
                pendingIncr.buffer = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Runs through onStart only after Initialize completed; creates renderEvent and starts the
        /// worker thread that owns X event processing.
        /// </summary>
        void OnStart()
        {
            renderEvent = WinPR_CreateEvent(IntPtr.Zero, true, false, IntPtr.Zero);

            thread = new Thread(NowClipboardThread);
            thread.Start();
        }

        /// <summary>
        /// Worker loop: it waits with no timeout for the stop, channel or X handle, leaves as soon
        /// as the stop event is signaled, and otherwise drains pending X events under channelMre.
        /// </summary>
        void NowClipboardThread()
        {
            uint count;
            IntPtr[] events = new IntPtr[8];

            while (true)
            {
                // The channel handle is fetched again on every pass rather than cached.
                channelEvent = this.GetEventHandle();

                count = 0;
                events[count++] = stopEvent;
                events[count++] = channelEvent;
                events[count++] = x11Event;

                NowTie_WaitForMultipleObjects(count, events, false, 0xFFFFFFFF);

                if (NowTie_WaitForSingleObject(stopEvent, 0) == WAIT_OBJECT_0)
                {
                    break;
                }

                // Spins while a native callback is running so X events are not processed in the
                // middle of one.
                while (channelMre.IsSet)
                    ;

                lock (channelMre)
                {
                    if (NowTie_WaitForSingleObject(x11Event, 0) == WAIT_OBJECT_0)
                    {
                        X11_CheckEventHandle();
                    }
                }
            }
        }

        /// <summary>
        /// Processes every queued X event before returning, so a single wakeup of x11Event handles
        /// all that arrived; it always returns 1.
        /// </summary>
        int X11_CheckEventHandle()
        {
            while (XPending(display) > 0)
            {
                XEvent ev = new XEvent();
                XNextEvent(display, ref ev);
                ProcessXEvent(ev);
            }

            return 1;
        }

        /// <summary>
        /// Routes an X event to its handler; the XFixes check comes first because its type number
        /// is only known at run time. Other event types are ignored.
        /// </summary>
        unsafe void ProcessXEvent(XEvent xEvent)
        {
            if ((int)xEvent.type == xfixes_event_base + X_FIXES_SELECTION_NOTIFY)
            {
                // The XFixes event shares the XEvent storage, so its fields are read by
                // reinterpreting the same bytes.
                XFixesSelectionNotifyEvent notify = *((XFixesSelectionNotifyEvent*)&xEvent);
                ProcessXFixesSelectionNotifyEvent(notify);
                return;
            }

            switch (xEvent.type)
            {
                case XEventName.SelectionNotify:
                    ProcessSelectionNotifyEvent(xEvent);
                    break;

                case XEventName.SelectionRequest:
                    ProcessSelectionRequestEvent(xEvent);
                    break;

                case XEventName.SelectionClear:
                    ProcessSelectionClearEvent(xEvent);
                    break;

                case XEventName.PropertyNotify:
                    ProcessPropertyNotifyEvent(xEvent);
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Reacts to a CLIPBOARD owner change reported by XFixes. When another client took
        /// ownership, it records that owner and asks it to convert TARGETS into our property, which
        /// leads to ProcessSelectionNotifyEvent.
        /// </summary>
        void ProcessXFixesSelectionNotifyEvent(XFixesSelectionNotifyEvent notify)
        {
            if (notify.subtype == X_FIXES_SELECTION_OWNER_NOTIFY)
            {
                if ((long)notify.selection != (long)atom_clipboard)
                {
                    return;
                }

                if (notify.owner == window)
                {
                    /* if we are the new clipboard owner, nothing to do */
                    return;
                }

                if (XGetSelectionOwner(display, atom_clipboard) == window)
                {
                    /*
                     * if we still own the clipboard, nothing to do
                     * (checking again due to potential delay between notification and fetching the data)
                     */
                    return;
                }

                owner = XGetSelectionOwner(display, atom_clipboard);
                XConvertSelection(display, atom_clipboard, atom_targets,
                    atom_property, window, notify.timestamp);
                XFlush(display);
            }
        }

        /// <summary>
        /// Handles the answer to one of our XConvertSelection calls. A TARGETS answer refreshes the
        /// local format set and, when the owner is another client, counts a change and sends the
        /// peer a format list if focused. Any other target carries data the peer asked for in
        /// RecvFormatDataReq; it is sent back as a data response or, for INCR, handed to
        /// IncrRequest.
        /// </summary>
        void ProcessSelectionNotifyEvent(XEvent xEvent)
        {
            List<uint> localSupportedFormatIds = new List<uint>();
            XSelectionEvent xSelectionEvent = xEvent.SelectionEvent;
            owner = XGetSelectionOwner(display, atom_clipboard);

            if ((long)xSelectionEvent.target == (long)atom_targets)
            {
                /* rsp to TARGETS */
                if (xSelectionEvent.property != IntPtr.Zero)
                {
                    string[] targetList = GetTargetList();

                    foreach (String name in targetList)
                    {
                        if (!String.IsNullOrEmpty(name) && (name.Length <= 0xff))
                        {
                            uint localFormatId = vClipboard.RegisterFormat(name);
                            localSupportedFormatIds.Add(localFormatId);
                        }
                    }

                    vClipboard.SetDataFormats(localSupportedFormatIds.ToArray());
                    targets = targetList;
                    numTargets = (uint)targetList.Length;

                    if (owner != window)
                    {
                        changeCount++;

                        if (focus)
                        {
                            SendFormatListReq();
                        }
                    }
                }
            }
            else
            {
                NativeLibX11.Atom re_target = NativeLibX11.Atom.None;
                NativeLibX11.Atom format_type = NativeLibX11.Atom.None;
                /* rsp to request converted data from selected format */
                IntPtr data = IntPtr.Zero;
                IntPtr dataConverted = IntPtr.Zero;
                int actualFormat = 0;
                uint actualDataLength = 0;
                ulong nItems = 0;
                ulong bytesAfter = 0;
                NowClipboardFormatDataRspMsg formatDataRsp = new NowClipboardFormatDataRspMsg()
                {
                    subtype = (byte)NowClipboardSubType.FormatDataRsp,
                    sequenceId = sequenceId,
                };

                /* To be safe, request convert format data */
                IntPtr dataConv = IntPtr.Zero;
                uint dataConvSize = 0;

                // The same conversion query as in RecvFormatDataReq recovers the target actually
                // requested from X, used as the type when reading the property.
                uint dstFormatId = vClipboard.ConvertDataFormat(clientRequestedFormatId, IntPtr.Zero, 0, ref dataConv, ref dataConvSize);
                re_target = XInternAtom(display, vClipboard.GetFormatName(dstFormatId), true);

                // A zero-length read returns only the type and, in bytesAfter, the full size of
                // the property.
                XGetWindowProperty(display, window, atom_property, 0,
                    0, false, NativeLibX11.Atom.None, ref format_type, ref actualFormat,
                    ref nItems, ref bytesAfter, ref data);

                /* free it right away */
                XFree(data);
                data = IntPtr.Zero;

                // A property of type INCR means the owner will send the data in chunks; deleting
                // it starts the transfer, and the following PropertyNotify events on our window
                // feed IncrRequest.
                if (format_type == atom_incr)
                {
                    pendingIncr.window = window;
                    pendingIncr.atom_property = new IntPtr((long)atom_property);
                    pendingIncr.status = (uint)NowClipboardIncrInfo.PendingIncrStatus.Recv;
                    pendingIncr.atom_target = new IntPtr((long)re_target);
                    pendingIncr.buffer_len = 0;
                    pendingIncr.buffer = IntPtr.Zero;
                    XDeleteProperty(display, pendingIncr.window, atom_property);
                    XFlush(display);
                    return;
                }

                // Since the length is in 32-bit units, asking for bytesAfter units requests at
                // least the full property.
                XGetWindowProperty(display, window, atom_property, 0, (long)bytesAfter,
                        false, re_target, ref format_type, ref actualFormat, ref nItems, ref bytesAfter, ref data);

                // A requested id of 0 means the peer's remote id had no mapping; the peer then
                // receives a response flagged 0x80 without data.
                if (clientRequestedFormatId > 0)
                {
                    if (vClipboard.ConvertDataFormat(clientRequestedFormatId, data, (uint)nItems, ref dataConverted, ref actualDataLength) == clientRequestedFormatId)
                    {
                        actualDataLength = (uint)nItems;
                        dataConverted = data;
                    }

                    formatDataRsp.flags = 0;
                    formatDataRsp.formatId = clientRequestedFormatId;
                    formatDataRsp.formatSize = actualDataLength;
                    formatDataRsp.formatData = dataConverted;
                    SendFormatDataRsp(formatDataRsp);
                }
                else
                {
                    formatDataRsp.flags = 0x80;
                    formatDataRsp.formatId = clientRequestedFormatId;
                    formatDataRsp.formatSize = 0;
                    formatDataRsp.formatData = IntPtr.Zero;
                    SendFormatDataRsp(formatDataRsp);
                }

                // After a direct transfer the property is removed so the next conversion starts
                // clean.
                XDeleteProperty(display, window, atom_property);
                XFlush(display);
                XFree(data);
            }
        }

        /// <summary>
        /// Answers a local client asking our window, as CLIPBOARD owner, for data. The reply starts
        /// with no property, which refuses the request; TARGETS are written as a list of atoms;
        /// other targets from another window are forwarded to the peer, and the reply is held in
        /// xselrsp until RecvFormatDataRsp sends it. TIMESTAMP, targets without a local conversion
        /// and requests from our own window are refused at once.
        /// </summary>
        unsafe void ProcessSelectionRequestEvent(XEvent xEvent)
        {
            XSelectionRequestEvent req = xEvent.SelectionRequestEvent;
            XSelectionEvent xSelectionEvent = new XSelectionEvent();
            XEvent xSEvent = new XEvent();
            bool sendSelectionNotify = true;

            // Requests addressed to a different owner are ignored, with no reply.
            if (req.owner != window)
            {
                return;
            }

            string targetName = GetXAtomName((NativeLibX11.Atom)(long)req.target);
            xSelectionEvent.property = IntPtr.Zero;
            xSelectionEvent.type = XEventName.SelectionNotify;
            xSelectionEvent.display = req.display;
            xSelectionEvent.requestor = req.requestor;
            xSelectionEvent.selection = req.selection;
            xSelectionEvent.target = req.target;
            xSelectionEvent.time = req.time;

            if ((long)req.target != (long)atom_timestamp)
            {
                if ((long)req.target == (long)atom_targets)
                {
                    xSelectionEvent.property = req.property;
                    if (xSelectionEvent.property != IntPtr.Zero)
                    {
                        NativeLibX11.Atom[] targetList = GetTargetAtomList();
                        fixed (NativeLibX11.Atom* ptr = targetList)
                        {
                            XChangeProperty(display, xSelectionEvent.requestor, (NativeLibX11.Atom)(long)xSelectionEvent.property, NativeLibX11.Atom.Atom,
                                32, (int)NativeLibX11.PropMode.Replace, new IntPtr(ptr), (int)numTargets);
                        }
                    }
                }
                else if (req.requestor != window)
                {
                    NowClipboardFormatDataReqMsg formatDataReq = new NowClipboardFormatDataReqMsg()
                    {
                        subtype = (byte)NowClipboardSubType.FormatDataReq,
                        flags = 0,
                        sequenceId = sequenceId,
                    };

                    IntPtr dataconv = IntPtr.Zero;
                    uint len = 0;
                    uint dstFormatId = vClipboard.ConvertDataFormat(vClipboard.GetFormatId(targetName), IntPtr.Zero, 0, ref dataconv, ref len);

                    // A result of 0 means the target has no format to ask the peer for.
                    if (dstFormatId > 0)
                    {
                        formatDataReq.formatId = dstFormatId;
                        xSelectionEvent.property = req.property;
                        xSEvent.SelectionEvent = xSelectionEvent;

                        // Only one deferred reply is kept; a newer request replaces the saved one.
                        if (xselrsp != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(xselrsp);
                        }

                        xselrsp = Marshal.AllocHGlobal(Marshal.SizeOf(xSEvent));
                        Marshal.StructureToPtr(xSEvent, xselrsp, false);
                        sendSelectionNotify = false;
                        SendFormatDataReq(formatDataReq);
                    }
                }
            }

            if (sendSelectionNotify)
            {
                xSEvent.SelectionEvent = xSelectionEvent;
                IntPtr xEventPtr = Marshal.AllocHGlobal(Marshal.SizeOf(xSEvent));
                Marshal.StructureToPtr(xSelectionEvent, xEventPtr, false);
                XSendEvent(display, xSelectionEvent.requestor, false, 0, xEventPtr);
                XFlush(display);
                Marshal.FreeHGlobal(xEventPtr);
            }
        }

        /// <summary>
        /// When another client has taken CLIPBOARD, our property on the root window is removed.
        /// </summary>
        void ProcessSelectionClearEvent(XEvent xEvent)
        {
            owner = XGetSelectionOwner(display, atom_clipboard);

            if (owner != window)
            {
                XDeleteProperty(display, root_window, atom_property);
            }
        }

        /// <summary>
        /// First advances any INCR transfer: NewValue events drive receiving and Deleted events on
        /// the requestor window drive sending. Then a change of atom_property on the root window is
        /// treated as a clipboard change and triggers a fresh TARGETS request.
        /// </summary>
        void ProcessPropertyNotifyEvent(XEvent xEvent)
        {
            XPropertyEvent propEvent = xEvent.PropertyEvent;

            if (pendingIncr.status == (uint)NowClipboardIncrInfo.PendingIncrStatus.Recv)
            {
                if (xEvent.PropertyEvent.state == (int)NativeLibX11.PropertyNotification.NewValue)
                {
                    IncrRequest();
                }
            }
            else if (pendingIncr.status == (uint)NowClipboardIncrInfo.PendingIncrStatus.Send)
            {
                if (xEvent.PropertyEvent.state == (int)NativeLibX11.PropertyNotification.Deleted && propEvent.window == pendingIncr.window)
                {
                    IncrResponse();
                }
            }

            if ((long)propEvent.atom != (long)atom_property)
            {
                return;
            }

            if (propEvent.window == root_window)
            {
                owner = XGetSelectionOwner(display, atom_clipboard);
                XConvertSelection(display, atom_clipboard, atom_targets,
                              atom_property, window, 0);
                XFlush(display);
            }
        }

        /// <summary>
        /// Runs through onStop after Uninitialize, releasing what the worker thread used: the stop
        /// event, the X display, any held reply and any INCR buffer. Stop joins the thread before
        /// this runs.
        /// </summary>
        void OnStop()
        {
            if (stopEvent != IntPtr.Zero)
            {
                WinPR_CloseHandle(stopEvent);
                stopEvent = IntPtr.Zero;
            }

            if (display != IntPtr.Zero)
            {
                XCloseDisplay(display);
            }

            if (xselrsp != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(xselrsp);
                xselrsp = IntPtr.Zero;
            }

            if (pendingIncr.buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pendingIncr.buffer);
                pendingIncr.buffer = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Reads the TARGETS answer from our property, up to 200 atoms, and returns their names in
        /// order.
        /// </summary>
        string[] GetTargetList()
        {
            NativeLibX11.Atom actualType = NativeLibX11.Atom.None;
            IntPtr data = IntPtr.Zero;

            int actualFormat = 0;
            ulong numItems = 0;
            ulong bytesAfter = 0;

            XGetWindowProperty(display, window, atom_property, 0, 200,
                false, NativeLibX11.Atom.Atom, ref actualType, ref actualFormat,
                ref numItems, ref bytesAfter, ref data);

            // Xlib returns 32-bit format items as C long values; they are copied here as 64-bit
            // longs.
            var ptrs = new long[numItems];
            Marshal.Copy(data, ptrs, 0, (int)numItems);

            var targets = new string[numItems];
            for (int i = 0; i < (int)numItems; i++)
            {
                targets[i] = GetXAtomName((NativeLibX11.Atom)ptrs[i]);
            }

            XFree(data);
            return targets;
        }

        /// <summary>
        /// Linear search returning the first mapping whose remote id matches, or null. It walks
        /// every element of items, not just the first mappings.count.
        /// </summary>
        NowClipboardFormatMapping? GetFormatMappingByRemoteId(uint formatId)
        {
            foreach (NowClipboardFormatMapping mapping in mappings.items)
            {
                if (mapping.remoteId == formatId)
                {
                    return mapping;
                }
            }

            return null;
        }

        /// <summary>
        /// Interns each target name in the order of targets for the TARGETS reply; the atom count
        /// sent is numTargets.
        /// </summary>
        NativeLibX11.Atom[] GetTargetAtomList()
        {
            List<NativeLibX11.Atom> atoms = new List<NativeLibX11.Atom>();

            foreach (String format in targets)
            {
                atoms.Add(XInternAtom(display, format, false));
            }

            return atoms.ToArray();
        }

        /// <summary>
        /// Restores forwarding when focus returns; if a TARGETS answer from another owner arrived
        /// while unfocused, TARGETS are requested again so the peer gets the current list.
        /// </summary>
        public void OnEnter()
        {
            focus = true;
            if (ownerChangeCount != changeCount)
            {
                XConvertSelection(display, atom_clipboard, atom_targets,
                              atom_property, window, 0);
                XFlush(display);
            }
        }

        /// <summary>
        /// Snapshots changeCount so OnEnter can detect changes made while forwarding is off.
        /// </summary>
        public void OnLeave()
        {
            ownerChangeCount = changeCount;
            focus = false;
        }

        /// <summary>
        /// Looks up an atom's name and frees the X-allocated string after copying it.
        /// </summary>
        string GetXAtomName(NativeLibX11.Atom atom)
        {
            IntPtr atomPtr = XGetAtomName(display, atom);
            string str = WaykMarshaller.GetUtf8String(atomPtr);
            XFree(atomPtr);
            return str;
        }

        /// <summary>
        /// Order matters: Initialize opens X and arms onStart, the native channel starts, and only
        /// then does onStart launch the worker thread. If the first Initialize stops early, onStart
        /// stays unset and no thread runs.
        /// </summary>
        public override void Start()
        {
            this.Initialize();
            NowClipboardChannel_Start((IntPtr)this);
            onStart?.Invoke();
        }

        /// <summary>
        /// The stop event is signaled and the thread joined before Uninitialize tears down X
        /// objects; onStop then closes the display, and the native channel stops last.
        /// </summary>
        public override void Stop()
        {
            WinPR_SetEvent(stopEvent);
            thread?.Join();
            this.Uninitialize();
            onStop?.Invoke();
            NowClipboardChannel_Stop((IntPtr)this);
        }

        /// <summary>
        /// Registers a delegate under a name through the native tie and returns true when the
        /// native call returns 1; RemoveCallback passes null to clear an entry.
        /// </summary>
        bool SetCallback(String name, Delegate @delegate)
        {
            using (NativeUtf8String str = (NativeUtf8String)name)
            {
                return NowTie_SetCallback((IntPtr)this, str.Handle, WaykMarshaller.GetDelegateAddress(@delegate)) == 1;
            }
        }

        bool RemoveCallback(String name)
        {
            return SetCallback(name, null);
        }

        int CheckEventHandle()
        {
            return NowClipboardChannel_CheckEventHandle((IntPtr)this);
        }

        IntPtr GetEventHandle()
        {
            return NowClipboardChannel_GetEventHandle((IntPtr)this);
        }

        /// <summary>
        /// Sets up the X side: callbacks and virtual clipboard first, then the display, the event
        /// handle for its connection, the atoms, an 8x8 window that owns the selection and receives
        /// conversions, and the event selections. Any failure returns before the lines that set
        /// initialized and onStart.
        /// </summary>
        unsafe void Initialize()
        {
            RegisterCallbacks();
            vClipboard = new NowVirtualClipboard();

            // XInitThreads has to come before other Xlib calls because the display is used from
            // both the callback thread and the worker thread.
            if (!NativeLibX11.XInitThreads())
            {
                return;
            }

            display = XOpenDisplay(IntPtr.Zero);
            if (display == IntPtr.Zero)
            {
                return;
            }

            xfds = XConnectionNumber(display);
            x11Event = NativeNow.WinPR_CreateFileDescriptorEvent(IntPtr.Zero, false, false, xfds, 1);
            root_window = XRootWindow(display, XDefaultScreen(display));

            atom_incr = XInternAtom(display, "INCR", false);

            pendingIncr.status = (uint)NowClipboardIncrInfo.PendingIncrStatus.None;
            atom_targets = XInternAtom(display, "TARGETS", false);
            atom_timestamp = XInternAtom(display, "TIMESTAMP", false);
            atom_clipboard = XInternAtom(display, "CLIPBOARD", false);
            atom_property = XInternAtom(display, "_NOW_CLIPBOARD_SERVER", false);
            atom_identity = XInternAtom(display, "_NOW_CLIPBOARD_SERVER_ID", false);

            // When XFixes is missing, setup continues but no owner-change events arrive; only a
            // failed version query stops it.
            if (XFixesQueryExtension(display, ref xfixes_event_base, ref xfixes_error_base))
            {
                int major = 0;
                int minor = 0;

                if (!XFixesQueryVersion(display, ref major, ref minor))
                {
                    return;
                }
            }

            window = XCreateSimpleWindow(display, root_window, 0, 0, 8, 8, 0,
                0, 0);
            if (window == IntPtr.Zero)
            {
                return;
            }

            // Tags our window with a single integer identity property.
            fixed(long* data = new long[1])
            {
                XChangeProperty(display, window, atom_identity, NativeLibX11.Atom.Integer,
                    32, (int)NativeLibX11.PropMode.Replace, new IntPtr(data), 1);
            }

            // Root-window property changes reach ProcessPropertyNotifyEvent, our window's property
            // changes drive INCR receiving, and XFixes reports CLIPBOARD owner changes on the
            // root.
            XSelectInput(display, root_window, STRUCTURE_NOTIFY_MASK | PROPERTY_CHANGE_MASK);
            XSelectInput(display, window, PROPERTY_CHANGE_MASK);
            XFixesSelectSelectionInput(display, root_window, atom_clipboard, 1);

            owner = XGetSelectionOwner(display, atom_clipboard);

            XFlush(display);

            // Derived from the server's request limit divided by 4; when the extended limit is 0
            // the plain limit is used. For example a plain limit of 65535 gives 16383.
            maxDataSize = XExtendedMaxRequestSize(display) / 4;
            
            if (maxDataSize <= 0)
            {
                maxDataSize = XMaxRequestSize(display) / 4;
            }

            initialized = true;
            if (stopEvent == IntPtr.Zero)
                stopEvent = NativeNow.WinPR_CreateEvent(IntPtr.Zero, true, false, IntPtr.Zero);

            onStart = OnStart;
        }

        /// <summary>
        /// Does nothing unless Initialize completed. It destroys the window, frees the virtual
        /// clipboard, closes the render and X event handles, arms onStop so Stop next runs OnStop,
        /// and unregisters the native callbacks.
        /// </summary>
        void Uninitialize()
        {
            if (!initialized)
            {
                return;
            }

            if (window != IntPtr.Zero)
            {
                XDestroyWindow(display, window);
                window = IntPtr.Zero;
            }

            if (vClipboard != null)
            {
                vClipboard.Free();
                vClipboard = null;
            }

            if (renderEvent != IntPtr.Zero)
            {
                WinPR_CloseHandle(renderEvent);
            }

            if (x11Event != IntPtr.Zero)
            {
                WinPR_CloseHandle(x11Event);
            }

            initialized = false;

            onStop = OnStop;
            RemoveCallbacks();
        }
    }
}
