/*
 * Tests the registry records that widgets and their instances keep, under both the newer and the
 * older root key, and the copy-data channel that lets widget windows message each other. The
 * registry tests use a random widget name and remove a root key only if they created it, so
 * registrations already on the machine survive. The channel test builds a WM_COPYDATA message by
 * hand and passes it to the private WndProc through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Common;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	[Collection("ui")]
	public class CommonTests
	{
		[Fact]
		public void RegWidgetStoresWidgetsInstancesAndValues()
		{
			string nombre = "prueba" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".exe";
			string exe = Path.GetTempFileName();
			// True when the root key is absent, so the finally block deletes it only in that case.
			bool creada = !RegWidget.BeonExiste();
			try
			{
				new RegWidget { Nombre = nombre, RutaExe = exe, MultiInstancia = true }.Save();
				// Two saves of one name, the first as multi-instance, register instances 0 and 1.
				new RegWidget { Nombre = nombre, RutaExe = exe }.Save();
				RegWidget r = new RegWidget();
				Assert.Equal(new[] { 0, 1 }, r.ListaInstancias(nombre).OrderBy(i => i));
				Assert.Contains(nombre, r.ListaWidgets());

				r.Load(nombre, 1);
				Assert.Equal(1, r.Contador);
				// Without a saved alias, Alias is the widget name without its extension.
				Assert.Equal(Path.GetFileNameWithoutExtension(nombre), r.Alias);
				r.X = 5; r.Y = 7; r.Alias = "Uno"; r.Oculta = true;
				r.Save();
				RegWidget l = new RegWidget();
				l.Load(nombre, 1);
				Assert.Equal(new object[] { 5, 7, "Uno", true, exe }, new object[] { l.X, l.Y, l.Alias, l.Oculta, l.RutaExe });
				Assert.Equal(32, l.Icono.Width);
				Assert.Null(new RegWidget().Icono);

				l.AddValor(nombre, 1, "Localizacion", "28079");
				Assert.Equal("28079", l.GetValor(nombre, 1, "Localizacion"));
				l.DelValor(nombre, 1, "Localizacion");
				// A removed value reads back as an empty string, not null.
				Assert.Equal("", l.GetValor(nombre, 1, "Localizacion"));

				l.Delete(nombre, 0);
				l.Delete(nombre, 1);
				// Deleting both instances still leaves instance 0 listed.
				Assert.Equal(new[] { 0 }, l.ListaInstancias(nombre));

				// A widget node without its Ruta goes too.
				Registry.LocalMachine.OpenSubKey("Software\\ZalvaTecs-3.0", true).CreateSubKey("sin" + nombre).Close();
				// With the executable gone, RestaurarRegistro drops this widget as well.
				File.Delete(exe);
				l.RestaurarRegistro();
				Assert.False(l.Existe(nombre) || l.Existe("sin" + nombre));
			}
			finally
			{
				new RegWidget().Delete(nombre);
				if (creada) Registry.LocalMachine.OpenSubKey("Software", true).DeleteSubKeyTree("ZalvaTecs-3.0");
				File.Delete(exe);
			}
		}

		[Fact]
		public void RegUtilyKeepsWidgetsUnderTheOlderKey()
		{
			RegUtily r = new RegUtily();
			string nombre = "prueba" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".exe";
			bool creada = !r.BeonExiste();
			try
			{
				if (creada) r.BeonCrear();
				// A newly created older key reads N for CierreUsuario.
				Assert.Equal("N", r.BeonSubKey("CierreUsuario"));
				r.WidgetCrear(nombre, "S");
				r.InstanciaCrear(3, nombre);
				r.InstanciaGuardaLocation(nombre, 3, 40, 50);
				Assert.Equal("40", r.InstanciaSubKey(nombre, 3, "X"));
				RegUtily.NodoInstancia nodo = (RegUtily.NodoInstancia)r.NodosInstancias(nombre)[0];
				Assert.Equal(new[] { "instancia-3", Path.GetFileNameWithoutExtension(nombre), "N" }, new[] { nodo.Nombre, nodo.Alias, nodo.Oculta });
				Assert.True(r.ExistenInstancias());
				// The executable is not beside Common.dll, so restoring drops the widget, and one
				// without its Ruta.
				Registry.LocalMachine.OpenSubKey("Software\\Beon", true).CreateSubKey("sin" + nombre).Close();
				r.RestaurarRegistro();
				Assert.False(r.WidgetExiste(nombre) || r.WidgetExiste("sin" + nombre));
			}
			finally
			{
				r.WidgetBorrar(nombre);
				if (creada) Registry.LocalMachine.OpenSubKey("Software", true).DeleteSubKeyTree("Beon");
			}
		}

		/// <summary>
		/// Sequential layout keeps the field order of the native COPYDATASTRUCT, which the message
		/// handler reads.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		struct COPYDATASTRUCT { public IntPtr dwData; public int cbData; public IntPtr lpData; }

		/// <summary>
		/// Serializes an internal CopyDataObjectData holding the data and the channel name. It then
		/// copies the bytes and the struct into unmanaged memory and wraps them in message 0x4A,
		/// WM_COPYDATA, with the struct pointer as LParam.
		/// </summary>
		internal static Message CopyDataMessage(IntPtr destino, string canal, object dato)
		{
			Type tipo = typeof(CopyData).Assembly.GetType("Common.CopyDataObjectData");
			object cdo = Activator.CreateInstance(tipo, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { dato, canal }, null);
			MemoryStream ms = new MemoryStream();
			new BinaryFormatter().Serialize(ms, cdo);
			byte[] bytes = ms.ToArray();
			COPYDATASTRUCT cds = new COPYDATASTRUCT { cbData = bytes.Length, lpData = Marshal.AllocHGlobal(bytes.Length) };
			Marshal.Copy(bytes, 0, cds.lpData, bytes.Length);
			IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
			Marshal.StructureToPtr(cds, p, false);
			return Message.Create(destino, 0x4A, IntPtr.Zero, p);
		}

		[Fact]
		public void CopyDataChannelMarksItsWindowAndRaisesDataReceived()
		{
			Ui.Run(() =>
			{
				Form a = new Form(), b = new Form();
				CopyData cda = new CopyData(), cdb = new CopyData();
				cda.AssignHandle(a.Handle);
				cdb.AssignHandle(b.Handle);
				cda.Channels.Add("CanalPrueba");
				cdb.Channels.Add("CanalPrueba");
				EnumWindows ew = new EnumWindows();
				ew.GetWindows();
				Assert.Contains(a.Handle, ew.Items.Cast<EnumWindowsItem>().Select(i => i.Handle));
				// The other window of the channel is reached, the sender itself is not.
				Assert.Equal(1, cda.Channels["CanalPrueba"].Send("hola"));

				List<string> recibidos = new List<string>();
				cda.DataReceived += (s, e) => recibidos.Add(e.ChannelName + ":" + e.Data);
				MethodInfo wndProc = typeof(CopyData).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
				object[] args = { CopyDataMessage(a.Handle, "CanalPrueba", "INICIADO|FenriRen.exe*0") };
				// WndProc takes its Message by reference, so reflection writes the handled message
				// back into args[0], which the Result check reads.
				wndProc.Invoke(cda, args);
				// A message on a channel this window has not joined raises no event.
				wndProc.Invoke(cda, new object[] { CopyDataMessage(a.Handle, "OtroCanal", "x") });
				Assert.Equal(new[] { "CanalPrueba:INICIADO|FenriRen.exe*0" }, recibidos);
				Assert.Equal((IntPtr)1, ((Message)args[0]).Result);

				cdb.Channels.Remove("CanalPrueba");
				// Once the other window leaves the channel, a send reaches no one.
				Assert.Equal(0, cda.Channels["CanalPrueba"].Send("hola"));
				cda.Dispose();
				cdb.Dispose();
				a.Dispose();
				b.Dispose();
			});
		}
	}
}
