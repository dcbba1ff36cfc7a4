// STAND-IN for the "Meta" application server that MetaClases talks to. It is not the real
// server: it speaks the client's protocol over TCP on 127.0.0.1 and does the work on its own
// data, an SQLite database built at start from an SQL script (stubs/meta/datos.sql by default).
//   login      "key!organisation" (sync) answered "ACEPTADO"; "*" keep-alives are ignored.
//   frames     UTF-16 "TYPE|length|time|body", answered "TYPE|length|time|body"; a failure is
//              answered with a body that starts with ERRORSERVER.
//   CLIMASINFO <CLIMASINFO ID="code" />: temp, code and min1..3, max1..3, code1..3 of the
//              location in table clima.
//   CONSULTA   <consulta xul="..." >: the SQL, ciphered as ClaseUtil.Encrypt does (TripleDES,
//              key MD5 of the shared key, ECB, Base64), run on the database; DataSet XML with
//              schema back.
// Start: mono MetaStandIn.exe [port] [script] [key]
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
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

		public int Puerto
		{
			get { return ((IPEndPoint)escucha.LocalEndpoint).Port; }
		}

		public Servidor(int puerto, string script, string clave)
		{
			this.clave = clave;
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
			});
			hilo.IsBackground = true;
			hilo.Start();
		}

		public void Detener()
		{
			escucha.Stop();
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
			s.Send(Encoding.Unicode.GetBytes(texto));
		}

		private void Atender(Socket s)
		{
			try
			{
				string login = Recibir(s);
				if (!login.Contains("!")) { s.Close(); return; }
				Enviar(s, "ACEPTADO");
				string pendiente = "";
				while (true)
				{
					pendiente += Recibir(s);
					// A frame is complete once its declared body length has arrived.
					while (true)
					{
						pendiente = pendiente.TrimStart('*');
						string[] partes = pendiente.Split(new[] { '|' }, 4);
						int largo;
						if (partes.Length < 4 || !int.TryParse(partes[1], out largo) || partes[3].Length < largo) break;
						string cuerpo = partes[3].Substring(0, largo);
						pendiente = partes[3].Substring(largo);
						string respuesta;
						try { respuesta = Responder(partes[0], cuerpo); }
						catch (Exception e) { respuesta = "ERRORSERVER: " + e.Message.Replace("|", "/"); }
						Enviar(s, partes[0] + "|" + respuesta.Length + "|" + DateTime.Now.ToString("H:m:s") + "|" + respuesta);
					}
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
			finally { s.Close(); }
		}

		protected virtual string Responder(string tipo, string cuerpo)
		{
			Dictionary<string, string> peticion = Atributos(cuerpo);
			switch (tipo)
			{
				case "CLIMASINFO": return Clima(peticion["ID"]);
				case "CONSULTA": return Consulta(Descifrar(peticion["xul"]));
			}
			throw new InvalidOperationException("tipo de mensaje desconocido " + tipo);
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

		private string Clima(string codigo)
		{
			string[] campos = { "temp", "code", "min1", "max1", "code1", "min2", "max2", "code2", "min3", "max3", "code3" };
			using (SqliteCommand cmd = new SqliteCommand("SELECT " + string.Join(", ", campos) + " FROM clima WHERE codigo = @codigo", db))
			{
				cmd.Parameters.AddWithValue("@codigo", codigo);
				lock (db)
					using (SqliteDataReader r = cmd.ExecuteReader())
					{
						if (!r.Read()) throw new InvalidOperationException("localidad desconocida " + codigo);
						StringBuilder sb = new StringBuilder("<CLIMA");
						for (int i = 0; i < campos.Length; i++)
							sb.Append(" " + campos[i] + "=\"" + System.Security.SecurityElement.Escape(r[i].ToString()) + "\"");
						return sb.Append(" />").ToString();
					}
			}
		}

		private string Consulta(string sql)
		{
			DataSet ds = new DataSet("Consulta");
			lock (db)
				new SqliteDataAdapter(sql, db).Fill(ds, "Tabla");
			StringWriter texto = new StringWriter();
			ds.WriteXml(texto, XmlWriteMode.WriteSchema);
			return texto.ToString();
		}

		/// <summary>Reverses ClaseUtil.Encrypt.</summary>
		protected string Descifrar(string texto)
		{
			TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
			des.Key = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(clave));
			des.Mode = CipherMode.ECB;
			byte[] datos = Convert.FromBase64String(texto);
			return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(datos, 0, datos.Length));
		}

		public static void Main(string[] args)
		{
			int puerto = args.Length > 0 ? Convert.ToInt32(args[0]) : 8082;
			string script = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "meta", "datos.sql");
			Servidor s = new Servidor(puerto, script, args.Length > 2 ? args[2] : "MetaClases");
			s.Iniciar();
			Console.WriteLine("MetaStandIn on 127.0.0.1:" + s.Puerto);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
