/*
 * Runs the client side of a file and image transfer over TCP, opening one connection per
 * operation. A public call connects, sends a UTF-16 "FILETRANSFER" greeting, sends a request
 * framed as type|length|time|xml, and then waits on an asynchronous read chain. RecibirDatos
 * parses the text replies. A positive GETFILE reply switches the receive loop into counting raw
 * bytes until the announced size is reached, and a positive SENDFILE reply streams the local file
 * or reduced image out. The socket, the operation flags and the byte counters are shared instance
 * state, so each instance carries one transfer at a time, guarded by a repeating 30-second timer.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Timers;

namespace FileTransfer
{
	/// <summary>
	/// Notification signatures; the progress handlers get a whole percentage plus the total size
	/// and the bytes done so far.
	/// </summary>
	public delegate void PerdidaConexionHandler();
	public delegate void ErrorRecepcionHandler(string descripcion);
	public delegate void GetFileFinHandler(bool ok, string msg);
	public delegate void GetFileProgressHandler(int porcentaje, long sizeTotal, long sizeActual);
	public delegate void SendFileFinHandler(string rutaLocal, bool ok, string msg);
	public delegate void SendFileProgressHandler(string rutaLocal, int porcentaje, long sizeTotal, long sizeActual);
	public delegate void GetImageFinHandler(Bitmap image, string varRetorno);
	public delegate void SendImagenFinHandler(bool enviado, string msg);

	public class ClientTransfer
	{
		#region Variables

		/// <summary>
		/// Reply wait in milliseconds (30 s), used as the timer interval.
		/// </summary>
		private int timeOut = 30000;
		private string IP;
		private int Puerto;
		private Socket miSocket = null;
		private AsyncCallback EsperarDatosCallBack;
		private IAsyncResult asynResult;
		/// <summary>
		/// True once a GETFILE reply is accepted; from then on every read is counted as file data
		/// instead of being decoded as text.
		/// </summary>
		private bool recibiendoArchivo = false;
		/// <summary>
		/// These flags tell RecibirDatos and OnDataReceived which operation is running, and they
		/// are cleared when a transfer ends.
		/// </summary>
		private bool descargandoDocumento = false;
		private bool descargandoImagen = false;
		private bool enviandoImagen = false;

		public event PerdidaConexionHandler SinConexion;
		public event ErrorRecepcionHandler ErrorRecepcion;
		public event GetFileFinHandler GetFileFin;
		public event GetFileProgressHandler GetFileProgress;
		public event SendFileFinHandler SendFileFin;
		public event SendFileProgressHandler SendFileProgress;
		public event SendImagenFinHandler SendImageFin;
		public event GetImageFinHandler GetImageFin;

		private delegate void ThreadDelegateEnviarFile(string rutaLocal);
		private delegate void ThreadDelegateEnviarImagen();

		private ThreadDelegateEnviarFile DelegateEnviarFile;
		private ThreadDelegateEnviarImagen DelegateEnviarImagen;

		private string nombreImagen;
		/// <summary>
		/// The size announced by the server; leidoArchivo counts received bytes toward it.
		/// </summary>
		private long sizeArchivo;
		private long leidoArchivo;
		private string nombreArchivo;
		private MemoryStream streamEnviarImagen = null;
		private FileStream streamArchivo;
		private BinaryReader binReader = null;
		private BinaryWriter binWriter = null;
		private Bitmap imagenRecibida = null;
		private MemoryStream streamImagen = null;
		private string rutaLocal;
		/// <summary>
		/// Caller's tag, handed back unchanged with the bitmap through GetImageFin.
		/// </summary>
		private string varRetorno = "";
		private System.Timers.Timer cronoEsperaRespuesta;
		/// <summary>
		/// Cleared each time a document block is written, so the next timer elapse only sets it
		/// back; a running download is cancelled only on the second elapse in a row without data.
		/// </summary>
		bool detener = true;
		#endregion


		#region Eventos 

		/// <summary>
		/// Resolves the host once through ClaseUtil.ResolverHost, and Conectar later parses the
		/// result as an IPv4 address. PerdidaConexion is subscribed here, so SinConexion always has
		/// a handler.
		/// </summary>
		public ClientTransfer(string serverHost, int serverPort)
		{
			DelegateEnviarFile = new ThreadDelegateEnviarFile(EnviarFile);
			DelegateEnviarImagen = new ThreadDelegateEnviarImagen(EnviarImagen);
			SinConexion += new PerdidaConexionHandler(PerdidaConexion);
			Util.ClaseUtil clsUtil = new Util.ClaseUtil();
			IP = clsUtil.ResolverHost(serverHost);

			Puerto = serverPort;
			PrepararCrono();
		}
		/// <summary>
		/// Same setup, with host and port taken from MetaClient.ClientConex.
		/// </summary>
		public ClientTransfer()
		{
			DelegateEnviarFile = new ThreadDelegateEnviarFile(EnviarFile);
			DelegateEnviarImagen = new ThreadDelegateEnviarImagen(EnviarImagen);
			SinConexion += new PerdidaConexionHandler(PerdidaConexion);
			Util.ClaseUtil clsUtil = new Util.ClaseUtil();
			IP = clsUtil.ResolverHost(MetaClient.ClientConex.Host);

			Puerto = MetaClient.ClientConex.Port;
			PrepararCrono();
		}
		/// <summary>
		/// A System.Timers.Timer repeats every interval while running and raises Elapsed on a pool
		/// thread, so EsperaRespuestaAgotado can fire more than once.
		/// </summary>
		private void PrepararCrono()
		{
			cronoEsperaRespuesta = new System.Timers.Timer();
			cronoEsperaRespuesta.Interval = timeOut;
			cronoEsperaRespuesta.Elapsed += new ElapsedEventHandler(EsperaRespuestaAgotado);
		}
		/// <summary>
		/// Creates a new socket for each operation. The read is posted before the greeting is sent,
		/// so the reply always finds a pending receive, and the timer then waits for "ACEPTADO". A
		/// SocketException raises SinConexion and yields false.
		/// </summary>
		private bool Conectar(string strIP, int Puerto)
		{
			bool result = false;
			try
			{
				miSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				System.Net.IPAddress ipAdd = System.Net.IPAddress.Parse(strIP);
				System.Net.IPEndPoint remoteEndPoint = new System.Net.IPEndPoint(ipAdd, Puerto);
				miSocket.Connect(remoteEndPoint);
				if (miSocket.Connected)
				{
					#region Ponemos en marcha la espera de datos
					EsperarDatos();
					result = true;
					#endregion
				}
				byte[] msg = System.Text.Encoding.Unicode.GetBytes("FILETRANSFER");
				miSocket.Send(msg, msg.Length, 0);
				cronoEsperaRespuesta.Start();
			}
			catch (SocketException)
			{
				if (SinConexion != null)
					SinConexion();
			}
			return result;
		}
		/// <summary>
		/// Aborts the transfer by closing the connection; during a document download it also
		/// deletes the partial file at rutaLocal.
		/// </summary>
		public void Cancelar()
		{
			Desconectar();
			if (descargandoDocumento)
			{
				System.IO.FileInfo archivo = new System.IO.FileInfo(rutaLocal);
				if (archivo.Exists)
					archivo.Delete();
			}

		}
		/// <summary>
		/// Stops the timer, closes any open file reader or writer, then closes the socket. A read
		/// still pending on the socket then ends in OnDataReceived's exception handlers.
		/// </summary>
		private void Desconectar()
		{
			cronoEsperaRespuesta.Stop();
			if (binWriter != null) binWriter.Close();
			if (binReader != null) binReader.Close();
			miSocket.Close();
		}
		/// <summary>
		/// Posts one asynchronous read into a fresh 204800-byte SocketPacket. OnDataReceived calls
		/// this again after each non-empty read, so the reads form a chain.
		/// </summary>
		private void EsperarDatos()
		{
			try
			{
				if (EsperarDatosCallBack == null)
					EsperarDatosCallBack = new AsyncCallback(OnDataReceived);
				SocketPacket theSocPkt = new SocketPacket();
				theSocPkt.thisSocket = miSocket;
				//Empezamos a esperar datos
				asynResult = miSocket.BeginReceive(theSocPkt.dataBuffer, 0, theSocPkt.dataBuffer.Length, SocketFlags.None, EsperarDatosCallBack, theSocPkt);
			}
			catch (SocketException)
			{
			}
		}
		/// <summary>
		/// In text mode the bytes read are decoded as UTF-16; they either stop the timer
		/// ("ACEPTADO") or go to RecibirDatos. In file mode they are appended to the file or image
		/// stream and counted.
		/// </summary>
		private void OnDataReceived(IAsyncResult asyn)
		{
			try
			{
				#region Obtenemos los datos recibidos
				SocketPacket theSockId = (SocketPacket)asyn.AsyncState;
				int iRx = theSockId.thisSocket.EndReceive(asyn);
				if (iRx > 0)
				{
					if (!recibiendoArchivo)
					{
						System.Text.UnicodeEncoding d = new System.Text.UnicodeEncoding();
						string strDatos = d.GetString(theSockId.dataBuffer, 0, iRx);
						if (strDatos == "ACEPTADO")
						{
							cronoEsperaRespuesta.Stop();
						}
						else
							RecibirDatos(strDatos);
					}
					else
					{
						// Example: a size of 500000 that arrives as 204800, 204800 and 90400 bytes
						// reaches exactly 500000 on the third read, which completes the transfer.
						leidoArchivo += iRx;
						// Each block starts the wait again; the last one ends it.
						cronoEsperaRespuesta.Stop();
						if (leidoArchivo < sizeArchivo) cronoEsperaRespuesta.Start();

						if (descargandoDocumento)
						{
							binWriter.Write(theSockId.dataBuffer, 0, iRx);
							detener = false;
							if (GetFileProgress != null)
							{
								// Long arithmetic with integer division: 204800 of 500000 gives
								// 20480000 / 500000 = 40.
								int porcentaje = System.Convert.ToInt32(((100 * leidoArchivo) / sizeArchivo));
								GetFileProgress(porcentaje, sizeArchivo, leidoArchivo);
							}
						}
						if (descargandoImagen)
							streamImagen.Write(theSockId.dataBuffer, 0, iRx);

						// The transfer ends on exact equality. The writer is closed before
						// GetFileFin, so the handler sees the whole file.
						if (leidoArchivo == sizeArchivo)
						{
							if (descargandoDocumento)
							{
								binWriter.Close();
								binWriter = null;
								if (GetFileFin != null)
									GetFileFin(true, "Descarga finalizada");
							}

							if (descargandoImagen)
							{
								// (IMAGEN)
								streamImagen.Position = 0;
								// The writes left the stream at its end, so it is rewound first
								// and Bitmap then reads it from the start.
								imagenRecibida = new Bitmap(streamImagen);
								if (GetImageFin != null)
									GetImageFin(imagenRecibida, varRetorno);
							}

							miSocket.Close();
							recibiendoArchivo = false;
							leidoArchivo = 0;
							descargandoDocumento = false;
							descargandoImagen = false;
							Console.WriteLine("Recepcion terminada");
							// The socket is closed: no receive is posted on it.
							return;
						}
					}
				}
				#endregion

				#region Comprobar fin de recepcion de fichero
				// A zero-byte read means the server closed the connection, so no further read is
				// posted.
				if (iRx > 0)
				{
					EsperarDatos();
				}
				else
				{
					miSocket.Close();
				}
				#endregion

			}
			catch (ObjectDisposedException)
			{
				// Reached when the socket is closed while a read is pending, for example after
				// Desconectar or Cancelar.
				if (SinConexion != null)
					SinConexion();
			}
			catch (SocketException)
			{
				if (SinConexion != null)
					SinConexion();
			}
		}
		/// <summary>
		/// Sends a bare UTF-16 command with no header; a send that throws or comes up short closes
		/// the socket and raises SinConexion.
		/// </summary>
		private void EnviarMensaje(string msg)
		{
			int bytes = 0;
			if (miSocket.Connected)
			{
				Byte[] myBytes = System.Text.Encoding.Unicode.GetBytes(msg);
				try
				{
					bytes = miSocket.Send(myBytes);
				}
				catch
				{
					miSocket.Close();
					if (SinConexion != null) SinConexion();
				}
				if (bytes < myBytes.Length)
				{
					miSocket.Close();
					if (SinConexion != null) SinConexion();
				}
			}
			else
			{
				if (SinConexion != null) SinConexion();
			}
		}
		/// <summary>
		/// Frames a request as type|length|h:m:s|xml, for example "GETFILE|40|14:5:9|&lt;getfile
		/// ...". The length is msgXML's character count, and the time parts are not zero-padded.
		/// </summary>
		private void MensajeSend(string msgTipo, string msgXML)
		{
			string mensaje;
			int bytes = 0;
			if (miSocket.Connected)
			{
				string hora = DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second;
				// (CABECERA PARA ENVIOS LARGOS)
				mensaje = msgTipo + "|" + msgXML.Length + "|" + hora + "|" + msgXML;
				Byte[] myBytes = System.Text.Encoding.Unicode.GetBytes(mensaje);
				try
				{
					bytes = miSocket.Send(myBytes);
				}
				catch
				{
					miSocket.Close();
					if (SinConexion != null) SinConexion();
				}
				if (bytes < myBytes.Length)
				{
					miSocket.Close();
					if (SinConexion != null) SinConexion();
				}
			}
			else
			{
				if (SinConexion != null) SinConexion();
			}
		}
		/// <summary>
		/// The SinConexion handler subscribed by both constructors; it only writes to the console.
		/// </summary>
		private void PerdidaConexion()
		{
			string strError = "No hay conexion con el servidor";
			Console.WriteLine(strError);
		}
		/// <summary>
		/// With detener set, reports the timeout through ErrorRecepcion (and through GetFileFin
		/// during a document download) and cancels. Otherwise it sets detener again for the next
		/// interval.
		/// </summary>
		private void EsperaRespuestaAgotado(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (detener)
			{
				string strTxt = "";
				strTxt = "Se ha agotado el tiempo de espera de respuesta del servidor";
				if (ErrorRecepcion != null)
					ErrorRecepcion(strTxt);
				if (descargandoDocumento && GetFileFin != null)
					GetFileFin(false, strTxt);
				Cancelar();
			}
			else
				detener = true;
		}
		/// <summary>
		/// Per-read state: the socket and the buffer that BeginReceive fills.
		/// </summary>
		class SocketPacket
		{
			public System.Net.Sockets.Socket thisSocket;
			public byte[] dataBuffer = new byte[204800];
		}
		#endregion


		#region Operaciones

		#region Control del mensaje recibido y respuesta a Peticion
		/// <summary>
		/// Attribute name-to-value table filled by LeerXML.
		/// </summary>
		class XMLRecord : Hashtable
		{
		}
		/// <summary>
		/// Handles a text reply. An error GETFILE ends the download; a positive one sends
		/// BEGINGETFILE, opens the target stream and enters file mode with the announced size. A
		/// positive SENDFILE starts sending on this callback thread.
		/// </summary>
		private void RecibirDatos(string strServidor)
		{
			string ret = strServidor;
			XMLRecord recordXML;
			string[] partesMensaje;
			partesMensaje = ret.Split(new char[] { '|' }, 4);
			if (partesMensaje.Length < 2)
				return;
			// Only messages with four '|'-separated parts are handled; the fourth, the XML, may
			// hold '|' itself.
			if (partesMensaje.Length == 4)
			{
				string tipoMensaje, tamano, hora, resto;

				tipoMensaje = partesMensaje[0];
				tamano = partesMensaje[1];
				hora = partesMensaje[2];
				resto = partesMensaje[3];
				recordXML = new XMLRecord();
				switch (tipoMensaje)
				{
					case "GETFILE":
						recordXML = LeerXML(resto);
						string resultado = recordXML["resultado"].ToString();
						if (resultado == "ERROR")
						{
							string strDescripcion = recordXML["descripcion"].ToString();
							if (descargandoDocumento && GetFileFin != null)
								GetFileFin(false, strDescripcion);
							cronoEsperaRespuesta.Stop();
							descargandoDocumento = false;
							descargandoImagen = false;
							miSocket.Close();
						}
						else
						{
						// A missing size attribute reads as null, which Convert.ToInt64 turns into
						// 0, an empty file.
						long size = Convert.ToInt64(recordXML["size"]);
							if (size < 0)
							{
								string strErrorSize = "Error en XML recibido del servidor.";
								if (ErrorRecepcion != null)
									ErrorRecepcion(strErrorSize);
								if (descargandoDocumento && GetFileFin != null)
									GetFileFin(false, strErrorSize);
								miSocket.Close();
								break;
							}
							// BEGINGETFILE can go out before the streams exist because the next
							// read is posted only after RecibirDatos returns, and by then file
							// mode is set.
							EnviarMensaje("BEGINGETFILE");
							cronoEsperaRespuesta.Start();
							if (descargandoDocumento)
							{
								streamArchivo = new FileStream(rutaLocal, System.IO.FileMode.Create);
								binWriter = new BinaryWriter(streamArchivo);
							}
							if (descargandoImagen)
							{
								streamImagen = new MemoryStream();
							}
							recibiendoArchivo = true;
							sizeArchivo = size;
							leidoArchivo = 0;
							// An empty file has no bytes to come, so it is complete here.
							if (size == 0 && descargandoDocumento)
							{
								cronoEsperaRespuesta.Stop();
								binWriter.Close();
								binWriter = null;
								recibiendoArchivo = false;
								descargandoDocumento = false;
								if (GetFileFin != null)
									GetFileFin(true, "Descarga finalizada");
							}
						}
						break;

					case "SENDFILE":
						recordXML = LeerXML(resto);
						resultado = recordXML["resultado"].ToString();
						if (resultado == "ERROR")
						{
							string descripcion = recordXML["descripcion"].ToString();
							System.Console.WriteLine("Error sendfile:" + descripcion);
							miSocket.Close();
						}
						else
						{
							// The delegates are invoked directly, so the whole upload runs here
							// before the next read is posted.
							if (!enviandoImagen)
								DelegateEnviarFile(rutaLocal);
							else
								DelegateEnviarImagen();
						}
						break;
				}
			}
		}
		/// <summary>
		/// Gathers the attributes of every element in the fragment into one table, with XmlResolver
		/// null so nothing external is resolved. A repeated attribute name makes Hashtable.Add
		/// throw; that is reported through ErrorRecepcion, and the entries read so far are kept.
		/// </summary>
		private XMLRecord LeerXML(string XML)
		{
			XMLRecord resultado = new XMLRecord();
			XmlTextReader reader = new XmlTextReader(XML, XmlNodeType.Element, null);
			reader.XmlResolver = null;
			try
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						int cuantos = reader.AttributeCount;
						reader.MoveToFirstAttribute();
						for (int i = 0; i < cuantos; i++)
						{
							resultado.Add(reader.Name, reader.Value);
							reader.MoveToNextAttribute();
						}
					}
				}
			}
			catch
			{
				string strError = "Error en XML recibido del servidor.";
				if (ErrorRecepcion != null)
					ErrorRecepcion(strError);
			}
			return resultado;
		}
		#endregion

		#region Operaciones de envio
		/// <summary>
		/// Requests a download: the server path is trimmed, encrypted with ClaseUtil.Encrypt and
		/// claveCrypto, and sent as the file attribute of a getfile element.
		/// </summary>
		private void InicioDescarga(string rutaServidor)
		{
			string ficheroCodificado;
			Util.ClaseUtil clsUtil = new Util.ClaseUtil();
			ficheroCodificado = clsUtil.Encrypt(rutaServidor.Trim(), Util.ClaseUtil.claveCrypto);

			string xml = "";
			xml = xml + "<getfile  ";
			xml = xml + "file=\"" + ficheroCodificado + "\" ";
			xml = xml + ">\n";
			MensajeSend("GETFILE", xml);
		}

		// (IMAGEN)
		private void InicioDescargaImagen(string rutaServidor, string anchura, string altura)
		{
			// Like InicioDescarga but adds width and height attributes and uses message type
			// GETIMAGERED.
			string ficheroCodificado;
			Util.ClaseUtil clsUtil = new Util.ClaseUtil();
			ficheroCodificado = clsUtil.Encrypt(rutaServidor.Trim(), Util.ClaseUtil.claveCrypto);

			string xml = "";
			xml = xml + "<getimagered  ";
			xml = xml + "file=\"" + ficheroCodificado + "\" ";
			xml = xml + "anchura=\"" + anchura + "\" ";
			xml = xml + "altura=\"" + altura + "\" ";
			xml = xml + ">\n";
			MensajeSend("GETIMAGERED", xml);
		}

		/// <summary>
		/// Announces an upload with the encrypted target path and its byte size; the server's
		/// SENDFILE reply triggers the sending.
		/// </summary>
		private void InicioSubida(string rutaServidor, long size)
		{
			string tamano = size.ToString();
			string xml = "";
			string ficheroCodificado;
			Util.ClaseUtil clsUtil = new Util.ClaseUtil();
			ficheroCodificado = clsUtil.Encrypt(rutaServidor.Trim(), Util.ClaseUtil.claveCrypto);

			xml = xml + "<sendfile ";
			xml = xml + "file=\"" + ficheroCodificado + "\" ";
			xml = xml + "size=\"" + tamano + "\" ";
			xml = xml + ">\n";
			MensajeSend("SENDFILE", xml);
		}

		// (IMAGEN)
		private void EnviarImagen()
		{
			// Sends the reduced image in 1024-byte pieces and then the remainder, so 2500 bytes go
			// out as 1024, 1024 and 452. Both success and failure disconnect before SendImageFin
			// is raised.
			byte[] aBorrar;
			byte[] trozoMandar;
			int fragmento = 1024;
			int cuantosEnviar;
			int ultimo;
			int enviado = 0;

			aBorrar = streamEnviarImagen.ToArray();

			cuantosEnviar = aBorrar.Length / fragmento;
			ultimo = aBorrar.Length % fragmento;
			try
			{
				for (int i = 1; i <= cuantosEnviar; i++)
				{
					trozoMandar = new byte[fragmento];
					for (int j = 0; j < fragmento; j++)
					{
						trozoMandar[j] = aBorrar[enviado];
						enviado++;
					}
					miSocket.Send(trozoMandar, fragmento, 0);
				}
				trozoMandar = new byte[ultimo];
				for (int j = 0; j < trozoMandar.Length; j++)
				{
					trozoMandar[j] = aBorrar[enviado];
					enviado++;
				}
				miSocket.Send(trozoMandar, trozoMandar.Length, 0);
				Console.WriteLine(">>> Envio finalizado!");
				enviandoImagen = false;
				streamEnviarImagen = null;
				Desconectar();
				if (SendImageFin != null)
					SendImageFin(true, "Envio realizado!");
			}
			catch
			{
				enviandoImagen = false;
				streamEnviarImagen = null;
				Desconectar();
				if (SendImageFin != null)
					SendImageFin(false, "Error en el envio");
			}
		}
		/// <summary>
		/// Streams the file in 1000-byte reads: a 2500-byte file is read as 1000, 1000 and 500, and
		/// progress reports 40, 80 and 100 from the bytes Send returns. The FileStream is opened
		/// before the try, so a failure to open it is not reported through SendFileFin.
		/// </summary>
		private void EnviarFile(string rutaLocal)
		{
			int bytesEnviados = 0;
			long acumEnviado = 0;

			FileStream stream = new FileStream(rutaLocal, FileMode.Open, FileAccess.Read);
			binReader = new BinaryReader(stream);
			long tamano = stream.Length;
			byte[] aBorrar = new byte[1000];
			try
			{
				for (long i = 0; i < stream.Length; i += 1000)
				{
					aBorrar = binReader.ReadBytes(1000);
					Console.WriteLine(">>> Enviando " + aBorrar.Length.ToString() + "\n");

					bytesEnviados = miSocket.Send(aBorrar, aBorrar.Length, 0);

					acumEnviado = acumEnviado + bytesEnviados;
					if (SendFileProgress != null)
					{
						int porcentaje = System.Convert.ToInt32(((100 * acumEnviado) / tamano));
						SendFileProgress(rutaLocal, porcentaje, tamano, acumEnviado);
					}
				}
				Console.WriteLine(">>> Envio finalizado!");
				binReader.Close();
				binReader = null;
				Desconectar();
				if (SendFileFin != null)
					SendFileFin(rutaLocal, true, "Envio realizado!");
			}
			catch
			{
				binReader.Close();
				Desconectar();
				string strError = "Error al enviar el archivo";
				if (SendFileFin != null)
					SendFileFin(rutaLocal, false, strError);
			}
		}

		#endregion

		#region Operaciones de usuario
		/// <summary>
		/// Builds the local target from the folder plus the last '\' segment of the server path, so
		/// "docs\a.txt" into "C:\tmp\" gives "C:\tmp\a.txt". descargandoDocumento is set before the
		/// request goes out, so the GETFILE reply is handled as a document download.
		/// </summary>
		public void GetFile(string rutaServidor, string carpetaLocal)
		{
			string[] partes = rutaServidor.Split('\\');
			nombreArchivo = partes[partes.Length - 1].Trim();
			rutaLocal = carpetaLocal;
			if (rutaLocal.LastIndexOf("\\") == rutaLocal.Length - 1)
				rutaLocal = rutaLocal.Substring(0, rutaLocal.Length - 1);
			rutaLocal = rutaLocal + "\\" + nombreArchivo;
			Conectar(IP, Puerto);
			System.Threading.Thread.Sleep(10);
			descargandoDocumento = true;
			InicioDescarga(rutaServidor);
		}

		/// <summary>
		/// Uploads only if the local file exists; otherwise it returns without raising any event.
		/// The target is the folder without its trailing backslash, plus fileName.
		/// </summary>
		public void SendFile(string rutaLocal, string carpetaServidor, string fileName)
		{
			string carpeta = carpetaServidor;
			this.rutaLocal = rutaLocal;
			nombreArchivo = fileName;

			if (carpeta.LastIndexOf("\\") == carpeta.Length - 1)
				carpeta = carpeta.Substring(0, carpeta.Length - 1);
			System.IO.FileInfo archivo = new System.IO.FileInfo(rutaLocal);
			if (archivo.Exists)
			{
				long tamano = archivo.Length;
				Conectar(IP, Puerto);
				System.Threading.Thread.Sleep(10);
				InicioSubida(carpeta + "\\" + nombreArchivo, tamano);
			}
		}

		// (IMAGEN)
		public void SendImage(string rutaLocal, string carpetaServidor, int anchura, int altura, string fileName)
		{
			// Negative sizes default to 400, and zero is kept. The image is reduced into memory
			// first, and the reduced length is the size the server is told; enviandoImagen routes
			// the SENDFILE reply to EnviarImagen.
			string carpeta = carpetaServidor;
			this.rutaLocal = rutaLocal;
			nombreArchivo = fileName;
			if (anchura < 0) anchura = 400;
			if (altura < 0) altura = 400;

			if (carpeta.EndsWith("\\")) carpeta = carpeta.Substring(0, carpeta.Length - 1);
			System.IO.FileInfo archivo = new System.IO.FileInfo(rutaLocal);
			if (archivo.Exists)
			{
				enviandoImagen = true;

				Util.ClaseUtil clsUtil = new Util.ClaseUtil();
				streamEnviarImagen = clsUtil.ReducirImagen(rutaLocal, anchura, altura);

				long tamano = streamEnviarImagen.Length;

				Conectar(IP, Puerto);
				System.Threading.Thread.Sleep(10);
				InicioSubida(carpeta + "\\" + nombreArchivo, tamano);
			}
		}

		// (IMAGEN)
		public void GetImage(string rutaServidor, string varRetorno)
		{
			// Requests the file with a plain GETFILE. The bytes collect in memory and come back as
			// a Bitmap with varRetorno through GetImageFin; nombreImagen is only printed.
			string[] partes = rutaServidor.Split('\\');
			nombreImagen = partes[partes.Length - 1];
			System.Console.WriteLine(nombreImagen);

			Conectar(IP, Puerto);
			System.Threading.Thread.Sleep(10);
			descargandoImagen = true;
			this.varRetorno = varRetorno;
			InicioDescarga(rutaServidor);
		}

		public void GetImage(string rutaServidor, int anchura, int altura, string varRetorno)
		{
			// Asks for a resized image with GETIMAGERED, setting descargandoImagen as the other
			// overload does.
			Conectar(IP, Puerto);
			System.Threading.Thread.Sleep(10);
			descargandoImagen = true;
			this.varRetorno = varRetorno;
			InicioDescargaImagen(rutaServidor, anchura.ToString(), altura.ToString());
		}

		#endregion
		#endregion
	}
}
