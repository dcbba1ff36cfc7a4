/*
 * Runs a Google Video tag search on a background thread and reports the outcome through the
 * FinBuscar event. BuscarVideosPorTag aborts any running search, stores the query in volatile
 * fields and starts a thread on BeginBuscar. BeginBuscar requests an RSS page, walks it with
 * XmlTextReader and builds one video object per item element. It then hands the list and a
 * Resultado to EndBuscar through DelegateFinThread. EndBuscar raises FinBuscar on that same worker
 * thread, so handlers do not run on the caller's thread.
 */
using System;
using System.Threading;
using System.Net;
using System.Xml.Serialization;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Xml;

namespace FenriRen
{
	/// <summary>
	/// Encapsula consultas a la Serv de Google Videos
	/// Consulta los videos en Google Video nombre de GoogleVideo, etc
	/// </summary>
	public class VideosGoogle : IDisposable
	{
		
		/// <summary>
		/// Url de busqueda de Google Video
		/// </summary>
		/// 
		private const string URLGoogle = "http://video.google.com/videosearch?";

		/// <summary>
		/// The three outcomes passed to FinBuscar: Ok comes with a non-empty array, and the other
		/// two come with null.
		/// </summary>
		public enum Resultado
		{
			SinRespuesta = 0, VideosNoEncontrados = 1, Ok = 2
		}

		public class GoogleResponse
		{
			public string status;
			public  video[] video_list;

		}
        
		/// <summary>
		/// Signature of the handoff from the worker thread to EndBuscar.
		/// </summary>
		delegate void ThreadDelegateFinBuscar(video[] resLista, Resultado result);
    
		public event DelegateFinBuscarGoogle FinBuscar;

		/// <summary>
		/// Parametros para ejecutar la peticion en un thread aparte
		/// </summary>
		private Thread threadBuscar; 
		
		/// <summary>
		/// Written by BuscarVideosPorTag before the thread starts and read only by BeginBuscar on
		/// the worker thread.
		/// </summary>
		private volatile string strTag;
		private volatile int pageIndex;
		private volatile int pageSize;

		/// <summary>
		/// Bound to EndBuscar in the constructor and invoked directly, not marshalled, so FinBuscar
		/// handlers run on the search thread.
		/// </summary>
		private ThreadDelegateFinBuscar DelegateFinThread;

		/// <summary>
		/// Constructor de la clase
		/// </summary>
		public VideosGoogle() 
		{
			DelegateFinThread = new ThreadDelegateFinBuscar(EndBuscar);
		}

		/// <summary>
		/// Cierra la clase
		/// </summary>
		public void Dispose()
		{
			// Aborting a live search runs BeginBuscar's catch block, so handlers may still receive
			// SinRespuesta after Dispose.
			if (threadBuscar != null)
				if(threadBuscar.IsAlive)
					threadBuscar.Abort();			
		}

		/// <summary>
		/// Busca todos los videos de Google Vide con el TAG especificado
		/// </summary>
		/// <param name="strTag">tag a buscar</param>
		public void BuscarVideosPorTag(string strTag, int pageIndex, int pageSize)
		{
			// One search at a time: the previous thread is aborted before its parameters are
			// overwritten.
			if (threadBuscar != null)			
				if(threadBuscar.IsAlive)
					threadBuscar.Abort();			
			
			this.strTag = strTag;
			this.pageIndex = pageIndex;
			this.pageSize = pageSize;
			
			threadBuscar = new Thread(new ThreadStart(this.BeginBuscar));
			threadBuscar.Name = "GoogleVideo";
			threadBuscar.Start();
		}

		/// <summary>
		/// Detiene la busqueda actual si la hay
		/// </summary>
		public void Detener()
		{
			if (threadBuscar != null)
				if(threadBuscar.IsAlive)
					threadBuscar.Abort();			
		}

