/*
 * A write-only wrapper that counts the bytes written through it and reports that count as
 * Position, while reporting that it cannot seek or read. It owns the wrapped stream and disposes
 * it along with itself.
 */
using System;
using System.IO;

namespace Belverel.Console.Web.Library
{
    public class PositionWrapperStream : Stream
    {
        private readonly Stream _stream;
        private long _position;

        public PositionWrapperStream(Stream wrapped)
        {
            _stream = wrapped ?? throw new ArgumentNullException(nameof(wrapped));
        }

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Position
        {
            get => _position;
            set => throw new NotSupportedException();
        }

        public override bool CanRead => false;

        public override long Length => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The count grows before the wrapped write, so after writes of 100 and 50 bytes
            // Position is 150. If the wrapped write throws, the count already includes that call.
            _position += count;
            _stream.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            _stream.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _stream.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Seek, SetLength and Read go straight to the wrapped stream and leave the counted
        /// position unchanged.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return _stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _stream.SetLength(value);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _stream.Read(buffer, offset, count);
        }
    }
}
