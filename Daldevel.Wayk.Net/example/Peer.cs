/*
 * Creates a native clipboard channel with OnMessage as its callback. It sends each message by
 * marshalling a struct to unmanaged memory and passing it to NowTie_Call under a callback name.
 * Incoming messages are dispatched on their subtype byte. Each reply is sent from inside OnMessage
 * before it returns.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Daldevel.Wayk.Native;
using Daldevel.Wayk.Net;

namespace Daldevel.Wayk.Example
{
    // The remote peer: offers a text as UTF8_STRING and fetches the UTF8_STRING of each local list it gets.
    public class Peer
    {
        const string Format = "UTF8_STRING";

        /// <summary>
        /// Held in a field so that the delegate given to native code is not collected while the
        /// channel can still call it.
        /// </summary>
        readonly NowPeerHandler handler;
        string offered;

        public Peer()
        {
            handler = OnMessage;
            Channel = NativeNow.NowClipboardChannel_New(handler);
        }

        public IntPtr Channel { get; }

        public event Action<string> Received;

        public void Offer(string text)
        {
            offered = text;
            // All 256 slots are allocated, as ByValArray requires, but only slot 0 is filled, and
            // count is 1.
            NowClipboardFormatDef[] items = new NowClipboardFormatDef[256];
            items[0].id = 1;
            items[0].name.str = new byte[256];
            // len is the byte count that GetBytes wrote, 11 for UTF8_STRING.
            items[0].name.len = (byte)Encoding.UTF8.GetBytes(Format, items[0].name.str);
            Call("RecvFormatListReq", new NowClipboardFormatListReqMsg
            {
                subtype = (byte)NowClipboardSubType.FormatListReq,
                formats = new NowClipboardFormatList { count = 1, items = items },
            });
        }

        void OnMessage(IntPtr channel, IntPtr msg)
        {
            // Every message struct starts with its subtype byte, so the first byte picks the
            // struct to read. Any other subtype is ignored.
            switch ((NowClipboardSubType)Marshal.ReadByte(msg))
            {
                case NowClipboardSubType.FormatListReq:
                    NowClipboardFormatList list = Marshal.PtrToStructure<NowClipboardFormatListReqMsg>(msg).formats;
                    // Requests data, using the sender's id, for each slot named UTF8_STRING among
                    // the first count slots only.
                    foreach (NowClipboardFormatDef def in list.items.Take((int)list.count).Where(d => d.name.ToString() == Format))
                    {
                        Call("RecvFormatDataReq", new NowClipboardFormatDataReqMsg { subtype = (byte)NowClipboardSubType.FormatDataReq, formatId = def.id });
                    }
                    break;

                case NowClipboardSubType.FormatDataReq:
                    // Replies with the offered text whatever format was asked for. Offer must have
                    // run first, because GetByteCount throws on null.
                    IntPtr data = Marshal.StringToCoTaskMemUTF8(offered);
                    Call("RecvFormatDataRsp", new NowClipboardFormatDataRspMsg
                    {
                        subtype = (byte)NowClipboardSubType.FormatDataRsp,
                        formatId = Marshal.PtrToStructure<NowClipboardFormatDataReqMsg>(msg).formatId,
                        formatSize = (uint)Encoding.UTF8.GetByteCount(offered),
                        formatData = data,
                    });
                    // Freed after Call returns, so the receiver must copy the data during the
                    // call.
                    Marshal.FreeCoTaskMem(data);
                    break;

                case NowClipboardSubType.FormatDataRsp:
                    NowClipboardFormatDataRspMsg rsp = Marshal.PtrToStructure<NowClipboardFormatDataRspMsg>(msg);
                    // Decoded by length, so no terminator is needed. With no subscribers, the text
                    // is dropped.
                    Received?.Invoke(Marshal.PtrToStringUTF8(rsp.formatData, (int)rsp.formatSize));
                    break;
            }
        }

        void Call<T>(string callback, T msg)
        {
            // The block lives only for the NowTie_Call. fDeleteOld is false because the memory is
            // freshly allocated and holds nothing to release.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
            Marshal.StructureToPtr(msg, ptr, false);
            NativeNow.NowTie_Call(Channel, callback, ptr);
            Marshal.FreeHGlobal(ptr);
        }
    }
}
