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
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A folder that stands for the loader's own folder (the current directory, as under Mono the
	/// loader finds its widget by a relative name), with FenriRen.exe as a script that records its
	/// launches. Removes the registry keys and forms the loader made.
	/// </summary>
	class EntornoLoader : IDisposable
	{
		public readonly string Carpeta = Path.Combine(Path.GetTempPath(), "loader" + Guid.NewGuid().ToString("N").Substring(0, 6));
		readonly string anterior = Environment.CurrentDirectory;
		readonly bool raizCreada = !RegWidget.BeonExiste();
		readonly bool notiCreada = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("QuaverexNotify") == null;

		public EntornoLoader(bool conWidget = true)
		{
			Directory.CreateDirectory(Carpeta);
			Environment.CurrentDirectory = Carpeta;
			if (conWidget) Script("FenriRen.exe");
		}

		public string Script(string nombre)
		{
			string ruta = Path.Combine(Carpeta, nombre);
			File.WriteAllText(ruta, "#!/bin/sh\necho \"$(basename $0) $*\" >> " + Path.Combine(Carpeta, "lanzados.txt") + "\n");
			System.Diagnostics.Process.Start("chmod", "+x " + ruta).WaitForExit();
			return ruta;
		}

		public string[] Lanzados()
		{
			string f = Path.Combine(Carpeta, "lanzados.txt");
			return File.Exists(f) ? File.ReadAllLines(f) : new string[0];
		}

		public static Loader Arrancar()
		{
			Loader ld = new Loader();
			ld.Show();
			return ld;
		}

		public static void Mensaje(Loader ld, string comando)
		{
			Mensaje((CopyData)Ui.Field(ld, "copyData"), ld, comando);
		}

		/// <summary>A message on "CanalCom" as another program sends it, to the window cd listens on.</summary>
		public static void Mensaje(CopyData cd, Control destino, string comando)
		{
			Message m = CommonTests.CopyDataMessage(destino.Handle, "CanalCom", new DataClass(comando, DateTime.Now));
			typeof(CopyData).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cd, new object[] { m });
		}

		public void Dispose()
		{
			foreach (Form f in new ArrayList(Application.OpenForms))
			{
				// Mono's NotifyIcon is left out of its container: disposed here, not by a finalizer after the UI thread.
				if (f is Loader) ((IDisposable)Ui.Field(f, "iconoSistema"))?.Dispose();
				if (!f.IsDisposed) f.Dispose();
			}
			Ui.Pump();
			Global.crisMenu = null;
			FileStream bloqueo = (FileStream)typeof(Loader).GetField("miStream", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			if (bloqueo != null) bloqueo.Close();
			Environment.CurrentDirectory = anterior;
			if (RegWidget.BeonExiste())
				foreach (string w in new[] { "FenriRen.exe", "otro.exe", "NorroNia.exe" }) new RegWidget().Delete(w);
			RegistryKey sw = Registry.LocalMachine.OpenSubKey("Software", true);
			if (raizCreada && sw.OpenSubKey("ZalvaTecs-3.0") != null) sw.DeleteSubKeyTree("ZalvaTecs-3.0");
			if (notiCreada && sw.OpenSubKey("QuaverexNotify") != null) sw.DeleteSubKeyTree("QuaverexNotify");
			Directory.Delete(Carpeta, true);
		}
	}

	[Collection("ui")]
	public class LoaderTests
	{
		[Fact]
		public void FirstRunRegistersTheWidgetAsInstanceZeroAndLaunchesIt()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader())
				{
					Loader ld = EntornoLoader.Arrancar();
					RegWidget r = new RegWidget();
					r.Load("FenriRen.exe", 0);
					Assert.Equal(new object[] { 0, false, false }, new object[] { r.Instancia, r.Oculta, r.MultiInstancia });
					Assert.True(Ui.Until(() => e.Lanzados().Contains("FenriRen.exe BLOADER=0")));
					Assert.False(Ui.Until(() => e.Lanzados().Length > 1, 500)); // once, whatever the case the registry gives
					Assert.NotNull(Global.crisMenu);
					// The launched widget's INICIADO starts the first update check.
					EntornoLoader.Mensaje(ld, "INICIADO|FenriRen.exe*0");
					Assert.True(((Updater)Ui.Field(ld, "objUpdater")).cronoPrimeraActualizacion.Enabled);
				}
			});
		}

		[Fact]
		public void MissingWidgetExeShowsTheErrorAndUnregisters()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader(false))
				{
					List<string> mensajes = new List<string>();
					new RegWidget { Nombre = "FenriRen.exe", RutaExe = e.Script("otro.exe") }.Save();
					using (Ui.CloseMessageBoxes(mensajes))
						try { EntornoLoader.Arrancar(); }
						catch (InvalidCastException) { } // Mono: Application.Exit disposed the form inside its own Show

					Assert.Contains("FenriRen.exe", Assert.Single(mensajes));
					Assert.False(new RegWidget().Existe("FenriRen.exe"));
					Assert.Empty(e.Lanzados());
				}
			});
		}

		[Fact]
		public void MessagesCountDownApplyTheUpdateShowCreditsAndUninstall()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader())
				{
					new RegWidget { Nombre = "FenriRen.exe", MultiInstancia = true }.Save();
					new RegWidget { Nombre = "FenriRen.exe", Oculta = true }.Save(); // instance 1, hidden
					new RegWidget { Nombre = "otro.exe", RutaExe = e.Script("otro.exe") }.Save();
					Loader ld = EntornoLoader.Arrancar();
					Updater updater = (Updater)Ui.Field(ld, "objUpdater");
					// A tray click while the widgets load shows a balloon and nothing else.
					Ui.Call(ld, "iconoSistema_Click", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));

					// INICIADO: one per visible instance; the first update check waits for the last.
					EntornoLoader.Mensaje(ld, "INICIADO|FenriRen.exe*0");
					Assert.False(updater.cronoPrimeraActualizacion.Enabled);
					EntornoLoader.Mensaje(ld, "INICIADO|otro.exe*0");
					Assert.True(updater.cronoPrimeraActualizacion.Enabled);

					// MECIERRO from the widget being updated ends in its files replaced and a relaunch.
					File.WriteAllText(Path.Combine(e.Carpeta, "datos.txt"), "viejo");
					Directory.CreateDirectory(Path.Combine(e.Carpeta, "update"));
					File.WriteAllText(Path.Combine(e.Carpeta, "update", "datos.txt"), "nuevo");
					// Named as the registry gives it; only the visible instance answers.
					ld.ProcesoActualizacion("fenriren.exe");
					int lanzados = e.Lanzados().Length;
					EntornoLoader.Mensaje(ld, "MECIERRO|FenriRen.exe*0");
					Assert.Equal("nuevo", File.ReadAllText(Path.Combine(e.Carpeta, "datos.txt")));
					Assert.False(Directory.Exists(Path.Combine(e.Carpeta, "update")));
					Assert.True(Ui.Until(() => e.Lanzados().Length > lanzados));

					EntornoLoader.Mensaje(ld, "VERCREDITOS|FenriRen.exe*0*" + e.Carpeta + "|FenriRen*1.0*Videos");
					Assert.Equal("FenriRen", ((Creditos)GestionWin.Valor("Creditos")).Titulo);

					EntornoLoader.Mensaje(ld, "DESINSTALA|otro.exe*0");
					Assert.False(new RegWidget().Existe("otro.exe"));
					Assert.True(new RegWidget().Existe("FenriRen.exe"));
				}
			});
		}

		[Fact]
		public void SystemStartWithEveryInstanceHiddenLaunchesNothingAndStays()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader())
				{
					new RegWidget { Nombre = "FenriRen.exe", Oculta = true }.Save();
					FieldInfo param = typeof(Loader).GetField("paramInit", BindingFlags.NonPublic | BindingFlags.Static);
					param.SetValue(null, "INICIOSYS");
					try
					{
						Loader ld = EntornoLoader.Arrancar();
						Assert.True((bool)Ui.Field(ld, "todasOcultas") && !ld.IsDisposed);
						Assert.NotNull(Global.crisMenu);
					}
					finally { param.SetValue(null, ""); }
					Assert.Empty(e.Lanzados());
				}
			});
		}

		[Fact]
		public void UpdateFilesReplaceKeepingOldAndRollBackWhenACopyFails()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader())
				{
					new RegWidget { Nombre = "FenriRen.exe" }.Save();
					Loader ld = new Loader();
					string dir = e.Carpeta, upd = Path.Combine(dir, "update");
					File.WriteAllText(Path.Combine(dir, "a.txt"), "viejo");
					Directory.CreateDirectory(upd);
					File.WriteAllText(Path.Combine(upd, "a.txt"), "nuevo");
					File.WriteAllText(Path.Combine(upd, "b.txt"), "nuevo");
					// b.txt of the update is held open, so copying it fails.
					using (new FileStream(Path.Combine(upd, "b.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
						ld.ActualizarFicherosUpdate("FenriRen.exe");
					Assert.Equal("viejo", File.ReadAllText(Path.Combine(dir, "a.txt")));
					Assert.False(File.Exists(Path.Combine(dir, "a.txt.old")));
					Assert.False(File.Exists(Path.Combine(dir, "b.txt")));
					Assert.True(Directory.Exists(upd));

					ld.ActualizarFicherosUpdate("FenriRen.exe");
					Assert.Equal("nuevo", File.ReadAllText(Path.Combine(dir, "b.txt")));
					Assert.Equal("viejo", File.ReadAllText(Path.Combine(dir, "a.txt.old")));
					Assert.False(Directory.Exists(upd));

					// The next update replaces the .old copies of this one.
					Directory.CreateDirectory(upd);
					File.WriteAllText(Path.Combine(upd, "a.txt"), "otro");
					ld.ActualizarFicherosUpdate("FenriRen.exe");
					Assert.Equal(new[] { "otro", "nuevo" }, new[] { File.ReadAllText(Path.Combine(dir, "a.txt")), File.ReadAllText(Path.Combine(dir, "a.txt.old")) });
				}
			});
		}
	}
}
