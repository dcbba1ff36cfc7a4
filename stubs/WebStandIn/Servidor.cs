// STAND-IN for the web services the programs call over HTTP (they are reached through
// http_proxy=http://127.0.0.1:PORT, so the fixed URLs in the code land here). It is not the real
// service: it answers from the files of the folder it serves (stubs/web by default).
//   act-update.aspx?Widget=W   DataSet (with schema) of the files in Widgets/updates/W (the Meta
//                              server stand-in serves the same folder): Archivo, Version
//                              (file version of the file, 0.0.0.0 when it has none), Carpeta, Size.
//   act-notificar.aspx         DataSet of notificaciones.txt (lines "ID|URL|yyyy-MM-dd").
//   sendmail.aspx              checks the names and e-mails, records the mail in correo.log,
//                              answers OK (anything else when a parameter is wrong).
//   api2_rest?method=youtube.videos.list_by_tag&tag=&page=&per_page=
//                              ut_response with the page of videos.txt whose tags hold the tag
//                              (status="fail" with an error when the request is wrong).
//   videosearch?q=&page=&num=&output=rss
//                              RSS with openSearch:totalResults and one item per video of the page.
//   videos.txt lines: id|title|tags (comma separated)|seconds|rating|rating count|description;
//   thumbnails are paginas/miniaturas/ID.png.
//   any other path             the file of that name under paginas/, or 404.
// Start: mono WebStandIn.exe [port] [folder]
using System;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace WebStandIn
{
	public class Servidor
	{
		private TcpListener escucha;
		private string raiz;

		public int Puerto
		{
			get { return ((IPEndPoint)escucha.LocalEndpoint).Port; }
		}

		public Servidor(int puerto, string raiz)
		{
			this.raiz = raiz;
			escucha = new TcpListener(IPAddress.Loopback, puerto);
		}

		public void Iniciar()
		{
			escucha.Start();
			Thread hilo = new Thread(() =>
			{
				try
				{
					while (true)
					{
						TcpClient cliente = escucha.AcceptTcpClient();
						new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
					}
				}
				catch (SocketException) { }
				catch (ObjectDisposedException) { }
				catch (InvalidOperationException) { } // stopped between two accepts
			});
			hilo.IsBackground = true;
			hilo.Start();
		}

		public void Detener()
		{
			escucha.Stop();
		}

		private void Atender(TcpClient cliente)
		{
			try
			{
				using (cliente)
				{
					NetworkStream red = cliente.GetStream();
					StreamReader lector = new StreamReader(red, Encoding.ASCII);
					string peticion = lector.ReadLine();
					while (!string.IsNullOrEmpty(lector.ReadLine())) { }
					if (peticion == null) return;
					string destino = peticion.Split(' ')[1];
					Uri uri = destino.StartsWith("/") ? new Uri("http://localhost" + destino) : new Uri(destino);
					string tipo = "text/xml";
					byte[] cuerpo = Responder(uri, ref tipo);
					string cabecera = (cuerpo == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") + "\r\nContent-Type: " + tipo
						+ "\r\nContent-Length: " + (cuerpo == null ? 0 : cuerpo.Length) + "\r\nConnection: close\r\n\r\n";
					byte[] bytes = Encoding.ASCII.GetBytes(cabecera);
					red.Write(bytes, 0, bytes.Length);
					if (cuerpo != null) red.Write(cuerpo, 0, cuerpo.Length);
				}
			}
			catch (Exception) { } // the connection ends; the server goes on
		}

		private byte[] Responder(Uri uri, ref string tipo)
		{
			NameValueCollection q = HttpUtility.ParseQueryString(uri.Query);
			switch (Path.GetFileName(uri.AbsolutePath).ToLower())
			{
				case "act-update.aspx": return Xml(Actualizaciones(q["Widget"] ?? ""));
				case "act-notificar.aspx": return Xml(Notificaciones());
				case "sendmail.aspx": tipo = "text/plain"; return Encoding.ASCII.GetBytes(EnviarCorreo(q));
				case "api2_rest": return Encoding.UTF8.GetBytes(YouTube(q));
				case "videosearch": return Encoding.UTF8.GetBytes(Google(q));
			}
			string fichero = Path.Combine(raiz, "paginas", uri.AbsolutePath.TrimStart('/'));
			if (!File.Exists(fichero)) return null;
			tipo = fichero.EndsWith(".html") ? "text/html" : "application/octet-stream";
			return File.ReadAllBytes(fichero);
		}

		private static byte[] Xml(DataSet ds)
		{
			StringWriter texto = new StringWriter();
			ds.WriteXml(texto, XmlWriteMode.WriteSchema);
			return Encoding.UTF8.GetBytes(texto.ToString());
		}

		private DataSet Actualizaciones(string widget)
		{
			DataSet ds = new DataSet("Actualizaciones");
			DataTable t = ds.Tables.Add("Archivos");
			t.Columns.Add("Archivo");
			t.Columns.Add("Version");
			t.Columns.Add("Carpeta");
			t.Columns.Add("Size", typeof(int));
			// Names are matched as a Windows server matches them, ignoring case.
			string updates = Path.Combine(raiz, "Widgets", "updates");
			string carpeta = Directory.Exists(updates) ? Array.Find(Directory.GetDirectories(updates), d => string.Equals(Path.GetFileName(d), widget, StringComparison.OrdinalIgnoreCase)) : null;
			if (carpeta != null)
				foreach (string f in Directory.GetFiles(carpeta))
				{
					FileVersionInfo v = FileVersionInfo.GetVersionInfo(f);
					t.Rows.Add(Path.GetFileName(f), v.FileMajorPart + "." + v.FileMinorPart + "." + v.FileBuildPart + "." + v.FilePrivatePart,
						"updates\\" + Path.GetFileName(carpeta), (int)new FileInfo(f).Length);
				}
			return ds;
		}

		private DataSet Notificaciones()
		{
			DataSet ds = new DataSet("Notificaciones");
			DataTable t = ds.Tables.Add("Notificacion");
			t.Columns.Add("ID");
			t.Columns.Add("URL");
			t.Columns.Add("Fecha", typeof(DateTime));
			string fichero = Path.Combine(raiz, "notificaciones.txt");
			if (File.Exists(fichero))
				foreach (string linea in File.ReadAllLines(fichero))
				{
					string[] campos = linea.Split('|');
					if (campos.Length == 3)
						t.Rows.Add(campos[0], campos[1], DateTime.Parse(campos[2]));
				}
			return ds;
		}

		private string EnviarCorreo(NameValueCollection q)
		{
			Regex email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
			if (string.IsNullOrEmpty(q["NombreRemite"]) || string.IsNullOrEmpty(q["NombreAmigo"])
				|| !email.IsMatch(q["EmailRemite"] ?? "") || !email.IsMatch(q["EmailAmigo"] ?? ""))
				return "ERROR";
			lock (this)
				File.AppendAllText(Path.Combine(raiz, "correo.log"), string.Join("|", q["NombreRemite"], q["EmailRemite"],
					q["NombreAmigo"], q["EmailAmigo"], q["Comentario"], q["Idioma"]) + Environment.NewLine);
			return "OK";
		}

		/// <summary>
		/// The videos of the catalogue with the tag, and the page of them asked for (null when the
		/// page or its size is not a positive number).
		/// </summary>
		private string[][] Videos(string tag, string pagina, string tamano, out int total)
		{
			total = 0;
			int p, t;
			if (!int.TryParse(pagina, out p) || !int.TryParse(tamano, out t) || p < 1 || t < 1)
				return null;
			string fichero = Path.Combine(raiz, "videos.txt");
			string[][] todos = File.Exists(fichero) ? Array.ConvertAll(File.ReadAllLines(fichero), l => l.Split('|')) : new string[0][];
			string[][] hallados = Array.FindAll(todos, v => v.Length == 7 && Array.Exists(v[2].Split(','), x => x.Trim().ToLower() == tag.Trim().ToLower()));
			total = hallados.Length;
			int desde = Math.Min((p - 1) * t, hallados.Length);
			string[][] pag = new string[Math.Min(t, hallados.Length - desde)][];
			Array.Copy(hallados, desde, pag, 0, pag.Length);
			return pag;
		}

		private static string Miniatura(string id)
		{
			return "http://img.videos.example/miniaturas/" + Uri.EscapeDataString(id) + ".png";
		}

		private string YouTube(NameValueCollection q)
		{
			int total;
			string[][] pag = q["method"] == "youtube.videos.list_by_tag" && !string.IsNullOrEmpty(q["tag"]) ? Videos(q["tag"], q["page"], q["per_page"], out total) : null;
			if (pag == null)
				return "<ut_response status=\"fail\"><error><code>8</code><description>Bad or missing parameters.</description></error></ut_response>";
			StringBuilder sb = new StringBuilder("<ut_response status=\"ok\"><video_list>");
			foreach (string[] v in pag)
				sb.Append("<video><author>stand-in</author><id>" + SecurityElement(v[0]) + "</id><title>" + SecurityElement(v[1]) + "</title><length_seconds>" + SecurityElement(v[3])
					+ "</length_seconds><rating_avg>" + SecurityElement(v[4]) + "</rating_avg><rating_count>" + SecurityElement(v[5]) + "</rating_count><description>" + SecurityElement(v[6])
					+ "</description><tags>" + SecurityElement(v[2]) + "</tags><url>http://www.youtube.com/?v=" + SecurityElement(v[0]) + "</url><thumbnail_url>" + SecurityElement(Miniatura(v[0])) + "</thumbnail_url></video>");
			return sb.Append("</video_list></ut_response>").ToString();
		}

		private string Google(NameValueCollection q)
		{
			int total;
			string[][] pag = Videos(q["q"] ?? "", q["page"], q["num"], out total) ?? new string[0][];
			// Written without spaces between elements: the client reads node after node.
			StringBuilder sb = new StringBuilder("<?xml version=\"1.0\"?><rss version=\"2.0\" xmlns:openSearch=\"http://a9.com/-/spec/opensearchrss/1.0/\" xmlns:media=\"http://search.yahoo.com/mrss/\"><channel><title>Google Video</title>");
			sb.Append("<openSearch:totalResults>" + total + "</openSearch:totalResults><openSearch:startIndex>" + q["page"] + "</openSearch:startIndex>");
			foreach (string[] v in pag)
			{
				string baseUrl = "http://video.example/descargas/" + Uri.EscapeDataString(v[0]);
				sb.Append("<item><title>" + SecurityElement(v[1]) + "</title><guid>http://video.google.com/videoplay?docid=" + SecurityElement(v[0]) + "</guid>");
				sb.Append("<media:content medium=\"video\"><media:content url=\"" + baseUrl + ".flv\"/><media:content url=\"" + baseUrl + ".avi\"/><media:content url=\"" + baseUrl + ".mp4\"/></media:content>");
				sb.Append("<media:description>" + SecurityElement(v[6]) + "</media:description><media:thumbnail url=\"" + Miniatura(v[0]) + "\"/></item>");
			}
			return sb.Append("</channel></rss>").ToString();
		}

		private static string SecurityElement(string texto)
		{
			return System.Security.SecurityElement.Escape(texto);
		}

		public static void Main(string[] args)
		{
			int puerto = args.Length > 0 ? Convert.ToInt32(args[0]) : 8080;
			string raiz = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "web");
			Servidor s = new Servidor(puerto, raiz);
			s.Iniciar();
			Console.WriteLine("WebStandIn on 127.0.0.1:" + s.Puerto + " serving " + Path.GetFullPath(raiz));
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
