/*
 * Opens a HID device by path, reads its input reports asynchronously and writes output reports,
 * and hands received data to the TouchDevice base through DataReceived. The constructor parses
 * vendor and product IDs, opens the device with HIDReset and starts HIDRoutine on its own thread.
 * HIDRoutine reopens the device while reset is set, idles while it is invalid, and sends a probe
 * each second until DeviceString is non-empty; it then runs BoardRoutine and closes. Read and
 * write failures only set the shared reset flag, so recovery always runs on that worker thread.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

namespace Selvofen.Paint.Core
{
    class HIDDevice : TouchDevice {
        #region Variables

        FileStream oFile = null;

        Int32 nInputReportLength = 0;
        Int32 nOutputReportLength = 0;
        Int32 nFeatureReportLength = 0;
        IntPtr hHandle = IntPtr.Zero;
        string devicePath;
        bool valid = false;
        /// <summary>
        /// True when the device's single input value cap uses report ID 0xff; then reports carry
        /// that byte as data rather than as a stripped prefix.
        /// </summary>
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

        public string DevicePath { get { return devicePath; } }
        public int VendorID { get { return vid; } }
        public int ProductID { get { return pid; } }

        internal HIDDevice(string path) {

            devicePath = path;

            try {
                // For a path containing "vid_046d" the four hex digits give 0x046D, which is 1133.
                // The match is case-sensitive, and if parsing throws, the ID stays 0.
                vid = int.Parse(path.Substring(path.IndexOf("vid_") + 4, 4), System.Globalization.NumberStyles.HexNumber);
                pid = int.Parse(path.Substring(path.IndexOf("pid_") + 4, 4), System.Globalization.NumberStyles.HexNumber);
            } catch (Exception) {
            }

            exists = true;
            oFile = null;
            hHandle = IntPtr.Zero;
            arrInputReport = null;
            // Starts signalled, so the first WaitOne in HIDReset returns at once. Later waits last
            // up to 100 ms unless ReadCompleted has set it after a failure.
            signal = new AutoResetEvent(true);
            retry = 0;

            HIDReset();

            HIDThread = new Thread(HIDRoutine);
            HIDThread.Start();
        }
        void HIDReset() {

            // Releases any earlier stream and handle before reopening, so a reset never leaks the
            // old handle.
            Close();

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
                
                // Failures add up in retry until Reset() zeroes it. At MAX_RETRY, reset stays
                // false and HIDRoutine just sleeps while valid is false.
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
                    // nCount is passed by ref and comes back as the number of caps actually filled
                    // in.
                    Native.HidP_GetValueCaps(Native.HIDP_REPORT_TYPE.HidP_Input, arrValueCaps, ref nCount, ptrPreparsedData);

                    // The device is accepted only with exactly one input value cap and non-zero
                    // report lengths, and only when that cap's report ID is 0x00 or 0xff.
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
                            // ownsHandle is false, so closing the stream leaves hHandle open.
                            // Close() releases it separately with CloseHandle.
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

        void HIDRoutine() {

            while (exists) {
                if (reset) {
                    HIDReset();
                } else if (!valid) {
                    Thread.Sleep(100);
                } else if (DeviceString == "") {
                    Send(new byte[] { 0xff, 0xfe });
                    Thread.Sleep(1000);
                } else {
                    break;
                }
            }

            BoardRoutine();
            Close();
        }

        void BeginAsyncRead() {
            oFile.BeginRead(arrInputReport, 0, nInputReportLength, ReadCompleted, arrInputReport);
        }

        void ReadCompleted(IAsyncResult iResult) {
            try {
                // Uses the buffer passed as state, which is the array given to BeginRead.
                byte[] arrInputReport = ((byte[])iResult.AsyncState);
                oFile.EndRead(iResult);

                if (!drived) {
                    // With report ID 0, the leading ID byte is dropped; a 65-byte report yields 64
                    // bytes.
                    byte[] temp = new byte[nInputReportLength - 1];
                    System.Array.Copy(arrInputReport, 1, temp, 0, nInputReportLength - 1);
                    // The data is copied into a new array because the shared buffer is refilled by
                    // the next BeginRead while DataReceived's consumer may still hold the data.
                    arrInputReport = temp;
                } else {
                    byte[] temp = new byte[nInputReportLength];
                    System.Array.Copy(arrInputReport, temp, nInputReportLength);
                    arrInputReport = temp;
                }

                DataReceived(arrInputReport);

                // Each completed read queues the next, giving a continuous read chain until exists
                // becomes false.
                if (exists) BeginAsyncRead();

            } catch (Exception) {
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
        /// <summary>
        /// Clears the retry count so a device that hit MAX_RETRY gets a fresh set of open attempts.
        /// </summary>
        protected void Reset() {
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
        protected override void Send(byte[] buf) {
            if (drived) {
                Array.Clear(arrOutputReport, 0, nOutputReportLength);
                Array.Copy(buf, 0, arrOutputReport, 0, Math.Min(buf.Length, nOutputReportLength));
                // For Send({0xff,0xfe}), the drived path gives [0xff,0xfe,0,…]. Byte 0 is forced
                // to 0xff, overwriting the caller's first byte.
                arrOutputReport[0] = 0xff;
                Write();
            } else {
                Array.Clear(arrOutputReport, 0, nOutputReportLength);
                // For the same input with report ID 0, the result is [0x00,0xff,0xfe,0,…]. The
                // payload shifts by one byte, and anything beyond nOutputReportLength−1 bytes is
                // cut off.
                Array.Copy(buf, 0, arrOutputReport, 1, Math.Min(buf.Length, nOutputReportLength - 1));
                arrOutputReport[0] = 0x00;
                Write();
            }
        }
    }
}
