/*
 * Request/reply TCP link that blocks until the server answers. Conectar sets 12 s send and receive
 * timeouts, sends the handshake CONNECTIONKEY "!" Organizacion and waits for up to 1024 bytes
 * back. Only then does it start a keep-alive timer that sends "*". Enviar frames a request as
 * type|length|IDENT|body and resets that timer. It then reads until the reply body reaches the
 * length announced in its header. It returns "OK" or "ERROR" and puts the body or an error code in
 * XMLRespuesta. Enviar stops and starts the timer that only a successful Conectar creates.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Timers ;

namespace MetaClases {
	public class ConexionSync  
	{
		public Socket comSocket ;
        public static int CadenciaKeepAlive = 60000;

        System.Timers.Timer cronoKeepAlive;


        /// <summary>
        /// In milliseconds; applied to both sends and receives.
        /// </summary>
        int timeOut = 12000;

        // Constructor de la clase ConexionSync
        public ConexionSync()
        {
        }

        // Conexion al servidor: IP y Puerto
        public bool Conectar(string miIP, int miPuerto )
        {
            try
            {
                IPAddress ipAd = IPAddress.Parse(miIP);
                EndPoint ep = new IPEndPoint(ipAd, miPuerto);
                comSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				// Sends and receives time out after 12 s.
				comSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, this.timeOut);//sending
				comSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, this.timeOut);
                comSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, 1);
                comSocket.Connect(ep);

                // Differs from the async link, which sends "-ASYNC!" between the two values.
                string myMsg = MetaClient.ClientConex.CONNECTIONKEY + "!" + MetaClient.ClientConex.Organizacion;
                Byte[] bMsg = Encoding.Unicode.GetBytes(myMsg);
                comSocket.Send(bMsg, bMsg.Length, 0);

                string myResp = string.Empty;
                try
                {
                    bMsg = new Byte[1024];
                    // Any reply counts as success, even zero bytes from a closed peer. A timeout
                    // throws SocketException, and the outer catch then returns false.
                    int ibts = comSocket.Receive(bMsg, bMsg.Length, 0);
                    myResp = Encoding.Unicode.GetString(bMsg, 0, ibts);
                }
                catch (System.IO.IOException)
                {
                    return false;
                }

                // Created only on a successful handshake, so Desconectar checks it for null.
                cronoKeepAlive = new System.Timers.Timer();
                cronoKeepAlive.Interval = CadenciaKeepAlive;
                cronoKeepAlive.Elapsed += new System.Timers.ElapsedEventHandler(cronoKeepAlive_Elapsed);
                cronoKeepAlive.Start();

                return true;
            }
            catch (SocketException SockE)
            {
                System.Console.WriteLine(SockE.Message);
                return false;
            }
        }

        // Desconexion del servidor
        public void Desconectar()
        {
            if (cronoKeepAlive != null)
                cronoKeepAlive.Stop();

            if (comSocket != null && comSocket.Connected)
            {
                comSocket.Shutdown(SocketShutdown.Both);
                comSocket.Close();
            }
        }

        /// <summary>
        /// Send errors are swallowed here. A dead link surfaces at the next Enviar, whose failed
        /// send returns SINCONEXION.
        /// </summary>
        private void cronoKeepAlive_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                Byte[] myMsg = Encoding.Unicode.GetBytes("*");
                comSocket.Send(myMsg, myMsg.Length, 0);
            }
            catch
            {
            }
        }

          /// <summary>
          /// Returns "OK" with the reply body in XMLRespuesta, or "ERROR" with a code or the
          /// server's ERRORSERVER text there.
          /// </summary>
          public string Enviar(  string tipoMensaje , string XMLMensaje , ref string XMLRespuesta )
        {
            string bufferEnvio ; byte[] dataS ;
            // The third field is the literal "IDENT" here, where the async link sends a time.
            bufferEnvio = tipoMensaje + "|" + XMLMensaje.Length + "|" + "IDENT" + "|" + XMLMensaje;

            System.Console.WriteLine("Mensaje : " + bufferEnvio );

		
            string bufferRetorno = string.Empty;

            if (comSocket != null)
            {
                try
                {
                    dataS = Encoding.Unicode.GetBytes(bufferEnvio);
                    comSocket.Send(dataS, dataS.Length, 0);
                    // Stopping and starting restarts the interval, so keep-alives are sent only
                    // after CadenciaKeepAlive ms without a request.
                    cronoKeepAlive.Stop();
                    cronoKeepAlive.Start();
                    // The first read takes up to 1024000 bytes; later reads take 614400 each.
                    dataS = new Byte[1024000];

                    bufferRetorno = string.Empty;
                    // One decoder for the whole reply keeps a character split between reads.
                    Decoder decodificador = Encoding.Unicode.GetDecoder();
                    try
                    {
                        int ibts = comSocket.Receive(dataS, dataS.Length, 0);
                        char[] letras = new char[ibts];
                        bufferRetorno = new string(letras, 0, decodificador.GetChars(dataS, 0, ibts, letras, 0));

                        // Only a first read made up of exactly this word is treated as the
                        // server's truncation signal.
                        if (bufferRetorno != "TRUNCAMIENTO")
                        {
                            // The limit of 4 keeps any "|" inside the body. "R|5|IDENT|a|b|c"
                            // splits into "R", "5", "IDENT" and "a|b|c".
                            string[] arrayMensaje = bufferRetorno.Split(new char[] { '|' }, 4);

							// Four fields are required; the body, the fourth, may hold "|" itself.
							if( arrayMensaje.Length != 4 ) { XMLRespuesta = "MALFORMADA" ; return "ERROR" ; }
							
                            XMLRespuesta = arrayMensaje[3];
							// A server error reply is passed back in XMLRespuesta with the result
							// "ERROR".
							if( XMLRespuesta.StartsWith("ERRORSERVER") ) return "ERROR" ;

                            // aEntero turns a non-numeric header into 0. The length is compared in
                            // chars, not bytes.
                            int iLongitudMensaje = aEntero(arrayMensaje[1]);
                            // With a header of 10 and 6 body chars in the first read, the loop
                            // below keeps reading until at least 10 chars are held.
                            if (iLongitudMensaje != arrayMensaje[3].Length)
                            {
                                int lTotalBuffer = arrayMensaje[3].Length;
                                bufferRetorno = arrayMensaje[3];
                                string msgTMP = string.Empty;

                                // The loop stops at or past the announced length, so surplus chars
                                // make the totals differ and give RESPTRUNCADA.
                                while(lTotalBuffer < iLongitudMensaje )
                                {
                                    dataS = new Byte[614400];
                                    // A closed peer returns 0 bytes: the reply stays short and
                                    // ends as RESPTRUNCADA.
                                    ibts = comSocket.Receive(dataS, dataS.Length, 0);
                                    if (ibts == 0) break;
                                    msgTMP = string.Empty;
                                    letras = new char[ibts];
                                    msgTMP = new string(letras, 0, decodificador.GetChars(dataS, 0, ibts, letras, 0));

                                    bufferRetorno += msgTMP;
                                    lTotalBuffer += msgTMP.Length;
                                }

                                // Only an exact char count is accepted. The gathered text then
                                // replaces the partial body stored earlier.
                                if (lTotalBuffer == iLongitudMensaje)
                                {
                                    XMLRespuesta = bufferRetorno;
                                }
                                else
                                {
								 	XMLRespuesta = "RESPTRUNCADA";
									return "ERROR" ;
								}
                            }

                            return "OK";
                        }
                        else
                        {
                            XMLRespuesta = "TRUNCAMIENTO";
							return "ERROR";
						}
                    }
                    catch (IOException)
                    {
						// A failure reported by the receive as IOException is reported as a
						// timeout, CADUCADA.
						XMLRespuesta = "CADUCADA";
						return "ERROR";
                    }
                    // A receive that times out is TimedOut on Windows and WouldBlock under Mono.
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.WouldBlock)
                    {
						XMLRespuesta = "CADUCADA";
						return "ERROR";
                    }
                }
                catch (SocketException)
                {
					// Reached when the send fails, or when a receive fails for a reason other than
					// a timeout.
					XMLRespuesta = "SINCONEXION";
                    return "ERROR";
                }
            }

			// Reached only when no socket has been created.
			XMLRespuesta = "SINCONEXION";
			return "ERROR";
        }

        /// <summary>
        /// Returns 0 for text that is not a number or that overflows an int. Enviar then reads a
        /// zero announced length.
        /// </summary>
        private int aEntero(string strNumero)
        {
            int iRetorno;
            try
            {
                iRetorno = Convert.ToInt32(strNumero);
            }
            catch
            {
                iRetorno = 0;
            }
            return iRetorno;
        }
    }
}
