using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Selvofen.Paint.Core;
using Xunit;

public class RuleTests
{
    static TouchInput Input(float x, float y, float w, PressState press = PressState.PRESSED)
    {
        TouchInput input = new TouchInput(new TestBoard(), 1);
        input.X = x; input.Y = y; input.W = w; input.H = w; input.Press = press;
        return input;
    }

    [Fact]
    public void ContactSmoothsAsItsCommentsSay()
    {
        Contact contact = new Contact(Input(0, 0, 12));
        Assert.Equal(ContactState.NEW, contact.State);
        Assert.Equal(contact.Point, contact.OldPoint);
        // OldPoint (0,0) and OldControlPoint (3,0) after the shift, Point (6,0): C (1,0), B (4,0).
        contact.ControlPoint = new PointF(-1, 0);
        contact.NewPoint = new PointF(6, 0);
        contact.Renew(Input(6, 0, 24));
        Assert.Equal(ContactState.REFRESH, contact.State);
        Assert.Equal(2f, contact.ControlPoint.X, 4);
        Assert.Equal(26f / 9, contact.Point.X, 4);
        Assert.Equal(14f, contact.Width, 4);
        contact.Renew(Input(9, 9, 12, PressState.RELEASED));
        Assert.Equal(ContactState.REMOVE, contact.State);
        Assert.Equal(new PointF(6, 0), contact.Point);
        Assert.Equal(contact.Point, contact.ControlPoint);
        contact.Renew(Input(9, 9, 12));
        Assert.Equal(new PointF(6, 0), contact.Point);
        Assert.Equal(ContactState.REMOVE, new Contact(Input(0, 0, 12, PressState.RELEASED)).State);
    }

    [Fact]
    public void UpdateFlagReadsTipAndEraserBits()
    {
        TouchInput input = Input(0, 0, 0);
        input.UpdateFlag(1, 0);
        Assert.Equal(PressState.PRESSED, input.Press);
        Assert.Equal(PointType.DRAW, input.Type);
        input.UpdateFlag(0, 1);
        Assert.Equal(PressState.RELEASED, input.Press);
        Assert.Equal(PointType.ERASE, input.Type);
        input.UpdateFlag(0xe, 0xe);
        Assert.Equal(PressState.RELEASED, input.Press);
        Assert.Equal(PointType.DRAW, input.Type);
    }

    [Fact]
    public void ButtonCheckInRectangleModeCountsNoEdges()
    {
        PaintPoint.buttonType = 0;
        PaintPoint.PositonAngle = 0;
        PaintPoint.BUTTONINFO button = new PaintPoint.BUTTONINFO { buttonPoint = new PointF(10, 10), buttonSize = new SizeF(20, 20) };
        PaintPoint paint = new PaintPoint();
        Assert.True(paint.ButtonCheck(new PaintPoint { Point = new PointF(20, 20) }, button));
        foreach (PointF edge in new[] { new PointF(10, 20), new PointF(30, 20), new PointF(20, 10), new PointF(20, 30) })
            Assert.False(paint.ButtonCheck(new PaintPoint { Point = edge }, button));
    }

    [Fact]
    public void InitialButtonPositionUnpacksLowXAndHighY()
    {
        PaintPoint.BUTTONINFO button = default(PaintPoint.BUTTONINFO);
        PaintPoint.InitialButtonPosition(ref button, 0x00320064);
        Assert.Equal(new PointF(100, 50), button.buttonPoint);
        PaintPoint.InitialButtonPosition(ref button, unchecked((int)0xffff0005));
        Assert.Equal(new PointF(5, -1), button.buttonPoint);
    }

    [Fact]
    public void PotConfigurationFallsBackOnAWrongLength()
    {
        byte[] bytes = new byte[36];
        bytes[32] = 5;
        Assert.Equal(5, new PotDllHandler.PotConfiguration(bytes).pen_size);
        PotDllHandler.PotConfiguration fallback = new PotDllHandler.PotConfiguration(new byte[35]);
        Assert.Equal(new[] { 3, 12, 0, 0 }, new[] { fallback.pen_size, fallback.eraser_threshold, fallback.mode, fallback.button_type });
    }

    [Fact]
    public void ButtonLocationReadsFieldKAtOffsetKTimesFour()
    {
        byte[] bytes = new byte[80];
        for (int k = 0; k < 20; k++) bytes[k * 4] = (byte)(k + 1);
        PotDllHandler.ButtonLocation location = new PotDllHandler.ButtonLocation(bytes);
        Assert.Equal(new[] { 1, 2, 10, 17, 18, 19, 20 }, new[] { location.p1x, location.p1y, location.p5y, location.p9x, location.p9y, location.width, location.height });
    }

    [Fact]
    public void IdentityChunksAreJoinedAndParsed()
    {
        TestBoard board = new TestBoard();
        board.Receive(Chunk("SN=OLD;X=9"));
        Assert.Equal(9, board.XLength);
        board.Receive(Chunk("SN=B7;X=12_"));
        board.Receive(Chunk("_0;Y=7_"));
        Assert.Equal(9, board.XLength);
        board.Receive(Chunk("_5;LED=5788;SCALE=16;SHRINK=2;AJ=1"));
        Assert.Equal("B7", board.SerialNumber);
        Assert.Equal(new[] { 120, 75, 5788, 16, 2 }, new[] { board.XLength, board.YLength, board.LEDWidth, board.Scale, board.shrink });
        Assert.True(board.AntiJam);
    }

    static byte[] Chunk(string text)
    {
        List<byte> report = new List<byte> { 0xff, 0xfa };
        report.AddRange(Encoding.ASCII.GetBytes(text));
        return report.ToArray();
    }

    [Fact]
    public void ContactSizesShrinkWithoutAJumpAtTwiceShrinkTimesScale()
    {
        TestBoard board = new TestBoard();
        board.Scale = 10;
        List<TouchInput> inputs = null;
        // Two points, k = shrink * Scale = 10: W 50 and H 16, then W 20 (= 2k) and H 19.
        byte[] report = new byte[63];
        new byte[] { 0xff, 0xe8, 0x01, 1, 0, 0, 0, 0, 50, 0, 16, 0, 0x10, 2, 0, 0, 0, 0, 20, 0, 19, 0 }.CopyTo(report, 0);
        report[62] = 2;
        DeviceManager.DataCallback form = DeviceManager.DataReceived;
        DeviceManager.DataReceived = list => inputs = list;
        try { board.Receive(report); }
        finally { DeviceManager.DataReceived = form; }
        Assert.Equal(new[] { 40f, 8f, 10f, 9.5f }, new[] { inputs[0].W, inputs[0].H, inputs[1].W, inputs[1].H });
        Assert.Equal(PressState.PRESSED, inputs[0].Press);
        Assert.Equal(PointType.ERASE, inputs[1].Type);
    }
}
