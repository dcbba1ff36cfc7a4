// STAND-IN for the "Meta" application server that MetaClases talks to. It is not the real
// server: it speaks the client's protocol over TCP on 127.0.0.1 and does the work on its own
// data, an SQLite database built at start from an SQL script (stubs/meta/datos.sql by default).
//   login      "key!organisation" (sync) answered "ACEPTADO"; "*" keep-alives are ignored.
//   frames     UTF-16 "TYPE|length|time|body", answered "TYPE|length|time|body"; a failure is
//              answered with a body that starts with ERRORSERVER.
//   CLIMASINFO <CLIMASINFO ID="code" />: temp, code and min1..3, max1..3, code1..3 of the
//              location in table clima.
//   CONSULTA, PAGINACION, TOTALREGISTROS, TOTALPAGINAS, MODIFICACION, LOGIN
//              the SQL (or login values), ciphered as ClaseUtil.Encrypt does (TripleDES, key MD5
//              of the shared key, ECB, Base64), run on the database; rows as DataSet XML with
//              schema, counts as numbers, OK for a modification.
//   FOLDER*, FILE*  on the served folder (stubs/web by default; paths use "\\", ".." is refused):
//              lists as DataSets, TRUE/FALSE, sizes in bytes.
//   ACCION, SENDMAIL recorded in tables acciones and correo; MYIP the peer's address.
//   Chat and async: a second connection logs in with "key-ASYNC!organisation"; ECOASYNC echoes,
//              IDENTASYNC and CHATIDENT name the user; CHATMENSAJE, CHATESCRIBIENDO, MENSAJEASYNC,
//              CHATDISPONIBLE, CHATNODISPONIBLE (sync) reach the async connections as events
//              framed "TYPE|length+1|time|body" and ended by a 0 character.
//   File transfer: a connection that logs in with "FILETRANSFER": GETFILE and GETIMAGERED (the
//              image resized) answer the size and send the raw bytes after BEGINGETFILE;
//              SENDFILE answers OK and then receives the raw bytes.
// Start: mono MetaStandIn.exe [port] [script] [key] [folder]
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Mono.Data.Sqlite;

namespace MetaStandIn
{
	public class Servidor
	{
		private TcpListener escucha;
		private SqliteConnection db;
		private string clave;
		private string carpeta;
		// Async connections of the users that identified themselves.
		private Dictionary<string, Socket> usuarios = new Dictionary<string, Socket>();

		public int Puerto
		{
			get { return ((IPEndPoint)escucha.LocalEndpoint).Port; }
		}

		public Servidor(int puerto, string script, string clave, string carpeta)
		{
			this.clave = clave;
			this.carpeta = Path.GetFullPath(carpeta);
			db = new SqliteConnection("Data Source=:memory:");
			db.Open();
			using (SqliteCommand cmd = new SqliteCommand(File.ReadAllText(script), db))
				cmd.ExecuteNonQuery();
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
						Socket cliente = escucha.AcceptSocket();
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
			lock (usuarios)
				foreach (Socket s in usuarios.Values) s.Close();
		}

		private static string Recibir(Socket s)
		{
			byte[] buffer = new byte[65536];
			int n = s.Receive(buffer);
			if (n == 0) throw new SocketException((int)SocketError.ConnectionReset);
			return Encoding.Unicode.GetString(buffer, 0, n);
		}

		private static void Enviar(Socket s, string texto)
		{
			lock (s)
				s.Send(Encoding.Unicode.GetBytes(texto));
		}

		private static string Trama(string tipo, string cuerpo, string fin)
		{
			return tipo + "|" + (cuerpo.Length + fin.Length) + "|" + DateTime.Now.ToString("H:m:s") + "|" + cuerpo + fin;
		}

