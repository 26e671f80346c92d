/*
 * Defines the sequential-layout structs exchanged with the native clipboard channel: format names,
 * format lists, and the four message kinds that NowClipboardSubType names. Every message struct
 * begins with subtype, flags and sequenceId. A receiver can therefore read the first byte to
 * choose which struct to read, as Peer.OnMessage does. Fixed arrays must be allocated at their
 * declared length of 256 before the struct is marshalled.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Daldevel.Wayk.Net
{
    public enum NowClipboardSubType : byte
    {
        FormatListReq = 1,
        FormatListRsp = 2,
        FormatDataReq = 3,
        FormatDataRsp = 4,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardFormatName
    {
        /// <summary>
        /// len counts the used UTF-8 bytes of str, so a name is at most 255 bytes, and ToString
        /// needs str to be set.
        /// </summary>
        public byte len;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] str;

        public override string ToString()
        {
            return Encoding.UTF8.GetString(str, 0, len);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardFormatDef
    {
        public uint id;
        public NowClipboardFormatName name;
    }

    /// <summary>
    /// Only the first count of the 256 slots are meaningful. Each slot marshals to 264 bytes: 4 for
    /// id plus 257 for the name, padded to a multiple of 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardFormatList
    {
        public uint count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public NowClipboardFormatDef[] items;
    }

    /// <summary>
    /// Pairs one format name with a remoteId and a localId; nothing here fills or reads it.
    /// </summary>
    public struct NowClipboardFormatMapping
    {
        public NowClipboardFormatName name;
        public uint remoteId;
        public uint localId;
    }

    public struct NowClipboardFormatMappings
    {
        public uint count;
        public NowClipboardFormatMapping[] items;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardFormatListReqMsg
    {
        public byte subtype;
        public byte flags;
        public ushort sequenceId;
        public NowClipboardFormatList formats;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardFormatListRspMsg
    {
        public byte subtype;
        public byte flags;
        public ushort sequenceId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardFormatDataReqMsg
    {
        public byte subtype;
        public byte flags;
        public ushort sequenceId;
        public uint formatId;
    }

    /// <summary>
    /// On 64-bit, formatData sits at offset 16, after 4 padding bytes, and points to formatSize
    /// bytes. Peer decodes this data by length, so it needs no terminator.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardFormatDataRspMsg
    {
        public byte subtype;
        public byte flags;
        public ushort sequenceId;
        public uint formatId;
        public uint formatSize;
        public IntPtr formatData;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NowClipboardMsg
    {
        public NowClipboardFormatListRspMsg formatListRsp;
    }

    public struct NowClipboardIncrInfo
    {
        public enum PendingIncrStatus : uint
        {
            None,
            Recv,
            Send,
            Done,
        }

        /// <summary>
        /// Holds a PendingIncrStatus value as a plain uint, so a cast is needed in either
        /// direction.
        /// </summary>
        public uint status;
        public IntPtr buffer;
        public ulong buffer_mem;
        public ulong buffer_len;
        public IntPtr window;
        public IntPtr atom_property;
        public IntPtr atom_target;
    }
}
