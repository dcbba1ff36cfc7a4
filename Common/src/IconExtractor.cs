/*
 * Gets the shell's icon for a file path through SHGetFileInfo, at large or small size. The native
 * icon is cloned into a managed Icon, and the native handle is then destroyed. The single-argument
 * Extract defaults to the small size.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Common
{
	public class IconExtractor
	{
        #region Win32 Stuff...

		private const uint SHGFI_ICON            = 0x100;
        private const uint SHGFI_LARGEICON       = 0x0;
        private const uint SHGFI_SMALLICON       = 0x1;

		/// <summary>
		/// Mirrors the native structure with fixed string lengths, so that Marshal.SizeOf gives the
		/// byte size passed as cbSizeFileInfo.
		/// </summary>
		private struct SHFILEINFO
		{
			public IntPtr hIcon;
			public IntPtr iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
			public string szTypeName;
		};

		[DllImport("shell32.dll")]
		private static extern IntPtr SHGetFileInfo(string pszPath,
			uint dwFileAttributes,
			ref SHFILEINFO psfi,
			uint cbSizeFileInfo,
			uint uFlags);

		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);
		#endregion
		public IconExtractor()
		{
		}

		public Icon Extract(string File, IconSize Size)
		{
			SHFILEINFO fi = new SHFILEINFO();
			if(Size==IconSize.Large)
			{
				// The flags here are 0x100 | 0x0 = 0x100, which asks for the icon at large size.
				SHGetFileInfo(File, 0, ref fi, (uint) Marshal.SizeOf(fi),
					SHGFI_ICON |  SHGFI_LARGEICON);
			}
			else
			{
				// SHGFI_LARGEICON is zero, so ORing it in changes nothing. The flags are 0x101,
				// which selects the small icon.
				SHGetFileInfo(File, 0, ref fi, (uint) Marshal.SizeOf(fi),
					SHGFI_ICON | SHGFI_LARGEICON | SHGFI_SMALLICON);
			}
			// The icon wraps a native handle; a zero handle when the lookup fails makes FromHandle
			// throw. The returned copy owns its own handle, so the shell's one is destroyed.
			Icon icono = (Icon)Icon.FromHandle(fi.hIcon).Clone();
			DestroyIcon(fi.hIcon);
			return(icono); 
		}

		public Icon Extract(string File)
		{
			return(this.Extract(File,IconSize.Small));
		}

	}
}
