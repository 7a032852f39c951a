// Stand-in for WinRT's Windows.Storage.Streams.IBuffer and the ToArray extension of
// System.Runtime.InteropServices.WindowsRuntime: a buffer over a byte array.
using System.Linq;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal class ByteBuffer : IBuffer
    {
        internal ByteBuffer(byte[] bytes)
        {
            Bytes = bytes;
        }

        internal byte[] Bytes { get; private set; }

        public uint Length
        {
            get { return (uint)Bytes.Length; }
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static byte[] ToArray(this IBuffer source)
        {
            return ((ByteBuffer)source).Bytes.ToArray();
        }
    }
}
