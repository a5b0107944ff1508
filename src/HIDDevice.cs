using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

namespace Selvofen.Paint.Core
{
    /// <summary>
    /// Owns one HID device path. A background thread opens it, reads the identity, confirms the
    /// board, loads settings, then streams touch reports until Dispose clears exists.
    /// </summary>
    class HIDDevice : TouchDevice {
        #region Variables

        FileStream oFile = null;

        Int32 nInputReportLength = 0;
        Int32 nOutputReportLength = 0;
        Int32 nFeatureReportLength = 0;
        IntPtr hHandle = IntPtr.Zero;
        string devicePath;
        bool exists = false;
        bool valid = false;
        bool drived = false;
        bool reset = false;
        int vid;
        int pid;

        Thread HIDThread;
        byte[] arrInputReport = null;
        byte[] arrOutputReport = null;
        AutoResetEvent signal;

        int retry = 0;
        const int MAX_RETRY = 10;

        #endregion
        #region Methods

        private bool available = false;
        public string DevicePath { get { return devicePath; } }
        public int VendorID { get { return vid; } }
        public int ProductID { get { return pid; } }
        public override bool Available() {
            return available;
        }

        string String = "";

        internal HIDDevice(string path) {

            devicePath = path;

            try {
                // Four hex digits follow "vid_" and "pid_" in the path. If parsing throws, the id
                // stays 0.
                vid = int.Parse(path.Substring(path.IndexOf("vid_") + 4, 4), System.Globalization.NumberStyles.HexNumber);
                pid = int.Parse(path.Substring(path.IndexOf("pid_") + 4, 4), System.Globalization.NumberStyles.HexNumber);
            } catch (Exception) {
            }

            exists = true;
            oFile = null;
            hHandle = IntPtr.Zero;
            arrInputReport = null;
            // Starts signalled so the first HIDReset does not wait.
            signal = new AutoResetEvent(true);
            retry = 0;

            HIDReset();

            HIDThread = new Thread(HIDRoutine);
            HIDThread.Start();
        }
        void HIDReset() {

            Close();

            // Spaces reopen attempts up to 100 ms apart. ReadCompleted sets the signal on a failed
            // read, so the next attempt starts at once.
            signal.WaitOne(100);

            reset = false;
            valid = false;

            hHandle = Native.CreateFile(
                devicePath,
                Native.GENERIC_WRITE | Native.GENERIC_READ,
                Native.FILE_SHARE_WRITE | Native.FILE_SHARE_READ,
                IntPtr.Zero, Native.OPEN_EXISTING, Native.FILE_FLAG_OVERLAPPED, IntPtr.Zero
            );

            if (hHandle == Native.InvalidHandleValue) {
                
                // After MAX_RETRY failed opens, reset stays false and valid stays false.
                // HIDRoutine then only sleeps until Reset() clears the count.
                ++retry;
                if (retry >= MAX_RETRY) {
                    valid = false;
                } else {
                    reset = true;
                }

            } else {

                IntPtr ptrPreparsedData;
                if (!Native.HidD_GetPreparsedData(hHandle, out ptrPreparsedData)) {

                    ++retry;
                    if (retry >= MAX_RETRY) {
                        valid = false;
                    } else {
                        reset = true;
                    }

                } else {

                    Native.HidCaps oCaps;
                    Native.HidP_GetCaps(ptrPreparsedData, out oCaps);

                    nInputReportLength = oCaps.InputReportByteLength;
                    nOutputReportLength = oCaps.OutputReportByteLength;
                    nFeatureReportLength = oCaps.FeatureReportByteLength;

                    short nCount = oCaps.NumberInputValueCaps;
                    Native.HIDP_VALUE_CAPS[] arrValueCaps = new Native.HIDP_VALUE_CAPS[nCount];
                    Native.HidP_GetValueCaps(Native.HIDP_REPORT_TYPE.HidP_Input, arrValueCaps, ref nCount, ptrPreparsedData);

                    // Only a single input value capability with nonzero report lengths is
                    // accepted. Report ID 0x00 selects the unprefixed layout and 0xff the drived
                    // one; any other ID leaves valid false.
                    if (nCount == 1 && nInputReportLength > 0 && nOutputReportLength > 0) {
                        if (arrValueCaps[0].ReportID == 0x00) {
                            drived = false;
                            valid = true;
                        }
                        if (arrValueCaps[0].ReportID == 0xff) {
                            drived = true;
                            valid = true;
                        }
                    } else {
                        valid = false;
                    }

                    if (valid) {
                        try {
                            // ownsHandle is false, so closing the stream leaves hHandle open and
                            // Close releases it with CloseHandle. The async flag matches
                            // FILE_FLAG_OVERLAPPED.
                            oFile = new FileStream(new SafeFileHandle(hHandle, false), FileAccess.ReadWrite, nInputReportLength, true);

                            arrInputReport = new Byte[nInputReportLength];
                            arrOutputReport = new Byte[nOutputReportLength];

                            BeginAsyncRead();
                        } catch (Exception) {
                            reset = true;
                        }
                    }

                    Native.HidD_FreePreparsedData(ref ptrPreparsedData);
                }
            }

        }

