/*
 * A read-only list of window handles, each wrapped in an EnumWindowsItem when it is added.
 */
using System;
using System.Collections;


namespace Common
{
	public class EnumWindowsCollection : ReadOnlyCollectionBase
	{
		public void Add(IntPtr hWnd)
		{

			EnumWindowsItem Win32Win = new EnumWindowsItem(hWnd);
			this.InnerList.Add(Win32Win);
		}



		public EnumWindowsItem this[int index]
		{
			get
			{
				return (EnumWindowsItem)this.InnerList[index];
			}
		}
		
	}
}