		/// <summary>Takes the next whole "TYPE|length|time|body" frame off the front of the text.</summary>
		private static bool SiguienteTrama(ref string pendiente, out string tipo, out string cuerpo)
		{
			tipo = cuerpo = null;
			pendiente = pendiente.TrimStart('*');
			string[] partes = pendiente.Split(new[] { '|' }, 4);
			int largo;
			if (partes.Length < 4 || !int.TryParse(partes[1], out largo) || partes[3].Length < largo) return false;
			tipo = partes[0];
			cuerpo = partes[3].Substring(0, largo);
			pendiente = partes[3].Substring(largo);
			return true;
		}

		private void Atender(Socket s)
		{
			string usuario = null;
			try
			{
				string pendiente = Recibir(s);
				bool transferencia = pendiente.StartsWith("FILETRANSFER");
				bool asincrona = pendiente.Contains("-ASYNC!");
				if (!transferencia && !pendiente.Contains("!")) { s.Close(); return; }
				pendiente = transferencia ? pendiente.Substring("FILETRANSFER".Length) : "";
				Enviar(s, asincrona ? "ACEPTADO\0" : "ACEPTADO");
				while (true)
				{
					string tipo, cuerpo;
					while (SiguienteTrama(ref pendiente, out tipo, out cuerpo))
					{
						if (transferencia) { Transferir(s, tipo, Atributos(cuerpo), pendiente); return; }
						string respuesta;
						try { respuesta = asincrona ? Asincrona(s, tipo, Atributos(cuerpo), ref usuario) : Responder(tipo, cuerpo, s); }
						catch (Exception e) { respuesta = "ERRORSERVER: " + e.Message.Replace("|", "/"); }
						if (respuesta != null)
							Enviar(s, Trama(tipo, respuesta, asincrona ? "\0" : ""));
					}
					pendiente += Recibir(s);
				}
			}
			catch (Exception) { } // the connection ends; the server goes on
			finally
			{
				if (usuario != null)
					lock (usuarios) usuarios.Remove(usuario);
				s.Close();
			}
		}

