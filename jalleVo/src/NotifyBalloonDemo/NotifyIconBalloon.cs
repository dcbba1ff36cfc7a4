using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;

namespace NotifyBalloonDemo
{
    /// <summary>
    /// NotifyIconBalloon provides the means to show balloon tips on a NotifyIcon control
    /// </summary>
    public class NotifyIconBalloon
    {
        // NOTIFYICONDATA message flags 
        public enum NotifyFlags{
            /// <summary>
            /// Values are the shell's NIF_* bits. Info is the one that makes Shell_NotifyIcon show
            /// a balloon.
            /// </summary>
            Message = 0x00000001,
            Icon = 0x00000002,
            Tip = 0x00000004,
            State = 0x00000008,
            Info = 0x00000010,
            Guid = 0x00000020
        }

        // NOTIFYICONDATA message icon modification commands
        public enum NotifyCommand{
            Add = 0x00000000,
            Modify = 0x00000001,
            Delete = 0x00000002,
            SetFocus = 0x00000003,
            SetVersion = 0x00000004
        }

        // NOTIFYICONDATA structure used in calling Shell_NotifyIcon
        [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Auto )]
        public struct NotifyIconData{
            /// <summary>
            /// Field order and the fixed string sizes (128, 256, 64) must match the shell's
            /// NOTIFYICONDATA layout. With CharSet.Auto, strings are marshalled as UTF-16 on
            /// Windows NT. Longer text is cut to fit the buffer.
            /// </summary>
            public uint cbSize;
            public IntPtr hWnd;
            public uint uID;
            public NotifyFlags uFlags;
            public uint uCallbackMessage;
            public IntPtr hIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
            public string szTip;
            public uint dwState;
            public uint dwStateMask;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
            public string szInfo;
            /// <summary>
            /// The shell reads this slot as a timeout for NIM_MODIFY and as a version for
            /// NIM_SETVERSION.
            /// </summary>
            public uint uTimeoutOrVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
            public string szInfoTitle;
            public uint dwInfoFlags;
        }

        // Called by notify icon using Handle value
        public delegate int EnumThreadWndProc( IntPtr hWnd, uint lParam );

        // External DLL calls
        [DllImport("shell32.Dll")]
        public static extern Int32 Shell_NotifyIcon( NotifyCommand cmd, ref NotifyIconData data );
        [DllImport("Kernel32.Dll")]
        public static extern uint GetCurrentThreadId();
        [DllImport("user32.Dll")]
        public static extern int EnumThreadWindows( uint threadId, EnumThreadWndProc callback, uint param );
        [DllImport("user32.Dll")]
        public static extern int GetClassName( IntPtr hWnd, System.Text.StringBuilder className, int maxCount );

        /// <summary>
        /// ShowBalloon uses NotifyIconData.uTimeoutOrVersion to show balloon tip
        /// </summary>
        /// <param name="ni">NotifyIcon control calling this method</param>
        /// <param name="iconId">icon resource ID in application executable</param>
        /// <param name="title">Title text for balloon tip</param>
        /// <param name="text">Body text for balloon tip</param>
        /// <param name="timeout">Timeout in milliseconds</param>
        public void ShowBalloon( NotifyIcon ni, uint iconId, string title, string text, uint timeout )
        {
            // get specialized handle and ID for the Notify Icon
            IntPtr hNotifyIcon = NotifyIconBalloon.GetNotifyIconHandle( ni );
            // If the icon's window handle cannot be found, nothing is shown and no error is
            // raised.
            if( hNotifyIcon != IntPtr.Zero )
            {
                // set up the flags and message to send in the NotifyIconData
                NotifyIconData data = new NotifyIconData();
                // cbSize tells the shell which NOTIFYICONDATA layout it is receiving.
                data.cbSize = ( uint ) Marshal.SizeOf( typeof( NotifyIconData ) );
                data.hWnd = hNotifyIcon;
                data.uID = (uint) NotifyIconBalloon.GetNotifyIconID( ni );
                // Only the Info flag is set, so Modify changes the balloon and leaves the icon and
                // tooltip as they are.
                data.uFlags = NotifyFlags.Info;

                data.uTimeoutOrVersion = timeout;
                data.szInfo = text;
                data.szInfoTitle = title;
                // call the Shell Notify API to show the balloon
                Shell_NotifyIcon( NotifyCommand.Modify, ref data );
            }
        }

        /// <summary>
        /// Gets hidden field by name from object o, making sure class type matches
        /// </summary>
        /// <param name="o">Object that contains the specified field</param>
        /// <param name="fieldName">Name of hidden field in object o</param>
        /// <param name="type">Type of the class with the field</param>
        public static object GetField( object o, string fieldName, Type type )
        {
            // A NonPublic lookup finds private fields declared on this exact type only, not on its
            // base classes. That is why a caller needing a base-class field must pass that type.
            MemberInfo[] mfsArray =  type.GetMember( fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField );
            // A missing field returns a boxed -1 rather than null, so callers that cast the result
            // see -1 or an invalid cast.
            if( mfsArray.Length == 0 )
                return -1;
            FieldInfo fi = (FieldInfo) mfsArray[0];
            return fi.GetValue( o );
        }

        /// <summary>
        /// Get hidden field by name from object o
        /// </summary>
        /// <param name="o">Object that contains the specified field</param>
        /// <param name="fieldName">Name of hidden field in object o</param>
        public static object GetField( object o, string fieldName )
        {
            return GetField( o, fieldName, o.GetType() );
        }

        /// <summary>
        /// Get NotifyIcon ID for calls to Shell_NotifyIcon
        /// </summary>
        /// <param name="ni">NotifyIcon control that has the ID</param>
        public static int GetNotifyIconID( NotifyIcon ni )
        {
            // Reads the private "id" field of the Windows Forms NotifyIcon. If that field is
            // renamed in the framework, the cast gets -1.
            return (int) NotifyIconBalloon.GetField( ni, "id" );
        }

        /// <summary>
        /// Get handle to NotifyIcon control's balloon window
        /// </summary>
        /// <param name="ni">NotifyIcon control that has the handle</param>
        public static IntPtr GetNotifyIconHandle( NotifyIcon ni )
        {
            // private field of NotifyIcon
            object window = GetField( ni, "window" );

            if( window == null )
                return IntPtr.Zero;

            // NativeWindow class has private field called handle
            IntPtr hNotifyIcon = (IntPtr) GetField( window, "handle", window.GetType().BaseType );
            return hNotifyIcon;
        }
    }
}
