/*
 * Collects window handles through the user32 enumeration calls. Each GetWindows call replaces
 * Items with a new collection, then passes WindowEnum as the callback. The native call invokes
 * WindowEnum once per window, and WindowEnum forwards the handle to OnWindowEnum. Items stays null
 * until GetWindows has run.
 */
using System;
using System.Runtime.InteropServices;

namespace Common
{
	public class EnumWindows
	{
		private class UnManagedMethods
		{
			[DllImport("user32")]
				public static extern int EnumWindows( EnumWindowsProc lpEnumFunc, int lParam);
			[DllImport("user32")]
				public static extern int EnumChildWindows( IntPtr hWndParent, EnumWindowsProc lpEnumFunc,int lParam);
		}
		private EnumWindowsCollection items;
		public EnumWindowsCollection Items
		{
			get
			{
				return this.items;
			}
		}

		public void GetWindows()
		{
			this.items = new EnumWindowsCollection();
			UnManagedMethods.EnumWindows( new EnumWindowsProc( this.WindowEnum) ,0);
		}

		public void GetWindows(IntPtr hWndParent)
		{
			this.items = new EnumWindowsCollection();
			UnManagedMethods.EnumChildWindows(hWndParent, new EnumWindowsProc( this.WindowEnum), 0); 
		}
		private int WindowEnum(IntPtr hWnd, int lParam)
		{
			if(this.OnWindowEnum(hWnd) )
				return 1;
			return 0;
		}
		/// <summary>
		/// Subclasses can override this to filter windows. Returning false makes WindowEnum return
		/// 0, which stops the enumeration. The base version adds every handle and continues.
		/// </summary>
		protected virtual  bool OnWindowEnum( IntPtr hWnd)
		{
			this.items.Add(hWnd );
			return true;
		}

		private delegate int EnumWindowsProc(IntPtr hwnd, int lParam);

	}
}