		private string Responder(string tipo, string cuerpo, Socket s)
		{
			Dictionary<string, string> p = Atributos(cuerpo);
			switch (tipo)
			{
				case "CLIMASINFO": return Clima(p["ID"]);
				case "CONSULTA": return Xml(Tabla(Descifrar(p["xul"]), null));
				case "PAGINACION":
					int tam = Convert.ToInt32(p["tampagina"]);
					return Xml(Tabla("SELECT * FROM (" + Descifrar(p["xul"]) + ") LIMIT @tam OFFSET @desde", new object[] { "@tam", tam, "@desde", (Convert.ToInt32(p["numpagina"]) - 1) * tam }));
				case "TOTALREGISTROS": return Total(Descifrar(p["xul"])).ToString();
				case "TOTALPAGINAS":
					int t = Convert.ToInt32(p["tamano"]);
					return ((Total(Descifrar(p["xul"])) + t - 1) / t).ToString();
				case "MODIFICACION": Ejecutar(Descifrar(p["xul"]), null); return "OK";
				case "LOGIN": return Login(Descifrar(p["xul"]), Descifrar(p["xcl"]), Descifrar(p["xtl"]), Descifrar(p["xol"]), Descifrar(p["xpl"]));
				case "ACCION": Ejecutar("INSERT INTO acciones (codigo, fecha) VALUES (@codigo, @fecha)", new object[] { "@codigo", p["codigo"], "@fecha", DateTime.Now.ToString("s") }); return "TRUE";
				case "SENDMAIL":
					Ejecutar("INSERT INTO correo (para, de, asunto, cuerpo) VALUES (@para, @de, @asunto, @cuerpo)", new object[] { "@para", p["to"], "@de", p["from"], "@asunto", p["subject"], "@cuerpo", p["body"] });
					return "OK";
				case "MYIP": return ((IPEndPoint)s.RemoteEndPoint).Address.ToString();
				case "FOLDERLIST": return Lista(Directory.GetDirectories(Ruta(p["raiz"])));
				case "FILELIST": return Lista(Directory.GetFiles(Ruta(p["folder"])));
				case "FILEVERSIONLIST": return Lista(Directory.GetFiles(Ruta(p["folder"])));
				case "FOLDEREXIST": return Directory.Exists(Ruta(p["folder"])) ? "TRUE" : "FALSE";
				case "FOLDERCREATE": Directory.CreateDirectory(Ruta(p["folder"])); return "TRUE";
				case "FOLDERDELETE": Directory.Delete(Ruta(p["folder"]), true); return "TRUE";
				case "FOLDERSIZE":
					long total = 0;
					foreach (string f in Directory.GetFiles(Ruta(p["folder"]), "*", SearchOption.AllDirectories)) total += new FileInfo(f).Length;
					return total.ToString();
				case "FILEEXIST": return File.Exists(Ruta(p["rutafile"])) ? "TRUE" : "FALSE";
				case "FILESIZE": return new FileInfo(Ruta(p["rutafile"])).Length.ToString();
				case "FILEDELETE": File.Delete(Ruta(p["rutafile"])); return "TRUE";
				case "FILECOPY":
					string origen = Ruta(p["rutaorigen"]);
					File.Copy(origen, Path.Combine(Ruta(p["carpetadestino"]), Path.GetFileName(origen)), true);
					return "TRUE";
				case "CHATMENSAJE": return Avisar(p["iddestino"], "CHATMENSAJE", "<mensaje idorigen=\"" + Esc(p["idorigen"]) + "\" mensaje=\"" + Esc(p["txtMensaje"]) + "\" />");
				case "MENSAJEASYNC": return Avisar(p["iddestino"], "ASYNCMENSAJE", "<mensaje idorigen=\"" + Esc(p["idorigen"]) + "\" mensaje=\"" + Esc(p["txtMensaje"]) + "\" />");
				case "CHATESCRIBIENDO": return Avisar(p["iddestino"], "CHATESCRIBIENDO", "<escribiendo idorigen=\"" + Esc(p["idorigen"]) + "\" />");
				case "CHATDISPONIBLE":
				case "CHATNODISPONIBLE":
					foreach (string u in Conectados())
						Avisar(u, tipo, "<usuario idUsuario=\"" + Esc(p["idusuario"]) + "\" />");
					return "TRUE";
				case "CHATLISTACONECTADOS":
					DataSet ds = new DataSet("Conectados");
					DataTable tabla = ds.Tables.Add("Usuario");
					tabla.Columns.Add("idUsuario");
					foreach (string u in Conectados()) tabla.Rows.Add(u);
					return Xml(ds);
			}
			throw new InvalidOperationException("tipo de mensaje desconocido " + tipo);
		}

		/// <summary>Messages of the async connection; a null answer sends nothing back.</summary>
		private string Asincrona(Socket s, string tipo, Dictionary<string, string> p, ref string usuario)
		{
			switch (tipo)
			{
				case "ECOASYNC": return "<eco texto=\"" + Esc(p["texto"]) + "\" />";
				case "IDENTASYNC":
				case "CHATIDENT":
					usuario = p["idUsuario"];
					foreach (string u in Conectados())
						if (tipo == "CHATIDENT") Avisar(u, "CHATENTRAUSUARIO", "<usuario idUsuario=\"" + Esc(usuario) + "\" />");
					lock (usuarios) usuarios[usuario] = s;
					return tipo == "IDENTASYNC" ? "<ident idUsuario=\"" + Esc(usuario) + "\" />" : null;
			}
			throw new InvalidOperationException("tipo de mensaje desconocido " + tipo);
		}

		private string[] Conectados()
		{
			lock (usuarios) return new List<string>(usuarios.Keys).ToArray();
		}

		/// <summary>Sends an event to the async connection of the user: TRUE when it is connected.</summary>
		private string Avisar(string usuario, string tipo, string cuerpo)
		{
			Socket destino;
			lock (usuarios)
				if (!usuarios.TryGetValue(usuario, out destino)) return "FALSE";
			Enviar(destino, Trama(tipo, cuerpo, "\0"));
			return "TRUE";
		}