        /// <summary>
        /// Order matters: identity string, board check, settings, then streaming. Each step waits
        /// for the reply that DataReceived records for the step before.
        /// </summary>
        void HIDRoutine() {

            while (exists) {
                if (reset) {
                    HIDReset();
                } else if (!valid) {
                    Thread.Sleep(100);
                } else if (DeviceString == "") {
                    // Identity request, repeated every second until a reply fills DeviceString.
                    Send(new byte[] { 0xff, 0xfe });
                    Thread.Sleep(1000);
                } else {
                    break;
                }
            }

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
            Close();
        }

        void BeginAsyncRead() {
            oFile.BeginRead(arrInputReport, 0, nInputReportLength, ReadCompleted, arrInputReport);
        }

        void ReadCompleted(IAsyncResult iResult) {
            try {
                byte[] arrInputReport = ((byte[])iResult.AsyncState);
                oFile.EndRead(iResult);

                // Dropping the leading report ID byte puts the command at data[1] in both modes.
                // The copy also keeps listeners' data from being overwritten by the next read into
                // arrInputReport.
                if (!drived) {
                    byte[] temp = new byte[nInputReportLength - 1];
                    System.Array.Copy(arrInputReport, 1, temp, 0, nInputReportLength - 1);
                    arrInputReport = temp;
                } else {
                    byte[] temp = new byte[nInputReportLength];
                    System.Array.Copy(arrInputReport, temp, nInputReportLength);
                    arrInputReport = temp;
                }

                DataReceived(arrInputReport);

                if (exists) BeginAsyncRead();

            } catch (Exception) {
                // Any read failure schedules a reopen and wakes the wait in HIDReset.
                reset = true;
                signal.Set();
            }
        }

        void Close() {
            if (oFile != null) {
                oFile.Close();
                oFile = null;
            }

            if (hHandle != IntPtr.Zero) {
                Native.CloseHandle(hHandle);
                hHandle = IntPtr.Zero;
            }

            arrInputReport = null;
        }

        #endregion
        internal override void Dispose() {
            exists = false;
        }
        protected void Reset() {
            // A fresh count gives HIDReset MAX_RETRY new attempts.
            retry = 0;
            reset = true;
        }
        void Write() {
            try {
                oFile.Write(arrOutputReport, 0, nOutputReportLength);
                oFile.Flush();
            } catch (Exception) {
                reset = true;
            }
        }
        void Send(byte[] buf) {
            // The rest of the report is zeroed and bytes past its length are dropped. E.g. with a
            // 65-byte report and ID 0x00, {0xff, 0xfe} lands in bytes 1 and 2 after a 0x00 at byte
            // 0.
            if (drived) {
                Array.Clear(arrOutputReport, 0, nOutputReportLength);
                Array.Copy(buf, 0, arrOutputReport, 0, Math.Min(buf.Length, nOutputReportLength));
                arrOutputReport[0] = 0xff;
                Write();
            } else {
                Array.Clear(arrOutputReport, 0, nOutputReportLength);
                Array.Copy(buf, 0, arrOutputReport, 1, Math.Min(buf.Length, nOutputReportLength - 1));
                arrOutputReport[0] = 0x00;
                Write();
            }
        }
        public override void FetchSetting() {
            Send(new byte[] { 0xff, 0xca, 0x00, 0, 0, 0, 0 });
        }
        public override void WriteSetting(TouchDeviceSetting setting) {
            // Each value is cast to byte and keeps only its low 8 bits. The third byte is 0x01 for
            // write, where FetchSetting sends 0x00 for read.
            Send(new byte[] { 0xff, 0xca, 0x01, (byte)setting.AntiJamLevel, (byte)setting.EraserA, (byte)setting.EraserB, (byte)setting.Orientation });
        }
        void DataReceived(byte[] data) {
            if (data[1] == 0xfa) {
                // A chunk whose byte 2 is not '_' starts a new string. Chunks are appended only
                // while the text ends with '_', and it is parsed once it no longer does. Bytes
                // above 0x7f, including the 0xfa marker, are skipped, and 0x00 ends the chunk.
                if(data[2] != 0x5f) String = "";
                if(String.EndsWith("_") || String == "") {
                    for (int i = 1; i < data.Length; i++) {
                        if (data[i] == 0x00) {
                            break;
                        }
                        if (data[i] > 0x7f) {
                            continue;
                        }
                            String += ((char)data[i]).ToString();
                    }
                    if (!String.EndsWith("_")) {
                        ParseDeviceString(String);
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
