// STAND-IN for the web services the programs call over HTTP (they are reached through
// http_proxy=http://127.0.0.1:PORT, so the fixed URLs in the code land here). It is not the real
// service: it answers from the files of the folder it serves (stubs/web by default).
//   act-update.aspx?Widget=W   DataSet (with schema) of the files in updates/W: Archivo, Version
//                              (file version of the file, 0.0.0.0 when it has none), Carpeta, Size.
//   act-notificar.aspx         DataSet of notificaciones.txt (lines "ID|URL|yyyy-MM-dd").
//   sendmail.aspx              checks the names and e-mails, records the mail in correo.log,
//                              answers OK (anything else when a parameter is wrong).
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

		protected virtual byte[] Responder(Uri uri, ref string tipo)
		{
			NameValueCollection q = HttpUtility.ParseQueryString(uri.Query);
			switch (Path.GetFileName(uri.AbsolutePath).ToLower())
			{
				case "act-update.aspx": return Xml(Actualizaciones(q["Widget"] ?? ""));
				case "act-notificar.aspx": return Xml(Notificaciones());
				case "sendmail.aspx": tipo = "text/plain"; return Encoding.ASCII.GetBytes(EnviarCorreo(q));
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
			string carpeta = Path.Combine(raiz, "updates", Path.GetFileName(widget));
			if (widget != "" && Directory.Exists(carpeta))
				foreach (string f in Directory.GetFiles(carpeta))
				{
					FileVersionInfo v = FileVersionInfo.GetVersionInfo(f);
					t.Rows.Add(Path.GetFileName(f), v.FileMajorPart + "." + v.FileMinorPart + "." + v.FileBuildPart + "." + v.FilePrivatePart,
						"updates\\" + Path.GetFileName(widget), (int)new FileInfo(f).Length);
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
