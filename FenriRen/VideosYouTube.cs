/*
 * Runs a YouTube REST tag search on a background thread and reports through the FinBuscar event,
 * using the same thread pattern as the Google search. BeginBuscar builds the query URL and
 * deserializes the whole reply with XmlSerializer into YouTubeResponse. It passes the result, or
 * null on any failure, to EndBuscar. EndBuscar maps the result to a Resultado and, only when
 * subscribers exist and the result is Ok, adds embed HTML and a thumbnail to each video before
 * raising FinBuscar on the worker thread.
 */
using System;
using System.Threading;
using System.Net;
using System.Xml.Serialization;
using System.IO;
using System.Drawing;
using System.Text;

namespace FenriRen
{
	/// <summary>
	/// Encapsula consultas a la REST de YouTube.
	/// Consulta los videos en YouTube cuyo tag coincide con el indicado
	/// </summary>
	public class VideosYouTube : IDisposable
	{
		
		/// <summary>
		/// Url directa al API REST de YouTube
		/// </summary>
		/// 
		private const string URLYouTube = "http://www.youtube.com/api2_rest?dev_id=YOUR_DEV_ID&method=youtube.videos.list_by_tag";

		public enum Resultado
		{
			SinRespuesta = 0, VideosNoEncontrados = 1, Ok = 2
		}


		/// <summary>
		/// Maps the ut_response root. The status attribute and the optional error element are
		/// filled by the serializer, and video_list items are read as elements named after the
		/// video type.
		/// </summary>
		[XmlRoot("ut_response")]
		public class YouTubeResponse
		{
			[XmlAttribute("status")] public string status;
			public video[] video_list;
			[XmlElement("error")] public Error error;
		}
        
		/// <summary>
		/// A null argument means the request or the deserialization failed.
		/// </summary>
		delegate void ThreadDelegateFinBuscar(YouTubeResponse result);
    
		public event DelegateFinBuscarYouTube FinBuscar;

		/// <summary>
		/// Parametros para ejecutar la peticion en un thread aparte
		/// </summary>
		private Thread threadBuscar; private volatile string strTag;
		/// <summary>
		/// Written before the thread starts and read only by BeginBuscar.
		/// </summary>
		private volatile int pageIndex;
		private volatile int pageSize;

		private ThreadDelegateFinBuscar DelegateFinThread;

		public VideosYouTube() 
		{
			// Handlers reached through this delegate run on the search thread.
			DelegateFinThread = new ThreadDelegateFinBuscar(EndBuscar);
			}

		/// <summary>
		/// Cierra la clase
		/// </summary>
		public void Dispose()
		{
			if (threadBuscar != null)
				if(threadBuscar.IsAlive)
					threadBuscar.Abort();			
		}

