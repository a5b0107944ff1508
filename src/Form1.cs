using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Selvofen.Paint.Core
{
    /// <summary>
    /// The full-screen canvas. Pages are kept in BufferList and the current one is drawn through
    /// gp. Touches from DeviceManager go through PaintPoint on the window's thread; the host
    /// behind Pot.dll shows, hides and configures the canvas.
    /// </summary>
    public class Form1 : Form
    {
        public const int WM_DEVICECHANGE = 0x0219;

        public static Graphics gp = null;
        public static List<Bitmap> BufferList = new List<Bitmap>();
        public static int CurrentCanvas = 0;
        public static int Finger_Width = 12;
        public static int pensize = 3;
        public static int MEETINGMODE = 0;
        internal static PaintPoint.delform1_erasepoint ErasePoint = null;

        private PaintPoint paintPoint = new PaintPoint();

        public Form1()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = Screen.PrimaryScreen.Bounds;
            BackColor = Color.White;
            DoubleBuffered = true;
            paintPoint.form1 = this;
            ErasePoint = paintPoint.erasepoint1;
            BufferList.Add(new Bitmap(Width, Height));
            gp = Graphics.FromImage(BufferList[CurrentCanvas]);
            ClearPage();
            DeviceManager.DataReceived = OnDataReceived;
            DeviceManager.DeviceConnected = OnDeviceConnected;
            DeviceManager.DeviceDisconnected = OnDeviceDisconnected;
            ReadConfiguration();
            ReadButtonLocation();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The callbacks live in PotDllHandler's static fields so the host's pointers stay valid.
            PotDllHandler.myCallback_ShowCanvas = () => BeginInvoke(new Action(() => SetShowing(true)));
            PotDllHandler.myCallback_HideCanvas = () => BeginInvoke(new Action(() => SetShowing(false)));
            PotDllHandler.myCallback_SwitchCanvas = () => BeginInvoke(new Action(() => SetShowing(!PaintPoint.UipaintShown)));
            PotDllHandler.myCallback_Restore = () => BeginInvoke(new Action(RestoreCanvas));
            PotDllHandler.myCallback_NotifyButtonLocationChange = () => BeginInvoke(new Action(ReadButtonLocation));
            PotDllHandler.InitialCallbackProc_ShowCanvas(PotDllHandler.myCallback_ShowCanvas);
            PotDllHandler.InitialCallbackProc_HideCanvas(PotDllHandler.myCallback_HideCanvas);
            PotDllHandler.InitialCallbackProc_SwitchCanvas(PotDllHandler.myCallback_SwitchCanvas);
            PotDllHandler.InitialCallbackProc_Restore(PotDllHandler.myCallback_Restore);
            PotDllHandler.InitialCallbackProc_NotifyButtonLocationChange(PotDllHandler.myCallback_NotifyButtonLocationChange);
            SendParameter();
            DeviceManager.Refresh();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            DeviceManager.Dispose();
            base.OnFormClosed(e);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_DEVICECHANGE) DeviceManager.Refresh();
            if (m.Msg == PaintPoint.WM_POWERBROADCAST && m.WParam.ToInt32() == PaintPoint.PBT_APMRESUMEAUTOMATIC) DeviceManager.ReconnectAll();
            base.WndProc(ref m);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(BufferList[CurrentCanvas], 0, 0);
        }

        void ClearPage()
        {
            gp.Clear(Color.White);
            ErasePoint();
        }

        void OnDataReceived(List<TouchInput> inputs)
        {
            BeginInvoke(new Action(() =>
            {
                foreach (TouchInput input in inputs) paintPoint.DealPoint1(input);
                PaintPoint.PointSendList.Clear();
                while (PaintPoint.PointList.Count > 0)
                {
                    PaintPoint point = PaintPoint.PointList.Dequeue();
                    if (point.Type != PointTypes.BUTTON) continue;
                    ClearPage();
                    PotDllHandler.ButtonEvent buttonEvent = new PotDllHandler.ButtonEvent();
                    buttonEvent.button_index = PaintPoint.ClearContentButton.buttonId;
                    buttonEvent.event_type = point.Status;
                    PotDllHandler.NotifyButtonEvent(JsonHelper.SerializeObject(buttonEvent));
                }
                Invalidate();
            }));
        }

        void OnDeviceConnected(TouchDevice device)
        {
            NotifyFrame(device, 1);
            BeginInvoke(new Action(() =>
            {
                PaintPoint.PositonAngle = device.setting.Orientation;
                paintPoint.AdaptCanvas(device);
                SendParameter();
            }));
        }

        void OnDeviceDisconnected(TouchDevice device)
        {
            NotifyFrame(device, 0);
        }

        static void NotifyFrame(TouchDevice device, int status)
        {
            PotDllHandler.FrameEvent frameEvent = new PotDllHandler.FrameEvent();
            frameEvent.frame_serial_number = device.SerialNumber;
            frameEvent.status = status;
            PotDllHandler.NotifyFrameEvent(JsonHelper.SerializeObject(frameEvent));
        }

        void SetShowing(bool show)
        {
            PaintPoint.UipaintShown = show;
            Visible = show;
            SendParameter();
        }

        void RestoreCanvas()
        {
            WindowState = FormWindowState.Normal;
            Bounds = Screen.PrimaryScreen.Bounds;
            SetShowing(true);
            Activate();
        }

        /// <summary>
        /// Tells the host the canvas state, with the first connected board's properties.
        /// </summary>
        void SendParameter()
        {
            PotDllHandler.UiPaintProperty property = new PotDllHandler.UiPaintProperty();
            property.handle = Handle.ToInt32();
            property.isShowing = PaintPoint.UipaintShown ? 1 : 0;
            TouchDevice device = DeviceManager.GetAllDevices().Find(d => d.Available());
            if (device != null)
            {
                property.frame_property = new PotDllHandler.FrameProperty();
                property.frame_property.frame_seiral_number = device.SerialNumber;
                property.frame_property.frame_fireware_type = device.FirmwareType;
                property.frame_property.frame_size = device.Size;
                property.frame_property.frame_lamp_x = device.XLength;
                property.frame_property.frame_lamp_y = device.YLength;
                property.frame_property.support_antiInterference = device.AntiJam ? 1 : 0;
            }
            PotDllHandler.SetParameter(JsonHelper.SerializeObject(property));
        }

        /// <summary>
        /// The host hands back null when it has no configuration; PotConfiguration then gives its
        /// defaults.
        /// </summary>
        void ReadConfiguration()
        {
            IntPtr pointer = PotDllHandler.GetConfiguration();
            byte[] bytes = null;
            if (pointer != IntPtr.Zero)
            {
                bytes = new byte[36];
                Marshal.Copy(pointer, bytes, 0, 36);
            }
            PotDllHandler.PotConfiguration configuration = new PotDllHandler.PotConfiguration(bytes);
            pensize = configuration.pen_size;
            Finger_Width = configuration.eraser_threshold;
            MEETINGMODE = configuration.mode;
            PaintPoint.buttonType = configuration.button_type;
        }

        /// <summary>
        /// p1 to p9 place the buttons 0 to 8 in PaintPoint's order; width and height size them all.
        /// </summary>
        void ReadButtonLocation()
        {
            byte[] bytes = new byte[80];
            Marshal.Copy(PotDllHandler.GetButtonLocation(), bytes, 0, 80);
            PotDllHandler.ButtonLocation location = new PotDllHandler.ButtonLocation(bytes);
            PaintPoint.InitialButtonSize(location.width, location.height);
            PaintPoint.InitialButtonPosition1(ref PaintPoint.ClearContentButton, location.p1x, location.p1y);
            PaintPoint.InitialButtonPosition1(ref PaintPoint.SaveUipaintButton, location.p2x, location.p2y);
            PaintPoint.InitialButtonPosition1(ref PaintPoint.SwitchUipaintButton, location.p3x, location.p3y);
            PaintPoint.InitialButtonPosition1(ref PaintPoint.PreviousButton, location.p4x, location.p4y);
            PaintPoint.InitialButtonPosition1(ref PaintPoint.NextButton, location.p5x, location.p5y);
            PaintPoint.InitialButtonPosition1(ref PaintPoint.RedPenButton, location.p6x, location.p6y);
            PaintPoint.InitialButtonPosition1(ref PaintPoint.BluePenButton, location.p7x, location.p7y);
            PaintPoint.InitialButtonPosition1(ref PaintPoint.BlackPenButton, location.p8x, location.p8y);
            PaintPoint.InitialButtonPosition1(ref PaintPoint.FunctionButton, location.p9x, location.p9y);
        }
    }
}
