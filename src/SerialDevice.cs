using System;
using System.IO.Ports;
using System.Threading;

namespace Selvofen.Paint.Core
{
    /// <summary>
    /// A board on a COM port. It speaks the same protocol as HIDDevice, in 64-byte reports without
    /// the report ID byte. Opening a port that isn't there throws.
    /// </summary>
    class SerialDevice : TouchDevice {
        SerialPort port;
        Thread reader, writer;

        public bool Connected { get { return port.IsOpen; } }

        internal SerialDevice(string name) {
            port = new SerialPort(name);
            port.ReadTimeout = 200;
            port.Open();
            exists = true;
            reader = new Thread(ReadRoutine);
            writer = new Thread(SerialRoutine);
            reader.Start();
            writer.Start();
        }
        /// <summary>
        /// Returns once the port is closed and the last read has ended, so that a new device may
        /// open the port, which Windows opens only once.
        /// </summary>
        internal override void Dispose() {
            base.Dispose();
            writer.Join();
            reader.Join();
        }
        void SerialRoutine() {
            while (exists && DeviceString == "") {
                // Identity request, repeated every second until a reply fills DeviceString.
                Send(new byte[] { 0xff, 0xfe });
                Thread.Sleep(1000);
            }
            BoardRoutine();
            port.Close();
        }
        void ReadRoutine() {
            byte[] data = new byte[64];
            int n = 0;
            while (exists) {
                try {
                    n += port.Read(data, n, 64 - n);
                } catch (TimeoutException) {
                    continue;
                } catch (Exception) {
                    break;
                }
                if (n < 64) continue;
                DataReceived(data);
                data = new byte[64];
                n = 0;
            }
        }
        protected override void Send(byte[] buf) {
            byte[] report = new byte[64];
            Array.Copy(buf, report, Math.Min(buf.Length, 64));
            try {
                port.Write(report, 0, 64);
            } catch (Exception) {
            }
        }
    }
}
