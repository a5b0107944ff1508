/*
 * Tracks one touch contact across successive inputs and smooths its path. The constructor copies a
 * `TouchInput`'s states and position, or a `PaintPoint`'s position and size when one is given.
 * `Renew` applies each later input. While the input is pressed it shifts the current, new and
 * control points through a curve-like blend and averages the size. A released input marks the
 * contact for removal. After that, further `Renew` calls change nothing.
 */
using System;
using System.Drawing;

namespace Selvofen.Paint.Core
{
    class Contact
    {
        /// <summary>
        /// Renew keeps three positions: Old is the one shown before, Point is the one now shown,
        /// and New is the latest input, so the drawn position runs one input behind what was
        /// received. The control points carry the direction the stroke was taking.
        /// </summary>
        internal PointF Point, OldPoint, NewPoint, ControlPoint, OldControlPoint;
        internal SizeF Size, OldSize, NewSize;
        /// <summary>
        /// Both times are `DateTime.Now` ticks. StartTime is set once when the object is created,
        /// and RefreshTime is reset on every constructor or Renew pass.
        /// </summary>
        internal long RefreshTime, StartTime = DateTime.Now.Ticks;
        internal Brush Brush = Brushes.Black;
        internal bool Refresh = false;
        internal ContactState State = ContactState.NEW;
        internal PressState Press = PressState.RELEASED;
        internal PointType Type = PointType.DRAW;
        internal TouchState Touch = TouchState.DRAG;
        internal OutputState Output = OutputState.REAL;
        internal DepthState Depth = DepthState.SOLID;
        internal bool NoOutput = false;
        internal bool LastVisible = false;
        internal float X { get { return Point.X; } set { Point.X = value; } }
        internal float Y { get { return Point.Y; } set { Point.Y = value; } }
        internal float Width { get { return Size.Width; } set { Size.Width = value; } }
        internal float Height { get { return Size.Height; } set { Size.Height = value; } }
        /// <summary>
        /// The contact counts as visible only when its output is real, its depth is solid and
        /// NoOutput is not set.
        /// </summary>
        internal bool Visible { get { return Output == OutputState.REAL && Depth == DepthState.SOLID && !NoOutput; } }
        internal Contact(TouchInput input, PaintPoint point = null)
        {
            LastVisible = false;
            Press = input.Press;
            Type = input.Type;
            Touch = input.Touch;
            Output = input.Output;
            Depth = input.Depth;
            Brush = input.Brush;
            NoOutput = input.NoOutput;
            Point = point == null ? new PointF(input.X, input.Y) : point.Point;
            Size = point == null ? new SizeF(input.W, input.H) : point.Size;
            // Every stored position starts equal, so the first Renew moves Point to the same spot
            // and the extrapolation vector starts at zero.
            NewPoint = Point;
            NewSize = Size;
            ControlPoint = Point;
            OldPoint = Point;
            OldSize = Size;
            OldControlPoint = ControlPoint;
            // An input that arrives already released makes a contact that is marked for removal
            // from the start.
            if (Press == PressState.RELEASED) State = ContactState.REMOVE;
            else State = ContactState.NEW;
            Refresh = true;
            RefreshTime = DateTime.Now.Ticks;
        }
        internal void Renew(TouchInput input, PaintPoint point = null)
        {
            // Once a contact is marked for removal it is frozen, so a later press cannot bring it
            // back.
            if (State == ContactState.REMOVE) return;
            // LastVisible holds the visibility from before this input is applied, so a caller can
            // compare it with Visible.
            LastVisible = Visible;
            Press = input.Press;
            Type = input.Type;
            Touch = input.Touch;
            Output = input.Output;
            Depth = input.Depth;
            Brush = input.Brush;
            NoOutput = input.NoOutput;
            OldPoint = Point;
            OldSize = Size;
            OldControlPoint = ControlPoint;
            Point = NewPoint;
            Size = NewSize;
            if (Press == PressState.PRESSED)
            {
                NewPoint = point == null ? new PointF(input.X, input.Y) : point.Point;
                NewSize = point == null ? new SizeF(input.W, input.H) : point.Size;
                // The previous direction is extended three times to make a temporary control
                // point. In one dimension, with OldPoint 0, OldControlPoint 0, Point 3 and
                // NewPoint 6, C=0, B=1 and A=4. That gives ControlPoint 1/3 and Point 8/9, so the
                // shown point trails the raw input.
                PointF vec = new PointF(OldPoint.X - OldControlPoint.X, OldPoint.Y - OldControlPoint.Y);
                OldControlPoint = new PointF(OldPoint.X + vec.X * 3, OldPoint.Y + vec.Y * 3);
                PointF C = new PointF(OldPoint.X * 2 / 3 + OldControlPoint.X / 3, OldPoint.Y * 2 / 3 + OldControlPoint.Y / 3);
                PointF B = new PointF(OldControlPoint.X * 2 / 3 + Point.X / 3, OldControlPoint.Y * 2 / 3 + Point.Y / 3);
                PointF A = new PointF(Point.X * 2 / 3 + NewPoint.X / 3, Point.Y * 2 / 3 + NewPoint.Y / 3);
                ControlPoint = new PointF(C.X * 2 / 3 + B.X / 3, C.Y * 2 / 3 + B.Y / 3);
                C = new PointF(B.X * 2 / 3 + A.X / 3, B.Y * 2 / 3 + A.Y / 3);
                Point = new PointF(ControlPoint.X * 2 / 3 + C.X / 3, ControlPoint.Y * 2 / 3 + C.Y / 3);
                // The control point is set back to the unextended direction vector once the blend
                // is done.
                OldControlPoint = new PointF(OldPoint.X + vec.X, OldPoint.Y + vec.Y);
                // The size weights 7/12, 1/4 and 1/6 add up to 1, so a size that stays the same
                // across three inputs stays unchanged.
                Size = new SizeF(OldSize.Width * 7 / 12 + Size.Width / 4 + NewSize.Width / 6, OldSize.Height * 7 / 12 + Size.Height / 4 + NewSize.Height / 6);
                State = ContactState.REFRESH;
            }
            else
            {
                // On release the previous direction is extended three times. ControlPoint
                // collapses onto Point, and Point and NewPoint keep their last values.
                PointF vec = new PointF(OldPoint.X - OldControlPoint.X, OldPoint.Y - OldControlPoint.Y);
                vec.X *= 3; vec.Y *= 3;
                OldControlPoint = new PointF(OldPoint.X + vec.X, OldPoint.Y + vec.Y);
                ControlPoint = Point;
                State = ContactState.REMOVE;
            }
            Refresh = true;
            RefreshTime = DateTime.Now.Ticks;
        }
    }
}
