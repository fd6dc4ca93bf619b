// Stand-in for SolvaVex.Newtonsoft.Json's SolvaVexJsonTextReader (the shim's renamed Json.NET, not served by any registry):
// the served JsonTextReader over a file that the debugged program may still be writing. At the end of the text it waits
// for more until the operation's signal is set (cancelled) or closed (the serialization is over), then ends.
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace SolvaVex.Newtonsoft.Json
{
    public class SolvaVexJsonTextReader : JsonTextReader
    {
        public SolvaVexJsonTextReader(TextReader reader, WaitHandle cancellationRequested)
            : base(new FollowingTextReader(reader, cancellationRequested))
        {
            Reader = reader;
        }

        public TextReader Reader { get; }

        private class FollowingTextReader : TextReader
        {
            private readonly TextReader _reader;
            private readonly WaitHandle _cancellationRequested;
            private bool _writerDone;

            public FollowingTextReader(TextReader reader, WaitHandle cancellationRequested)
            {
                _reader = reader;
                _cancellationRequested = cancellationRequested;
            }

            public override int Peek()
            {
                return _reader.Peek();
            }

            public override int Read()
            {
                var buffer = new char[1];
                return Read(buffer, 0, 1) == 0 ? -1 : buffer[0];
            }

            public override int Read(char[] buffer, int index, int count)
            {
                while (true)
                {
                    var read = _reader.Read(buffer, index, count);
                    if (read > 0 || _writerDone)
                    {
                        return read;
                    }

                    _writerDone = HasWriterStopped();
                }
            }

            private bool HasWriterStopped()
            {
                if (_cancellationRequested == null || _cancellationRequested.SafeWaitHandle.IsClosed)
                {
                    return true;
                }

                try
                {
                    return _cancellationRequested.WaitOne(100);
                }
                catch (ObjectDisposedException)
                {
                    return true;
                }
            }
        }
    }
}
