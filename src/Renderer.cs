using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Selvofen.Paint.Core
{
    /// <summary>
    /// Puts the smoothed strokes on the current page: one Contact per contact id, pen contacts as
    /// ink, eraser contacts cleared to white. Points come in board millimetres and are mapped onto
    /// PaintPoint.CanvasRectangle through DeviceWidth1 and DeviceHeight1.
    /// </summary>
    class Renderer
    {
        Dictionary<int, Contact> contacts = new Dictionary<int, Contact>();

        internal void Render(TouchInput input, PaintPoint point)
        {
            Contact contact;
            if (contacts.TryGetValue(point.Id, out contact)) contact.Renew(input, point);
            else contacts[point.Id] = contact = new Contact(input, point);
            if (contact.State == ContactState.REMOVE) contacts.Remove(point.Id);
            // Buttons (type 4) and buttons without an action (-1) draw nothing.
            if (point.Type == PointTypes.BUTTON || point.Type == -1) return;
            RectangleF canvas = PaintPoint.CanvasRectangle;
            float sx = canvas.Width / PaintPoint.DeviceWidth1;
            float sy = canvas.Height / PaintPoint.DeviceHeight1;
            PointF to = new PointF(canvas.X + contact.X * sx, canvas.Y + contact.Y * sy);
            if (contact.Type == PointType.ERASE)
            {
                float w = contact.Width * sx, h = contact.Height * sy;
                Form1.gp.FillRectangle(Brushes.White, to.X - w / 2, to.Y - h / 2, w, h);
                Form1.ErasePoint();
            }
            else
            {
                PointF from = new PointF(canvas.X + contact.OldPoint.X * sx, canvas.Y + contact.OldPoint.Y * sy);
                using (Pen pen = new Pen(contact.Brush, Math.Max(1, contact.Width * sx)))
                {
                    pen.StartCap = LineCap.Round;
                    pen.EndCap = LineCap.Round;
                    Form1.gp.DrawLine(pen, from, to);
                }
            }
        }
    }
}
