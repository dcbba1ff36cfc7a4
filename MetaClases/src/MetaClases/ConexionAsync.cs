/*
 * Keeps a TCP link on which the server pushes data, with all text sent and read as UTF-16.
 * Conectar connects, posts the first asynchronous receive, sends a handshake made of
 * CONNECTIONKEY, "-ASYNC!" and Organizacion, and starts a timer that writes "*" every
 * CadenciaKeepAlive ms. EsperarDatos and OnDataReceived call each other, so a new receive is
 * posted only after the previous one has been handled. Each chunk goes to Recepcion. Errors while
 * receiving or sending, a zero-byte read and a send on an unconnected socket raise SinConexion.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Data;
using FileTransfer;

namespace MetaClases
{
	public class ConexionAsync
	{
		/// <summary>
		/// Passed as the async state so the callback knows which socket to end and which buffer
		/// holds the bytes. EsperarDatos makes a new one for every receive.
		/// </summary>
		public class SocketPacket
		{
			public Socket thisSocket; 
			public byte[] dataBuffer = new byte[204800];  
		} 

		public Socket comSocket = null;

		/// <summary>
		/// Created on the first EsperarDatos call and reused for every later receive.
		/// </summary>
		public AsyncCallback EsperarDatosCallBack;

		public event RecibidoMensajeHandler Recepcion;
		public event PerdidaConexionHandler SinConexion;

		private IAsyncResult asynResult;

        /// <summary>
        /// In milliseconds and static, so a change affects only timers that Conectar creates after
        /// it.
        /// </summary>
        public static int CadenciaKeepAlive = 60000;

        System.Timers.Timer cronoKeepAlive;

		public ConexionAsync()
		{
		}

        public bool Conectar(string strIP, int Puerto)
        {
            bool miConexion = false ; // Por defecto ninguna conexion

            try
            {
                comSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPAddress ipAddress = IPAddress.Parse(strIP);
                IPEndPoint remoteEP = new IPEndPoint(ipAddress, Puerto);
                comSocket.Connect(remoteEP);

                // The receive is posted before the handshake goes out, so the server's answer
                // arrives through OnDataReceived and Recepcion.
                if (comSocket.Connected)
                {
                    EsperarDatos();
                    miConexion = true; // Se ha realizado la conexion
                }

                string myMsg = MetaClient.ClientConex.CONNECTIONKEY + "-ASYNC!" + MetaClient.ClientConex.Organizacion ;
                
                Byte[] bMsg = Encoding.Unicode.GetBytes(myMsg);
                comSocket.Send(bMsg, bMsg.Length, 0);
            }
            catch (SocketException)
            {
            }

            // The timer is built after the try whatever its outcome, and its Elapsed handler runs
            // on a thread-pool thread.
            cronoKeepAlive = new System.Timers.Timer();
            cronoKeepAlive.Interval = CadenciaKeepAlive;
            cronoKeepAlive.Elapsed += new System.Timers.ElapsedEventHandler(cronoKeepAlive_Elapsed);
            cronoKeepAlive.Start();
            return miConexion;
        }

        public void Desconectar()
        {
            if (cronoKeepAlive != null)
                cronoKeepAlive.Stop();
            // A receive still pending can then complete in OnDataReceived with
            // ObjectDisposedException or SocketException, which raises SinConexion.
            comSocket.Shutdown(SocketShutdown.Both);
            comSocket.Close();
        }

        private void cronoKeepAlive_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // A single UTF-16 character: two bytes on the wire.
            Byte[] myMsg = Encoding.Unicode.GetBytes("*");
            comSocket.Send(myMsg, myMsg.Length, 0);
        }


        public bool Conectado()
        {
			return comSocket.Connected ;
        }

        public void EsperarDatos()
        {
            try
            {
				if( EsperarDatosCallBack == null ) 
					EsperarDatosCallBack = new AsyncCallback(OnDataReceived);
                SocketPacket theSocPkt = new SocketPacket();
                theSocPkt.thisSocket = comSocket;
                // BeginReceive takes at most one buffer, 204800 bytes.
                asynResult = comSocket.BeginReceive(theSocPkt.dataBuffer, 0, theSocPkt.dataBuffer.Length, SocketFlags.None, EsperarDatosCallBack, theSocPkt);
				//BeginRecive devuelve inmediatamente. Es la funcion self de callBack la que recibe el espaldarazo.
            }
			catch (SocketException)  //Cuando no queda conexion
			{
                if (SinConexion != null)
                    SinConexion();
            }
        }

        // ACCION del objeto AsyncCallBack laOnDataReceived.
        // Los datos se reciben en el buffer del objeto theSocPkt (SocketPacket). 
        // Esta llamada solo ocurre cuando los datos han llagado.
        public void OnDataReceived(IAsyncResult asyn)
        {
            try
            {
                SocketPacket theSockId = (SocketPacket)asyn.AsyncState;
                // iRx is zero when the peer closes: the connection is lost, and no receive is
                // posted again.
                int iRx = theSockId.thisSocket.EndReceive(asyn);
                if (iRx == 0)
                {
                    if (SinConexion != null)
                        SinConexion();
                    return;
                }
                UnicodeEncoding encoding = new UnicodeEncoding();

                // Chunks are not reassembled, so one server message may reach Recepcion over
                // several calls, or several messages in one call.
                string m_Buffer = encoding.GetString(theSockId.dataBuffer, 0, iRx);
                if (Recepcion != null)
                    Recepcion(m_Buffer);

                // Espera por recibir mas datos.
                EsperarDatos();
            }
            catch (ObjectDisposedException) // Se dispara cuando el objeto esta desconectado
            {
                if (SinConexion != null)
                    SinConexion();
            }
			catch (SocketException)  //Cuando no queda conexion
			{
				if( SinConexion != null )
					SinConexion();
			}
        }

          /// <summary>
          /// Sends the text as is, without the type|length|time header that Enviar adds.
          /// </summary>
          public void EnviarMensaje(string msg)
        {
            Int32 intEscrito = 0;

			if( comSocket.Connected )
			{
            	byte[] dataS ;
                dataS = Encoding.Unicode.GetBytes(msg);

				try
				{
            		intEscrito = comSocket.Send(dataS);
				}
				catch
				{
                	if( SinConexion != null )
                    	SinConexion();
				}
			}
			else
			{
                	if( SinConexion != null )
                    	SinConexion();
			}
        }

        public void Enviar(string msgTipo, string msgXML)
        {
            Int32 intEscrito = 0;
			string TIMESTAMP ;
			string msgBuffer ;
			byte[] dataS ;

			if( comSocket.Connected )
			{
				// The parts are not zero-padded: 09:05:07 is written as "9:5:7".
				TIMESTAMP = System.DateTime.Now.Hour + ":" + System.DateTime.Now.Minute + ":" + System.DateTime.Now.Second ;
            	// The length is the body's char count. Type "A" with body "<x/>" gives
            	// "A|4|9:5:7|<x/>", which is 14 chars or 28 bytes.
            	msgBuffer = msgTipo   + "|" + msgXML.Length + "|" + TIMESTAMP + "|" + msgXML;

            
				dataS = Encoding.Unicode.GetBytes( msgBuffer);

				try
				{
            		intEscrito = comSocket.Send(dataS);
				}
				catch
				{
                	if( SinConexion != null )
                    	SinConexion();
				}

            	// If Send threw, intEscrito is still 0, so the message box also appears after
            	// SinConexion has been raised.
            	if (intEscrito < dataS.Length)
            	{
                	System.Windows.Forms.MessageBox.Show("Ebox:Conexion: No se podido establecer comunicacion. ");
            	}
			}
			else
			{
				if( SinConexion != null )
					SinConexion();
			}
        }
	}
}
