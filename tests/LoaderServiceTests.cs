/*
 * Tests the loader's services against the local test web server and, where needed, a test loader
 * environment and meta server. They cover which update files the updater asks for, a notification
 * raised once, the credits form's send-to-friend mail, the widget menu, the mail, image and text
 * helpers, and an update download behind a rejected activation key. WebDePrueba sends every
 * WebRequest through the default proxy to a server on its own folder. Each test wraps it and the
 * environment in using blocks, so the proxy, folders and registry are put back when the test ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Common;
using jalleVo;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The web stand-in on a free port of 127.0.0.1, serving a folder of its own, and the programs'
	/// fixed URLs sent to it through the proxy, as http_proxy does for a run.
	/// </summary>
	class WebDePrueba : IDisposable
	{
		/// <summary>
		/// A random folder under the temporary path, so repeated runs do not share files.
		/// </summary>
		public readonly string Raiz = Path.Combine(Path.GetTempPath(), "web" + Guid.NewGuid().ToString("N").Substring(0, 6));
		readonly WebStandIn.Servidor servidor;
		/// <summary>
		/// Field initializers run before the constructor body, so this holds the proxy in use
		/// before this object replaced it, and Dispose puts it back.
		/// </summary>
		readonly IWebProxy anterior = WebRequest.DefaultWebProxy;

		public WebDePrueba()
		{
			Directory.CreateDirectory(Path.Combine(Raiz, "paginas"));
			// Port 0 lets the server take a free port, which is read back from Puerto.
			servidor = new WebStandIn.Servidor(0, Raiz);
			servidor.Iniciar();
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", servidor.Puerto);
		}

		public void Dispose()
		{
			// The server stops first, then the proxy returns, then the folder is removed.
			servidor.Detener();
			WebRequest.DefaultWebProxy = anterior;
			if (Directory.Exists(Raiz)) Directory.Delete(Raiz, true);
		}
	}

	[Collection("ui")]
	public class LoaderServiceTests
	{
		[Fact]
		public void UpdaterAsksForTheFilesThatAreNewerOrMissing()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader())
				using (WebDePrueba web = new WebDePrueba())
				{
					// FenriRen.exe is registered with no executable path. otro.exe has one, but
					// nothing is served for it.
					new RegWidget { Nombre = "FenriRen.exe" }.Save();
					new RegWidget { Nombre = "otro.exe", RutaExe = e.Script("otro.exe") }.Save();
					string servidas = Path.Combine(web.Raiz, "Widgets", "updates", "FenriRen.exe");
					Directory.CreateDirectory(servidas);
					// Two assemblies of different versions serve as the files, and the one named
					// v293 is newer than v0.
					string v293 = typeof(Assert).Assembly.Location, v0 = typeof(RegWidget).Assembly.Location;
					// A is served newer than the local copy, so it is fetched. B is served older
					// and kept. C is missing locally and fetched.
					File.Copy(v293, Path.Combine(servidas, "A.dll"));
					File.Copy(v0, Path.Combine(e.Carpeta, "A.dll"));
					File.Copy(v0, Path.Combine(servidas, "B.dll"));
					File.Copy(v293, Path.Combine(e.Carpeta, "B.dll"));
					File.WriteAllText(Path.Combine(servidas, "C.txt"), "nuevo");
					// D.dll: served 2.9.3.0, local 4.6.x: a lower major part decides, whatever the minor.
					File.Copy(v293, Path.Combine(servidas, "D.dll"));
					File.Copy(Path.Combine(Path.GetDirectoryName(v0), "System.Buffers.dll"), Path.Combine(e.Carpeta, "D.dll"));

					Updater u = new Updater();
					Ui.Call(u, "CheckVersion", "FenriRen.exe");
					IEnumerable descargas = (IEnumerable)Ui.Field(u, "FilesToDownload");
					// Only A.dll and C.txt are asked for, compared by name in sorted order.
					Assert.Equal(new[] { "A.dll", "C.txt" }, descargas.Cast<object>().Select(d => (string)Ui.Field(d, "Name")).OrderBy(n => n));
					// Each check starts a new list: only FenriRen.exe has files, and the same two.
					List<int> listas = new List<int>();
					u.FinBuscar += l => listas.Add(l.Length);
					Ui.Call(u, "ComprobarWidgets");
					Ui.Call(u, "ComprobarWidgets");
					Assert.Equal(new[] { 2, 2 }, listas);
					// Only FenriRen.exe is marked for update, compared without case.
					Assert.Equal(new object[] { "fenriren.exe" }, ((ArrayList)Ui.Field(u, "WidgetsToUpdate")).Cast<string>().Select(w => w.ToLower()));
					u.Dispose();
				}
			});
		}

		[Fact]
		public void NotificationIsStoredAndRaisedOnce()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader())
				using (WebDePrueba web = new WebDePrueba())
				{
					// The current ticks give an id that no earlier run has marked as shown.
					string id = DateTime.Now.Ticks.ToString();
					// A line holds the id, the page address and the date, separated by bars.
					File.WriteAllText(Path.Combine(web.Raiz, "notificaciones.txt"), id + "|http://notify.example/aviso.html|2026-12-01\n");
					Notificaciones n = new Notificaciones();
					List<string> avisos = new List<string>();
					// As the loader does: a notification shown is marked in RegNoti.
					n.HayNotificacion += (id, fecha, url) => { avisos.Add(id + "|" + fecha + "|" + url); new RegNoti().PonerMostrada(id); };
					Ui.Call(n, "GetURL");
					Ui.Call(n, "GetURL");
					// The second GetURL raises nothing because the first handler marked the id.
					// The date arrives reordered as day, month and year, with no leading zero on
					// the day.
					Assert.Equal(new[] { id + "|1-12-2026|http://notify.example/aviso.html" }, avisos);
					Assert.True(new RegNoti().ExisteNotificacion(id));
					n.Detener();
				}
			});
		}

		/// <summary>
		/// Compares every second pixel in each direction. b must be at least as large as a, or
		/// GetPixel throws.
		/// </summary>
		static bool Iguales(Bitmap a, Bitmap b)
		{
			for (int x = 0; x < a.Width; x += 2)
				for (int y = 0; y < a.Height; y += 2)
					if (a.GetPixel(x, y) != b.GetPixel(x, y)) return false;
			return true;
		}

		[Fact]
		public void CreditsSendToAFriendChecksTheFormThenMailsThroughTheService()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader())
				using (WebDePrueba web = new WebDePrueba())
				{
					Global.Idioma = "es";
					Creditos c = new Creditos { Titulo = "FenriRen", Version = "1.0", Descripcion = "Videos" };
					c.Show();
					// This click opens the send-to-friend part, and its count of send buttons is
					// the baseline for the end of the test.
					Ui.Click(c, 200, 185);
					Func<int> botonesEnviar = () => ((ArrayList)Ui.Field(c, "ListaAreas")).Cast<object>().Count(a => (string)Ui.Field(a, "Nombre") == "enviarCorreo");
					int enviar = botonesEnviar();
					List<string> mensajes = new List<string>();
					// Message boxes raised inside this block are closed and their text is
					// collected into mensajes.
					using (Ui.CloseMessageBoxes(mensajes))
					{
						((TextBox)Ui.Field(c, "txtDeMail")).Text = "ana@correo";
						Ui.Click(c, 180, 350);
						Assert.True(Ui.Until(() => mensajes.Count > 0));
					}
					// One message lists every problem: the name is missing, and a mail with no dot
					// after the at sign is refused.
					Assert.Contains("Debes escribir tu nombre.", mensajes[0]);
					Assert.Contains("Tu email no es correcto.", mensajes[0]);

					((TextBox)Ui.Field(c, "txtDe")).Text = "Ana";
					((TextBox)Ui.Field(c, "txtDeMail")).Text = "ana@correo.es";
					((TextBox)Ui.Field(c, "txtPara")).Text = "Luis";
					((TextBox)Ui.Field(c, "txtParaMail")).Text = "luis@correo.es";
					Ui.Click(c, 180, 350);
					// The footer label hides once the send has finished.
					Assert.True(Ui.Until(() => !((Label)Ui.Field(c, "labPie")).Visible));
					// Mono raises Load twice, so the form's click areas (and the mail) may go twice.
					Assert.Equal(new[] { "Ana|ana@correo.es|Luis|luis@correo.es||es" }, File.ReadAllLines(Path.Combine(web.Raiz, "correo.log")).Distinct());
					Assert.False(Iguales((Bitmap)Ui.Field(c, "auxFondo"), c.zalvaTec_Fondo()));
					// The form opened again has its send button as the first time, not once more.
					Ui.Click(c, 200, 185);
					Assert.Equal(enviar, botonesEnviar());
				}
			});
		}

		[Fact]
		public void MenuLaunchesAHiddenInstanceAndIgnoresABlockedWidget()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader())
				{
					// Instance 0 is saved hidden, so a launch from the menu must unhide it.
					new RegWidget { Nombre = "FenriRen.exe", Oculta = true }.Save();
					CristalMenu menu = new CristalMenu(new Loader());
					menu.Show();
					menu.BloquearClicksWidget("FenriRen.exe");
					// While the widget is blocked, the click changes nothing.
					Ui.Click(menu, 60, 70);
					RegWidget r = new RegWidget();
					r.Load("FenriRen.exe", 0);
					Assert.True(r.Oculta);
					menu.DesbloquearClickWidget("FenriRen.exe");
					// Once unblocked, the same click unhides the instance and starts it with
					// BLOADER=0.
					Ui.Click(menu, 60, 70);
					r.Load("FenriRen.exe", 0);
					Assert.False(r.Oculta);
					Assert.True(Ui.Until(() => e.Lanzados().Contains("FenriRen.exe BLOADER=0")));
					// This click hides the menu.
					Ui.Click(menu, 390, 10);
					Assert.False(menu.Visible);
				}
			});
		}

		[Fact]
		public void UtilRulesForMailImagesAndTruncation()
		{
			jalleVo.Util u = new jalleVo.Util();
			// An address needs a dot in the domain and no spaces.
			Assert.True(u.CheckEmail("ana.luis@correo.es"));
			Assert.False(u.CheckEmail("ana@correo"));
			Assert.False(u.CheckEmail("ana correo.es"));

			using (WebDePrueba web = new WebDePrueba())
			{
				// An image that cannot be had gives a white 200x200 one.
				Bitmap b = u.ImageFromWeb("http://img.example/no-existe.png");
				Assert.Equal(new Size(200, 200), b.Size);
				Assert.Equal(Color.White.ToArgb(), b.GetPixel(100, 100).ToArgb());
			}
			Bitmap grande = new Bitmap(400, 100);
			grande.SetResolution(96, 96);
			// A larger image is scaled to exactly the box size, 400x100 to 120x90, without keeping
			// its proportions. A smaller one is returned as the same object.
			Assert.Equal(new Size(120, 90), u.FixedSize(grande, 120, 90).Size);
			Bitmap pequena = new Bitmap(50, 40);
			Assert.Same(pequena, u.FixedSize(pequena, 120, 90));

			Font f = new Font("Arial", 10);
			string largo = "uno dos tres cuatro cinco seis siete ocho nueve diez once doce trece catorce";
			string cortado = TruncaTexto.Truncar(120, 20, f, largo);
			Assert.EndsWith("...", cortado);
			Assert.True(cortado.Length < largo.Length);
			// A box too short for one line gives an empty string.
			Assert.Equal("", TruncaTexto.Truncar(120, 2, f, largo));
			// Text that fits comes back unchanged, with no dots.
			Assert.Equal("uno dos", TruncaTexto.Truncar(400, 40, f, "uno dos"));
			// A word longer than the box is cut where it overflows.
			Assert.Equal("...", TruncaTexto.Truncar(120, 20, f, new string('x', 80)));
			// The widget's own TruncaTexto behaves the same way.
			Assert.Equal("...", FenriRen.TruncaTexto.Truncar(120, 20, f, new string('x', 80)));
		}

		[Fact]
		public void UpdateDownloadStopsAtTheCheckAndBehindItFillsTheUpdateFolder()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader())
				using (WebDePrueba web = new WebDePrueba())
				using (MetaDePrueba meta = new MetaDePrueba(web.Raiz))
				{
					string servidas = Path.Combine(web.Raiz, "Widgets", "updates", "FenriRen.exe");
					Directory.CreateDirectory(servidas);
					File.WriteAllText(Path.Combine(servidas, "LEEME.txt"), "version nueva");
					// The settings that point the loader at the update server of this machine.
					Global.Host = "127.0.0.1";
					Global.Port = meta.Servidor.Puerto;
					Loader ld = EntornoLoader.Arrancar();

					Exception check = null;
					// The private check is called through reflection, which wraps what it throws
					// in TargetInvocationException. The loop below unwraps it to the innermost
					// exception.
					try { Ui.Call(Ui.Field(ld, "objUpdater"), "ComprobarWidgets"); }
					catch (TargetInvocationException x) { check = x; }
					// Mono may raise the exception of the window's Load through Application.ThreadException.
					Ui.Pump();
					check = check ?? Ui.TakeThreadException();
					while (check.InnerException != null) check = check.InnerException;
					Assert.Equal("Clave de activación no válida.", check.Message);

					// Behind the check: what ComprobarActualizaciones_Load does after Conectar.
					ComprobarActualizaciones ca = (ComprobarActualizaciones)GestionWin.Valor("ComprobarActualizaciones");
					MetaClient.ClientConex conexion = (MetaClient.ClientConex)Ui.Field(ca, "Conexion");
					conexion.GetFileFin += (FileTransfer.GetFileFinHandler)Delegate.CreateDelegate(typeof(FileTransfer.GetFileFinHandler), ca, "Conexion_GetFileFin");
					conexion.GetFileProgress += (FileTransfer.GetFileProgressHandler)Delegate.CreateDelegate(typeof(FileTransfer.GetFileProgressHandler), ca, "Conexion_GetFileProgress");
					ca.delegateEnd = (UpdaterNotifyEnd)Delegate.CreateDelegate(typeof(UpdaterNotifyEnd), ca, "UpdateEnd");
					ca.delegateNotify = (UpdaterNotify)Delegate.CreateDelegate(typeof(UpdaterNotify), ca, "UpdateInfo");
					Ui.Call(ca, "DownloadFile", 0);

					string descargado = Path.Combine(e.Carpeta, "update", "LEEME.txt");
					// The file lands in the update folder beneath the loader's folder, with the
					// served content.
					Assert.True(Ui.Until(() => File.Exists(descargado), 15000));
					Assert.Equal("version nueva", File.ReadAllText(descargado));
					// Waits for the window's click areas, which the click below needs.
					Assert.True(Ui.Until(() => ((System.Collections.ArrayList)Ui.Field(ca, "ListaAreas")).Count > 0));

					// "Continuar" hands the widget to the loader, which stops it to apply the update.
					Ui.Click(ca, 215, 120);
					// The loader now lists FenriRen.exe first, compared without case.
					Assert.Equal("fenriren.exe", ((string[])Ui.Field(ld, "lisActualizando"))[0].ToLower());
				}
			});
		}
	}
}