		private void Transferir(Socket s, string tipo, Dictionary<string, string> p, string resto)
		{
			string ruta = Ruta(p["file"]);
			if (tipo == "SENDFILE")
			{
				long tamano = Convert.ToInt64(p["size"]);
				Directory.CreateDirectory(Path.GetDirectoryName(ruta));
				Enviar(s, Trama("SENDFILE", "<sendfile resultado=\"OK\" />", ""));
				using (FileStream f = new FileStream(ruta, FileMode.Create))
				{
					byte[] buffer = new byte[65536];
					int n;
					while (f.Length < tamano && (n = s.Receive(buffer)) > 0)
						f.Write(buffer, 0, n);
				}
				return;
			}
			byte[] datos;
			try
			{
				datos = File.ReadAllBytes(ruta);
				if (tipo == "GETIMAGERED")
				{
					MemoryStream ms = new MemoryStream();
					using (Image original = Image.FromStream(new MemoryStream(datos)))
					using (Bitmap reducida = new Bitmap(original, Convert.ToInt32(p["anchura"]), Convert.ToInt32(p["altura"])))
						reducida.Save(ms, original.RawFormat);
					datos = ms.ToArray();
				}
			}
			catch (Exception e)
			{
				Enviar(s, Trama("GETFILE", "<getfile resultado=\"ERROR\" descripcion=\"" + Esc(e.Message) + "\" />", ""));
				return;
			}
			Enviar(s, Trama("GETFILE", "<getfile resultado=\"OK\" size=\"" + datos.Length + "\" />", ""));
			while (!resto.Contains("BEGINGETFILE")) resto += Recibir(s);
			s.Send(datos);
			s.Shutdown(SocketShutdown.Send);
			while (s.Receive(new byte[1024]) > 0) { }
		}

		/// <summary>A path of the served folder from the client's ciphered "\\" path.</summary>
		private string Ruta(string cifrada)
		{
			string ruta = carpeta;
			// Each name is matched as a Windows server matches it, ignoring case.
			foreach (string nombre in Descifrar(cifrada).Trim().Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string siguiente = Path.GetFullPath(Path.Combine(ruta, nombre));
				if (Directory.Exists(ruta) && !File.Exists(siguiente) && !Directory.Exists(siguiente))
					foreach (string existente in Directory.GetFileSystemEntries(ruta))
						if (string.Equals(Path.GetFileName(existente), nombre, StringComparison.OrdinalIgnoreCase))
							siguiente = existente;
				ruta = siguiente;
			}
			if (!ruta.StartsWith(carpeta)) throw new UnauthorizedAccessException("ruta fuera de la carpeta servida");
			return ruta;
		}

		private static string Lista(string[] rutas)
		{
			DataSet ds = new DataSet("Lista");
			DataTable t = ds.Tables.Add("Elemento");
			t.Columns.Add("Nombre");
			t.Columns.Add("Size", typeof(long));
			t.Columns.Add("Version");
			t.Columns.Add("Fecha", typeof(DateTime));
			Array.Sort(rutas);
			foreach (string r in rutas)
			{
				bool fichero = File.Exists(r);
				FileVersionInfo v = fichero ? FileVersionInfo.GetVersionInfo(r) : null;
				t.Rows.Add(Path.GetFileName(r), fichero ? new FileInfo(r).Length : 0,
					fichero ? v.FileMajorPart + "." + v.FileMinorPart + "." + v.FileBuildPart + "." + v.FilePrivatePart : "",
					fichero ? File.GetLastWriteTime(r) : Directory.GetLastWriteTime(r));
			}
			return Xml(ds);
		}

		private static string Esc(string texto)
		{
			return System.Security.SecurityElement.Escape(texto ?? "");
		}

