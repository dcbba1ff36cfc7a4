/*
 * Drives the Meta client end to end against a local test server. Each test builds a MetaDePrueba,
 * connects through Cliente and checks queries, folder and file operations, transfers with progress
 * and cancellation, images, async echo and chat, and how reply errors are reported. Tests that
 * need a message loop run inside Ui.Run; the rest run on the test thread. The two helper servers
 * play a misbehaving peer: they accept the connection with "ACEPTADO" in UTF-16 and then answer
 * with scripted raw text, so the client's reply parsing and waits can be driven without
 * MetaDePrueba.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MetaClases;
using MetaClient;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The Meta client behind its activation check: each test opens the connection itself
	/// (MetaDePrueba.Abrir) and uses ClientConex as the programs do.
	/// </summary>
	[Collection("ui")]
	public class MetaClasesTests
	{
		/// <summary>
		/// Opens the test server first because Port is read from meta.Servidor.Puerto. The
		/// connection Abrir opens is held in ClientConex's static objConexionSync, so every
		/// ClientConex instance uses it, including ones built earlier.
		/// </summary>
		static ClientConex Cliente(MetaDePrueba meta)
		{
			meta.Abrir();
			// The settings that point the client at this machine (Host, Port) are what the
			// transfer and async connections read; Conectar and its check are not called.
			ClientConex.Host = "127.0.0.1";
			ClientConex.Port = meta.Servidor.Puerto;
			return new ClientConex();
		}

		[Fact]
		public void QueriesModificationsPagingTotalsAndLogin()
		{
			using (MetaDePrueba meta = new MetaDePrueba())
			{
				ClientConex c = Cliente(meta);
				// Ordering by usuario keeps the compared sequence stable.
				DataTable t = c.SQLConsulta("SELECT usuario, nombre FROM usuarios ORDER BY usuario").Tables[0];
				Assert.Equal(new[] { "ana", "luis" }, t.Rows.Cast<DataRow>().Select(r => (string)r["usuario"]));

				Assert.True(c.SQLModificacion("UPDATE usuarios SET nombre = 'Ana G.' WHERE usuario = 'ana'"));
				Assert.Equal("Ana G.", c.SQLConsulta("SELECT nombre FROM usuarios WHERE usuario = 'ana'").Tables[0].Rows[0][0]);

				// Four rows at three per page give two pages (4/3 rounded up). Page 2 of size 3
				// then holds only the fourth row, which is why exactly one code comes back below.
				Assert.Equal(4, c.SQLTotalRegistros("SELECT * FROM clima"));
				Assert.Equal(2, c.SQLTotalPaginas("SELECT * FROM clima", 3));
				DataTable pagina = c.SQLPaginacion("SELECT codigo FROM clima ORDER BY codigo", 2, 3).Tables[0];
				Assert.Equal("41091", Assert.Single(pagina.Rows.Cast<DataRow>())[0]);

				// A wrong password gives an empty table, not an exception.
				Assert.Single(c.SQLLogin("ana", "secreto", "usuarios", "1", "admin").Tables[0].Rows.Cast<DataRow>());
				Assert.Empty(c.SQLLogin("ana", "otra", "usuarios", "1", "admin").Tables[0].Rows.Cast<DataRow>());

				Assert.True(c.AccionRegistrar(7));
				// The mail is checked by reading its subject back from the correo table.
				c.SendMail("luis@correo.es", "ana@correo.es", "Hola", "Un saludo");
				Assert.Equal("Hola", c.SQLConsulta("SELECT asunto FROM correo").Tables[0].Rows[0][0]);
				// Over a loopback connection MyIP reports the loopback address; once disconnected
				// it returns null, as the last test checks.
				Assert.Equal(IPAddress.Loopback, c.MyIP());
			}
		}

		[Fact]
		public void FolderAndFileOperationsOnTheServedFolder()
		{
			using (MetaDePrueba meta = new MetaDePrueba())
			{
				ClientConex c = Cliente(meta);
				// "doce bytes!!" is twelve ASCII characters, and WriteAllText writes UTF-8 with no
				// byte-order mark, so the file is 12 bytes.
				File.WriteAllText(Path.Combine(meta.Carpeta, "leeme.txt"), "doce bytes!!");
				// The nested path is created in one call, parent folder included.
				Assert.True(c.FolderCreate("docs\\copias"));
				Assert.True(c.FolderExist("docs\\copias"));
				// FolderList lists folders only, so leeme.txt at the root does not appear, only
				// docs.
				Assert.Equal(new[] { "docs" }, c.FolderList("").Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["Nombre"]));
				Assert.True(c.FileExist("leeme.txt"));
				Assert.Equal(12, c.FileSize("leeme.txt"));
				Assert.True(c.FileCopy("leeme.txt", "docs\\copias"));
				Assert.Equal("leeme.txt", c.FileList("docs\\copias").Tables[0].Rows[0]["Nombre"]);
				// A text file carries no version resource, so its version reads as 0.0.0.0.
				Assert.Equal("0.0.0.0", c.FileVersionList("docs\\copias").Tables[0].Rows[0]["Version"]);
				// FolderSize counts subfolders: docs itself holds no file, only the 12-byte copy
				// in docs\copias.
				Assert.Equal(12, c.FolderSize("docs"));
				Assert.True(c.FileDelete("docs\\copias\\leeme.txt"));
				Assert.False(c.FileExist("docs\\copias\\leeme.txt"));
				// A missing file reports size -1 instead of throwing.
				Assert.Equal(-1, c.FileSize("no-existe.txt"));
				// A path that climbs out of the served folder with .. must report false.
				Assert.False(c.FileExist("..\\fuera.txt"));
				// docs is removed even though it still contains copias.
				Assert.True(c.FolderDelete("docs"));
				Assert.False(c.FolderExist("docs"));
			}
		}

		[Fact]
		public void GetFileReportsProgressAndEndAndClosingTheFormCancelsIt()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader(false))
				using (MetaDePrueba meta = new MetaDePrueba())
				{
					ClientConex c = Cliente(meta);
					// Bytes cycle through 0..255, so a misplaced block at any offset shows up in
					// the final byte-for-byte comparison.
					byte[] datos = Enumerable.Range(0, 3000000).Select(i => (byte)i).ToArray();
					File.WriteAllBytes(Path.Combine(meta.Carpeta, "grande.bin"), datos);
					Form f = new Form();
					List<int> progreso = new List<int>();
					bool? fin = null;
					// The progress callback's first argument is a percentage; its last value must
					// be 100 once the end callback has reported success.
					c.GetFile(f, "grande.bin", e.Carpeta, (p, total, leido) => progreso.Add(p), (ok, msg) => fin = ok);
					Assert.True(Ui.Until(() => fin != null, 15000));
					Assert.True(fin.Value);
					Assert.Equal(100, progreso.Last());
					Assert.Equal(datos, File.ReadAllBytes(Path.Combine(e.Carpeta, "grande.bin")));
					// An empty file ends as soon as it is announced.
					File.WriteAllBytes(Path.Combine(meta.Carpeta, "vacio.bin"), new byte[0]);
					fin = null;
					c.GetFile(f, "vacio.bin", e.Carpeta, (p, total, leido) => { }, (ok, msg) => fin = ok);
					Assert.True(Ui.Until(() => fin != null, 15000) && fin.Value);
					Assert.Empty(File.ReadAllBytes(Path.Combine(e.Carpeta, "vacio.bin")));

					// A server that stops sending after the first block: the wait runs out.
					FileTransfer.ClientTransfer t = new FileTransfer.ClientTransfer("127.0.0.1", ServidorQueSePara());
					((System.Timers.Timer)Ui.Field(t, "cronoEsperaRespuesta")).Interval = 300;
					fin = null;
					t.GetFileFin += (ok, msg) => fin = ok;
					// The reply timer was cut to 300 ms just above, so this stalled transfer (100
					// bytes announced, 10 sent) ends with failure inside the 5 s wait.
					t.GetFile("parado.bin", e.Carpeta);
					Assert.True(Ui.Until(() => fin != null, 5000));
					Assert.False(fin.Value);

					// Closing the form cancels the transfer under way and removes the partial file.
					string parcial = Path.Combine(e.Carpeta, "sub");
					// The partial download goes to its own folder, so its removal can be checked
					// apart from the finished grande.bin.
					Directory.CreateDirectory(parcial);
					Form g = new Form();
					ManualResetEventSlim cerrado = new ManualResetEventSlim();
					g.FormClosed += (s, a) => cerrado.Set();
					g.Show();
					// On the first progress report the callback asks the form to close on its own
					// thread and waits up to 5 s for FormClosed. The close therefore lands while
					// the transfer is still running; later reports do nothing.
					c.GetFile(g, "grande.bin", parcial, (p, total, leido) => { if (!cerrado.IsSet) { g.BeginInvoke(new Action(g.Close)); cerrado.Wait(5000); } }, (ok, msg) => { });
					Assert.True(Ui.Until(() => cerrado.IsSet));
					Assert.True(Ui.Until(() => !File.Exists(Path.Combine(parcial, "grande.bin"))));
				}
			});
		}

		[Fact]
		public void SendFileUploadsAndRenamesWhenTheNameIsTaken()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader(false))
				using (MetaDePrueba meta = new MetaDePrueba())
				{
					ClientConex c = Cliente(meta);
					Directory.CreateDirectory("subidas");
					File.WriteAllText(Path.Combine(e.Carpeta, "subidas", "nota.txt"), "primera");
					List<string> fin = new List<string>();
					c.SendFileFin += (ruta, ok, msg) => fin.Add(ok + " " + msg);
					Form f = new Form();
					// The target folder is given here with a trailing backslash and below without
					// one; both must land in recibidos.
					Assert.Equal("nota.txt", c.SendFile(f, e.Carpeta + "\\subidas\\nota.txt", "recibidos\\"));
					Assert.True(Ui.Until(() => fin.Count == 1 && File.Exists(Path.Combine(meta.Carpeta, "recibidos", "nota.txt"))));
					Assert.Equal("True Envio realizado!", fin[0]);
					File.WriteAllText(Path.Combine(e.Carpeta, "subidas", "nota.txt"), "segunda");
					string nombre = c.SendFile(f, e.Carpeta + "\\subidas\\nota.txt", "recibidos");
					// nota.txt already exists on the server, so the upload is stored under a new
					// name with four capital letters appended, and SendFile returns that name
					// rather than the local one.
					Assert.Matches("^nota-[A-Z]{4}\\.txt$", nombre);
					string subida = Path.Combine(meta.Carpeta, "recibidos", nombre);
					Assert.True(Ui.Until(() => File.Exists(subida) && File.ReadAllText(subida) == "segunda"));
					// The renamed second upload must leave the first one untouched.
					Assert.Equal("primera", File.ReadAllText(Path.Combine(meta.Carpeta, "recibidos", "nota.txt")));
				}
			});
		}

		[Fact]
		public void ImagesGoReducedBothWays()
		{
			Ui.Run(() =>
			{
				using (EntornoLoader e = new EntornoLoader(false))
				using (MetaDePrueba meta = new MetaDePrueba())
				{
					ClientConex c = Cliente(meta);
					new Bitmap(200, 100).Save(Path.Combine(meta.Carpeta, "foto.png"), System.Drawing.Imaging.ImageFormat.Png);
					Form f = new Form();
					Bitmap recibida = null;
					string variable = null;
					// 200x100 is asked for at 50x25; the callback gets the bitmap together with
					// the caller's variable name.
					c.GetImage(f, "foto.png", 50, 25, "miniatura", (img, v) => { recibida = img; variable = v; });
					Assert.True(Ui.Until(() => recibida != null));
					Assert.Equal(new Size(50, 25), recibida.Size);
					Assert.Equal("miniatura", variable);

					Directory.CreateDirectory("subidas");
					new Bitmap(300, 300).Save(Path.Combine(e.Carpeta, "subidas", "cara.png"), System.Drawing.Imaging.ImageFormat.Png);
					bool enviada = false;
					c.SendImageFin += (ok, msg) => enviada = ok;
					// The 300x300 source is sent at 40x30 and stored at exactly that size, so the
					// aspect ratio is not kept.
					Assert.Equal("cara.png", c.SendImage(f, e.Carpeta + "\\subidas\\cara.png", "fotos", 40, 30));
					string enServidor = Path.Combine(meta.Carpeta, "fotos", "cara.png");
					Assert.True(Ui.Until(() => enviada && File.Exists(enServidor)));
					// Opening the file can fail while it is still being written, so a failure
					// counts as not yet done and the check is retried.
					Assert.True(Ui.Until(() => { try { using (Image i = Image.FromFile(enServidor)) return i.Size == new Size(40, 30); } catch { return false; } }));
				}
			});
		}

		[Fact]
		public void AsyncEchoAndChatMessagesReachTheirEvents()
		{
			using (MetaDePrueba meta = new MetaDePrueba())
			{
				ClientConex c = Cliente(meta);
				List<string> recibido = new List<string>();
				// Events may fire on another thread, so every handler locks the list.
				c.AsyncRecepcion += m => { lock (recibido) recibido.Add(m); };
				c.ChatRecibidoMensaje += (origen, m) => { lock (recibido) recibido.Add("chat " + origen + ": " + m); };
				c.ChatEscribiendoMensaje += origen => { lock (recibido) recibido.Add("escribe " + origen); };
				Assert.True(c.ChatConectar("{u1}"));
				c.AsyncEco("hola | eco");
				// The echo returns as an ECOASYNC message whose texto attribute has the sent "|"
				// replaced by "/".
				Assert.True(Ui.Until(() => recibido.Any(m => m.StartsWith("ECOASYNC|") && m.Contains("texto=\"hola / eco\""))));
				Thread.Sleep(100);
				Assert.True(c.ChatMensaje("u2", "u1", "¿vienes?"));
				Assert.True(c.ChatEscribiendo("u2", "u1"));
				// A message to a user who is not connected returns false.
				Assert.False(c.ChatMensaje("u1", "nadie", "hola"));
				Assert.True(Ui.Until(() => recibido.Contains("chat u2: ¿vienes?") && recibido.Contains("escribe u2")));
				// Only u1 joined, so it is the first row of the list.
				Assert.Equal("u1", c.ChatListaConectados().Tables[0].Rows[0][0]);
				Assert.True(c.ASyncConectado);
				c.ChatDesconectar();
				Assert.False(c.ASyncConectado);

				// The server closing the connection is a lost connection.
				TcpListener l = new TcpListener(IPAddress.Loopback, 0);
				l.Start();
				ConexionAsync a = new ConexionAsync();
				bool perdida = false;
				a.SinConexion += () => perdida = true;
				a.Conectar("127.0.0.1", ((IPEndPoint)l.LocalEndpoint).Port);
				using (Socket s = l.AcceptSocket())
				{
					// The first request is read before shutting down, so the close comes after the
					// client has connected and sent.
					s.Receive(new byte[1024]);
					s.Shutdown(SocketShutdown.Both);
				}
				Assert.True(Ui.Until(() => perdida));
				l.Stop();
			}
		}

		/// <summary>A server that answers every request with the same raw text: none when null, the
		/// first <paramref name="corte"/> bytes a moment before the rest, closing after it when
		/// <paramref name="cerrar"/>.</summary>
		static int ServidorQueResponde(string respuesta, int corte = 0, bool cerrar = false)
		{
			// Port 0 lets the system pick a free port, which is returned for the client to connect
			// to.
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			new Thread(() =>
			{
				using (Socket s = l.AcceptSocket())
				{
					byte[] b = new byte[4096];
					// The first receive takes the connection request, which is answered with
					// ACEPTADO in UTF-16, the same encoding as every reply.
					s.Receive(b);
					s.Send(Encoding.Unicode.GetBytes("ACEPTADO"));
					while (s.Receive(b) > 0)
					{
						// With no reply text each request is read and ignored, so the client's
						// wait runs out.
						if (respuesta == null) continue;
						byte[] r = Encoding.Unicode.GetBytes(respuesta);
						// corte splits the reply into two sends 100 ms apart; with corte 0 the
						// first send is empty and the reply arrives whole. Example: for
						// "CONSULTA|4|t|a|bñ" with corte 27, the first part is the 13 characters
						// "CONSULTA|4|t|" (26 bytes) plus one byte of "a".
						s.Send(r, corte, SocketFlags.None);
						Thread.Sleep(100);
						s.Send(r, corte, r.Length - corte, SocketFlags.None);
						// With cerrar the socket closes after one reply, so a reply shorter than
						// its declared length is cut off by the close.
						if (cerrar) break;
					}
				}
				l.Stop();
			}) { IsBackground = true }.Start();
			return ((IPEndPoint)l.LocalEndpoint).Port;
		}

		/// <summary>A file server that announces 100 bytes, sends 10 and then nothing.</summary>
		static int ServidorQueSePara()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			new Thread(() =>
			{
				Socket s = l.AcceptSocket();
				byte[] b = new byte[4096];
				s.Receive(b);
				s.Send(Encoding.Unicode.GetBytes("ACEPTADO"));
				s.Receive(b);
				// The header carries the type, the body length in characters (xml.Length) and a
				// third field before the body. size="100" promises 100 bytes, but only 10 follow.
				string xml = "<getfile resultado=\"OK\" size=\"100\" />";
				s.Send(Encoding.Unicode.GetBytes("GETFILE|" + xml.Length + "|0:0:0|" + xml));
				s.Receive(b);
				s.Send(new byte[10]);
				l.Stop();
			}) { IsBackground = true }.Start();
			return ((IPEndPoint)l.LocalEndpoint).Port;
		}

		[Fact]
		public void ReplyErrorsAreReportedAsTheClientMapsThem()
		{
			List<string> errores = new List<string>();
			int desconexiones = 0;
			ClientConex c = new ClientConex();
			c.ErrorRecepcion += m => errores.Add(m);
			c.ErrorDesconexion += () => desconexiones++;
			// The static connection is cleared by reflection, so the client starts with no
			// connection and does not reuse one left by another test.
			FieldInfo campo = typeof(ClientConex).GetField("objConexionSync", BindingFlags.NonPublic | BindingFlags.Static);
			campo.SetValue(null, null);
			Assert.Equal("ERROR", c.Enviar("CONSULTA", "<consulta >")); // before any connection
			// Malformed, longer than declared, cut short by the server closing, no answer (the wait
			// shortened); and a body that holds "|", whole or arriving cut inside a character.
			foreach (Tuple<int, string> caso in new[] { Tuple.Create(ServidorQueResponde("CONSULTA|3|t"), "ERROR"), Tuple.Create(ServidorQueResponde("CONSULTA|2|t|abc"), "ERROR"),
				Tuple.Create(ServidorQueResponde("CONSULTA|9|t|abc", 0, true), "ERROR"), Tuple.Create(ServidorQueResponde(null), "ERROR"),
				Tuple.Create(ServidorQueResponde("CONSULTA|4|t|a|bñ"), "a|bñ"), Tuple.Create(ServidorQueResponde("CONSULTA|4|t|a|bñ", 27), "a|bñ") })
			{
				// Each case gets its own connection to its scripted server, with the private
				// timeOut cut to 500. It is then installed in the static field so that c.Enviar
				// goes over it.
				ConexionSync sync = new ConexionSync();
				typeof(ConexionSync).GetField("timeOut", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sync, 500);
				Assert.True(sync.Conectar("127.0.0.1", caso.Item1));
				campo.SetValue(null, sync);
				// Enviar runs on a task, so a hang fails Wait(5000) instead of blocking the test.
				System.Threading.Tasks.Task<string> envio = System.Threading.Tasks.Task.Run(() => c.Enviar("CONSULTA", "<consulta >"));
				Assert.True(envio.Wait(5000));
				// Failing cases yield "ERROR". The two good cases return "a|bñ", whose 4
				// characters match the declared length, whether the body arrives whole or split
				// inside a character.
				Assert.Equal(caso.Item2, envio.Result);
				sync.Desconectar();
			}
			using (MetaDePrueba meta = new MetaDePrueba())
			{
				// Abrir returns the connection it installs, so disconnecting it below leaves c
				// with no working connection.
				ConexionSync sync = meta.Abrir();
				Assert.Equal("ERROR", c.Enviar("DESCONOCIDO", "<x >"));
				sync.Desconectar();
				Assert.Equal("ERROR", c.Enviar("CONSULTA", "<consulta >"));
				Assert.Null(c.MyIP());
			}
			// Errors are kept in arrival order across all cases; the unknown type comes back from
			// the real server prefixed with ERRORSERVER.
			Assert.Equal(new[] { "Respuesta del servidor mal formada.", "La respuesta del servidor ha llegado truncada.", "La respuesta del servidor ha llegado truncada.", "Se ha sobrepasado el tiempo de espera para la respuesta.", "ERRORSERVER: tipo de mensaje desconocido DESCONOCIDO" }, errores);
			// Three disconnection events are expected in total across the cases above.
			Assert.Equal(3, desconexiones);
			// Names under .invalid never resolve, and ResolverHost then returns an empty string.
			Assert.Equal("", new Util.ClaseUtil().ResolverHost("no-existe.invalid"));
		}
	}
}
