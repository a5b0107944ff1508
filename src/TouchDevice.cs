using System;
using System.Threading;

namespace Selvofen.Paint.Core
{
    /// <summary>
    /// The four settings a board keeps (0xca).
    /// </summary>
    public class TouchDeviceSetting {
        public int AntiJamLevel;
        public int EraserA;
        public int EraserB;
        public int Orientation;
    }

    /// <summary>
    /// A board, whatever carries its 64-byte reports. The protocol is the same over HID and serial:
    /// identity (0xfe, answered in 0xfa chunks), board check (0xcb), settings (0xca), stream (0xe8).
    /// </summary>
    public abstract class TouchDevice {
        public string DeviceString = "";
        public string SerialNumber = "";
        public int FirmwareType = 0;
        public float Size = 0;
        public int XLength = 0;
        public int YLength = 0;
        public int LEDWidth = 0;
        public int Scale = 0;
        public int shrink = 0;
        public bool AntiJam = false;
        public bool IsBoardAt = false;
        public TouchDeviceSetting setting = null;

        protected bool exists = false;
        protected bool available = false;
        string identity = "";

        public bool Available() {
            return available;
        }
        internal virtual void Dispose() {
            exists = false;
        }
        protected abstract void Send(byte[] buf);

        /// <summary>
        /// Reads the identity string: "key=value" pairs split by ';' with the keys SN (serial
        /// number), FW (firmware type), SIZE (inches), X and Y (lamps), LED (lamp pitch in µm),
        /// SCALE (board units per lamp), SHRINK (lamps taken off a contact's size) and AJ (1 when
        /// the board has anti-jam settings). '_' marks a chunk's continuation and is dropped.
        /// </summary>
        public void ParseDeviceString(string text) {
            foreach (string pair in text.Replace("_", "").Split(';')) {
                string[] kv = pair.Split('=');
                if (kv.Length != 2) continue;
                string v = kv[1].Trim();
                switch (kv[0].Trim()) {
                    case "SN": SerialNumber = v; break;
                    case "FW": FirmwareType = int.Parse(v); break;
                    case "SIZE": Size = float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
                    case "X": XLength = int.Parse(v); break;
                    case "Y": YLength = int.Parse(v); break;
                    case "LED": LEDWidth = int.Parse(v); break;
                    case "SCALE": Scale = int.Parse(v); break;
                    case "SHRINK": shrink = int.Parse(v); break;
                    case "AJ": AntiJam = v == "1"; break;
                }
            }
            DeviceString = text;
        }

        /// <summary>
        /// Runs once the identity is known: board check, settings, then streaming until Dispose
        /// clears exists.
        /// </summary>
        protected void BoardRoutine() {
            if (exists && !IsBoardAt) {
                Send(new byte[] { 0xff, 0xcb, 0x00 });
            }

            while (exists) {
                if(IsBoardAt) break;
                Thread.Sleep(400);
            }
            if (exists && IsBoardAt) {
                if (AntiJam) {
                    FetchSetting();
                    while (exists) {
                        // setting is filled by DataReceived when the 0xca reply arrives.
                        if (setting != null) break;
                    }
                } else {
                    setting = new TouchDeviceSetting();
                }
            }
            
            if (exists && IsBoardAt) {
                // Starts the touch stream. Listeners are told only after this.
                Send(new byte[] { 0xff, 0xe8 });
                available = true;
                if (DeviceManager.DeviceConnected != null) DeviceManager.DeviceConnected(this);
            }

            while (exists) {
                Thread.Sleep(100);
            }

            if (IsBoardAt) {
                // Sent while the stream is still open, before Close.
                Send(new byte[] { 0xff, 0xdf, 0x01 });
                available = false;
                if (DeviceManager.DeviceDisconnected != null) DeviceManager.DeviceDisconnected(this);
            }
        }
        public void FetchSetting() {
            Send(new byte[] { 0xff, 0xca, 0x00, 0, 0, 0, 0 });
        }
        public void WriteSetting(TouchDeviceSetting setting) {
            // Each value is cast to byte and keeps only its low 8 bits. The third byte is 0x01 for
            // write, where FetchSetting sends 0x00 for read.
            Send(new byte[] { 0xff, 0xca, 0x01, (byte)setting.AntiJamLevel, (byte)setting.EraserA, (byte)setting.EraserB, (byte)setting.Orientation });
        }
        /// <summary>
        /// data holds the 64 bytes of one report, the command at data[1].
        /// </summary>
        protected void DataReceived(byte[] data) {
            if (data[1] == 0xfa) {
                // A chunk whose byte 2 is not '_' starts a new string. Chunks are appended only
                // while the text ends with '_', and it is parsed once it no longer does. Bytes
                // above 0x7f, including the 0xfa marker, are skipped, and 0x00 ends the chunk.
                if(data[2] != 0x5f) identity = "";
                if(identity.EndsWith("_") || identity == "") {
                    for (int i = 1; i < data.Length; i++) {
                        if (data[i] == 0x00) {
                            break;
                        }
                        if (data[i] > 0x7f) {
                            continue;
                        }
                            identity += (char)data[i];
                    }
                    if (!identity.EndsWith("_")) {
                        ParseDeviceString(identity);
                    }
                }
            } else if (data[1] == 0xcb) {
                // Each pair differs only by the ASCII case bit 0x20, so either case is accepted.
                if ((data[2] == 0x62 || data[2] == 0x42) && (data[3] == 0x72 || data[3] == 0x52)) IsBoardAt = true;
            } else if (data[1] == 0xca) {
                TouchDeviceSetting temp = new TouchDeviceSetting();
                temp.AntiJamLevel = data[2];
                temp.EraserA = data[3];
                temp.EraserB = data[4];
                temp.Orientation = data[5];
                setting = temp;
            } else if (data[1] == 0xe8) {
                // Byte 62 holds the point count. Points take 10 bytes each from offset 2: flag
                // nibbles, id, then little-endian X, Y, W, H. Six points fill bytes 2 to 61.
                Int32 count = data[62];
                System.Collections.Generic.List<TouchInput> inputList = new System.Collections.Generic.List<TouchInput>();
                int pos = 2;
                for (int id = 0; id < count; id++) {
                    TouchInput tempInput = new TouchInput(this, data[pos + 1]);
                    tempInput.UpdateFlag(data[pos] & 0xf, data[pos] >> 4);
                    tempInput.X = data[pos + 2] + data[pos + 3]*256;
                    tempInput.Y = data[pos + 4] + data[pos + 5]*256;
                    tempInput.W = data[pos + 6] + data[pos + 7] * 256;
                    // With k = shrink*Scale, both branches give k at W = 2k, so sizes have no
                    // jump. E.g. with k = 10, 50 becomes 40 and 16 becomes 8.
                    if (tempInput.W >= shrink*Scale*2) tempInput.W -= shrink*Scale;
                    else tempInput.W /= 2;
                    tempInput.H = data[pos + 8] + data[pos + 9] * 256;
                    if (tempInput.H >= shrink * Scale * 2) tempInput.H -= shrink * Scale;
                    else tempInput.H /= 2;
                    pos += 10;
                    inputList.Add(tempInput);
                }
                if(DeviceManager.DataReceived != null) DeviceManager.DataReceived(inputList);
            }
        }
    }
}
