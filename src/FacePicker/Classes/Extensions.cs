/*
 * Extension methods that convert rectangles and sizes between the OpenCvSharp, System.Drawing and
 * WPF types by copying X, Y, Width and Height field by field. Conversions into WPF types widen int
 * to double and lose nothing. Conversions into OpenCvSharp.Rect from WPF truncate.
 */
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System.Drawing;
using System.Windows;

namespace FacePicker.Classes
{
  public  static class Extensions 
  {
		/// <summary>
		/// OpenCvのRectをSystem.Drawing.Rectangleに変換する
		/// </summary>
		public static System.Drawing.Rectangle ToDrawingRect(this OpenCvSharp.Rect rect)
		{
			return new System.Drawing.Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
		}
		/// <summary>
		/// OpenCvのRectをSystem.Windows.Rectに変換する
		/// </summary>
		public static System.Windows.Rect ToWindowsRect(this OpenCvSharp.Rect rect)
		{
			return new System.Windows.Rect(rect.X, rect.Y, rect.Width, rect.Height);
		}
		/// <summary>
		/// System.Drawing.RectangleをSystem.Windows.Rectに変換する
		/// </summary>
		public static System.Windows.Rect ToWindowsRect(this System.Drawing.Rectangle rect)
		{
			return new System.Windows.Rect(rect.X, rect.Y, rect.Width, rect.Height);
		}
		/// <summary>
		/// OpenCvのSizeをSystem.Windows.Sizeに変換する
		/// </summary>
		public static System.Windows.Size ToWindowsSize(this OpenCvSharp.Size size)
		{
			return new System.Windows.Size(size.Width, size.Height);
		}
		/// <summary>
		/// System.Windows.RectをOpenCvのRectに変換する
		/// </summary>
		public static OpenCvSharp.Rect ToCvRect(this System.Windows.Rect rect)
		{
			// Each double is cast to int, which truncates toward zero, so a WPF Rect of (10.7,
			// 2.2, 3.9, 5.99) becomes (10, 2, 3, 5), and a round trip through ToWindowsRect can
			// shrink the rectangle.
			return new OpenCvSharp.Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
		}
		/// <summary>
		/// System.Drawing.RectangleをOpenCvのRectに変換する
		/// </summary>
		public static OpenCvSharp.Rect ToCvRect(this System.Drawing.Rectangle rect)
		{
			return new OpenCvSharp.Rect(rect.X, rect.Y, rect.Width, rect.Height);
		}
	}
}
