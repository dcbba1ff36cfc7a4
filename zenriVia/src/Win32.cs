/*
 * Declares the user32 and gdi32 calls and structures that draw a window from a bitmap with
 * per-pixel alpha. Their use follows the Win32 order: get the screen DC with GetDC, make a memory
 * DC with CreateCompatibleDC and select a bitmap into it with SelectObject. Both are then passed
 * to UpdateLayeredWindow with ULW_ALPHA and a BLENDFUNCTION. Finally the old object is selected
 * back, the bitmap and memory DC are deleted and the screen DC is released. GetWindowLong and
 * SetWindowLong read and change a window's 32-bit values.
 */
using System;
using System.Runtime.InteropServices;

namespace zenriVia
{
	/// <summary>
	/// Llamadas a user32/gdi32 para pintar la ventana por capas con canal alfa.
	/// </summary>
	internal class Win32
	{
		/// <summary>
		/// Makes UpdateLayeredWindow blend with the BLENDFUNCTION instead of a colour key.
		/// </summary>
		public const Int32 ULW_ALPHA = 0x00000002;
		public const byte AC_SRC_OVER = 0x00;
		/// <summary>
		/// Set in AlphaFormat when the bitmap has its own alpha channel, which must be
		/// premultiplied.
		/// </summary>
		public const byte AC_SRC_ALPHA = 0x01;

		/// <summary>
		/// Sequential layout makes Point and Size match the native POINT and SIZE, two 32-bit
		/// integers each.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Point
		{
			public Int32 x;
			public Int32 y;
			public Point(Int32 x, Int32 y) { this.x = x; this.y = y; }
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct Size
		{
			public Int32 cx;
			public Int32 cy;
			public Size(Int32 cx, Int32 cy) { this.cx = cx; this.cy = cy; }
		}

		/// <summary>
		/// Pack = 1 keeps the four bytes in native order with no padding.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct BLENDFUNCTION
		{
			public byte BlendOp;
			public byte BlendFlags;
			/// <summary>
			/// Applied on top of per-pixel alpha: 255 leaves the bitmap's alpha as it is, and 0
			/// makes the window invisible.
			/// </summary>
			public byte SourceConstantAlpha;
			public byte AlphaFormat;
		}

		/// <summary>
		/// SetLastError lets Marshal.GetLastWin32Error give the failure code after a zero return.
		/// </summary>
		[DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
		public static extern int UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref Point pptDst, ref Size psize, IntPtr hdcSrc, ref Point pprSrc, Int32 crKey, ref BLENDFUNCTION pblend, Int32 dwFlags);
		[DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
		public static extern IntPtr GetDC(IntPtr hWnd);
		[DllImport("user32.dll", ExactSpelling = true)]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
		/// <summary>
		/// A DC made by CreateCompatibleDC is freed with DeleteDC; one from GetDC is freed with
		/// ReleaseDC.
		/// </summary>
		[DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
		public static extern IntPtr CreateCompatibleDC(IntPtr hDC);
		[DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
		public static extern int DeleteDC(IntPtr hdc);
		/// <summary>
		/// Returns the object that was selected before, which is selected back before the DC is
		/// deleted.
		/// </summary>
		[DllImport("gdi32.dll", ExactSpelling = true)]
		public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);
		[DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
		public static extern int DeleteObject(IntPtr hObject);
		[DllImport("user32.dll")]
		public static extern int GetWindowLong(IntPtr hWnd, int nIndex);
		[DllImport("user32.dll")]
		public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
	}
}
