using System.Drawing;
using System.Linq;
using System.Threading;
using Selvofen.Paint.Core;
using Xunit;

/// <summary>DealPoint1 and AdaptCanvas on the running canvas, for a 160 by 90 lamp board.</summary>
public class DealPointTests
{
    static int id = 100;

    /// <summary>Runs one contact (board units; a new PRESSED one by default) through DealPoint1; returns the point queued.</summary>
    static PaintPoint Deal(float x, float y, float w, int contact = 0, PressState press = PressState.PRESSED)
    {
        PaintPoint point = null;
        Canvas.Ui(() =>
        {
            TouchInput input = new TouchInput(new TestBoard(), contact == 0 ? ++id : contact);
            input.X = x; input.Y = y; input.W = w; input.H = w; input.Press = press;
            new PaintPoint().DealPoint1(input);
            point = PaintPoint.PointList.Last();
            PaintPoint.PointList.Clear();
            PaintPoint.PointSendList.Clear();
        });
        return point;
    }

    [Fact]
    public void ContactsWiderThanTheThresholdAreErasers()
    {
        // 56 board units are 20.3 mm a side, 55 are 19.9: the threshold is 2 * 20 for both sides.
        Assert.Equal(PointTypes.ERASER, Deal(1000, 400, 56).Type);
        Assert.Equal(20, Form1.Finger_Width);
        Assert.Equal(0, Deal(1000, 400, 55).Type);
        // An eraser's ID that comes back more than 50 ms after its release starts a pen stroke.
        int contact = ++id;
        Deal(1000, 400, 56, contact);
        Deal(1000, 400, 56, contact, PressState.RELEASED);
        Thread.Sleep(100);
        Assert.Equal(0, Deal(1000, 400, 16, contact).Type);
    }

    [Fact]
    public void PenSizesScaleTheContact()
    {
        PaintPoint.PositonAngle = 0;
        float[] widths = new float[8];
        try
        {
            for (Form1.pensize = 0; Form1.pensize <= 7; Form1.pensize++) widths[Form1.pensize] = Deal(1000, 400, 16).Size.Width;
        }
        finally { Form1.pensize = 6; }
        // 16 units at Scale 16 are 5.788 mm, divided by 2, 1.3, 1.6, 1, 0.8, 0.5, 0.3 and cut to 0.1 mm; 7 stays raw.
        float[] expected = { 2.8f, 4.4f, 3.6f, 5.7f, 7.2f, 11.5f, 19.2f, 16f };
        for (int i = 0; i < 8; i++) Assert.Equal(expected[i], widths[i], 3);
    }

    [Fact]
    public void MountingCornersTurnThePoint()
    {
        // X 1000 and Y 400 are 361.75 and 370.43 mm on a board 926.08 by 520.92 mm.
        PointF[] expected = { new PointF(361.7f, 370.4f), new PointF(370.43f, 564.33f), new PointF(150.49f, 361.75f), new PointF(564.33f, 150.49f) };
        try
        {
            for (PaintPoint.PositonAngle = 0; PaintPoint.PositonAngle < 4; PaintPoint.PositonAngle++)
            {
                PaintPoint point = Deal(1000, 400, 16);
                Assert.Equal(expected[PaintPoint.PositonAngle].X, point.Point.X, 1);
                Assert.Equal(expected[PaintPoint.PositonAngle].Y, point.Point.Y, 1);
                bool turned = PaintPoint.PositonAngle == 1 || PaintPoint.PositonAngle == 2;
                Assert.Equal(turned ? 520 : 926, PaintPoint.DeviceWidth1);
            }
        }
        finally { PaintPoint.PositonAngle = 0; }
    }

    [Fact]
    public void AdaptCanvasCentresTheBoardWithBars()
    {
        PaintPoint paint = new PaintPoint { form1 = Canvas.Form };
        PaintPoint.PositonAngle = 0;
        TestBoard wide = new TestBoard { XLength = 400, YLength = 90 };
        RectangleF letterbox = paint.AdaptCanvas(wide);
        Assert.Equal(Canvas.Form.Width, letterbox.Width);
        Assert.Equal(Canvas.Form.Height, letterbox.Y * 2 + letterbox.Height, 1);
        Assert.Equal(400f / 90, letterbox.Width / letterbox.Height, 3);
        TestBoard tall = new TestBoard { XLength = 90, YLength = 400 };
        RectangleF pillarbox = paint.AdaptCanvas(tall);
        Assert.Equal(Canvas.Form.Height, pillarbox.Height);
        Assert.Equal(Canvas.Form.Width, pillarbox.X * 2 + pillarbox.Width, 1);
        Assert.Equal(90f / 400, pillarbox.Width / pillarbox.Height, 3);
    }
}
