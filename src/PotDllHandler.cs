/*
 * Declares the managed side of the Pot.dll interface: P/Invoke entry points, the delegate types
 * the library can call back through, and classes for the data exchanged with it. Text goes to the
 * library through SetParameter, NotifyButtonEvent and NotifyFrameEvent. Each callback is passed to
 * its InitialCallbackProc_ function and kept in a static field. GetConfiguration and
 * GetButtonLocation return raw pointers. PotConfiguration and ButtonLocation turn byte arrays of
 * packed 32-bit integers into named fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace Selvofen.Paint.Core
{
    public class PotDllHandler
    {
        #region NET_DLL_API
        /// <summary>
        /// Each delegate's calling convention must match how the native library invokes that
        /// callback. ShowCanvas and HideCanvas are StdCall and the other three are Cdecl. On 32-bit
        /// x86, changing one side without the other unbalances the stack when the callback returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void Callback_ShowCanvas();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Callback_Restore();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void Callback_HideCanvas();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Callback_SwitchCanvas();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Callback_NotifyButtonLocationChange();

        //Information input and output part
        [DllImport("Pot.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern void SetParameter(string varStr);

        /// <summary>
        /// With CharSet.Ansi the string is marshalled as a null-terminated narrow string in the
        /// system ANSI code page. Characters outside that code page may not arrive unchanged.
        /// </summary>
        [DllImport("Pot.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern void NotifyButtonEvent(string varStr);

        [DllImport("Pot.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern void NotifyFrameEvent(string varStr);
       
        //callback function part
        public static Callback_ShowCanvas myCallback_ShowCanvas;
        /// <summary>
        /// These static fields hold the delegates given to the library. A delegate passed to native
        /// code as a function pointer must stay reachable, or the garbage collector may reclaim it.
        /// A later native call through the stale pointer then fails.
        /// </summary>
        public static Callback_HideCanvas myCallback_HideCanvas;
        public static Callback_SwitchCanvas myCallback_SwitchCanvas;
        public static Callback_Restore myCallback_Restore;
        public static Callback_NotifyButtonLocationChange myCallback_NotifyButtonLocationChange;

        /// <summary>
        /// The marshaller turns the delegate into a function pointer only for this call. Pass the
        /// instance stored in the matching static field so that pointer stays valid afterwards.
        /// </summary>
        [DllImport("Pot.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern void InitialCallbackProc_ShowCanvas(Callback_ShowCanvas CallProc_ShowCanvas);

        [DllImport("Pot.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern void InitialCallbackProc_HideCanvas(Callback_HideCanvas CallProc_HideCanvas);

        [DllImport("Pot.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern void InitialCallbackProc_SwitchCanvas(Callback_SwitchCanvas CallProc_SwitchCanvas);

        [DllImport("Pot.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern void InitialCallbackProc_Restore(Callback_Restore CallProc_Restore);

        [DllImport("Pot.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern void InitialCallbackProc_NotifyButtonLocationChange(Callback_NotifyButtonLocationChange CallProc_NotifyButtonLocationChange);

        /// <summary>
        /// Each of these returns a bare IntPtr with no length. A caller reading from it needs the
        /// size from elsewhere, such as the 36 or 80 bytes the decoders below expect.
        /// </summary>
        [DllImport("Pot.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern IntPtr GetConfiguration();
        [DllImport("Pot.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern IntPtr GetButtonLocation();
        [DllImport("Pot.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern IntPtr ShowConfigurationForm();
        #endregion
        #region data structure
        public class FrameProperty
        {
            public string frame_seiral_number { get; set; }
            public string bluetooth_adapter_serial_number { get; set; }
            public int frame_fireware_type { get; set; }
            public float frame_size { get; set; }
            public int frame_lamp_x { get; set; }
            public int frame_lamp_y { get; set; }
            public int support_antiInterference { get; set; }
        }
        /// <summary>
        /// handle is an int rather than IntPtr, so any handle value stored here is limited to 32
        /// bits.
        /// </summary>
        public class UiPaintProperty
        {
            public int handle { get; set; }
            public FrameProperty frame_property { get; set; }
            public int isShowing { get; set; }
        }
        public class ButtonEvent
        {
            public int button_index { get; set; }
            public int event_type { get; set; }
        }
        public class FrameEvent
        {
            public string frame_serial_number { get; set; }
            public int status { get; set; }
        }

        /// <summary>
        /// Decodes nine 32-bit integers at byte offsets 0, 4, … 32 of a 36-byte array, read by
        /// BitConverter in the machine's byte order. Fields marked internal are readable elsewhere
        /// in the assembly. The private ones are visible only through ToString.
        /// </summary>
        public class PotConfiguration {
            private int language = 0;
            private int frame_angle = 0;
            internal int button_type = 0;
            internal int eraser_threshold = 0;
            private int save_all = 0;
            private int upload_server = 0;
            internal int mode = 0;
            private int writing_mode = 0;
            internal int pen_size = 0;
            // constructor
            public PotConfiguration(Byte[] configuration)
            {
                // Only an exact 36-byte array is decoded. Null or any other length, say 32 or 40
                // bytes, falls back to the defaults below instead of throwing. The object
                // therefore does not show whether decoding happened.
                if (configuration != null && configuration.Length == 36)
                {
                    // Field k sits at offset 4*k. For example, mode, the seventh field, comes from
                    // bytes 24 to 27.
                    language = BitConverter.ToInt32(configuration, 0);
                    frame_angle = BitConverter.ToInt32(configuration, 4);
                    button_type = BitConverter.ToInt32(configuration, 8);
                    eraser_threshold = BitConverter.ToInt32(configuration, 12);
                    save_all = BitConverter.ToInt32(configuration, 16);
                    upload_server = BitConverter.ToInt32(configuration, 20);
                    mode = BitConverter.ToInt32(configuration, 24);
                    writing_mode = BitConverter.ToInt32(configuration, 28);
                    pen_size = BitConverter.ToInt32(configuration, 32);
                }
                else { 
                    language = 0;//error language
                    frame_angle = 0;//foward 180 falg
                    button_type = 0;// default button type
                    eraser_threshold = 12;//default eraser size
                    save_all = 1;//setting trigger point is affective all other application
                    upload_server = 0;//data is upload server,0:no upload,1:upload
                    mode = 0;//0:writing mode,1:bbs mode,2:learning mode
                    writing_mode = 0;//writing mode
                    pen_size = 3; //default pen size 3
                }
            }
            /// <summary>
            /// Lists all nine fields, including the private ones, for logging.
            /// </summary>
            public override string ToString()
            {
                return string.Format("language: {0}, frame_angle: {1}, button_type: {2}, eraser_threshold: {3}, save_all: {4}, upload_server: {5}, mode: {6}, writing_mode: {7}, pen_size: {8}", language, frame_angle, button_type, eraser_threshold, save_all, upload_server, mode, writing_mode,pen_size);
            }
        }
        /// <summary>
        /// Decodes twenty 32-bit integers from an 80-byte array: nine x/y points at offsets 0 to
        /// 68, then width and height.
        /// </summary>
        public class ButtonLocation
        {
            internal int p1x = 0;
            internal int p1y = 0;
            internal int p2x = 0;
            internal int p2y = 0;
            internal int p3x = 0;
            internal int p3y = 0;
            internal int p4x = 0;
            internal int p4y = 0;
            internal int p5x = 0;
            internal int p5y = 0;
            internal int p6x = 0;
            internal int p6y = 0;
            internal int p7x = 0;
            internal int p7y = 0;
            internal int p8x = 0;
            internal int p8y = 0;
            internal int p9x = 0;
            internal int p9y = 0;
            internal int width = 0;
            internal int height = 0;

            // constructor
            public ButtonLocation(Byte[] buttonlocation)
            {
                // Unlike PotConfiguration, there is no length check. A null array makes
                // BitConverter throw ArgumentNullException. An array shorter than 80 bytes throws
                // once an offset past its end is read; a 76-byte array, for instance, fails on
                // height at offset 76. Bytes beyond 80 are ignored.
                p1x = BitConverter.ToInt32(buttonlocation, 0);
                p1y = BitConverter.ToInt32(buttonlocation, 1*4);
                p2x = BitConverter.ToInt32(buttonlocation, 2*4);
                p2y = BitConverter.ToInt32(buttonlocation, 3*4);
                p3x = BitConverter.ToInt32(buttonlocation, 4*4);
                p3y = BitConverter.ToInt32(buttonlocation, 5*4);
                p4x = BitConverter.ToInt32(buttonlocation, 6*4);
                p4y = BitConverter.ToInt32(buttonlocation, 7*4);
                p5x = BitConverter.ToInt32(buttonlocation, 8*4);
                p5y = BitConverter.ToInt32(buttonlocation, 9*4);
                p6x = BitConverter.ToInt32(buttonlocation, 10*4);
                p6y = BitConverter.ToInt32(buttonlocation, 11*4);
                p7x = BitConverter.ToInt32(buttonlocation, 12*4);
                p7y = BitConverter.ToInt32(buttonlocation, 13*4);
                p8x = BitConverter.ToInt32(buttonlocation, 14*4);
                p8y = BitConverter.ToInt32(buttonlocation, 15*4);
                p9x = BitConverter.ToInt32(buttonlocation, 16*4);
                p9y = BitConverter.ToInt32(buttonlocation, 17*4);
                // width and height follow the nine points, at 18*4 = 72 and 19*4 = 76.
                width = BitConverter.ToInt32(buttonlocation, 18*4);
                height = BitConverter.ToInt32(buttonlocation, 19*4);
            }
            /// <summary>
            /// Prints every field in declaration order, for logging.
            /// </summary>
            public override string ToString()
            {
                return string.Format("p1x: {0}, p1y: {1}, p2x: {2}, p2y: {3}, p3x: {4}, p3y: {5}, p4x: {6}, p4y: {7}, p5x: {8}, p5y: {9}, p6x: {10},p6y: {11},p7x: {12},p7y: {13},p8x: {14},p8y: {15},p9x: {16},p9y: {17},width: {18}, height: {19} ", p1x, p1y, p2x, p2y, p3x, p3y, p4x, p4y, p5x, p5y, p6x, p6y, p7x, p7y, p8x, p8y, p9x, p9y, width, height);
            }
        }

        #endregion

    }
}