		/// <summary>
		/// Busca todos los videos de YouTube con el TAG especificado
		/// </summary>
		/// <param name="strTag">tag a buscar</param>
		public void BuscarVideosPorTag(string strTag, int pageIndex, int pageSize)
		{
			// Aborting the previous thread can still make it report SinRespuesta from its catch
			// block.
			if (threadBuscar != null)			
				if(threadBuscar.IsAlive)
					threadBuscar.Abort();			
			
			this.strTag = strTag;
			this.pageIndex = pageIndex;
			this.pageSize = pageSize;
			
			threadBuscar = new Thread(new ThreadStart(this.BeginBuscar));
			threadBuscar.Name = "YouTube";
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
		/// Captura el resultado de la consulta
		/// </summary>
		private void BeginBuscar()
		{
			
			// For example, tag "gatos", page 1 and size 20 append "&tag=gatos&page=1&per_page=20"
			// to the base URL.
			String myURL = URLYouTube;
			
			// The tag is escaped for the query, and pageIndex and pageSize go out as page and
			// per_page.
			myURL = myURL + "&tag=" + Uri.EscapeDataString(this.strTag);
			myURL = myURL + "&page=" + this.pageIndex;
			myURL = myURL + "&per_page=" + this.pageSize;
			
			System.Console.WriteLine(myURL);
			
			HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(myURL); 
			
			// Network errors, HTTP error statuses (GetResponse throws on these) and malformed XML
			// all end here as null, which means SinRespuesta, unless the answer was already handed on.
			HttpWebResponse myResponse = null;
			bool avisado = false;
			try
			{	
				myResponse = (HttpWebResponse)myRequest.GetResponse();
				Stream st = myResponse.GetResponseStream();
				// The reply is always decoded as UTF-8, whatever charset the response declares.
				UTF8Encoding enc = new System.Text.UTF8Encoding();                                                                           
				TextReader lector = new StreamReader(st, enc);				
				XmlSerializer xmls =new XmlSerializer(typeof(YouTubeResponse));
				
				// Elements that match no member are ignored by the serializer, and text that does
				// not parse as a member's type throws.
				YouTubeResponse respuesta =(YouTubeResponse)xmls.Deserialize(lector);
				myResponse.Close();
				
				// Set before the handoff so that an exception raised inside EndBuscar or the
				// handlers does not trigger a second report.
				avisado = true;
				DelegateFinThread(respuesta);	
	
			}
			catch
			{
				if (myResponse != null) myResponse.Close();
				if (!avisado) DelegateFinThread(null);
			}			
		}

		/// <summary>
		/// null and status "fail" both become SinRespuesta, and the error details are not passed
		/// on. An empty list becomes VideosNoEncontrados.
		/// </summary>
		private void EndBuscar(YouTubeResponse result)
		{
		
			video[] resLista;
			Resultado res;

			if (result == null)
			{
				resLista = null;
				res = Resultado.SinRespuesta;
			}
			else
			{
				if (result.status == "fail")
				{
					resLista = null;
					res = Resultado.SinRespuesta;
				}
				else
				{
					// In the empty case handlers receive a zero-length array rather than null.
					resLista = new video[result.video_list.Length];
					
					if (result.video_list.Length == 0)
					{
						res = Resultado.VideosNoEncontrados;
					}
					else
					{
						result.video_list.CopyTo(resLista, 0);
						res = Resultado.Ok;
					}
				}
			}
			// HTML and thumbnails are only built when someone is listening.
			if (FinBuscar != null)
			{
				if (res == Resultado.Ok)
				{
					jalleVo.Util util = new jalleVo.Util();
					for (int i = 0; i < resLista.Length; i++)
					{
						video vid = resLista[i];
						
						string HTMLEmeded = "";
						// The id is HTML-encoded once and reused in both the param value and the
						// embed src.
						string idAtributo = WebUtility.HtmlEncode(vid.id);
						
						HTMLEmeded ="<object width=\"332\" height=\"272\" style=\"padding: 0; margin: 0\" >";
						
						HTMLEmeded += "<param name=\"movie\" ";
						HTMLEmeded += " value=\"http://www.youtube.com/v/" + idAtributo + "\"></param>";
						HTMLEmeded += "<embed src=\"http://www.youtube.com/v/" + idAtributo + "\" ";
						HTMLEmeded += " style=\"margin: 0; padding: 0;\" ";
						HTMLEmeded += " type=\"application/x-shockwave-flash\" width=\"332\" height=\"272\">";
						HTMLEmeded += "</embed></object>";
                        
						vid.html = HTMLEmeded;

						// A thumbnail that cannot be fetched or resized leaves image null without
						// failing the whole result.
						try 
						{
						Bitmap img = util.ImageFromWeb(vid.thumbnailUrl);
						vid.image = (Bitmap)util.FixedSize(img, 100, 74);
						}
						catch 
						{
							vid.image = null;
						}
					}
				}
				FinBuscar(resLista, res);
			}
		}

		/// <summary>
		/// Filled from the error element when one is present. EndBuscar does not read it.
		/// </summary>
		public class Error
		{
			private int _code;
			private string _description;
			
			public int code 
			{ 
				get {return _code;} 
				set { _code = value; }
			}			
			
			public string description 
			{ 
				get {return _description;} 
				set { _description = value; }
			}
		}
		
		/// <summary>
		/// Public properties map to same-named elements unless an XmlElement attribute renames
		/// them. html and image are set afterwards by EndBuscar.
		/// </summary>
		public class video 
		{
			private string _author;
			private string _id;
			private string _title;
			private string _description;
			private string _tags;
			private string _url;
			private string _html;
			private Bitmap _image;
			private int _lengthseconds;
			private long _viewcount;
			private string _uploadtime;
			private string _commentcount;
			private string _thumbnailUrl;
			private string _ratingcount;
			private string _ratingavg;
			
			public string author 
			{ 
				get {return _author;} 
				set { _author = value; }
			}			
			
			public string id 
			{ 
				get {return _id;} 
				set { _id = value; }
			}

			public string title 
			{ 
				get {return _title;} 
				set { _title = value; }
			}

			public string description 
			{ 
				get {return _description;} 
				set { _description = value; }

			}

			public string html 
			{ 
				get {return _html;} 
				set { _html = value; }
			}

			public Bitmap image
			{ 
				get {return _image;} 
				set { _image = value; }
			}
			
			
			public string tags 
			{ 
				get {return _tags;} 
				set { _tags = value; }
			}

			public string url 
			{ 
				get {return _url;} 
				set { _url = value; }
			}
			
			/// <summary>
			/// A non-integer value here makes deserialization fail, so the whole search ends as
			/// SinRespuesta.
			/// </summary>
			[XmlElement("length_seconds")]
			public int lengthseconds 
			{ 
				get {return _lengthseconds;} 
				set { _lengthseconds = value; }
			}
						
			[XmlElement("view_count")]
			public long viewcount 
			{ 
				get {return _viewcount;} 
				set { _viewcount = value; }
			}

			[XmlElement("upload_time")]
			public string uploadtime 
			{ 
				get {return _uploadtime;} 
				set { _uploadtime = value; }
			}

			[XmlElement("comment_count")]
			public string commentcount 
			{ 
				get {return _commentcount;} 
				set { _commentcount = value; }
			}

			[XmlElement("thumbnail_url")]
			public string thumbnailUrl 
			{ 
				get {return _thumbnailUrl;} 
				set { _thumbnailUrl = value; }
			}
			
			[XmlElement("rating_count")]
			public string ratingcount 
			{ 
				get {return _ratingcount;} 
				set { _ratingcount = value; }
			}

			[XmlElement("rating_avg")]
			public string ratingavg 
			{ 
				get {return _ratingavg;} 
				set { _ratingavg = value; }
			}									
		}
	}
}
