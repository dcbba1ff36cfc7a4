using System;

namespace Common
{
	/// <summary>
	/// Una ventana hallada por EnumWindows.
	/// </summary>
	public class EnumWindowsItem
	{
		private IntPtr hWnd;

		public IntPtr Handle
		{
			get { return hWnd; }
		}

		public EnumWindowsItem(IntPtr hWnd)
		{
			this.hWnd = hWnd;
		}
	}
}
