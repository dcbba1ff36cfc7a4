/*
 * Drives the video search widget through its private handlers and fields against the local test
 * web server, which serves a catalogue of videos and thumbnails copied from the stubs folder. The
 * tests cover YouTube results and paging, the no-match and connection-error messages, switching to
 * Google, opening the player from a result, and how start-up picks its instance and reacts to stop
 * messages. Search runs on another thread, so each step waits for the Buscando flag to drop before
 * checking the list.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Common;
using FenriRen;
using Xunit;

namespace Tests
{
	[Collection("ui")]
	public class FenriRenTests
	{
		/// <summary>The catalogue the web stand-in ships with.</summary>
		static WebDePrueba Catalogo()
		{
			WebDePrueba web = new WebDePrueba();
			// The stubs folder sits one level above the test binaries.
			string datos = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "web");
			File.Copy(Path.Combine(datos, "videos.txt"), Path.Combine(web.Raiz, "videos.txt"));
			Directory.CreateDirectory(Path.Combine(web.Raiz, "paginas", "miniaturas"));
			foreach (string f in Directory.GetFiles(Path.Combine(datos, "paginas", "miniaturas")))
				File.Copy(f, Path.Combine(web.Raiz, "paginas", "miniaturas", Path.GetFileName(f)));
			return web;
		}

		static Lanzador Widget()
		{
			// Set before the widget exists, so the result cards write Spanish rating counts.
			Start.idioma = "es";
			Lanzador w = new Lanzador("FenriRen.exe", 0, "es");
			w.Show();
			// Mono recreates the window once after showing it (ShowInTaskbar); let it settle
			// before a search thread invokes on it.
			Ui.Until(() => false, 200);
			return w;
		}

		/// <summary>Types the text in the search box and presses Enter, then waits for the answer.</summary>
		static void Buscar(Lanzador w, string texto)
		{
			((TextBox)Ui.Field(w, "txtBuscar")).Text = texto;
			Ui.Call(w, "txtBuscar_KeyDown", null, new KeyEventArgs(Keys.Return));
			Esperar(w);
		}

		static void Esperar(Lanzador w)
		{
			// Fails the test if the search is still running after 15 seconds.
			Assert.True(Ui.Until(() => !(bool)Ui.Field(w, "Buscando"), 15000));
		}

		static Control[] Lista(Lanzador w)
		{
			// Result cards may sit straight in panLista or inside a container in it, and only one
			// level is unwrapped.
			return ((Control)Ui.Field(w, "panLista")).Controls.Cast<Control>().SelectMany(c => c is ContYouTube || c is ContGoogle ? new[] { c } : c.Controls.Cast<Control>().ToArray()).ToArray();
		}

		static string Texto(Control c, string label) { return ((Label)Ui.Field(c, label)).Text; }

		[Fact]
		public void YouTubeSearchShowsThreeResultsThenPagesToTheEnd()
		{
			Ui.Run(() =>
			{
				using (WebDePrueba web = Catalogo())
				{
					Lanzador w = Widget();
					Buscar(w, "gatos");
					Control[] lista = Lista(w);
					Assert.Equal(3, lista.Length);
					Assert.Equal(new[] { "Gatos saltando", "02:05" }, new[] { Texto(lista[0], "labTitulo"), Texto(lista[0], "labDuracion") });
					// 4.5 of 5 fills 64 of the 72 pixels of the rating bar in red.
					Bitmap barra = (Bitmap)((PictureBox)Ui.Field(lista[0], "picBox")).Image;
					Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), barra.GetPixel(63, 8).ToArgb());
					Assert.NotEqual(Color.FromArgb(255, 0, 0).ToArgb(), barra.GetPixel(65, 8).ToArgb());

					// Clicked twice at the same point: the second page begins with another video,
					// and the third has none left.
					Ui.Click(w, 60, 370);
					Esperar(w);
					Assert.Equal("Gatitos durmiendo", Texto(Lista(w)[0], "labTitulo"));
					Ui.Click(w, 60, 370);
					Esperar(w);
					Assert.Equal("No hay más videos\n", Ui.Field(w, "errorMsg"));

					// A tag with '&' goes whole.
					File.AppendAllText(Path.Combine(web.Raiz, "videos.txt"), "r1|Rock|rock & roll|100|4|10|Rock.\n");
					Buscar(w, "rock & roll");
					Assert.Equal("Rock", Texto(Lista(w)[0], "labTitulo"));
					// A handler that fails does not get the search again as SinRespuesta.
					VideosYouTube v = new VideosYouTube();
					System.Collections.Generic.List<VideosYouTube.Resultado> fines = new System.Collections.Generic.List<VideosYouTube.Resultado>();
					// Throws on the first call only. The next lines wait 3 seconds to show that no
					// second call arrives and that the one call reported Ok.
					v.FinBuscar += (l, r) => { fines.Add(r); if (fines.Count == 1) throw new InvalidOperationException(); };
					v.BuscarVideosPorTag("gatos", 1, 3);
					Assert.False(Ui.Until(() => fines.Count > 1, 3000));
					Assert.Equal(VideosYouTube.Resultado.Ok, Assert.Single(fines));
					w.Cerrar();
				}
			});
		}

		[Fact]
		public void NoMatchAndNoServiceGiveTheirMessages()
		{
			Ui.Run(() =>
			{
				Lanzador w = Widget();
				using (WebDePrueba web = Catalogo())
				{
					Buscar(w, "dinosaurios");
					Assert.Equal("No se han encontrado videos\npara \"dinosaurios\"", Ui.Field(w, "errorMsg"));
				}
				// Pointing the proxy at a local port other than the web server's makes the request
				// fail.
				WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 9);
				Buscar(w, "gatos");
				// The proxy is restored before the assertion, so a failure does not leave it set
				// for later tests.
				WebRequest.DefaultWebProxy = null;
				Assert.Equal("Error de conexión\nCompruebe su conexión a internet.", Ui.Field(w, "errorMsg"));
				w.Cerrar();
			});
		}

		[Fact]
		public void GoogleFromTheMenuAndAClickOpensThePlayer()
		{
			Ui.Run(() =>
			{
				using (WebDePrueba web = Catalogo())
				{
					File.AppendAllText(Path.Combine(web.Raiz, "videos.txt"), "r1|Rock|rock & roll|100|4|10|Rock.\n");
					Lanzador w = Widget();
					// Google picked while a YouTube search runs: that search shows its own videos.
					((TextBox)Ui.Field(w, "txtBuscar")).Text = "gatos";
					Ui.Call(w, "txtBuscar_KeyDown", null, new KeyEventArgs(Keys.Return));
					((ContextMenu)Ui.Field(w, "searchMenu")).MenuItems[1].PerformClick();
					Esperar(w);
					Assert.IsType<ContYouTube>(Lista(w)[0]);

					Buscar(w, "rock & roll");
					Assert.Equal("r1", Lanzador.lisVideosGoogle[0].vidCode);
					Buscar(w, "musica");
					Control[] lista = Lista(w);
					// This tag gives two results, and the second card is a Google one.
					Assert.Equal(2, lista.Length);
					Assert.IsType<ContGoogle>(lista[1]);
					Assert.Equal("m1", Lanzador.lisVideosGoogle[1].vidCode);
					Assert.Equal("http://video.example/descargas/m1.mp4", Lanzador.lisVideosGoogle[1].vidDescargaMP4);
					// Its player closed, none is open.
					Ui.Call(lista[1], "miControl_Click", null, EventArgs.Empty);
					Global.objWidgetVideo.Close();
					Assert.Null(Global.objWidgetVideo);

					((TextBox)Ui.Field(w, "txtBuscar")).Text = "gatos";
					((ContextMenu)Ui.Field(w, "searchMenu")).MenuItems[0].PerformClick();
					Buscar(w, "gatos");
					// The second YouTube card opens a player whose video html holds that result's
					// address.
					Ui.Call(Lista(w)[1], "ContYouTube_Click", null, EventArgs.Empty);
					VideoPlayer player = Global.objWidgetVideo;
					Assert.NotNull(player);
					Assert.Contains("http://www.youtube.com/v/g2", ((FenriRen.VideosYouTube.video)Ui.Field(player, "VideoYouTube")).html);
					player.Close();
					w.Cerrar();
				}
			});
		}

		[Fact]
		public void StartTakesItsInstanceAndObeysOnlyMessagesForIt()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader())
				{
					Assert.False(RegWidget.BeonExiste()); // a new machine: nothing registered
					// The BLOADER argument picks instance 2.
					Lanzador w = Start.Iniciar(new[] { "BLOADER=2" });
					w.Show();
					Assert.Equal(2, w.instancia);
					Assert.Equal("FenriRen.exe", w.nombreExe);
					// The private static channel that Start listens on.
					CopyData canal = (CopyData)typeof(Start).GetField("copyData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
					EntornoLoader.Mensaje(canal, w, "DETENER|FenriRen.exe*1");
					// A stop message for instance 1 leaves this instance 2 open.
					Assert.False(w.IsDisposed);
					EntornoLoader.Mensaje(canal, w, "DETENER|FenriRen.exe*2");
					Assert.True(w.IsDisposed);
				}
			});
		}
	}
}
