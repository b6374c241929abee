// Stand-in for Java.Nio (Mono.Android) on a machine without Android: a direct ByteBuffer is a block
// of real native memory, freed by Dispose.
using System;
using System.Runtime.InteropServices;

namespace Java.Nio
{
    public class ByteBuffer : IDisposable
    {
        private IntPtr mAddress;

        private ByteBuffer(int capacity)
        {
            mAddress = Marshal.AllocHGlobal(capacity);
        }

        public static ByteBuffer AllocateDirect(int capacity)
        {
            return new ByteBuffer(capacity);
        }

        public IntPtr GetDirectBufferAddress()
        {
            return mAddress;
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal(mAddress);
            mAddress = IntPtr.Zero;
        }
    }
}
