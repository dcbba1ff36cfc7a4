/*
 * Shows a borderless about window whose background image carries clickable rectangles registered
 * through the zalvaTec base class, and clicks come back to Creditos_zalvaTec_AreaClick under the
 * name each area was added with. The small view offers a gallery link and a switch to a larger
 * view, where FondoEnvioAmigo draws field captions, creates five text boxes and replaces the
 * clickable areas with close and send areas. On send, the fields are copied into volatile strings,
 * and a worker thread issues an HTTP request and hands the reply through DelegateRecibir to
 * Respuesta. Respuesta moves back to the UI thread and shows a result message on the small view. A
 * copy-data channel opened at Load lets another process bring the window to the front.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Threading;
using System.Net;

using zenriVia;

namespace jalleVo
{
	/// <summary>
	/// Summary description for Creditos.
	/// </summary>
	public class Creditos : zenriVia.zalvaTec
	{
		#region Variables locales
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labTitulo;
		private System.Windows.Forms.Label labDescripcion;
		private System.Windows.Forms.Label labPie;
		private System.Windows.Forms.Label labVersion;
		private Common.CopyData copyData;
		private Bitmap auxFondo;
		private Bitmap mainFondo;
		private TextBox txtDe;
		private TextBox txtDeMail;
		private TextBox txtPara;
		private TextBox txtParaMail;
		private TextBox txtComentario;
		private Thread ThreadEnviarMail;
		/// <summary>
		/// These are filled on the UI thread just before the worker thread starts, and EnviarCorreo
		/// reads only these, so the worker thread never touches the text boxes.
		/// </summary>
		volatile private string NombreRemite;
		volatile private string EmailRemite;
		volatile private string NombreAmigo;
		volatile private string EmailAmigo;
		volatile private string Comentario;

		/// <summary>
		/// The constructor points this at Respuesta, and EnviarCorreo calls it from the worker
		/// thread with the server reply or "ERROR".
		/// </summary>
		public ThreadDelegateRecibir DelegateRecibir;
		public delegate void ThreadDelegateRecibir(string respuesta);
		private delegate void VoidDelegate(string respuesta);

		//===================areas cliqueables en mi imagen pequeña
		//otros widgets
		private int OtrosWidgetsX1 = 43;
		/// <summary>
		/// Each rectangle is passed to zalvaTec_AddAreaClick as X1, Y1, X2, Y2; the first two
		/// belong to the small view and are added again every time FondoNormal returns there.
		/// </summary>
		private int OtrosWidgetsX2 = 130;
		private int OtrosWidgetsY1 = 172;
		private int OtrosWidgetsY2 = 196;
		//enviar a un amigo
		private int EnvAmigoX1 = 157;
		private int EnvAmigoX2 = 262;
		private int EnvAmigoY1 = 172;
		private int EnvAmigoY2 = 196;
		//===================areas cliqueables en mi imagen grande
		//cerrar
		private int CerrarAmigoX1 = 81;
		/// <summary>
		/// These two rectangles are registered only while the larger view is shown: FondoEnvioAmigo
		/// adds them and FondoNormal removes them.
		/// </summary>
		private int CerrarAmigoX2 = 138;
		private int CerrarAmigoY1 = 340;
		private int CerrarAmigoY2 = 365;
		//enviar
		private int EnvCorreoX1 = 153;
		private int EnvCorreoX2 = 211;
		private int EnvCorreoY1 = 340;
		private int EnvCorreoY2 = 365;

		//textos
		public string Titulo = "menú quaverex";
		public string TituloEn = "quaverex menu";
		public string Version = "3.0";
		public string Descripcion = "Los widgets sin plataforma.";
		public string DescripcionEn = "The independent widgets.";
		public string PieCreditos = "© 2007 quaverex networks solutions";
		//direcciones
		private string URLCorreo = "http://www.widgetportal.example/enviomail/sendmail.aspx";
		/// <summary>
		/// Placeholders 0 to 4 take the escaped form fields and placeholder 5 takes the language
		/// code, in the argument order of EnviarCorreo's String.Format; this string is appended to
		/// URLCorreo.
		/// </summary>
		private string URLParametros = "?NombreRemite={0}&EmailRemite={1}&NombreAmigo={2}&EmailAmigo={3}&Comentario={4}&Idioma={5}";
		private string URLGaleria = "http://www.widgetportal.example/comunidad_2.aspx";
		#endregion

		#region Eventos
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Inicialización de Componentes
		/// <summary>
		/// Builds the four labels of the small view and loads the background from the form's
		/// resources, and the constructor reads that background right after this call.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Creditos));
			this.labTitulo = new System.Windows.Forms.Label();
			this.labDescripcion = new System.Windows.Forms.Label();
			this.labPie = new System.Windows.Forms.Label();
			this.labVersion = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labTitulo
			// 
			this.labTitulo.BackColor = System.Drawing.Color.Transparent;
			this.labTitulo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labTitulo.ForeColor = System.Drawing.Color.Black;
			this.labTitulo.Location = new System.Drawing.Point(24, 28);
			this.labTitulo.Name = "labTitulo";
			this.labTitulo.Size = new System.Drawing.Size(249, 13);
			this.labTitulo.TabIndex = 0;
			this.labTitulo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// labDescripcion
			// 
			this.labDescripcion.BackColor = System.Drawing.Color.Transparent;
			this.labDescripcion.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.labDescripcion.ForeColor = System.Drawing.Color.FromArgb(102, 102, 102);
			this.labDescripcion.Location = new System.Drawing.Point(24, 76);
			this.labDescripcion.Name = "labDescripcion";
			this.labDescripcion.Size = new System.Drawing.Size(249, 43);
			this.labDescripcion.TabIndex = 1;
			this.labDescripcion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// labPie
			// 
			this.labPie.BackColor = System.Drawing.Color.Transparent;
			this.labPie.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.labPie.ForeColor = System.Drawing.Color.FromArgb(102, 102, 102);
			this.labPie.Location = new System.Drawing.Point(24, 121);
			this.labPie.Name = "labPie";
			this.labPie.Size = new System.Drawing.Size(249, 18);
			this.labPie.TabIndex = 2;
			this.labPie.Text = "© 2007 quaverex networks solutions.";
			this.labPie.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// labVersion
			// 
			this.labVersion.BackColor = System.Drawing.Color.Transparent;
			this.labVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labVersion.ForeColor = System.Drawing.Color.FromArgb(54, 175, 255);
			this.labVersion.Location = new System.Drawing.Point(24, 52);
			this.labVersion.Name = "labVersion";
			this.labVersion.Size = new System.Drawing.Size(249, 13);
			this.labVersion.TabIndex = 3;
			this.labVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Creditos
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(295, 298);
			this.Controls.Add(this.labVersion);
			this.Controls.Add(this.labPie);
			this.Controls.Add(this.labDescripcion);
			this.Controls.Add(this.labTitulo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Creditos";
			this.ShowIcon = false;
			this.Text = "Creditos";
			this.ResumeLayout(false);
		}

		public Creditos()
		{
			//
			// Required for Windows Form Designer support
			//
			CerrarX1 = 272;
			CerrarY1 = 15;
			CerrarX2 = 285;
			CerrarY2 = 28;

			//******esto va detras y no sé por qué
			InitializeComponent();
			//***************************************
			//imágenes y textos
			if (Global.Idioma == "es")
			{
				// auxFondo holds the small-view background for the life of the form, and
				// FondoNormal puts it back each time the larger view closes.
				auxFondo = (Bitmap)this.BackgroundImage.Clone();
			}
			else
			{
				auxFondo = (Bitmap)this.BackgroundImage.Clone();
				// For any language other than "es", the embedded English strip is painted onto the
				// copy with its top-left corner at (0, 159).
				Bitmap bmpEn = new Bitmap(this.GetType(), "imgcreditos.creditos_main_en.png");
				Graphics canvas = Graphics.FromImage(auxFondo);
				canvas.DrawImage(bmpEn,0,159,bmpEn.Width,bmpEn.Height);
				canvas.Dispose();
			}
			// BackgroundImage gets its own clone, so the form and auxFondo do not share one
			// bitmap.
			this.BackgroundImage = (Bitmap)auxFondo.Clone();

			//funcionalidades del widget
			DelegateRecibir = new ThreadDelegateRecibir(Respuesta);
			// The work that needs the window handle waits for Load.
			this.Load += new EventHandler(Creditos_Load);
		}

		private void Creditos_Load(object sender, EventArgs e)
		{
			//Comunicación
			copyData = new Common.CopyData();
			// Attaching to this form's handle is what lets messages on the "CanalCom" channel
			// reach copyData_DataReceived.
			copyData.AssignHandle(this.Handle); 
			copyData.Channels.Add("CanalCom");
			copyData.DataReceived += new Common.DataReceivedEventHandler(this.copyData_DataReceived);

			//Inicializar el fondo y la posición de los labels
			if (Global.Idioma == "es")
			{
				labTitulo.Text = Titulo;
				labVersion.Text = "Versión " + Version;
				labDescripcion.Text = Descripcion;
			}
			else
			{
				labTitulo.Text = TituloEn;
				labVersion.Text = "Version " + Version;
				labDescripcion.Text = DescripcionEn;
			}
			//Inicializar el modo VireWidget

			base.zalvaTec_AreaClick += new zenriVia.Delegates.WidgetAreaClick(Creditos_zalvaTec_AreaClick);
			// The small view starts with two areas, and zalvaTec_Activate is called after the
			// handler and both areas are registered.
			base.zalvaTec_AddAreaClick("otrosWidgets",OtrosWidgetsX1,OtrosWidgetsY1,OtrosWidgetsX2,OtrosWidgetsY2);
			base.zalvaTec_AddAreaClick("enviarAmigo",EnvAmigoX1,EnvAmigoY1,EnvAmigoX2,EnvAmigoY2);
			base.zalvaTec_Activate();
		}
		#endregion

		#region Métodos públicos
		public void PrimerPlano()
		{
			// Called from copyData_DataReceived when a PRIMERPLANO command arrives.
			base.zalvaTec_TopMost(true);
			base.zalvaTec_TopMost(false);
		}
		#endregion
		#region Eventos

		private void Creditos_zalvaTec_AreaClick(string nombre)
		{ 
			// Names must match those given to zalvaTec_AddAreaClick. Unknown names are
			// ignored.
			switch (nombre)
			{
				case "otrosWidgets":
				{
					System.Diagnostics.Process.Start(URLGaleria);
					break;
				}
				case "enviarAmigo":
				{
					FondoEnvioAmigo();
					break;
				}
				case "cerrarAmigo":
				{
					FondoNormal();
					break;
				}
				case "enviarCorreo":
				{
					//comprobar los campos obligatorios del formulario
					if(ComprobarFormulario())
					{
						// The fields are copied here on the UI thread because EnviarCorreo runs on
						// another thread and reads only these strings. If ComprobarFormulario
						// fails, it has already shown its message and nothing is sent.
						NombreRemite = txtDe.Text;
						EmailRemite = txtDeMail.Text;
						NombreAmigo = txtPara.Text;
						EmailAmigo = txtParaMail.Text;
						Comentario = txtComentario.Text;
						StartEnviarMail();
					}
					break;
				}
				default: 
				{
					break;
				}
			}	//fin del switch
		}

		#endregion
		#region Métodos privados
		private void CambiaIdioma()
		{
			Bitmap nuevoFondo = (Bitmap)auxFondo.Clone();
			Graphics canvas = Graphics.FromImage(nuevoFondo);
			mainFondo = new Bitmap(this.GetType(), "imgcreditos.creditos_main_en.png");			
			canvas.DrawImage(mainFondo,0,159,mainFondo.Width,mainFondo.Height);
			try
			{
				base.zalvaTec_CambiarFondo(nuevoFondo);
			}
			catch{}
		}
		private void FondoEnvioAmigo()
		{
			// The larger background is loaded fresh from embedded resources on every switch, and
			// for "en" the English strip is painted over it at y = 158.
			Bitmap fondoTexto = new System.Drawing.Bitmap(this.GetType(),"imgcreditos.fondo_cred_grande.png");
			Bitmap bmpEnviar;
			string fuente = "Arial";
			string color = "666666";
			int tam = 11;
			bool negrita = false;
			int x1texto = 30;
			int x2texto = 167;
			Graphics canvas = Graphics.FromImage(fondoTexto);
			if (Global.Idioma == "en")
			{
				bmpEnviar = new System.Drawing.Bitmap(this.GetType(),"imgcreditos.creditos_enviar_en.png");			
				canvas.DrawImage(bmpEnviar,0,158,bmpEnviar.Width,bmpEnviar.Height);
			}
			// The background is set before the captions are drawn. The area swap at the end
			// replaces the two small-view areas with cerrarAmigo and enviarCorreo, whose names
			// must match the cases in Creditos_zalvaTec_AreaClick.
			base.zalvaTec_CambiarFondo(fondoTexto);

			//muestro la etiqueta pie de página
			labPie.Visible = true;

			//textos de mis campos
			if (Global.Idioma == "en")
			{
				// Both languages use x = 30 for the left column and x = 167 for the right. English
				// captions sit at y = 185 and 225 and Spanish ones at 187 and 227, just above the
				// text boxes at y = 200 and 240.
				base.zalvaTec_DrawText("Your name",x1texto,185,fuente,color,tam,negrita);
				base.zalvaTec_DrawText("Your e-mail address",x2texto,185,fuente,color,tam,negrita);
				base.zalvaTec_DrawText("Your friend name",x1texto,225,fuente,color,tam,negrita);
				base.zalvaTec_DrawText("Your friend address",x2texto,225,fuente,color,tam,negrita);
				base.zalvaTec_DrawText("Comments",x1texto,266,fuente,color,tam,negrita);
			}
			else
			{
				base.zalvaTec_DrawText("Tu nombre",x1texto,187,fuente,color,tam,negrita);
				base.zalvaTec_DrawText("Tu correo",x2texto,187,fuente,color,tam,negrita);
				base.zalvaTec_DrawText("Nombre de tu amigo",x1texto,227,fuente,color,tam,negrita);
				base.zalvaTec_DrawText("Email de tu amigo",x2texto,227,fuente,color,tam,negrita);
				base.zalvaTec_DrawText("Comentario",x1texto,266,fuente,color,tam,negrita);
			}

			//textboxes
			InicializaFormulario();
			//clicables
			base.zalvaTec_RemoveAreaClick("otrosWidgets");
			base.zalvaTec_RemoveAreaClick("enviarAmigo");
			base.zalvaTec_AddAreaClick("cerrarAmigo",CerrarAmigoX1,CerrarAmigoY1,CerrarAmigoX2,CerrarAmigoY2);
			base.zalvaTec_AddAreaClick("enviarCorreo",EnvCorreoX1,EnvCorreoY1,EnvCorreoX2,EnvCorreoY2);
		}

		private void FondoNormal()
		{
			//cambiar el fondo y eliminar las áreas clicables
			// The text boxes are removed before the background goes back to the small view.
			LimpiaFormulario();
			base.zalvaTec_CambiarFondo(auxFondo);
			//re-pongo la etiqueta pie de página
			labPie.Visible = true;

			// This reverses FondoEnvioAmigo's area swap. EnvioOk and EnvioError also pass through
			// here before they draw their messages.
			base.zalvaTec_RemoveAreaClick("cerrarAmigo");
			base.zalvaTec_RemoveAreaClick("enviarCorreo");
			//clicables
			base.zalvaTec_AddAreaClick("otrosWidgets",OtrosWidgetsX1,OtrosWidgetsY1,OtrosWidgetsX2,OtrosWidgetsY2);
			base.zalvaTec_AddAreaClick("enviarAmigo",EnvAmigoX1,EnvAmigoY1,EnvAmigoX2,EnvAmigoY2);
		}

		private void InicializaFormulario()
		{
			// New text boxes are created on each switch to the larger view, and LimpiaFormulario
			// disposes of them when leaving it.
			txtDe = new TextBox();
			txtDeMail = new TextBox();
			txtPara = new TextBox();
			txtParaMail = new TextBox();
			txtComentario = new TextBox();
			int x1texto = 30;
			int x2texto = 167;
			// 
			// txtDe
			// 
			txtDe.Location = new System.Drawing.Point(x1texto, 200);
			txtDe.Name = "txtDe";
			txtDe.TabIndex = 0;
			txtDe.Text = "";
			// 
			// txtDeMail
			// 
			txtDeMail.Location = new System.Drawing.Point(x2texto, 200);
			txtDeMail.Name = "txtDeMail";
			txtDeMail.TabIndex = 1;
			txtDeMail.Text = "";
			// 
			// txtPara
			// 
			txtPara.Location = new System.Drawing.Point(x1texto, 240);
			txtPara.Name = "txtPara";
			txtPara.TabIndex = 2;
			txtPara.Text = "";
			// 
			// txtParaMail
			// 
			txtParaMail.Location = new System.Drawing.Point(x2texto, 240);
			txtParaMail.Name = "txtParaMail";
			txtParaMail.TabIndex = 3;
			txtParaMail.Text = "";
			// 
			// txtComentario
			// 
			txtComentario.Location = new System.Drawing.Point(x1texto, 280);
			txtComentario.Multiline = true;
			txtComentario.Name = "txtComentario";
			txtComentario.Size = new System.Drawing.Size(240, 56);
			txtComentario.TabIndex = 4;
			txtComentario.Text = "";
			// añadirlos al Controls
			this.Controls.Add(txtDe);
			this.Controls.Add(txtPara);
			this.Controls.Add(txtParaMail);
			this.Controls.Add(txtDeMail);
			this.Controls.Add(txtComentario);
		}

		private void LimpiaFormulario()
		{
			this.Controls.Remove(txtDe);
			this.Controls.Remove(txtPara);
			this.Controls.Remove(txtDeMail);
			this.Controls.Remove(txtParaMail);
			this.Controls.Remove(txtComentario);
			// The five boxes are created together in InicializaFormulario, so txtDe is checked for
			// all of them. They are removed from Controls before being disposed, so the form holds
			// no disposed control.
			if (txtDe != null) { txtDe.Dispose(); txtPara.Dispose(); txtDeMail.Dispose(); txtParaMail.Dispose(); txtComentario.Dispose(); }
		}

		//envía en otro thread el email, para que no se congele la ventanaa
		private void StartEnviarMail()
		{
			// The wait cursor stays until Respuesta resets it on the UI thread.
			this.Cursor = Cursors.WaitCursor;
			ThreadEnviarMail = new Thread(new ThreadStart(EnviarCorreo)); 
			ThreadEnviarMail.Name = "Enviar a un amigo";
			ThreadEnviarMail.Start(); // starts thread 
		}

		private void EnviarCorreo()
		{
			//Crear la solicitud
			string url_sinpar = URLCorreo+URLParametros;
			// Each field is escaped with Uri.EscapeDataString, and a null field becomes an empty
			// value. For example, "a & b" becomes "a%20%26%20b", so spaces and ampersands cannot
			// break the query string.
			string url = String.Format(url_sinpar, Uri.EscapeDataString(NombreRemite ?? ""), Uri.EscapeDataString(EmailRemite ?? ""), Uri.EscapeDataString(NombreAmigo ?? ""), Uri.EscapeDataString(EmailAmigo ?? ""), Uri.EscapeDataString(Comentario ?? ""),Global.Idioma);
			try
			{
				WebRequest solicitud = WebRequest.Create(url);
				WebResponse respuesta = solicitud.GetResponse();
				Stream iStream = respuesta.GetResponseStream();            
				// The reply is decoded with the platform's default encoding.
				StreamReader reader = new StreamReader(iStream,System.Text.Encoding.Default);
				string strResultado = reader.ReadToEnd();
				reader.Close();
				respuesta.Close();
				// Any exception while creating the request or reading the reply ends in "ERROR".
				// Respuesta treats any reply other than exactly "OK" as failure, including "OK"
				// followed by a newline.
				DelegateRecibir(strResultado);
			}
			catch
			{
				DelegateRecibir("ERROR");
			}
		}

		//La función solo avisará de que ya ha finalizado. Eso no quita que lo capture
		//No podemos mostrar respuesta directamente porque la respuesta está en otro thread
		//Hay que llamarla a través del invoke, y de esta manera se ejecuta en el mismo thread
		private void Respuesta(string respuesta)
		{
			// When this is called from the worker thread, Invoke runs it again on the UI thread
			// and blocks the worker until it returns.
			if(this.InvokeRequired)
			{
				VoidDelegate EnvMail = new VoidDelegate(Respuesta);
				this.Invoke(EnvMail, new object[] { respuesta} );
			}
			else
			{
				//quito la etiqueta pie de página
				labPie.Visible = false;
				this.Cursor = Cursors.Default;
				if (respuesta == "OK")
					EnvioOk();
				else
					EnvioError();
			}
		}
		//si el envío ha ido bien...
		private void EnvioOk()
		{
			// FondoNormal shows labPie, which spans y = 121 to 139 and overlaps the two lines
			// drawn at y = 127 and 139, so it is hidden again right after.
			FondoNormal();
			//quito la etiqueta pie de página
			labPie.Visible = false;
			string fuente = "Arial";
			string color = "CC0000";
			int tam = 10;
			bool negrita = false;
			//textos fijos
			string t1 = "";
			string t2 =  "";
			int x1 = 0;
			int y1 = 0;
			int x2 =0;
			int y2 = 0;
			if (Global.Idioma == "en")
			{
				x1 = 85;
				y1 = 127;
				x2 = 67;
				y2 = 139;
				t1 = "The mail has been sent.";
				t2 = "Thank you for your trust in quaverex.";
			}
			else
			{
				x1 = 50;
				y1 = 127;
				x2 = 57;
				y2 = 139;
				t1 = "Se ha enviado correctamente el correo.";
				t2 = "Muchas gracias por confiar en quaverex.";
			}
			base.zalvaTec_DrawText(t1,x1,y1,fuente,color,tam,negrita);
			base.zalvaTec_DrawText(t2,x2,y2,fuente,color,tam,negrita);
		}
		//si ei envío ha ido mal
		private void EnvioError()
		{
			// This follows the same steps as EnvioOk, with other texts and x positions.
			FondoNormal();
			//quito la etiqueta pie de página
			labPie.Visible = false;
			string fuente = "Arial";
			string color = "CC0000";
			int tam = 10;
			bool negrita = false;
			//textos fijos
			string t1 = "";
			string t2 = "";
			int x1 = 0;
			int y1 = 0;
			int x2 = 0;
			int y2 = 0;
			if (Global.Idioma == "en")
			{
				x1 = 74;
				y1 = 127;
				x2 = 104;
				y2 = 139;
				t1 = "Could not send the message.";
				t2 = "Please try later.";
			}
			else
			{
				x1 = 65;
				y1 = 127;
				x2 = 73;
				y2 = 139;
				t1 = "No se ha podido enviar el correo.";
				t2 = "Por favor inténtelo más tarde.";
			}
			base.zalvaTec_DrawText(t1,x1,y1,fuente,color,tam,negrita);
			base.zalvaTec_DrawText(t2,x2,y2,fuente,color,tam,negrita);
		}

		private bool ComprobarFormulario()
		{	//funcionalidad auxiliar (correo)
			// All four checks run even after one fails, so the message lists every problem at
			// once. The comment box is not checked and may be empty.
			Util u = new Util();
			bool ret = true;
			string texto = "";
			if (Global.Idioma == "en")
			{
				texto = "Please fill the form out with the correct information:\n";
				if (txtDe.Text.Trim() == "")
				{
					texto += "Please write your name.\n";
					ret = false;
				}	
				// Names only need to be non-blank after trimming, while both addresses go through
				// Util.CheckEmail on the trimmed text.
				if (! u.CheckEmail(txtDeMail.Text.Trim()))
				{
					texto += "Your email address is not correct.\n";
					ret = false;
				}
				if (txtPara.Text.Trim() == "")
				{
					texto += "Please write your friend name.\n";
					ret = false;
				}	
				if (! u.CheckEmail(txtParaMail.Text.Trim()))
				{
					texto += "Your friend address is not correct.\n";
					ret = false;
				}
			}
			else
			{
				texto = "Por favor, rellene los datos correctamente: \n";
				if (txtDe.Text.Trim() == "")
				{
					texto += "Debes escribir tu nombre.\n";
					ret = false;
				}	
				if (! u.CheckEmail(txtDeMail.Text.Trim()))
				{
					texto += "Tu email no es correcto.\n";
					ret = false;
				}
				if (txtPara.Text.Trim() == "")
				{
					texto += "Escribe el nombre de tu amigo.\n";
					ret = false;
				}	
				if (! u.CheckEmail(txtParaMail.Text.Trim()))
				{
					texto += "El email de tu amigo no es correcto.\n";
					ret = false;
				}
			}
			// When every check passes, no message is shown and true is returned.
			if (!ret)
				MessageBox.Show (texto);
			
			return (ret);
		}
		#endregion
		#region Variables y Métodos MetaClient
		private void copyData_DataReceived(object sender, Common.DataReceivedEventArgs e)
		{
			// The cast assumes every message on the channel carries a Common.DataClass.
			Common.DataClass data = (Common.DataClass) e.Data;

			string comando= data.CommandLine;
			// IndexOf > 0 needs a '|' after at least one character. So "PRIMERPLANO|x" acts, while
			// a bare "PRIMERPLANO" or "|PRIMERPLANO" is ignored. Only the first field is read.
			if (comando.IndexOf("|")>0)
			{
				string[] campos = comando.Split('|');
				switch (campos[0]) 
				{
					case "PRIMERPLANO": 
						PrimerPlano();
						break;
					default:
						break;
				}
			}

		}
		#endregion
	}
}
