using System.Drawing;

namespace Selvofen.Paint.Core
{
    enum ContactState { NEW, REFRESH, REMOVE }
    public enum PressState { RELEASED, PRESSED }
    public enum PointType { DRAW, ERASE }
    public enum TouchState { DRAG }
    public enum OutputState { REAL }
    public enum DepthState { SOLID }

    /// <summary>
    /// PaintPoint.Status values. 0 is none of them: a RELEASED contact that was never PRESSED.
    /// </summary>
    public static class PointStatus
    {
        public const int DOWN = 1;
        public const int MOVE = 2;
        public const int UP = 3;
    }

    /// <summary>
    /// PaintPoint.Type values besides 0 (pen) and -1 (a button that does nothing).
    /// </summary>
    public static class PointTypes
    {
        public const int ERASER = 1;
        public const int BUTTON = 4;
    }

    /// <summary>
    /// One contact of a touch report, in board units until PaintPoint.DealPoint1 scales it.
    /// </summary>
    public class TouchInput
    {
        public float X, Y, W, H;
        public int ID;
        public TouchDevice Device;
        public PressState Press = PressState.RELEASED;
        public PointType Type = PointType.DRAW;
        public TouchState Touch = TouchState.DRAG;
        public OutputState Output = OutputState.REAL;
        public DepthState Depth = DepthState.SOLID;
        public Brush Brush = Brushes.Black;
        public bool NoOutput = false;

        public TouchInput(TouchDevice device, int id)
        {
            Device = device;
            ID = id;
        }

        /// <summary>
        /// Decodes a report's flag byte: bit 0 of the low nibble is the tip (PRESSED, else
        /// RELEASED), bit 0 of the high nibble the eraser end (ERASE, else DRAW). Other bits are
        /// ignored.
        /// </summary>
        public void UpdateFlag(int low, int high)
        {
            Press = (low & 1) != 0 ? PressState.PRESSED : PressState.RELEASED;
            Type = (high & 1) != 0 ? PointType.ERASE : PointType.DRAW;
        }
    }
}
