// Stand-in for the zlib port's streams (Libs.ZLib): standard zlib data through System.IO.Compression.ZLibStream.
using System;
using System.IO;
using System.IO.Compression;

namespace Libs.ZLib
{
    public sealed class zlibConst
    {
        public const int Z_NO_COMPRESSION = 0;
        public const int Z_BEST_SPEED = 1;
        public const int Z_BEST_COMPRESSION = 9;
        public const int Z_DEFAULT_COMPRESSION = -1;
    }

    // Compresses what is written into the output stream; closing it finishes the zlib stream and leaves the output open.
    public class ZOutputStream : Stream
    {
        ZLibStream zlib;

        public ZOutputStream(Stream output, int level)
        {
            zlib = new ZLibStream(output, ToCompressionLevel(level), true);
        }

        public ZOutputStream(Stream output) : this(output, zlibConst.Z_DEFAULT_COMPRESSION) { }

        static CompressionLevel ToCompressionLevel(int level)
        {
            if (level == 0)
            {
                return CompressionLevel.NoCompression;
            }
            if (level >= 1 && level <= 3)
            {
                return CompressionLevel.Fastest;
            }
            return level >= 9 ? CompressionLevel.SmallestSize : CompressionLevel.Optimal;
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => zlib != null;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            ObjectDisposedException.ThrowIf(zlib == null, this);
            zlib.Write(buffer, offset, count);
        }

        public override void Flush() => zlib?.Flush();
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing && zlib != null)
            {
                zlib.Dispose();
                zlib = null;
            }
            base.Dispose(disposing);
        }
    }

    // Decompresses zlib data read from the input stream; bad data throws InvalidDataException.
    public class ZInputStream : Stream
    {
        ZLibStream zlib;

        public ZInputStream(Stream input)
        {
            zlib = new ZLibStream(input, CompressionMode.Decompress, true);
        }

        public override bool CanRead => zlib != null;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            ObjectDisposedException.ThrowIf(zlib == null, this);
            return zlib.Read(buffer, offset, count);
        }

        public override void Flush() { }
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing && zlib != null)
            {
                zlib.Dispose();
                zlib = null;
            }
            base.Dispose(disposing);
        }
    }
}
