/*
 * Wraps a serial GPS port so a read keeps trying until it gets bytes or cancellation is requested:
 * failed reads count as empty, each empty attempt is followed by a 10 ms pause, and 0 is returned
 * only after cancellation.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using NmeaParser;

namespace iSiMAN5.App.Controls.Map.Gps
{
    internal class SerialPortGpsDevice : SerialPortDevice
    {
        public SerialPortGpsDevice(SerialPort port) : base(port) { }

        protected override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                var readCount = 0;
                try
                {
                    // Any exception, including a cancelled read, leaves readCount at 0, and the
                    // loop condition then ends a cancelled read.
                    readCount = await base.ReadAsync(buffer, offset, count, cancellationToken);
                }
                catch
                {
                }

                if (readCount > 0)
                {
                    return readCount;
                }

                // small delay between attempt
                await Task.Delay(10);
            }

            return 0;
        }
    }
}
