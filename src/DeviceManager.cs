/*
 * Finds and tracks touch devices of two kinds: serial ports found through WMI and HID interfaces
 * found through SetupAPI. Each is recognised by a fixed USB ID. Refresh requests are merged and
 * handled on one background thread, which scans serial devices and then HID devices until no
 * request is pending. Each scan adds device objects for newly found keys and disposes those whose
 * keys are gone. The device tables are shared with the scan thread and with GetAllDevices, and
 * each table is locked on its own. ReconnectAll and Dispose wait for a running scan to finish
 * before they dispose and clear both tables.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;

namespace Selvofen.Paint.Core
{
    public class DeviceManager
    {
        /// <summary>
        /// HID devices are keyed by device path and serial devices by port name, such as "COM5".
        /// The same key found again is never given a second device object.
        /// </summary>
        private static Dictionary<string, HIDDevice> hids = new Dictionary<string, HIDDevice>();
        private static Dictionary<string, SerialDevice> serials = new Dictionary<string, SerialDevice>();
        public delegate void DeviceCallback(TouchDevice device);
        public delegate void DataCallback(List<TouchInput> input);
        public static DeviceCallback DeviceConnected = null;
        public static DeviceCallback DeviceDisconnected = null;
        public static DataCallback DataReceived = null;
        /// <summary>
        /// NeedRefresh and RefreshThread are read and written only under RefreshLock. The thread
        /// field is null when no scan is running.
        /// </summary>
        private static bool NeedRefresh = false;
        private static Thread RefreshThread = null;
        private static object RefreshLock = new object();
        /// <summary>
        /// Waits for any running scan to finish so that it cannot add devices after the tables are
        /// cleared. The callback fields are nulled before that wait.
        /// </summary>
        public static void Dispose()//Release all resources
        {
            DeviceConnected = null;
            DeviceDisconnected = null;
            DataReceived = null;
            while (RefreshThread != null) Thread.Sleep(100);
            lock (hids)
            {
                foreach (var item in hids) item.Value.Dispose();
                hids.Clear();
            }
            lock (serials)
            {
                foreach (var item in serials) item.Value.Dispose();
                serials.Clear();
            }
        }
        /// <summary>
        /// Disposes and forgets every device, then starts a scan, so every device still present
        /// comes back as a new object.
        /// </summary>
        public static void ReconnectAll()//Refresh all device
        {
            while (RefreshThread != null) Thread.Sleep(100);
            lock (hids)
            {
                foreach (var item in hids) item.Value.Dispose();
                hids.Clear();
            }
            lock (serials)
            {
                foreach (var item in serials) item.Value.Dispose();
                serials.Clear();
            }
            Refresh();
        }
        /// <summary>
        /// If a scan is already running, setting the flag makes that thread do one more full pass.
        /// If not, a new thread is started. Many calls in a row therefore lead to at most one extra
        /// pass, not one thread each.
        /// </summary>
        public static void Refresh()//Refresh all device
        {
            lock (RefreshLock)
            {
                NeedRefresh = true;
                if (RefreshThread == null)
                {
                    RefreshThread = new Thread(RunRefresh);
                    RefreshThread.Start();
                }
            }
        }
        /// <summary>
        /// The flag is cleared before scanning, so a Refresh call made during a scan leads to
        /// another pass. The thread field is cleared under the same lock that Refresh uses, so no
        /// request can be lost between the last check and the exit.
        /// </summary>
        private static void RunRefresh()//Search all device
        {
            while (true)
            {
                lock (RefreshLock)
                {
                    if (!NeedRefresh)
                    {
                        RefreshThread = null;
                        return;
                    }
                    else NeedRefresh = false;
                }
                // Serial devices are scanned before HID devices on each pass.
                DoRefreshSerial();
                DoRefreshHid();
            }
        }
        private static void DoRefreshSerial()//Search all serial device
        {
            List<string> cs = new List<string>();
            // A WMI failure ends this scan and leaves the known serial devices as they are.
            try
            {
                using (ManagementObjectSearcher ms = new ManagementObjectSearcher("select * from Win32_PnPEntity"))
                {
                    using (ManagementObjectCollection moc = ms.Get())
                    foreach (ManagementObject mo in moc)
                    using (mo)
                    {
                        if (mo.Properties["Name"].Value == null || mo.Properties["DeviceID"].Value == null) continue;
                        // Only names that contain "COM" and match this USB ID are used. For a name
                        // like "... (COM5)", the text from "COM" up to ")" gives "COM5"; a name with
                        // no ")" after "COM" is skipped.
                        if (mo.Properties["Name"].Value.ToString().Contains("COM") && mo.Properties["DeviceID"].Value.ToString().Contains(@"VID_10C4&PID_EA60"))
                        {
                            string cn = mo.Properties["Name"].Value.ToString();
                            cn = cn.Substring(cn.IndexOf("COM"));
                            if (!cn.Contains(")")) continue;
                            cn = cn.Substring(0, cn.IndexOf(")"));
                            cs.Add(cn);
                        }
                    }
                    ms.Dispose();
                }
            }
            catch { return; }
            // A known port whose device still reports Connected is kept. A disconnected one is
            // disposed and created again. If the constructor throws, that port is left out of the
            // table until a later scan.
            lock (serials)
            {
                foreach (string sc in cs)//Search new devices
                {
                    try
                    {
                        if (serials.ContainsKey(sc))
                        {
                            if (serials[sc].Connected) continue;
                            serials[sc].Dispose();
                            serials.Remove(sc);
                        }
                        serials[sc] = new SerialDevice(sc);
                    }
                    catch { }
                }
                List<string> cr = new List<string>();
                // Keys to remove are gathered first and removed after the loop, because a
                // Dictionary cannot be changed while it is being enumerated.
                foreach (var sd in serials)//Search unplugged devices
                {
                    if (!cs.Contains(sd.Key))
                    {
                        sd.Value.Dispose();
                        cr.Add(sd.Key);
                    }
                }
                foreach (string sc in cr) serials.Remove(sc);//Remove unplugged devices from dictionary
            }
        }
        private static void DoRefreshHid()//Search all HID device
        {
            Guid guid;
            Native.HidD_GetHidGuid(out guid);
            string device_id = "vid_23ff&pid_1601";
            // The present-device set holds only HID interfaces that are currently present. It is
            // enumerated by index until SetupDiEnumDeviceInterfaces returns false, and then it is
            // released.
            IntPtr hInfoSet = Native.SetupDiGetClassDevs(ref guid, null, IntPtr.Zero, Native.DigcfPresent | Native.DigcfDeviceinterface);
            Native.DeviceInterfaceData oInterface;
            oInterface = new Native.DeviceInterfaceData();
            oInterface.Size = (uint)Marshal.SizeOf(oInterface);
            int index = 0;
            List<string> cs = new List<string>();
            while (Native.SetupDiEnumDeviceInterfaces(hInfoSet, 0, ref guid, (uint)index, ref oInterface))
            {
                string path = GetDevicePath(hInfoSet, ref oInterface);
                // Paths are matched with a case-sensitive search for the lowercase USB ID. Paths
                // that could not be read come back as null and are skipped.
                if (path != null && path.IndexOf(device_id) >= 0) cs.Add(path);
                index++;
            }
            Native.SetupDiDestroyDeviceInfoList(hInfoSet);
            lock (hids)
            {
                foreach (string sc in cs)//Search new devices
                {
                    // Unlike serial devices, a known HID path keeps its existing object with no
                    // connection check. It is replaced only after it disappears from a scan.
                    if (!hids.ContainsKey(sc)) hids[sc] = new HIDDevice(sc);
                }
                List<string> cr = new List<string>();
                foreach (var hd in hids)//Search unplugged devices
                {
                    if (!cs.Contains(hd.Key))
                    {
                        hd.Value.Dispose();
                        cr.Add(hd.Key);
                    }
                }
                foreach (string sc in cr) hids.Remove(sc);//Remove unplugged devices from dictionary
            }
        }
        private static string GetDevicePath(IntPtr hInfoSet, ref Native.DeviceInterfaceData oInterface)
        {
            uint numRequiredLength = 0;
            // With a zero-size buffer the first call fails and reports the buffer length it needs.
            // The second call uses that length to fill the detail record.
            if (!Native.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, IntPtr.Zero, 0, ref numRequiredLength, IntPtr.Zero))//First call gets the required length for 2nd call
            {
                Native.DeviceInterfaceDetailData oDetail = new Native.DeviceInterfaceDetailData();
                // SetupAPI expects the size field of the detail structure to be 8 in a 64-bit
                // process and 5 in a 32-bit one. This is not the marshalled size of the structure.
                if (IntPtr.Size == 8) oDetail.Size = 8;//64bit
                else oDetail.Size = 5;//32bit
                if (Native.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, ref oDetail, numRequiredLength, ref numRequiredLength, IntPtr.Zero)) return oDetail.DevicePath;
            }
            return null;
        }
        /// <summary>
        /// Returns a new list that holds HID devices first and then serial devices. Changing the
        /// list does not change the tables, but the device objects in it are the live ones.
        /// </summary>
        public static List<TouchDevice> GetAllDevices()//Output all device to list
        {
            List<TouchDevice> devices = new List<TouchDevice>();
            lock (hids)
            {
                foreach (var item in hids) devices.Add(item.Value);
            }
            lock (serials)
            {
                foreach (var item in serials) devices.Add(item.Value);
            }
            return devices;
        }
    }
}
