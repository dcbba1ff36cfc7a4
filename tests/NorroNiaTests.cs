using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Common;
using MetaClases;
using MetaClient;
using NorroNia;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The Meta stand-in on a free port of 127.0.0.1 with the data it ships with. Behind the
	/// activation check: the test opens the ConexionSync itself and hands it to the client.
	/// </summary>
	class MetaDePrueba : IDisposable
	{
		public readonly MetaStandIn.Servidor Servidor;
		/// <summary>The folder it serves, made for the test.</summary>
		public readonly string Carpeta;

		public MetaDePrueba(string carpeta = null)
		{
			Carpeta = carpeta ?? Path.Combine(Path.GetTempPath(), "meta" + Guid.NewGuid().ToString("N").Substring(0, 6));
			Directory.CreateDirectory(Carpeta);
			Servidor = new MetaStandIn.Servidor(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "meta", "datos.sql"), Util.ClaseUtil.claveCrypto, Carpeta);
			Servidor.Iniciar();
		}

		/// <summary>Opens the sync connection as Conectar would after its check.</summary>
		public ConexionSync Abrir()
		{
			ConexionSync sync = new ConexionSync();
			Assert.True(sync.Conectar("127.0.0.1", Servidor.Puerto));
			typeof(ClientConex).GetField("objConexionSync", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, sync);
			return sync;
		}

		public void Dispose()
		{
			Servidor.Detener();
			if (Directory.Exists(Carpeta)) Directory.Delete(Carpeta, true);
		}
	}

	[Collection("ui")]
	public class NorroNiaTests
	{
		/// <summary>
		/// The widget as started for instance 0, connected behind the check: its own connect
		/// thread body runs up to the activation check, which throws, then the test's connection
		/// is handed in and Continuar runs.
		/// </summary>
		static NorroNia.Lanzador Conectado(MetaDePrueba meta)
		{
			NorroNia.Lanzador w = new NorroNia.Lanzador("NorroNia.exe", 0, "es");
			w.ShowInTaskbar = false; // otherwise Mono recreates the window and loads it twice
			w.Show();
			Crono(w, "cronoConectar").Stop();
			Exception check = Assert.Throws<TargetInvocationException>(() => Ui.Call(w, "LanzaHebra"));
			Assert.Equal("Clave de activación no válida.", check.InnerException.Message);
			meta.Abrir();
			w.Continuar();
			return w;
		}

		/// <summary>Instance 0 of NorroNia.exe in the registry, with its location when one is given.</summary>
		static void Registrar(EntornoLoader e, string localizacion)
		{
			new RegWidget { Nombre = "NorroNia.exe", RutaExe = e.Script("NorroNia.exe") }.Save();
			if (localizacion != null) new RegWidget().AddValor("NorroNia.exe", 0, "Localizacion", localizacion);
		}

		/// <summary>
		/// Waits for the weather the query thread fetched, then lets its redraw, which it hands to
		/// the UI thread, run before the test goes on.
		/// </summary>
		static void Tiempo(NorroNia.Lanzador w, string temperatura)
		{
			Assert.True(Ui.Until(() => (string)Ui.Field(w, "TiempoTemperatura") == temperatura));
			Ui.Until(() => false, 300);
		}

		static Timer Crono(NorroNia.Lanzador w, string nombre) { return (Timer)Ui.Field(w, nombre); }

		static string Dia(NorroNia.Lanzador w, int i)
		{
			object p = ((Array)Ui.Field(w, "Previsiones")).GetValue(i);
			return Ui.Field(p, "min") + "/" + Ui.Field(p, "max") + "/" + Ui.Field(p, "code");
		}

		static Bitmap Dibujo(NorroNia.Lanzador w)
		{
			w.Extendido = true;
			w.DibujaBase();
			return (Bitmap)w.zalvaTec_Fondo().Clone();
		}

		static bool Iguales(Bitmap a, Bitmap b)
		{
			for (int x = 0; x < a.Width; x++)
				for (int y = 0; y < a.Height; y++)
					if (a.GetPixel(x, y) != b.GetPixel(x, y)) return false;
			return true;
		}

		static void Cerrar(NorroNia.Lanzador w)
		{
			Crono(w, "cronoConectar").Stop();
			Crono(w, "cronoConectando").Stop();
			w.Cerrar();
		}

		[Fact]
		public void LocationWeatherIsDrawnAndAnUnknownOneGivesPlaceholders()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader(false))
				using (MetaDePrueba meta = new MetaDePrueba())
				{
					Registrar(e, "28079");
					NorroNia.Lanzador w = Conectado(meta);
					Tiempo(w, "14");
					Assert.Equal("32", Ui.Field(w, "TiempoIcono"));
					Assert.Equal(new[] { "5/16/32", "6/15/30", "4/12/11" }, Enumerable.Range(0, 3).Select(i => Dia(w, i)));
					Bitmap madrid = Dibujo(w);

					Global.ClimaCodigo = "08019";
					w.ObtenerTiempo();
					Assert.Equal("13/20/28", Dia(w, 1));
					Assert.False(Iguales(madrid, Dibujo(w)));

					// Below zero.
					Global.ClimaCodigo = "33044";
					w.ObtenerTiempo();
					Assert.Equal(new[] { "-1", "-3/11/11" }, new[] { (string)Ui.Field(w, "TiempoTemperatura"), Dia(w, 0) });

					Global.ClimaCodigo = "99999";
					w.ObtenerTiempo();
					Assert.Equal("na", Ui.Field(w, "TiempoIcono"));
					Assert.Equal(new[] { "?/?/na", "?/?/na", "?/?/na" }, Enumerable.Range(0, 3).Select(i => Dia(w, i)));
					Cerrar(w);
				}
			});
		}

		[Fact]
		public void WithoutLocationPreferencesOpenModallyAndSaveTheChoice()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader(false))
				using (MetaDePrueba meta = new MetaDePrueba())
				{
					Registrar(e, null);
					NorroNia.Lanzador w = Conectado(meta);
					Preferencias p = (Preferencias)w.zalvaTec_FormRef("Preferencias");
					Assert.NotNull(p);
					Assert.True(p.TopMost);
					ComboBox lista = (ComboBox)Ui.Field(p, "cmbLocalidad");
					Assert.Equal(4, lista.Items.Count);
					lista.SelectedValue = "41091";
					((Button)Ui.Field(p, "btnGuardar")).PerformClick();

					RegWidget r = new RegWidget();
					r.Load("NorroNia.exe", 0);
					Assert.Equal("Sevilla", r.Alias);
					Assert.Equal("41091", r.GetValor("NorroNia.exe", 0, "Localizacion"));
					Tiempo(w, "24");
					Assert.Null(Global.objPreferencias);
					Cerrar(w);
				}
			});
		}

		[Fact]
		public void LostConnectionShowsOfflineAndReconnectShowsTheSpinner()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader(false))
				using (MetaDePrueba meta = new MetaDePrueba())
				{
					Registrar(e, "28079");
					NorroNia.Lanzador w = Conectado(meta);
					Tiempo(w, "14");
					Assert.False((bool)Ui.Field(w, "Desconectado"));

					((ConexionSync)typeof(ClientConex).GetField("objConexionSync", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Desconectar();
					w.ObtenerTiempo();
					Assert.True((bool)Ui.Field(w, "Desconectado"));
					Assert.False((bool)Ui.Field(w, "Conectando"));
					Assert.Equal(Global.TmpReconexion, Crono(w, "cronoConectar").Interval);
					// The offline panel's help button shows the widget's help text in a balloon.
					Ui.Click(w, (int)Ui.Field(w, "AyudaX1") + 5, (int)Ui.Field(w, "AyudaY1") + 5);
					Assert.Equal("Norronia le permite estar informado sobre el tiempo de su ciudad.", Ui.Field(Application.OpenForms.OfType<NorroNia.ToolTip>().Single(), "texto"));

					w.Reconectar(true);
					Assert.True((bool)Ui.Field(w, "Conectando"));
					Assert.True(Crono(w, "cronoConectando").Enabled);
					// Closed while connecting, its timers stop.
					w.Cerrar();
					Assert.False(Crono(w, "cronoConectando").Enabled || Crono(w, "cronoConectar").Enabled);
				}
			});
		}

		[Fact]
		public void ToolTipWrapsALongTextAndClosesAfterItsFade()
		{
			Ui.Run(() =>
			{
				Widget padre = new Widget(100, 100);
				padre.Show();
				string texto = "Escriba el nombre de su localidad y pulse guardar para ver el tiempo de los próximos tres días.";
				NorroNia.ToolTip corto = new NorroNia.ToolTip(padre, "Hola", new Point(50, 30));
				NorroNia.ToolTip t = new NorroNia.ToolTip(padre, texto, new Point(50, 30));
				ArrayList lineas = (ArrayList)Ui.Call(t, "InterLinearTexto", 0, 256, texto);
				Assert.True(lineas.Count > 1);
				Assert.Equal(texto, string.Join(" ", lineas.Cast<string>().Select(l => l.Trim())));
				Assert.True(t.BackgroundImage.Height > corto.BackgroundImage.Height);
				// Two paragraphs: twice the lines, each of one line's height.
				NorroNia.ToolTip dos = new NorroNia.ToolTip(padre, texto + "\n" + texto, new Point(50, 30));
				Assert.Equal((t.BackgroundImage.Height - corto.BackgroundImage.Height) * lineas.Count, (dos.BackgroundImage.Height - t.BackgroundImage.Height) * (lineas.Count - 1));
				dos.Dispose();

				t.Show();
				Ui.Click(t, 20, 10);
				Assert.True(Ui.Until(() => t.IsDisposed));
				// The owner no longer moves a closed balloon.
				Assert.DoesNotContain(t, ((Delegate)Ui.Field(padre, "zalvaTec_BeforeMove"))?.GetInvocationList().Select(d => d.Target) ?? new object[0]);
				corto.Dispose();
				padre.Cerrar();
			});
		}
	}
}
