/*
 * Keeps a table of clipboard format names numbered from 1, with the four text formats always
 * first, and the list of format ids the current data is held in. ConvertDataFormat tells which
 * held format serves a wanted one. For text, it also re-encodes the bytes into an unmanaged buffer
 * that this object owns until the next conversion or Free.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Daldevel.Wayk.Net
{
    public class NowVirtualClipboard
    {
        // the text formats, registered first: ids 1 to 4
        static readonly string[] textFormats = { "UTF8_STRING", "text/plain;charset=utf-8", "STRING", "TEXT" };

        readonly List<string> formats = new List<string>();
        /// <summary>
        /// The caller's array is kept, not copied, so later changes to it show here.
        /// </summary>
        uint[] dataFormats = new uint[0];
        IntPtr converted = IntPtr.Zero;

        public NowVirtualClipboard()
        {
            formats.AddRange(textFormats);
        }

        public uint RegisterFormat(string name)
        {
            if (!formats.Contains(name))
            {
                formats.Add(name);
            }

            // A name already present keeps its id, so registering it twice returns the same
            // number.
            return GetFormatId(name);
        }

        public uint GetFormatId(string name)
        {
            // The id is the list position plus one, so an unknown name gives 0.
            return (uint)(formats.IndexOf(name) + 1);
        }

        public string GetFormatName(uint id)
        {
            return id > 0 && id <= formats.Count ? formats[(int)id - 1] : null;
        }

        public void SetDataFormats(uint[] ids)
        {
            dataFormats = ids;
        }

        public uint GetDataFormats(uint[] ids, uint max)
        {
            uint count = Math.Min((uint)dataFormats.Length, max);
            // ids must hold at least count items. For example, with 3 data formats and max 2, this
            // copies and returns 2.
            Array.Copy(dataFormats, ids, count);
            return count;
        }

        // Returns wanted when it is a data format (data passes as is), else the data format that wanted is made from,
        // converting data (given in that format) into wanted when data is given; 0 when wanted cannot be made.
        public uint ConvertDataFormat(uint wanted, IntPtr data, uint size, ref IntPtr outData, ref uint outSize)
        {
            if (dataFormats.Contains(wanted))
            {
                outData = data;
                outSize = size;
                return wanted;
            }

            // Only text converts. The source is the first text id among the data formats; it is 0
            // when wanted is not text or no text is held.
            uint from = IsText(wanted) ? dataFormats.FirstOrDefault(IsText) : 0;
            if (from != 0 && data != IntPtr.Zero)
            {
                byte[] bytes = new byte[size];
                Marshal.Copy(data, bytes, 0, (int)size);
                // Ids 1 and 2 use UTF-8, while 3 and 4 use Latin-1. For example, "é" held as
                // STRING (1 byte) and wanted as UTF8_STRING becomes 2 bytes; in the other
                // direction, characters outside Latin-1 become '?'.
                bytes = GetEncoding(wanted).GetBytes(GetEncoding(from).GetString(bytes));

                // Frees the previous conversion, so any pointer returned earlier becomes invalid
                // once the next conversion runs.
                Free();
                converted = Marshal.AllocHGlobal(bytes.Length);
                Marshal.Copy(bytes, 0, converted, bytes.Length);
                outData = converted;
                outSize = (uint)bytes.Length;
            }

            return from;
        }

        public void Free()
        {
            // Freeing IntPtr.Zero does nothing, so Free is harmless when no conversion is held.
            Marshal.FreeHGlobal(converted);
            converted = IntPtr.Zero;
        }

        static bool IsText(uint id)
        {
            return id > 0 && id <= textFormats.Length;
        }

        static Encoding GetEncoding(uint id)
        {
            return id <= 2 ? Encoding.UTF8 : Encoding.Latin1;
        }
    }
}
