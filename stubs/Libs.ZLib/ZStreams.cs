// Stand-in for the zlib port's streams (Libs.ZLib): standard zlib data through System.IO.Compression.ZLibStream.
using System;
using System.IO;
using System.IO.Compression;

namespace Libs.ZLib
{
    public sealed class zlibConst
    {
        public const int Z_BEST_COMPRESSION = 9;
    }

    // A zlib stream over another stream, which stays open when this one closes.
    public abstract class ZlibAdapterStream : Stream
    {
        readonly ZLibStream zlib;

        protected ZlibAdapterStream(ZLibStream zlib)
        {
            this.zlib = zlib;
        }

        public override bool CanRead => zlib.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => zlib.CanWrite;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override int Read(byte[] buffer, int offset, int count) => zlib.Read(buffer, offset, count);
        public override void Write(byte[] buffer, int offset, int count) => zlib.Write(buffer, offset, count);
        public override void Flush() => zlib.Flush();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                zlib.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    // Compresses what is written into the output; closing it finishes the zlib stream.
    public class ZOutputStream : ZlibAdapterStream
    {
        public ZOutputStream(Stream output, int level)
            : base(new ZLibStream(output, level >= zlibConst.Z_BEST_COMPRESSION ? CompressionLevel.SmallestSize : CompressionLevel.Optimal, true))
        {
        }
    }

    // Decompresses zlib data read from the input; bad data throws InvalidDataException.
    public class ZInputStream : ZlibAdapterStream
    {
        public ZInputStream(Stream input)
            : base(new ZLibStream(input, CompressionMode.Decompress, true))
        {
        }
    }
}
