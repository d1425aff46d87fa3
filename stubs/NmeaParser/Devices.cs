// Stand-in for package NmeaParser (SharpGIS.NmeaParser, not served here): a device reads NMEA text from a stream,
// splits it into sentences and raises MessageReceived for each one that parses. The serial port device is a plain
// stand-in over SerialPort.BaseStream.
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NmeaParser.Messages;

namespace NmeaParser
{
    public sealed class NmeaMessageReceivedEventArgs : EventArgs
    {
        internal NmeaMessageReceivedEventArgs(NmeaMessage message) { Message = message; }
        public NmeaMessage Message { get; }
    }

    public abstract class NmeaDevice : IDisposable
    {
        private readonly object _lock = new object();
        private readonly StringBuilder _pending = new StringBuilder();
        private CancellationTokenSource _cancel;
        private Stream _stream;
        private Task _loop;

        public event EventHandler<NmeaMessageReceivedEventArgs> MessageReceived;

        public bool IsOpen { get; private set; }

        public async Task OpenAsync()
        {
            lock (_lock)
            {
                if (IsOpen) return;
                IsOpen = true;
            }
            _cancel = new CancellationTokenSource();
            _stream = await OpenStreamAsync().ConfigureAwait(false);
            var token = _cancel.Token;
            _loop = Task.Run(() => ReadLoop(token));
        }

        public async Task CloseAsync()
        {
            if (!IsOpen) return;
            _cancel?.Cancel();
            // Closing the stream first ends a read that does not watch the cancellation token.
            if (_stream != null) await CloseStreamAsync(_stream).ConfigureAwait(false);
            if (_loop != null)
                try { await _loop.ConfigureAwait(false); } catch (Exception) { }
            _stream = null;
            IsOpen = false;
        }

        protected abstract Task<Stream> OpenStreamAsync();
        protected abstract Task CloseStreamAsync(Stream stream);

        protected virtual Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            _stream.ReadAsync(buffer, offset, count, cancellationToken);

        private async Task ReadLoop(CancellationToken token)
        {
            var buffer = new byte[1024];
            while (!token.IsCancellationRequested)
            {
                var read = await ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false);
                if (read <= 0) break;
                OnData(Encoding.UTF8.GetString(buffer, 0, read));
            }
        }

        /// <summary>Buffers text and raises MessageReceived for every complete line that is a valid sentence.</summary>
        protected void OnData(string text)
        {
            _pending.Append(text);
            var content = _pending.ToString();
            var end = content.LastIndexOf('\n');
            if (end < 0) return;
            _pending.Remove(0, end + 1);
            foreach (var line in content.Substring(0, end).Split('\n'))
            {
                var sentence = line.Trim();
                if (sentence.Length == 0 || (sentence[0] != '$' && sentence[0] != '!')) continue;
                NmeaMessage message;
                try { message = NmeaMessage.Parse(sentence); }
                catch (ArgumentException) { continue; }
                catch (FormatException) { continue; }
                MessageReceived?.Invoke(this, new NmeaMessageReceivedEventArgs(message));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) CloseAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }
    }

    public class SerialPortDevice : NmeaDevice
    {
        public SerialPortDevice(SerialPort port) { Port = port ?? throw new ArgumentNullException(nameof(port)); }

        public SerialPort Port { get; }

        protected override Task<Stream> OpenStreamAsync()
        {
            if (!Port.IsOpen) Port.Open();
            return Task.FromResult(Port.BaseStream);
        }

        protected override Task CloseStreamAsync(Stream stream)
        {
            Port.Close();
            return Task.CompletedTask;
        }
    }
}
