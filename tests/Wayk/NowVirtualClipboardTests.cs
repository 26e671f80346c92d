/*
 * Checks NowVirtualClipboard's format conversion: a clipboard announcing one source format is
 * asked for another, and the test reads back which format it names and which bytes it makes. Text
 * among UTF8_STRING, STRING, TEXT and text/plain;charset=utf-8 is re-encoded between UTF-8 and
 * Latin-1. Without data only the source format is named, and image formats convert to nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Daldevel.Wayk.Net;
using Xunit;

namespace Tests.Wayk
{
    public class NowVirtualClipboardTests
    {
        const string Text = "héllo";

        // the clipboard holds data in format from; asks for wanted with data (or without, when data is null)
        static (string format, byte[] made) Convert(string from, string wanted, byte[] data)
        {
            NowVirtualClipboard clipboard = new NowVirtualClipboard();
            clipboard.SetDataFormats(new[] { clipboard.RegisterFormat(from) });
            // Without data a zero-byte block is still allocated so the finally can free it
            // unconditionally; the call itself then gets Zero and size 0.
            IntPtr ptr = Marshal.AllocHGlobal(data?.Length ?? 0);
            IntPtr outData = IntPtr.Zero;
            uint outSize = 0;
            try
            {
                if (data != null)
                {
                    Marshal.Copy(data, 0, ptr, data.Length);
                }

                uint format = clipboard.ConvertDataFormat(clipboard.RegisterFormat(wanted), data == null ? IntPtr.Zero : ptr, (uint)(data?.Length ?? 0), ref outData, ref outSize);
                // A Zero output pointer means nothing was made, reported as null bytes.
                byte[] made = outData == IntPtr.Zero ? null : new byte[outSize];
                if (made != null)
                {
                    Marshal.Copy(outData, made, 0, made.Length);
                }

                return (clipboard.GetFormatName(format), made);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
                clipboard.Free();
            }
        }

        [Theory]
        [InlineData("UTF8_STRING", "UTF8_STRING", "utf-8")]
        [InlineData("UTF8_STRING", "STRING", "latin1")]
        [InlineData("UTF8_STRING", "TEXT", "latin1")]
        [InlineData("STRING", "UTF8_STRING", "utf-8")]
        [InlineData("STRING", "text/plain;charset=utf-8", "utf-8")]
        [InlineData("TEXT", "STRING", "latin1")]
        public void TextFormatsAreMadeFromTheDataFormat(string from, string wanted, string encoding)
        {
            // Text holds é, so the UTF-8 and Latin-1 bytes differ and a wrong encoding fails the
            // comparison: UTF-8 gives six bytes, Latin-1 five.
            byte[] data = Encoding.GetEncoding(from == "UTF8_STRING" ? "utf-8" : "latin1").GetBytes(Text);

            var (format, made) = Convert(from, wanted, data);

            // The returned format is the source format, not the one asked for.
            Assert.Equal(from, format);
            Assert.Equal(Encoding.GetEncoding(encoding).GetBytes(Text), made);
        }

        [Fact]
        public void WithoutDataOnlyTheSourceFormatIsNamed()
        {
            Assert.Equal(("UTF8_STRING", (byte[])null), Convert("UTF8_STRING", "STRING", null));
        }

        [Theory]
        [InlineData("UTF8_STRING", "image/png")]
        [InlineData("image/png", "UTF8_STRING")]
        public void OtherFormatsCannotBeMade(string from, string wanted)
        {
            Assert.Equal(((string)null, (byte[])null), Convert(from, wanted, Encoding.UTF8.GetBytes(Text)));
        }
    }
}
