using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace Util
{
	/// <summary>
	/// Utilidades del cliente Meta: resolución del servidor, cifrado de los parámetros,
	/// nombres aleatorios y reducción de imágenes.
	/// </summary>
	public class ClaseUtil
	{
		/// <summary>
		/// Clave con la que cliente y servidor cifran los parámetros de los mensajes.
		/// </summary>
		public static string claveCrypto = "MetaClases";

		/// <summary>
		/// Dirección IPv4 (en texto) del nombre o IP indicado; "" si no se resuelve.
		/// </summary>
		public string ResolverHost(string host)
		{
			try
			{
				foreach (IPAddress ip in Dns.GetHostAddresses(host))
					if (ip.AddressFamily == AddressFamily.InterNetwork)
						return ip.ToString();
			}
			catch (Exception)
			{
			}
			return "";
		}

		/// <summary>
		/// Cifra el texto con TripleDES (clave: MD5 de la clave dada, modo ECB) y lo da en Base64.
		/// </summary>
		public string Encrypt(string texto, string clave)
		{
			TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
			des.Key = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(clave));
			des.Mode = CipherMode.ECB;
			byte[] datos = Encoding.UTF8.GetBytes(texto);
			return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(datos, 0, datos.Length));
		}

		/// <summary>
		/// Cadena de letras mayúsculas al azar de la longitud indicada.
		/// </summary>
		public string RandomString(int longitud)
		{
			Random azar = new Random();
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < longitud; i++)
				sb.Append((char)('A' + azar.Next(26)));
			return sb.ToString();
		}

		/// <summary>
		/// La imagen del archivo reducida a anchura x altura, codificada en su mismo formato.
		/// </summary>
		public MemoryStream ReducirImagen(string ruta, int anchura, int altura)
		{
			MemoryStream stream = new MemoryStream();
			using (FileStream fichero = File.OpenRead(ruta))
			using (Image original = Image.FromStream(fichero))
			using (Bitmap reducida = new Bitmap(original, anchura, altura))
				reducida.Save(stream, original.RawFormat);
			stream.Position = 0;
			return stream;
		}
	}
}
