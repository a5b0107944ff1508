/*
 * Turns raw touch readings into drawing points. DealPoint1 scales a TouchInput from device units
 * and follows each contact id through down, move and up in static dictionaries. It then marks the
 * point as pen, eraser or button touch, applies the board's mounting corner, and passes the result
 * to the renderer and two static queues. AdaptCanvas and its numbered copies fit the board's
 * aspect ratio inside the form, and AdaptBoard scales a point into that rectangle. Button hits are
 * tested against nine static BUTTONINFO values as circles or rectangles, and most state is static,
 * so DealPoint1 must run first to store the device that TransformCoordinate and ButtonCheck read.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Diagnostics;

using Selvofen.Paint.Core;
using System.Windows.Forms;


namespace Selvofen.Paint.Core
{
    /// <summary>
    /// One instance both carries a single processed touch point (the instance fields) and does the
    /// processing (the methods). DealPoint1 creates fresh instances for each reading and leaves the
    /// caller's own fields mostly untouched.
    /// </summary>
    public class PaintPoint
    {
        /// <summary>
        /// Must be assigned before ScreenScale, the AdaptCanvas methods, AdaptBoard or erasepoint1
        /// are used, since each of them reads the form's Width and Height.
        /// </summary>
        public Form1 form1;
        /// <summary>
        /// Windows power-broadcast message code, followed by the standard event codes carried with
        /// that message.
        /// </summary>
        public const int WM_POWERBROADCAST = 0x0218;
       
        public const int PBT_APMPOWERSTATUSCHANGE = 10;
        public const int PBT_APMRESUMEAUTOMATIC = 18;
        public const int PBT_APMRESUMESUSPEND = 7;
        public const int PBT_APMSUSPEND = 4;
        public const int PBT_POWERSETTINGCHANGE = 32787;
       
        
        /// <summary>
        /// 坐标
        /// </summary>
        public PointF Point;

        /// <summary>
        /// 大小
        /// </summary>
        public SizeF Size;

        /// <summary>
        /// 单位
        /// </summary>
        public int Unit;

        /// <summary>
        /// 来源
        /// </summary>
        public int Output;

        /// <summary>
        /// 编号
        /// </summary>
        public int Id;

        /// <summary>
        /// 状态
        /// </summary>
        public int Status;

        /// <summary>
        /// 深度
        /// </summary>
        public int Depth;

        /// <summary>
        /// 类型
        /// </summary>
        public int Type;

        /// <summary>
        /// 时间
        /// </summary>
        public long TimeStamp;


        /// <summary>
        /// Static, so it is shared by every PaintPoint instance.
        /// </summary>
        private static TouchInput input = null;


        public string imgPath ;
      

        /// <summary>
        /// Static Graphics slot shared across instances.
        /// </summary>
        public static Graphics gp1 = null;


        /// <summary>
        /// Set by each DealPoint1 call. TransformCoordinate and ButtonCheck read its XLength,
        /// YLength and LEDWidth, so they need at least one prior DealPoint1 call for the
        /// orientations that use it.
        /// </summary>
        private static TouchDevice device = null;

        /// <summary>
        /// 绘制与接收事件处理队列
        /// </summary>
        public static Queue<PaintPoint> PointList = new Queue<PaintPoint>();
        /// <summary>
        /// Receives a point only when Form1.MEETINGMODE is 0, after orientation handling. PointList
        /// receives every point before that step. Queue&lt;T&gt; does no locking of its own.
        /// </summary>
        public static Queue<PaintPoint> PointSendList = new Queue<PaintPoint>();

        /// <summary>
        /// 检测点集
        /// </summary>
        public static Dictionary<int, PaintPoint> Contacts = new Dictionary<int, PaintPoint>();

        //检测擦除点
        public static Dictionary<int,PaintPoint> Erasepoint = new Dictionary<int, PaintPoint>();

        /// <summary>
        /// 检测上一点集
        /// </summary>
        public static Dictionary<int, PaintPoint> LastContacts = new Dictionary<int, PaintPoint>();



        /// <summary>
        /// 视图矩形
        /// </summary>
        public static RectangleF CanvasRectangle = new RectangleF(new PointF(0,0), new SizeF(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height));
        /// <summary>
        /// CanvasRectangle1 to CanvasRectangle3 start as the primary screen bounds, like
        /// CanvasRectangle. Each is then rewritten only by its matching AdaptCanvas1, AdaptCanvas2
        /// or AdaptCanvas3.
        /// </summary>
        public static RectangleF CanvasRectangle1 = new RectangleF(new PointF(0, 0), new SizeF(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height));
        public static RectangleF CanvasRectangle2 = new RectangleF(new PointF(0, 0), new SizeF(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height));
        public static RectangleF CanvasRectangle3 = new RectangleF(new PointF(0, 0), new SizeF(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height));

        /// <summary>
        /// One renderer is shared by all instances. DealPoint1 hands it both the adjusted input and
        /// the finished point.
        /// </summary>
        private static Renderer renderer = new Renderer();

        /// <summary>
        /// Selects the coordinate transform used in DealPoint1, TransformCoordinate, ButtonCheck
        /// and the AdaptCanvas methods. Values outside 0 to 3 fall through to the same handling as
        /// 0 in DealPoint1, and to no change in the other methods.
        /// </summary>
        public static int PositonAngle = 0;//0 左下角 1 右下角 2 左上角 3 右上角
        public const int BOARD_LEFT_BOOTOM_ANGLE = 0;
        public const int BOARD_RIGHT_BOOTOM_ANGLE = 1;
        public const int BOARD_LEFT_TOP_ANGLE = 2;
        public const int BOARD_RIGHT_TOP_ANGLE = 3;

        public static int Color;
        public static int Color1 = 0;
        public static int Color2 = 0;
        public static int Color3 = 0;


        /// <summary>
        /// Form width divided by form height, for example 1920 / 1080 = 1.778. It is compared
        /// against the board ratio with a tolerance of 0.1.
        /// </summary>
        public float ScreenScale
        {
            get
            {
                // The cast to float comes before the division, so integer form sizes still give a
                // fractional ratio.
                return (float)form1.Width / form1.Height;
            }
        }



        /// <summary>
        /// ButtonType writes the result of every hit test here. DealPoint1 declares a local of the
        /// same name, so inside DealPoint1 that name refers to the returned value.
        /// </summary>
        public static int buttonId;
       

        /// <summary>
        /// 1 makes ButtonCheck test a circle of the given radius around radiusPoint. 0 tests the
        /// rectangle buttonPoint plus buttonSize. Any other value never reports a hit.
        /// </summary>
        public static int buttonType = 0;
        public static int fenbimodle = 0;
        public static int Position = 0;
        /// <summary>
        /// Board size derived from the device's XLength, YLength and LEDWidth times 0.001.
        /// DealPoint1 writes it for known ids, TransformCoordinate overwrites it (swapped for
        /// side-mounted corners), and AdaptBoard reads it.
        /// </summary>
        public static float DeviceWidth = 0;
        public static float DeviceHeight = 0;
        /// <summary>
        /// Written only by DealPoint1 in meeting mode 0. The values are truncated to whole numbers
        /// and swapped for the two side-mounted corners.
        /// </summary>
        public static float DeviceWidth1 = 0;
        public static float DeviceHeight1 = 0;

        /// <summary>
        /// Hit radius for circular buttons, in the same units as the button centres set by
        /// InitialButtonSize. Comparisons use the squared value, 16.7 * 16.7 = 278.89.
        /// </summary>
        public static float radius = 16.7f;

        

        /// <summary>
        /// Processes one touch reading end to end. Order matters: the coordinates are scaled, the
        /// contact state is updated, a copy is hit-tested against the buttons, and the point is
        /// queued. The type is decided after queuing, then orientation is applied, then the point
        /// is rendered and sent. PaintPoint is a class, so the object already placed in PointList
        /// still shows the later Type and coordinate changes.
        /// </summary>
        public void DealPoint1(TouchInput input)
        {
            //毫米矩阵中转换成在四分屏中的点坐标		
            input.X = (float)(input.X * 1.0 / input.Device.Scale * 5.788);
            // Y is flipped against the last row before scaling. With Scale 10, YLength 100 and Y
            // 90: (99 * 10 - 90) / 10 * 5.788 = 90 * 5.788 = 520.92.
            input.Y = (float)(((input.Device.YLength - 1) * input.Device.Scale-input.Y) * 1.0 / input.Device.Scale * 5.788);

            // w1 and h1 are the contact size scaled the same way as X and Y, and they do not
            // depend on pen size. The eraser test here and the later one both use them, so the
            // same reading gives the same classification.
            float w1 = (float)(input.W * 1.0 / input.Device.Scale * 5.788);
            float h1 = (float)(input.H * 1.0 / input.Device.Scale * 5.788);
            // A contact whose scaled width plus height exceeds twice Form1.Finger_Width is treated
            // as an eraser, whatever type the reading arrived with.
            if (h1 + w1 > 2 * Form1.Finger_Width)
            {
                input.Type = PointType.ERASE;
            }
            // Eraser contacts keep their true scaled size. Pen contacts get a size scaled by
            // Form1.pensize instead.
            if (input.Type == PointType.ERASE)
            {
                input.W = (float)(input.W * 1.0 / input.Device.Scale * 5.788);
                input.H = (float)(input.H * 1.0 / input.Device.Scale * 5.788);
            }
            else
            {
                // The divisor is Scale times 2, 1.3, 1.6, 1, 0.8, 0.5 or 0.3 for pensize 0 to 6,
                // so a larger setting mostly gives a wider stroke. With W 20 and Scale 10, pensize
                // 0 gives 20 / 20 * 5.788 = 5.788 and pensize 6 gives 20 / 3 * 5.788 ≈ 38.59. Any
                // other pensize leaves W and H in raw device units.
                if (Form1.pensize == 0)
                {
                    input.W = (float)(input.W * 1.0 / (input.Device.Scale+input.Device.Scale) * 5.788);
                    input.H = (float)(input.H * 1.0 / (input.Device.Scale+input.Device.Scale) * 5.788);
                }    
                else if (Form1.pensize == 1)
                {
                    input.W = (float)(input.W * 1.0 / (input.Device.Scale + input.Device.Scale*0.3f) * 5.788);
                    input.H = (float)(input.H * 1.0 / (input.Device.Scale + input.Device.Scale*0.3f) * 5.788);
                }
                else if(Form1.pensize == 2)
                {
                    input.W = (float)(input.W * 1.0 / (input.Device.Scale + input.Device.Scale*0.6f) * 5.788);
                    input.H = (float)(input.H * 1.0 / (input.Device.Scale + input.Device.Scale *0.6f) * 5.788);
                }
                else if (Form1.pensize == 3)
                {
                    input.W = (float)(input.W * 1.0 / input.Device.Scale * 5.788);
                    input.H = (float)(input.H * 1.0 / input.Device.Scale * 5.788);
                } 
                else if (Form1.pensize == 4)
                {
                    input.W = (float)(input.W * 1.0 / (input.Device.Scale-input.Device.Scale*0.2f) * 5.788);
                    input.H = (float)(input.H * 1.0 / (input.Device.Scale-input.Device.Scale * 0.2f) * 5.788);
                }
                else if (Form1.pensize == 5)
                {
                    input.W = (float)(input.W * 1.0 / (input.Device.Scale - input.Device.Scale * 0.5f) * 5.788);
                    input.H = (float)(input.H * 1.0 / (input.Device.Scale - input.Device.Scale * 0.5f) * 5.788);
                }
                else if (Form1.pensize == 6)
                {
                    input.W = (float)(input.W * 1.0 / (input.Device.Scale - input.Device.Scale * 0.7f) * 5.788);
                    input.H = (float)(input.H * 1.0 / (input.Device.Scale - input.Device.Scale * 0.7f) * 5.788);
                }
               
            }
            // Stored in the static field so that TransformCoordinate and ButtonCheck, which take
            // no device argument, can use this device's dimensions.
            device = input.Device;	
			// point is a bare copy used only for the button hit test. point1 is the object that is
			// queued, rendered and sent.
			PaintPoint point = new PaintPoint();
			PaintPoint point1 = new PaintPoint();
            //真实时间
            TimeStamp = DateTime.Now.Ticks;
		
			point1.Point.X = input.X;
			point1.Point.Y = input.Y;
			point1.Size.Height= input.H;
			point1.Size.Width = input.W;
			point1.Id= input.ID;
			point1.Output = (int)input.Output;
			// An id already in Contacts means this reading continues a stroke. It becomes UP and
			// leaves Contacts on release, or becomes MOVE and replaces the stored point while
			// pressed.
			if (Contacts.ContainsKey(input.ID)) //同样Id
			{
                Position = PositonAngle;
				point1.Unit = 1;			
				point1.Depth = 0;  
				point1.Type = 0;
				point1.TimeStamp =DateTime.Now.Ticks;
				//屏幕像素
                DeviceHeight = device.YLength * device.LEDWidth * 0.001f;
				DeviceWidth = device.XLength * device.LEDWidth * 0.001f;

                // An id that earlier crossed the eraser threshold stays an eraser for the input
                // handed to the renderer, even if the contact later shrinks.
                if (Erasepoint.ContainsKey(input.ID))
                {
                    input.Type = PointType.ERASE;
                }
				if (input.Press == PressState.RELEASED) //松开
				{
					point1.Status = PointStatus.UP;
					Contacts.Remove(input.ID);
				}
				else if(input.Press == PressState.PRESSED)
				{
					point1.Status = PointStatus.MOVE;						
					Contacts[input.ID] = point1;	
					
				}				
			}
			else  //Id不同
			{
				// For an unknown id only a press starts a stroke as DOWN. An unknown id that
				// arrives released gets no Contacts entry, and its Status, Unit, Depth and
				// TimeStamp keep their default values.
				if (input.Press == PressState.PRESSED) //第一次接触
				{
					point1.Status = PointStatus.DOWN;
					point1.TimeStamp = DateTime.Now.Ticks;
					Contacts[input.ID] = point1;
				}						
			}
			point.Point.X = input.X;
			point.Point.Y = input.Y;
			point.Size.Height = input.H;
			point.Size.Width = input.W;
			point.Id = input.ID;
			point.Status = point1.Status;
			
			// Hit-tests the unrotated copy. ButtonType returns -1 when the buttons are switched
			// off or nothing is hit.
			int buttonId = ButtonType(point);
			//添加至队列						
			PointList.Enqueue(point1);	
			//点类型 0=普通笔类型 1=橡皮 2=标尺 3=滚动 4=按键 -1=无操作按键
			if (buttonId >= 0 && point1.Status != PointStatus.UP)
			{
				if (buttonId == CLEARCONTENTBUTTON && point1.Status == PointStatus.DOWN)
				{
					point1.Type = PointTypes.BUTTON;
				}
				else if (buttonId > 0)
				{
					point1.Type = -1;
				}	
			}
            else
            {
				// This branch covers no button hit, or a release. Large contacts become erasers
				// and are stored in both LastContacts and Erasepoint, replacing any earlier entry
				// for the id.
				if (w1 + h1 > 2 * Form1.Finger_Width)
				{
					point1.Type = PointTypes.ERASER;
					 				
						LastContacts[point1.Id] = point1;
						
					Erasepoint[point1.Id] = point1;
				}
				else
				{
                    // Small contacts default to pen (0). If the id's stored entry has another type
                    // and is less than 500000 ticks old (50 ms, since a tick is 100 ns), the point
                    // inherits that type. So a short shrink at the end of an eraser stroke keeps
                    // erasing. Only the first pen point of an id is stored, so the stored time
                    // does not advance during a pen stroke.
                    point1.Type = 0;
					Debug.WriteLine("点point.Type之前:" + point1.Type);
					if (LastContacts.ContainsKey(point1.Id))
					{
						if (LastContacts[point1.Id].Type != point1.Type && point1.TimeStamp - LastContacts[point1.Id].TimeStamp < 500000)
						{
                            point1.Type = LastContacts[point1.Id].Type;
						}
					}
					else
					{
						LastContacts[point1.Id] = point1;			
					}
					Debug.WriteLine("点point.Typ之后:" + point1.Type);
				}	

            }
            //擦除笔步骤
            if (input.Press == PressState.RELEASED) //松开
            {
                // Clears the sticky eraser flag on release, so the id's next stroke is classified
                // afresh.
                Erasepoint.Remove(input.ID);
            }
            // Orientation handling, rendering and the send queue happen only in meeting mode 0. In
            // other modes the point exists only in PointList and Contacts.
            if (Form1.MEETINGMODE == 0)
            {
                // Right-bottom mount: the point turns a quarter turn, with new X = old Y and new Y
                // = board X extent − old X. With an extent of 1000, (300, 200) becomes (200, 700).
                // Width and height are swapped by add-and-subtract, with no temporary.
                if (PositonAngle == BOARD_RIGHT_BOOTOM_ANGLE)
                {
                    float x = point1.Point.X;
                    point1.Point.X = point1.Point.Y;
                    point1.Point.Y = (float)((device.XLength * device.LEDWidth) * 1.0 / 1000) - x;
                    point1.Size.Width = point1.Size.Width + point1.Size.Height;
                    point1.Size.Height = point1.Size.Width - point1.Size.Height;
                    point1.Size.Width = point1.Size.Width - point1.Size.Height;
                    DeviceHeight1 = (int)((device.XLength * device.LEDWidth) * 1.0 / 1000);
                    DeviceWidth1 = (int)((device.YLength * device.LEDWidth) * 1.0 / 1000);
                }
                else if (PositonAngle == BOARD_LEFT_TOP_ANGLE)
                {
                    float y = point1.Point.Y;
                    point1.Point.Y = point1.Point.X;
                    point1.Point.X = (float)(device.YLength * device.LEDWidth * 1.0 / 1000) - y;
                    point1.Size.Width = point1.Size.Width + point1.Size.Height;
                    point1.Size.Height = point1.Size.Width - point1.Size.Height;
                    point1.Size.Width = point1.Size.Width - point1.Size.Height;
                    DeviceHeight1 = (int)((device.XLength * device.LEDWidth) * 1.0 / 1000);
                    DeviceWidth1 = (int)((device.YLength * device.LEDWidth) * 1.0 / 1000);
                }
                else if (PositonAngle == BOARD_RIGHT_TOP_ANGLE)
                {
                    DeviceWidth1 = (int)((device.XLength * device.LEDWidth) * 1.0 / 1000);
                    DeviceHeight1 = (int)((device.YLength * device.LEDWidth) * 1.0 / 1000);
                    point1.Point.X = (float)((device.XLength * device.LEDWidth) * 1.0 / 1000) - point1.Point.X;
                    point1.Point.Y = (float)((device.YLength * device.LEDWidth) * 1.0 / 1000) - point1.Point.Y;
                }
                else
                {
                    // The default corner (left-bottom, or any unlisted value) keeps the axes and
                    // cuts position and size to one decimal by truncation. 12.37 becomes 12.3 and
                    // −1.25 becomes −1.2, since the int cast drops the fraction toward zero.
                    DeviceWidth1 = (int)((device.XLength * device.LEDWidth) * 1.0 / 1000);
                    DeviceHeight1 = (int)((device.YLength * device.LEDWidth) * 1.0 / 1000);
                    point1.Point.X = ((int)(point1.Point.X * 10)) * 0.1f;
                     point1.Point.Y = ((int)(point1.Point.Y * 10)) * 0.1f;
                     point1.Size.Width = ((int)(point1.Size.Width * 10)) * 0.1f;
                     point1.Size.Height = ((int)(point1.Size.Height * 10)) * 0.1f;
                }   
                    //线程交互 queue FIFO
                    renderer.Render(input, point1);
                    //发送点队列
                    PointSendList.Enqueue(point1);
            }

        }
      
        #region 适配绘制表面

        /// <summary>
        /// Draws the page counter as "current/total", counting pages from 1, centred horizontally
        /// and 40 pixels above the bottom of the form. A new Font and brush are created and disposed
        /// on every call.
        /// </summary>
        internal void erasepoint1()
        {
            // CurrentCanvas is zero-based and shown from 1, so index 2 of 5 buffers prints "3/5".
            int i = Form1.CurrentCanvas + 1;
            int j = Form1.BufferList.Count;
            Font font = new Font("微软雅黑", 12);
            SolidBrush mysolidbrush = new SolidBrush(ColorTranslator.FromHtml("#828282"));
            // No StringFormat is given, so the PointF is where the text's upper-left corner is
            // placed.
            Form1.gp.DrawString(i + "/" + j, font, mysolidbrush, new PointF(form1.Width / 2, form1.Height - 40));
            font.Dispose();
            mysolidbrush.Dispose();
        }
        
        /// <summary>
        /// Fits the board into the form while keeping its aspect ratio and writes the result into
        /// the static CanvasRectangle, which AdaptBoard later uses for its offsets. RectangleF is a
        /// struct, so the caller gets a copy.
        /// </summary>
        public RectangleF AdaptCanvas(TouchDevice device)
		{
			float boardWidth;
			float boardHeight;
            // A non-positive XLength or YLength falls back to the form's own size, which gives a
            // ratio equal to ScreenScale and so the full-form case.
            boardWidth = device.XLength > 0 ? (float)((double)(device.XLength * device.LEDWidth) * 0.001f) : form1.Width;
            boardHeight = device.YLength > 0 ? (float)((double)(device.YLength * device.LEDWidth) * 0.001f) : form1.Height;

			// For the two side-mounted corners the board's axes are exchanged, so its ratio is
			// inverted before the comparison.
			if (PositonAngle == BOARD_RIGHT_BOOTOM_ANGLE || PositonAngle == BOARD_LEFT_TOP_ANGLE)
			{
                boardHeight = device.XLength > 0 ? (float)((double)(device.XLength * device.LEDWidth) * 0.001f) : form1.Width;
                boardWidth = device.YLength > 0 ? (float)((double)(device.YLength * device.LEDWidth) * 0.001f) : form1.Height;
			}
            //屏幕.NET比率/ 平板.NET比率 
            float boardScale = boardWidth / boardHeight;
            //在Y轴补黑
            if (ScreenScale - boardScale > 0.1)
            {               
                CanvasRectangle.X = (form1.Width - form1.Height * boardScale) / 2 ;
                CanvasRectangle.Y = 0;
                CanvasRectangle.Width = form1.Height * boardScale;
                CanvasRectangle.Height = form1.Height;
            }
            //在X轴补黑
            else if (ScreenScale - boardScale < -0.1)
            {
                CanvasRectangle.X = 0;
                CanvasRectangle.Y = (form1.Height - form1.Width / boardScale) / 2;
                CanvasRectangle.Width = form1.Width;
                CanvasRectangle.Height = form1.Width / boardScale;
            }
            else
            {
                CanvasRectangle.X = 0;
                CanvasRectangle.Y = 0;
                CanvasRectangle.Width = form1.Width;
                CanvasRectangle.Height = form1.Height;
            }
            return CanvasRectangle;
		}
        /// <summary>
        /// The same fitting as AdaptCanvas, stored in CanvasRectangle1 and returned. AdaptBoard
        /// offsets only by CanvasRectangle, not by this one.
        /// </summary>
        public RectangleF AdaptCanvas1(TouchDevice device)
        {
            float boardWidth;
            float boardHeight;

            boardWidth = device.XLength > 0 ? (float)((double)(device.XLength * device.LEDWidth) * 0.001f) : form1.Width;
            boardHeight = device.YLength > 0 ? (float)((double)(device.YLength * device.LEDWidth) * 0.001f) : form1.Height;

            if (PositonAngle == BOARD_RIGHT_BOOTOM_ANGLE || PositonAngle == BOARD_LEFT_TOP_ANGLE)
            {
                boardHeight = device.XLength > 0 ? (float)((double)(device.XLength * device.LEDWidth) * 0.001f) : form1.Width;
                boardWidth = device.YLength > 0 ? (float)((double)(device.YLength * device.LEDWidth) * 0.001f) : form1.Height;
            }
            //屏幕.NET比率/ 平板.NET比率 
            float boardScale = boardWidth / boardHeight;
            //在Y轴补黑
            if (ScreenScale - boardScale > 0.1)
            {
                CanvasRectangle1.X = (form1.Width - form1.Height * boardScale) / 2;
                CanvasRectangle1.Y = 0;
                CanvasRectangle1.Width = form1.Height * boardScale;
                CanvasRectangle1.Height = form1.Height;
            }
            //在X轴补黑
            else if (ScreenScale - boardScale < -0.1)
            {
                CanvasRectangle1.X = 0;
                CanvasRectangle1.Y = (form1.Height - form1.Width / boardScale) / 2;
                CanvasRectangle1.Width = form1.Width;
                CanvasRectangle1.Height = form1.Width / boardScale;
            }
            else
            {
                CanvasRectangle1.X = 0;
                CanvasRectangle1.Y = 0;
                CanvasRectangle1.Width = form1.Width;
                CanvasRectangle1.Height = form1.Height;
            }
            return CanvasRectangle1;
        }
        /// <summary>
        /// The same fitting as AdaptCanvas, stored in CanvasRectangle2 and returned.
        /// </summary>
        public RectangleF AdaptCanvas2(TouchDevice device)
        {
            float boardWidth;
            float boardHeight;

            boardWidth = device.XLength > 0 ? (float)((double)(device.XLength * device.LEDWidth) * 0.001f) : form1.Width;
            boardHeight = device.YLength > 0 ? (float)((double)(device.YLength * device.LEDWidth) * 0.001f) : form1.Height;

            if (PositonAngle == BOARD_RIGHT_BOOTOM_ANGLE || PositonAngle == BOARD_LEFT_TOP_ANGLE)
            {
                boardHeight = device.XLength > 0 ? (float)((double)(device.XLength * device.LEDWidth) * 0.001f) : form1.Width;
                boardWidth = device.YLength > 0 ? (float)((double)(device.YLength * device.LEDWidth) * 0.001f) : form1.Height;
            }
            //屏幕.NET比率/ 平板.NET比率 
            float boardScale = boardWidth / boardHeight;
            //在Y轴补黑
            if (ScreenScale - boardScale > 0.1)
            {
                CanvasRectangle2.X = (form1.Width - form1.Height * boardScale) / 2;
                CanvasRectangle2.Y = 0;
                CanvasRectangle2.Width = form1.Height * boardScale;
                CanvasRectangle2.Height = form1.Height;
                
            }
            //在X轴补黑
            else if (ScreenScale - boardScale < -0.1)
            {
                CanvasRectangle2.X = 0;
                CanvasRectangle2.Y = (form1.Height - form1.Width / boardScale) / 2;
                CanvasRectangle2.Width = form1.Width;
                CanvasRectangle2.Height = form1.Width / boardScale;
                
            }
            else
            {
                CanvasRectangle2.X = 0;
                CanvasRectangle2.Y = 0;
                CanvasRectangle2.Width = form1.Width;
                CanvasRectangle2.Height = form1.Height;

            }
            return CanvasRectangle2;
        }
        /// <summary>
        /// The same fitting as AdaptCanvas, stored in CanvasRectangle3 and returned.
        /// </summary>
        public RectangleF AdaptCanvas3(TouchDevice device)
        {
            float boardWidth;
            float boardHeight;

            boardWidth = device.XLength > 0 ? (float)((double)(device.XLength * device.LEDWidth) * 0.001f) : form1.Width;
            boardHeight = device.YLength > 0 ? (float)((double)(device.YLength * device.LEDWidth) * 0.001f) : form1.Height;

            if (PositonAngle == BOARD_RIGHT_BOOTOM_ANGLE || PositonAngle == BOARD_LEFT_TOP_ANGLE)
            {
                boardHeight = device.XLength > 0 ? (float)((double)(device.XLength * device.LEDWidth) * 0.001f) : form1.Width;
                boardWidth = device.YLength > 0 ? (float)((double)(device.YLength * device.LEDWidth) * 0.001f) : form1.Height;
            }
            //屏幕.NET比率/ 平板.NET比率 
            float boardScale = boardWidth / boardHeight;
            //在Y轴补黑
            if (ScreenScale - boardScale > 0.1)
            {
                CanvasRectangle3.X = (form1.Width - form1.Height * boardScale) / 2;
                CanvasRectangle3.Y = 0;
                CanvasRectangle3.Width = form1.Height * boardScale;
                CanvasRectangle3.Height = form1.Height;
            }
            //在X轴补黑
            else if (ScreenScale - boardScale < -0.1)
            {
                CanvasRectangle3.X = 0;
                CanvasRectangle3.Y = (form1.Height - form1.Width / boardScale) / 2;
                CanvasRectangle3.Width = form1.Width;
                CanvasRectangle3.Height = form1.Width / boardScale;
            }
            else
            {
                CanvasRectangle3.X = 0;
                CanvasRectangle3.Y = 0;
                CanvasRectangle3.Width = form1.Width;
                CanvasRectangle3.Height = form1.Height;

            }
            return CanvasRectangle3;
        }
        #endregion

        #region 转换平面坐标
        /// <summary>
        /// Rotates a raw input into the board's mounted orientation and overwrites the shared
        /// DeviceWidth and DeviceHeight on the way. Needs the static device stored by DealPoint1
        /// for every corner except left-bottom, which returns the input unchanged.
        /// </summary>
        public static TouchInput TransformCoordinate(TouchInput input)
		{
                switch (PositonAngle)
                {
                  case BOARD_LEFT_BOOTOM_ANGLE:  //左下角
                        break;
                  case BOARD_RIGHT_BOOTOM_ANGLE:  //右下角
                        // Sizes are computed and then swapped, so afterwards DeviceWidth holds the
                        // Y extent and DeviceHeight the X extent, matching the rotated board.
                        DeviceWidth = device.XLength * device.LEDWidth * 0.001f;
                        DeviceHeight = device.YLength * device.LEDWidth * 0.001f;
                        DeviceWidth = DeviceWidth + DeviceHeight;
                        DeviceHeight = DeviceWidth - DeviceHeight;
                        DeviceWidth = DeviceWidth - DeviceHeight;
                        input.W = input.W + input.H;
                        input.H = input.W - input.H;
                        input.W = input.W - input.H;
                        // new X = old Y and new Y = X extent − old X, the same quarter turn
                        // DealPoint1 applies for this corner.
                        float new_x = input.X;
                        input.X = input.Y;
                        input.Y = DeviceHeight - new_x;
                        break;
                  case BOARD_LEFT_TOP_ANGLE:  //左上角
                        DeviceWidth = device.XLength * device.LEDWidth * 0.001f;
                        DeviceHeight = device.YLength * device.LEDWidth * 0.001f;
                        DeviceWidth = DeviceWidth + DeviceHeight;
                        DeviceHeight = DeviceWidth - DeviceHeight;
                        DeviceWidth = DeviceWidth - DeviceHeight;
                        input.W = input.W + input.H;
                        input.H = input.W - input.H;
                        input.W = input.W - input.H;
                        // new Y = old X and new X = Y extent − old Y, the same turn DealPoint1
                        // uses for a left-top mount.
                        float new_y = input.Y;
                        input.Y = input.X;
                        input.X = DeviceWidth - new_y;
                        break;
                  case BOARD_RIGHT_TOP_ANGLE: //右上角
                        // No swap: both axes are mirrored against the unrotated board size.
                        DeviceWidth = device.XLength * device.LEDWidth * 0.001f;
                        DeviceHeight = device.YLength * device.LEDWidth * 0.001f;
                        input.X = DeviceWidth - input.X;
                        input.Y = DeviceHeight - input.Y;
                        break;
                    default:
                        break;
                }
               
			return (input);
		}
		#endregion
		
		#region 适配笔记本
		/// <summary>
		/// 适背景画布
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		public TouchInput AdaptBoard(TouchInput input)
		{
			// Maps board units to form pixels. It relies on DeviceWidth and DeviceHeight already
			// matching the board ratio, and on CanvasRectangle having been set by AdaptCanvas,
			// whose offsets it adds.
			double boardScale = DeviceWidth / DeviceHeight;
			//屏幕映射X轴像素尺寸
			double screenScaleWidth = form1.Width / DeviceWidth;
			//屏幕映射Y轴像素尺寸
			double screenScaleHeight = form1.Height / DeviceHeight;
            // In this branch X simplifies to CanvasRectangle.X + X * form.Height / DeviceHeight,
            // so both axes share one scale. With a 1200×900 board on a 1920×1080 form the scale is
            // 1.2, and X = 600 maps to 240 + 720 = 960.
            if (ScreenScale - boardScale > 0.1)
            {
                input.X = (float)(CanvasRectangle.X + input.X * screenScaleWidth * (form1.Height * boardScale) / form1.Width);
                input.Y = (float)(input.Y * screenScaleHeight);
                input.W = (float)(input.W * screenScaleWidth * (form1.Height * boardScale) / form1.Width);
                input.H = (float)(input.H * screenScaleHeight);
            }
            else if (ScreenScale - boardScale < -0.1)
            {
                input.X = (float)(input.X * screenScaleWidth);
                input.Y = (float)(CanvasRectangle.Y + input.Y * screenScaleHeight * (form1.Width / boardScale) / form1.Height);
                input.W = (float)(input.W * screenScaleWidth);
                input.H = (float)(input.H * screenScaleHeight * (form1.Width / boardScale) / form1.Height);
            }
            else
            {
                input.X = (float)(input.X * screenScaleWidth);
                input.Y = (float)(input.Y * screenScaleHeight);
                input.W = (float)(input.W * screenScaleWidth);
                input.H = (float)(input.H * screenScaleHeight);
            }
			return input;
		}
		#endregion
		#region 按键列表定义
        //按键列表
        public const int CLEARCONTENTBUTTON = 0;
        /// <summary>
        /// These ids are copied into the matching BUTTONINFO by InitialButtonSize and are what
        /// ButtonType returns.
        /// </summary>
        public const int SAVEUIPAINTBUTTON = 1;
        public const int SWITCHUIPAINTTBUTTON = 2;
        public const int PREVIOUSBUTTON = 3;
        public const int NEXTBUTTON = 4;
        public const int REDPENBUTTON = 5;
        public const int BLUEPENBUTTON = 6;
        public const int BLACKBUTTON = 7;
        public const int FUNCTIONBUTTON = 8;
        #endregion
        #region 按钮按下解析
        /// <summary>
        /// Tests the point against the nine buttons in fixed order and returns the first id hit, or
        /// -1. Before InitialButtonSize runs, every button still holds buttonId 0, so any hit
        /// returns 0.
        /// </summary>
        public int ButtonType(PaintPoint point)
        {
            if (ButtonSwitch)
            {
                // Each button gets its own copy of the coordinates. In rectangle mode ButtonCheck
                // mirrors the point it is given in place for two corners, so reusing one object
                // would mirror it again for every later button.
                PaintPoint clearcontentbutton = new PaintPoint();
                clearcontentbutton.Point.X = point.Point.X;
                clearcontentbutton.Point.Y = point.Point.Y;
                PaintPoint saveuipaintbutton = new PaintPoint();
                saveuipaintbutton.Point.X = point.Point.X;
                saveuipaintbutton.Point.Y = point.Point.Y;
                PaintPoint switchuipaintbutton = new PaintPoint();
                switchuipaintbutton.Point.X = point.Point.X;
                switchuipaintbutton.Point.Y = point.Point.Y;
                PaintPoint previousbutton = new PaintPoint();
                previousbutton.Point.X = point.Point.X;
                previousbutton.Point.Y = point.Point.Y;
                PaintPoint nextbutton = new PaintPoint();
                nextbutton.Point.X = point.Point.X;
                nextbutton.Point.Y = point.Point.Y;
                PaintPoint redpenbutton = new PaintPoint();
                redpenbutton.Point.X = point.Point.X;
                redpenbutton.Point.Y = point.Point.Y;
                PaintPoint bluepenbutton = new PaintPoint();
                bluepenbutton.Point.X = point.Point.X;
                bluepenbutton.Point.Y = point.Point.Y;
                PaintPoint blackpenbutton = new PaintPoint();
                blackpenbutton.Point.X = point.Point.X;
                blackpenbutton.Point.Y = point.Point.Y;
                PaintPoint functionbutton = new PaintPoint();
                functionbutton.Point.X = point.Point.X;
                functionbutton.Point.Y = point.Point.Y;
                
                if (ButtonCheck(clearcontentbutton, ClearContentButton))
                {
                    buttonId = ClearContentButton.buttonId;
                    
                }
                else if (ButtonCheck(saveuipaintbutton, SaveUipaintButton))
                {
                    buttonId = SaveUipaintButton.buttonId;
                }
                else if (ButtonCheck(switchuipaintbutton, SwitchUipaintButton))
                {

                    buttonId = SwitchUipaintButton.buttonId;
                }
                else if (ButtonCheck(previousbutton, PreviousButton))
                {

                    buttonId = PreviousButton.buttonId;
                }
                else if (ButtonCheck(nextbutton, NextButton))
                {

                    buttonId = NextButton.buttonId;
                }
                else if (ButtonCheck(redpenbutton, RedPenButton))
                {

                    buttonId = RedPenButton.buttonId;
                }
                else if (ButtonCheck(bluepenbutton, BluePenButton))
                {

                    buttonId = BluePenButton.buttonId;
                }
                else if (ButtonCheck(blackpenbutton, BlackPenButton))
                {

                    buttonId = BlackPenButton.buttonId;
                }
                else if (ButtonCheck(functionbutton, FunctionButton))
                {
                    buttonId = FunctionButton.buttonId;
                    
                }



                else
                {
                    // No button contains the point. DealPoint1 then applies its eraser or pen
                    // rules.
                    buttonId = -1;
                }
            }
            else
            {
                // With ButtonSwitch off, hit testing is skipped and every point is treated as
                // drawing input.
                buttonId = -1;
            }
            return buttonId;

        }
        #endregion
        #region 按钮信息定义
        /// <summary>
        /// Describes one on-screen button. buttonPoint and buttonSize are used in rectangle mode,
        /// and radiusPoint in circle mode. As a struct it is passed to ButtonCheck by value, so
        /// changes made there to radiusPoint do not reach the stored static.
        /// </summary>
        public struct BUTTONINFO
        {
            /// <summary>
            /// 宽高
            /// </summary>
            public SizeF buttonSize;

            /// <summary>
            /// 坐标
            /// </summary>
            public PointF buttonPoint;

            /// <summary>
            /// 中心点
            /// </summary>
            public PointF radiusPoint;

            /// <summary>
            /// 编号
            /// </summary>
            public int buttonId;

            /// <summary>
            /// 名称
            /// </summary>
            public string name;
        }
        #endregion
        #region 按钮检测与按钮初始
        /// <summary>
        /// Returns whether the point lies inside the button under the current buttonType and
        /// PositonAngle. It reads the static device for most corners, so DealPoint1 must already
        /// have run.
        /// </summary>
        public bool ButtonCheck(PaintPoint point, BUTTONINFO button)
        {
            bool hit = false;
            //以中心点为准
            if (buttonType == 1)
            {
                // Button centres are moved into board coordinates on the local copy. Left-bottom
                // mirrors both axes, the side mounts rotate, and right-top uses the centre as
                // stored.
                switch (PositonAngle)
                {
                    case BOARD_LEFT_BOOTOM_ANGLE:  //左下角
                        button.radiusPoint.X = device.XLength * device.LEDWidth * 0.001f - button.radiusPoint.X;
                        button.radiusPoint.Y = device.YLength * device.LEDWidth * 0.001f - button.radiusPoint.Y;
                        break;
                    case BOARD_RIGHT_BOOTOM_ANGLE:  //右下角
                        float new_x = button.radiusPoint.X;
                        button.radiusPoint.X = button.radiusPoint.Y;
                        button.radiusPoint.Y = device.YLength * device.LEDWidth * 0.001f - new_x;
                        break;
                    case BOARD_LEFT_TOP_ANGLE:  //左上角
                        float new_y = button.radiusPoint.X;
                        button.radiusPoint.X = device.XLength * device.LEDWidth * 0.001f - button.radiusPoint.Y;
                        button.radiusPoint.Y = new_y;
                        break;
                    case BOARD_RIGHT_TOP_ANGLE: //右上角
                        break;
                    default:
                        break;
                }
                // Strict circle test on squared distances, so a point exactly at the radius
                // misses. Centre (83.1, 26.5) and point (90, 30) give 6.9² + 3.5² = 59.86 <
                // 278.89, which is a hit.
                hit = (point.Point.X - button.radiusPoint.X) * (point.Point.X - button.radiusPoint.X) + (point.Point.Y - button.radiusPoint.Y) * (point.Point.Y - button.radiusPoint.Y) < radius * radius;
            }
            //以左上角为准
            else if (buttonType == 0)
            {
                switch (PositonAngle)
                {
                    case BOARD_LEFT_BOOTOM_ANGLE:  //左下角
                        break;
                    case BOARD_RIGHT_BOOTOM_ANGLE:  //右下角
                        break;
                    case BOARD_LEFT_TOP_ANGLE:  //左上角
                    case BOARD_RIGHT_TOP_ANGLE: //右上角
                        // This changes the caller's PaintPoint, because PaintPoint is a class.
                        // ButtonType therefore passes a fresh copy for each button.
                        point.Point.X = (float)(device.XLength * device.LEDWidth * 1.0 / 1000) - point.Point.X;
                        point.Point.Y = (float)(device.YLength * device.LEDWidth * 1.0 / 1000) - point.Point.Y;
                        break;
                    default:
                        break;
                }
                // Exclusive bounds on all four sides: buttonPoint is the top-left corner, and a
                // point exactly on an edge misses.
                hit = point.Point.X - button.buttonPoint.X - button.buttonSize.Width < 0 && point.Point.X - button.buttonPoint.X > 0 && point.Point.Y - button.buttonPoint.Y > 0 && point.Point.Y - button.buttonPoint.Y - button.buttonSize.Height < 0;
            }

            return hit;
        }
        #endregion

        #region 按钮位置大小初始
        /// <summary>
        /// Unpacks one int with X in the low 16 bits and Y in the high bits. (200 &lt;&lt; 16) |
        /// 150 = 13107350 gives (150, 200). The shift keeps the sign, so a negative value gives a
        /// negative Y. It always returns true.
        /// </summary>
        public static bool InitialButtonPosition(ref BUTTONINFO buttonName, int positon)
        {
            buttonName.buttonPoint = new PointF(positon & 0xffff, positon >> 16);
            return true;
        }
        /// <summary>
        /// Sets the rectangle corner from separate coordinates. buttonSize and radiusPoint are left
        /// as they are, and it always returns true.
        /// </summary>
        public static bool InitialButtonPosition1(ref BUTTONINFO buttonName, int x, int y)
        {
            buttonName.buttonPoint.X = x;
            buttonName.buttonPoint.Y = y;
            return true;
        }
        /// <summary>
        /// Gives all nine buttons the same size, a fixed circle centre, a name and their id
        /// constant. buttonPoint is not set here, so rectangle mode also needs
        /// InitialButtonPosition. It always returns true.
        /// </summary>
        public static bool InitialButtonSize(float width, float height)
        {
            SizeF buttonSize = new SizeF(width, height);
            #region clear
            ClearContentButton.buttonSize = buttonSize;
            ClearContentButton.radiusPoint = new PointF(83.1f, 26.5f);
            ClearContentButton.name = "ClearContentButton";
            ClearContentButton.buttonId = CLEARCONTENTBUTTON;
            #endregion
            #region save
            SaveUipaintButton.buttonSize = buttonSize;
            SaveUipaintButton.radiusPoint = new PointF(63.3f, 63.3f);
            SaveUipaintButton.name = "SaveUipaintButton";
            SaveUipaintButton.buttonId = SAVEUIPAINTBUTTON;
            #endregion
            #region switch
            SwitchUipaintButton.buttonSize = buttonSize;
            SwitchUipaintButton.radiusPoint = new PointF(26.4f, 83.5f);
            SwitchUipaintButton.name = "SwitchUipaintButton";
            SwitchUipaintButton.buttonId = SWITCHUIPAINTTBUTTON;
            #endregion
            #region previous

            PreviousButton.buttonSize = buttonSize;
            PreviousButton.radiusPoint = new PointF(135.7f, 26.5f);
            PreviousButton.name = "PreviousButton";
            PreviousButton.buttonId = PREVIOUSBUTTON;
            #endregion
            #region next
            NextButton.buttonSize = buttonSize;
            NextButton.radiusPoint = new PointF(26.4f, 135.7f);
           NextButton.name = "NextButton";
            NextButton.buttonId = NEXTBUTTON;
            #endregion
            #region red
            RedPenButton.buttonSize = buttonSize;
            RedPenButton.radiusPoint = new PointF(123.6f, 66f);
            RedPenButton.name = "RedPenButton";
            RedPenButton.buttonId = REDPENBUTTON;
            #endregion
            #region blue
            BluePenButton.buttonSize = buttonSize;
            BluePenButton.radiusPoint = new PointF(100f, 100f);
            BluePenButton.name = "BluePenButton";
            BluePenButton.buttonId = BLUEPENBUTTON;
            #endregion
            #region black
            BlackPenButton.buttonSize = buttonSize;
            BlackPenButton.radiusPoint = new PointF(66f, 123.6f);
            BlackPenButton.name = "BlackPenButton";
            BlackPenButton.buttonId = BLACKBUTTON;
            #endregion
            #region function
            FunctionButton.buttonSize = buttonSize;

            FunctionButton.radiusPoint = new PointF(26.4f, 26.4f);
            FunctionButton.name = "FunctionButton";
            FunctionButton.buttonId = FUNCTIONBUTTON;
            #endregion
            return true;
        }
        #endregion
        #region 擦除笔处理
        private Image buffer1 = null;
        private int erasepoint = 0;
       
   
        #endregion


        #region Smooth
        public List<PointF[]> ClearPoly = new List<PointF[]>();
        public List<PointF[]> BezierPath = new List<PointF[]>();

        public PointF SmoothPoint = PointF.Empty;
        public SizeF SmoothSize = SizeF.Empty;


        #endregion
        #region draw
        public static bool UipaintShown = true;
        /// <summary>
        /// Read by ButtonType. False turns off all button hit testing.
        /// </summary>
        public static bool ButtonSwitch = true;

        /// <summary>
        /// Each starts with zeroed fields, including buttonId 0, until InitialButtonSize fills them
        /// in.
        /// </summary>
        public static BUTTONINFO ClearContentButton = default(BUTTONINFO);
        public static BUTTONINFO SaveUipaintButton = default(BUTTONINFO);
        public static BUTTONINFO SwitchUipaintButton = default(BUTTONINFO);
        public static BUTTONINFO PreviousButton = default(BUTTONINFO);
        public static BUTTONINFO NextButton = default(BUTTONINFO);
        public static BUTTONINFO RedPenButton = default(BUTTONINFO);
        public static BUTTONINFO BluePenButton = default(BUTTONINFO);
        public static BUTTONINFO BlackPenButton = default(BUTTONINFO);
        public static BUTTONINFO FunctionButton = default(BUTTONINFO);
        #endregion

        /// <summary>
        /// A parameterless void delegate, whose signature matches erasepoint1.
        /// </summary>
        public delegate void delform1_erasepoint();
    

    }

}