		/// <summary>The attributes of the request's element (the client leaves some unclosed).</summary>
		private static Dictionary<string, string> Atributos(string cuerpo)
		{
			Dictionary<string, string> atributos = new Dictionary<string, string>();
			XmlTextReader r = new XmlTextReader(cuerpo, XmlNodeType.Element, null);
			r.XmlResolver = null;
			while (r.Read())
				if (r.NodeType == XmlNodeType.Element)
				{
					while (r.MoveToNextAttribute()) atributos[r.Name] = r.Value;
					break;
				}
			return atributos;
		}

		private SqliteCommand Comando(string sql, object[] parametros)
		{
			SqliteCommand cmd = new SqliteCommand(sql, db);
			for (int i = 0; parametros != null && i < parametros.Length; i += 2)
				cmd.Parameters.AddWithValue((string)parametros[i], parametros[i + 1]);
			return cmd;
		}

		private void Ejecutar(string sql, object[] parametros)
		{
			lock (db)
				using (SqliteCommand cmd = Comando(sql, parametros))
					cmd.ExecuteNonQuery();
		}

		private DataSet Tabla(string sql, object[] parametros)
		{
			DataSet ds = new DataSet("Consulta");
			lock (db)
				using (SqliteCommand cmd = Comando(sql, parametros))
					new SqliteDataAdapter(cmd).Fill(ds, "Tabla");
			return ds;
		}

		private int Total(string sql)
		{
			lock (db)
				using (SqliteCommand cmd = Comando("SELECT COUNT(*) FROM (" + sql + ")", null))
					return Convert.ToInt32(cmd.ExecuteScalar());
		}

		private static string Xml(DataSet ds)
		{
			StringWriter texto = new StringWriter();
			ds.WriteXml(texto, XmlWriteMode.WriteSchema);
			return texto.ToString();
		}

		private string Login(string usuario, string claveUsuario, string tabla, string organizacion, string tipo)
		{
			if (!Regex.IsMatch(tabla, "^[A-Za-z_][A-Za-z0-9_]*$")) throw new ArgumentException("tabla no valida");
			return Xml(Tabla("SELECT * FROM " + tabla + " WHERE usuario = @usuario AND clave = @clave AND organizacion = @organizacion AND tipo = @tipo",
				new object[] { "@usuario", usuario, "@clave", claveUsuario, "@organizacion", organizacion, "@tipo", tipo }));
		}

		private string Clima(string codigo)
		{
			string[] campos = { "temp", "code", "min1", "max1", "code1", "min2", "max2", "code2", "min3", "max3", "code3" };
			DataTable t = Tabla("SELECT " + string.Join(", ", campos) + " FROM clima WHERE codigo = @codigo", new object[] { "@codigo", codigo }).Tables[0];
			if (t.Rows.Count == 0) throw new InvalidOperationException("localidad desconocida " + codigo);
			StringBuilder sb = new StringBuilder("<CLIMA");
			foreach (string c in campos)
				sb.Append(" " + c + "=\"" + Esc(t.Rows[0][c].ToString()) + "\"");
			return sb.Append(" />").ToString();
		}

		/// <summary>Reverses ClaseUtil.Encrypt.</summary>
		private string Descifrar(string texto)
		{
			TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
			des.Key = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(clave));
			des.Mode = CipherMode.ECB;
			byte[] datos = Convert.FromBase64String(texto);
			return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(datos, 0, datos.Length));
		}

		public static void Main(string[] args)
		{
			string raiz = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs");
			int puerto = args.Length > 0 ? Convert.ToInt32(args[0]) : 8082;
			string script = args.Length > 1 ? args[1] : Path.Combine(raiz, "meta", "datos.sql");
			Servidor s = new Servidor(puerto, script, args.Length > 2 ? args[2] : "MetaClases", args.Length > 3 ? args[3] : Path.Combine(raiz, "web"));
			s.Iniciar();
			Console.WriteLine("MetaStandIn on 127.0.0.1:" + s.Puerto);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
