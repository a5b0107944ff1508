using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Selvofen.Paint.Core;
using Xunit;

/// <summary>
/// The program with the board stand-in: 160 by 90 lamps of 5.788 mm at 16 units a lamp, so
/// board X 0 to 2544 and Y 1424 (bottom) to 0 (top) fill the canvas.
/// </summary>
public class BoardTests
{
    /// <summary>One contact's reports from (x0,y0) to (x1,y1) in steps, pressed, then released.</summary>
    static string Stroke(int id, int x0, int y0, int x1, int y1, int steps, int size)
    {
        IEnumerable<string> lines = Enumerable.Range(0, steps + 1).Select(i => string.Format("1 {0} {1} {2} {3} {3}", id, x0 + (x1 - x0) * i / steps, y0 + (y1 - y0) * i / steps, size));
        return string.Join("\n", lines) + string.Format("\n0 {0} {1} {2} {3} {3}\n", id, x1, y1, size);
    }

    // The canvas's middle row is board Y 704 and its middle column board X 1272.
    static int Row { get { return (int)(PaintPoint.CanvasRectangle.Y + PaintPoint.CanvasRectangle.Height / 2); } }
    static int Column { get { return Canvas.Form.Width / 2; } }

    [Fact]
    public void RefreshConnectsTheBoardAndTellsTheHost()
    {
        TouchDevice connected = null;
        using (new Board("B1", ""))
        {
            DeviceManager.DeviceCallback form = DeviceManager.DeviceConnected;
            DeviceManager.DeviceConnected = d => { connected = d; form(d); };
            try
            {
                TouchDevice device = Board.Connect();
                Canvas.WaitFor(() => connected == device);
            }
            finally { DeviceManager.DeviceConnected = form; }
            Assert.Equal(new[] { 160, 90, 5788, 16, 1 }, new[] { connected.XLength, connected.YLength, connected.LEDWidth, connected.Scale, connected.shrink });
            Assert.True(connected.AntiJam);
            Canvas.WaitFor(() => Canvas.LogText.Contains("\"frame_property\":{\"frame_seiral_number\":\"B1\",\"bluetooth_adapter_serial_number\":null,\"frame_fireware_type\":3,\"frame_size\":55.0,\"frame_lamp_x\":160,\"frame_lamp_y\":90,\"support_antiInterference\":1}"));
            Assert.Contains("NotifyFrameEvent {\"frame_serial_number\":\"B1\",\"status\":1}", Canvas.LogText);
        }
        Assert.Contains("NotifyFrameEvent {\"frame_serial_number\":\"B1\",\"status\":0}", Canvas.LogText);
        Assert.Empty(DeviceManager.GetAllDevices());
    }

    [Fact]
    public void PenStrokeBecomesInk()
    {
        Canvas.Ui(() => { Form1.gp.Clear(Color.White); Form1.ErasePoint(); });
        using (new Board("B2", "wait 500\n" + Stroke(1, 300, 704, 2200, 704, 40, 16)))
        {
            Board.Connect();
            Canvas.WaitFor(() => Canvas.Ink(Column, Row - 8, Row + 8) > 0);
            Assert.True(Canvas.Ink(Canvas.Form.Width / 4, Row - 8, Row + 8) > 0);
            Assert.Equal(0, Canvas.Ink(Column, Row - 60, Row - 20));
        }
    }

    [Fact]
    public void EraserClearsUnderItToTheEndOfItsStroke()
    {
        Canvas.Ui(() => { Form1.gp.Clear(Color.White); Form1.ErasePoint(); });
        // A wide contact comes down the middle column, shrinks to pen size above the ink and
        // crosses it: it erases there and draws nothing.
        string eraser = Stroke(2, 1272, 1400, 1272, 1000, 10, 200) + Stroke(2, 1272, 1000, 1272, 300, 40, 60);
        eraser = eraser.Replace("0 2 1272 1000 200 200\n1 2 1272 1000 60 60\n", "");
        using (new Board("B3", "wait 500\n" + Stroke(1, 300, 704, 2200, 704, 40, 16) + "wait 300\n" + eraser))
        {
            Board.Connect();
            Canvas.WaitFor(() => Canvas.Ink(Canvas.Form.Width / 4, Row - 8, Row + 8) > 0);
            Canvas.WaitFor(() => Canvas.LogText.Contains("NotifyFrameEvent {\"frame_serial_number\":\"B3\",\"status\":1}") && Canvas.Ink(Column, Row - 8, Row + 8) == 0);
            System.Threading.Thread.Sleep(1000);
            Assert.Equal(0, Canvas.Ink(Column, Row - 8, Row + 8));
            Assert.Equal(0, Canvas.Ink(Column, Row - 100, Row - 20));
            Assert.True(Canvas.Ink(Canvas.Form.Width / 4, Row - 8, Row + 8) > 0);
        }
    }

    [Fact]
    public void WrittenSettingsAreFetchedBack()
    {
        using (new Board("B4", ""))
        {
            TouchDevice device = Board.Connect();
            device.WriteSetting(new TouchDeviceSetting { AntiJamLevel = 2, EraserA = 30, EraserB = 40, Orientation = 3 });
            device.setting = null;
            device.FetchSetting();
            Canvas.WaitFor(() => device.setting != null);
            Assert.Equal(new[] { 2, 30, 40, 3 }, new[] { device.setting.AntiJamLevel, device.setting.EraserA, device.setting.EraserB, device.setting.Orientation });
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ReconnectAllReopensTheBoard(bool serial)
    {
        // The identity of a serial number this long takes two 0xfa chunks.
        using (new Board("B5-REOPENED", "", serial))
        {
            TouchDevice first = Board.Connect();
            DeviceManager.ReconnectAll();
            Canvas.WaitFor(() => DeviceManager.GetAllDevices().Exists(d => d.Available() && d != first));
            Assert.False(first.Available());
            TouchDevice reopened = DeviceManager.GetAllDevices()[0];
            Assert.Equal("B5-REOPENED", reopened.SerialNumber);
            Assert.Equal(new[] { 160, 90, 5788, 16 }, new[] { reopened.XLength, reopened.YLength, reopened.LEDWidth, reopened.Scale });
            Assert.Contains("NotifyFrameEvent {\"frame_serial_number\":\"B5-REOPENED\",\"status\":0}", Canvas.LogText);
        }
    }

    [Fact]
    public void SerialDeviceConnectsAndDeliversTouches()
    {
        List<TouchInput> inputs = new List<TouchInput>();
        TouchDevice connected = null;
        DeviceManager.DeviceCallback connect = DeviceManager.DeviceConnected;
        DeviceManager.DataCallback form = DeviceManager.DataReceived;
        DeviceManager.DeviceConnected = d => { connected = d; connect(d); };
        DeviceManager.DataReceived = list => { lock (inputs) inputs.AddRange(list); };
        try
        {
            using (new Board("B6", "wait 300\n1 7 100 200 40 40\n0 7 100 200 40 40\n", true))
            {
                TouchDevice device = Board.Connect();
                Canvas.WaitFor(() => connected == device);
                Assert.IsType<SerialDevice>(device);
                Assert.Equal("B6", device.SerialNumber);
                Canvas.WaitFor(() => { lock (inputs) return inputs.Count == 2; });
                Assert.Equal(new[] { 7f, 100, 200, 24 }, new[] { inputs[0].ID, inputs[0].X, inputs[0].Y, inputs[0].W });
                Assert.Equal(PressState.RELEASED, inputs[1].Press);
            }
        }
        finally { DeviceManager.DeviceConnected = connect; DeviceManager.DataReceived = form; }
    }
}
