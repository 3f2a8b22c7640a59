/*
 * Wraps a TextWriter as a write-only Stream: each Write decodes its bytes as UTF-8 and passes the
 * characters to the writer, while a running byte count serves as Length and Position. Reading,
 * seeking and setting the length throw NotSupportedException.
 */
using System;
using System.IO;
using System.Text;

namespace Circuit
{
    public static class EncoderExtensions
    {
        /// <summary>
        /// A stream whose bytes, encoded as the encoder encodes text (UTF-8), reach the writer as
        /// text.
        /// </summary>
        public static Stream AsStream(this Encoder encoder, TextWriter writer) => new TextWriterStream(writer);

        class TextWriterStream : Stream
        {
            readonly TextWriter _writer;
            /// <summary>
            /// The decoder keeps state between calls, so a multi-byte character split across two
            /// writes is completed by the second one.
            /// </summary>
            readonly Decoder _decoder = new UTF8Encoding(false).GetDecoder();

            public TextWriterStream(TextWriter writer)
            {
                _writer = writer;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                var chars = new char[_decoder.GetCharCount(buffer, offset, count)];
                int n = _decoder.GetChars(buffer, offset, count, chars, 0);
                // A byte order mark is no part of the text.
                int start = n > 0 && chars[0] == '\uFEFF' && _position == 0 ? 1 : 0;
                // For example, a first write of EF BB BF 41 decodes to U+FEFF and 'A'; start
                // becomes 1, so only 'A' is written.
                _writer.Write(chars, start, n - start);
                // This counts bytes taken, not characters written.
                _position += count;
            }

            long _position;

            public override void Flush() => _writer.Flush();
            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => _position;
            public override long Position { get => _position; set => throw new NotSupportedException(); }
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
