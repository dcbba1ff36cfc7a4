using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace Common
{
	/// <summary>
	/// Ventana nativa que recibe los WM_COPYDATA de los canales de su lista y los levanta como
	/// DataReceived. Se engancha a su dueño con AssignHandle.
	/// </summary>
	public class CopyData : NativeWindow, IDisposable
	{
		private const int WM_COPYDATA = 0x4A;
		private CopyDataChannels channels;

		public event DataReceivedEventHandler DataReceived;

		public CopyDataChannels Channels
		{
			get { return channels; }
		}

		public CopyData()
		{
			channels = new CopyDataChannels(this);
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			if (m.Msg == WM_COPYDATA)
			{
				COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT));
				if (cds.cbData > 0)
				{
					byte[] data = new byte[cds.cbData];
					Marshal.Copy(cds.lpData, data, 0, cds.cbData);
					CopyDataObjectData cdo = (CopyDataObjectData)new BinaryFormatter().Deserialize(new MemoryStream(data));
					// Sólo se atienden los canales que esta ventana escucha.
					if (channels.Contains(cdo.Channel))
					{
						if (DataReceived != null)
							DataReceived(this, new DataReceivedEventArgs(cdo.Channel, cdo.Data, cdo.Sent));
						m.Result = (IntPtr)1;
					}
				}
			}
		}

		protected override void OnHandleChange()
		{
			channels.OnHandleChange();
			base.OnHandleChange();
		}

		public void Dispose()
		{
			channels.Clear();
			ReleaseHandle();
		}
	}

	/// <summary>
	/// Un canal con nombre: marca la ventana dueña con una propiedad de ventana de ese nombre y
	/// envía los datos por WM_COPYDATA a las demás ventanas que llevan la misma marca.
	/// </summary>
	public class CopyDataChannel : IDisposable
	{
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr GetProp(IntPtr hwnd, string lpString);
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern bool SetProp(IntPtr hwnd, string lpString, IntPtr hData);
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr RemoveProp(IntPtr hwnd, string lpString);
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, ref COPYDATASTRUCT lParam);

		private const int WM_COPYDATA = 0x4A;
		private NativeWindow owner;
		private string channelName;
		private IntPtr marcada = IntPtr.Zero;

		public string ChannelName
		{
			get { return channelName; }
		}

		/// <summary>
		/// Envía el objeto (serializable) a las ventanas del canal; devuelve cuántas lo recibieron.
		/// </summary>
		public int Send(object obj)
		{
			int enviados = 0;
			MemoryStream stream = new MemoryStream();
			new BinaryFormatter().Serialize(stream, new CopyDataObjectData(obj, channelName));
			byte[] data = stream.ToArray();
			COPYDATASTRUCT cds = new COPYDATASTRUCT();
			cds.cbData = data.Length;
			cds.lpData = Marshal.AllocCoTaskMem(data.Length);
			Marshal.Copy(data, 0, cds.lpData, data.Length);
			EnumWindows ew = new EnumWindows();
			ew.GetWindows();
			foreach (EnumWindowsItem ventana in ew.Items)
			{
				if (ventana.Handle != owner.Handle && GetProp(ventana.Handle, channelName) != IntPtr.Zero)
				{
					SendMessage(ventana.Handle, WM_COPYDATA, owner.Handle, ref cds);
					enviados++;
				}
			}
			Marshal.FreeCoTaskMem(cds.lpData);
			return enviados;
		}

		/// <summary>
		/// El dueño ha cambiado de ventana: la marca pasa a la nueva.
		/// </summary>
		public void OnHandleChange()
		{
			QuitarMarca();
			PonerMarca();
		}

		public void Dispose()
		{
			QuitarMarca();
		}

		private void PonerMarca()
		{
			if (owner.Handle != IntPtr.Zero)
			{
				SetProp(owner.Handle, channelName, owner.Handle);
				marcada = owner.Handle;
			}
		}

		private void QuitarMarca()
		{
			if (marcada != IntPtr.Zero)
				RemoveProp(marcada, channelName);
			marcada = IntPtr.Zero;
		}

		internal CopyDataChannel(NativeWindow owner, string channelName)
		{
			this.owner = owner;
			this.channelName = channelName;
			PonerMarca();
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct COPYDATASTRUCT
	{
		public IntPtr dwData;
		public int cbData;
		public IntPtr lpData;
	}
}
