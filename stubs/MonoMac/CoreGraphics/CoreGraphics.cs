// Stand-in for MonoMac.CoreGraphics (Quartz bindings): the mouse events the code posts move a
// pointer position kept in memory; the rectangle edge helpers.
using System.Drawing;

namespace MonoMac.CoreGraphics
{
	public partial class CGEvent
	{
		public enum CGMouseButton { Left = 0, Right = 1, Center = 2 }
		public enum CGEventType { LeftMouseDown = 1, LeftMouseUp = 2, RightMouseDown = 3, RightMouseUp = 4, MouseMove = 5 }

		internal static PointF Pointer;

		public static PointF GetMousePosition () => Pointer;

		public static void PostMouseEvent (CGMouseButton button, CGEventType type, PointF location)
		{
			Pointer = location;
		}

		public static void LeftClick (PointF location)
		{
			PostMouseEvent (CGMouseButton.Left, CGEventType.LeftMouseDown, location);
			PostMouseEvent (CGMouseButton.Left, CGEventType.LeftMouseUp, location);
		}
	}

	public static partial class RectangleFExtensions
	{
		public static float GetMinX (this RectangleF r) => r.Left;
		public static float GetMaxX (this RectangleF r) => r.Right;
		public static float GetMinY (this RectangleF r) => r.Top;
		public static float GetMaxY (this RectangleF r) => r.Bottom;
	}
}