		/// <summary>
		/// Ejecuta la peticion en el thread aparte.
		/// Captura el resultado de la pagina
		/// </summary>
		private void BeginBuscar()
		{

			String myURL = URLGoogle;
			myURL = myURL + "q=" + Uri.EscapeDataString(this.strTag);
			myURL = myURL + "&page=" + this.pageIndex.ToString();
			myURL = myURL + "&num=" + this.pageSize.ToString();
			myURL = myURL + "&output=rss";
			System.Collections.ArrayList Lista = new ArrayList();
			video vid;
			jalleVo.Util util = new jalleVo.Util();
			bool isItem = false;
			// vidPagina and vidTotalRegs come from channel-level elements and are copied unchanged
			// into every video of the page.
			string vidPagina = "0", vidTotalRegs = "0", vidTitulo = "", vidImagen = "", vidLink = "";
			string vidCode = "", vidDescripcion = "", vidDescargaFLV = "", vidDescargaAVI = "", vidDescargaMP4 = "",vidHTML = "";
			int i = 0;
			HttpWebResponse myResponse = null;
			// Set just before a result is handed on, so the catch block never reports a second
			// outcome.
			bool avisado = false;

			try 
			{
				System.Console.WriteLine("URL=>" + myURL);
				HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(myURL); 
			
				myResponse = (HttpWebResponse)myRequest.GetResponse();
				Stream myStream = myResponse.GetResponseStream();
				XmlTextReader lector  = new XmlTextReader(myStream);
				// Whitespace between elements is skipped, so each Read below lands on an element.
				lector.WhitespaceHandling = WhitespaceHandling.None;
				// With no resolver, external resources such as DTDs referenced by the feed are not
				// fetched.
				lector.XmlResolver = null;
				while(lector.Read())
				{
					switch(lector.NodeType)
					{
						case XmlNodeType.Element:
							// A new item starts with none of the previous item's values.
							if (lector.Name == "item") { isItem = true; vidTitulo = vidImagen = vidLink = vidCode = vidDescripcion = vidDescargaFLV = vidDescargaAVI = vidDescargaMP4 = ""; }
							// Outside an item, only the channel's start index and total count are
							// read. Read() moves onto the text node, whose Value is the element
							// text.
							if (!isItem)
							{	
								switch(lector.Name)
								{
									case "openSearch:startIndex":
										lector.Read();
										vidPagina = lector.Value;
										break;
									case "openSearch:totalResults":
										lector.Read();
										vidTotalRegs = lector.Value;
										// A total of 0 ends the search early with
										// VideosNoEncontrados. Non-numeric text throws here and
										// ends as SinRespuesta.
										if (Convert.ToInt32(vidTotalRegs) == 0) 
										{
											myResponse.Close();
											avisado = true;
											DelegateFinThread(null, Resultado.VideosNoEncontrados);
											return;
										}
										break;
								}
							}
	
							// Inside an item, each case reads the value it needs from the next
							// node or from the element's attributes.
							if (isItem)
								switch(lector.Name)
							{
								case "openSearch:startIndex":
									lector.Read();
									vidPagina = lector.Value;
									break;
								case "openSearch:totalResults":
									lector.Read();
									vidTotalRegs = lector.Value;
									break;
								case "title":
									lector.Read();
									System.Console.WriteLine("TITLE=>" + lector.Value);
									vidTitulo = lector.Value;
									break;
								case "guid":
									lector.Read();
									vidLink =lector.Value;
									vidCode = lector.Value.Replace("http://video.google.com/videoplay?docid=","");
									break;
								// Takes the first attribute of each of the three nodes that follow
								// this element, in order FLV, AVI, MP4. Nodes consumed here are
								// not seen again by the switch.
								case "media:content":
									lector.Read();
									lector.MoveToFirstAttribute();
									vidDescargaFLV = lector.Value;
									lector.Read();
									lector.MoveToFirstAttribute();
									vidDescargaAVI = lector.Value;			
									lector.Read();
									lector.MoveToFirstAttribute();
									vidDescargaMP4 = lector.Value;						
									break;
								case "media:description":
									lector.Read();
									vidDescripcion =lector.Value;
									break;
								// Uses the element's own first attribute, so the result depends on
								// the attribute order in the feed.
								case "media:thumbnail":
									lector.MoveToFirstAttribute();
									vidImagen =lector.Value;
								   break;									
							}
							break;
						case XmlNodeType.EndElement:
							// The end of an item finalizes the collected values into one video.
							// vidCode is HTML-encoded before it is placed in the embed src
							// attribute.
							if (lector.Name == "item")
							{
								isItem = false;
                                vidHTML = "<embed style=\"width:332px; height:272px;\"  id=\"VideoPlayback\" align=\"middle\" type=\"application/x-shockwave-flash\"";
							    vidHTML += " id=\"VideoPlayback\" align=\"middle\" ";
							    vidHTML += " src=\"http://video.google.com/googleplayer.swf?docId=" + WebUtility.HtmlEncode(vidCode) + "&hl=es\" ";
							    vidHTML += " quality=\"best\" scale=\"noScale\" salign=\"TL\"  FlashVars=\"playerMode=embedded\"></embed>";
                        
								vid = new video();
								vid.vidTitulo = vidTitulo;
								vid.vidCode = vidCode;
								vid.vidLink = vidLink;
								vid.vidImagen = vidImagen;								
								vid.vidDescargaAVI = vidDescargaAVI;
								vid.vidDescargaFLV = vidDescargaFLV;
								vid.vidDescargaMP4 = vidDescargaMP4;
								vid.vidDescripcion = vidDescripcion;
								vid.vidHTML = vidHTML;
								vid.vidPagina = vidPagina;
								vid.vidTotalRegs = vidTotalRegs;
								
								// A failed thumbnail download or resize is ignored, which leaves
								// vidBitmap null for that video.
								try 
								{
									Bitmap img = util.ImageFromWeb(vidImagen);
									vid.vidBitmap = (Bitmap)util.FixedSize(img, 100, 74);
								}
								catch 
								{
								}
	
								Lista.Add(vid);
								i++;
							}
							break;
					}
				}

				myResponse.Close();
				avisado = true;
				// A feed with no items, or one whose total element was missing, ends as
				// VideosNoEncontrados with a null array.
				if (Lista.Count > 0)
				{
					video[] resLista = new video[Lista.Count];
					Lista.CopyTo(resLista);
					DelegateFinThread(resLista, Resultado.Ok);
				}
				else
				{
					DelegateFinThread(null, Resultado.VideosNoEncontrados);
				}
			}
			catch 
			{
				// Any exception, whether network, XML, number parsing or an abort from a new
				// search, is reported as SinRespuesta, unless the answer was already handed on.
				if (myResponse != null) myResponse.Close();
				if (!avisado) DelegateFinThread(null, Resultado.SinRespuesta);
			}
		}

		/// <summary>
		/// Forwards the outcome to FinBuscar subscribers, if any, on the worker thread.
		/// </summary>
		private void EndBuscar(video[] resLista, Resultado result)
		{

			if (FinBuscar != null)
				FinBuscar(resLista, result);
		}
		
		/// <summary>
		/// Plain data for one feed item. vidHTML holds a 332×272 Flash embed built from vidCode.
		/// </summary>
		public class video 
		{		
			public string vidCode = "";
			public string vidPagina;
			public string vidTotalRegs;
			public string vidTitulo;
			public string vidImagen;
			public Bitmap vidBitmap;
			public string vidLink;
			public string vidHTML;
			public string vidDescripcion;
			public string vidDescargaFLV;
			public string vidDescargaAVI;
			public string vidDescargaMP4;			
		}
	}
}
