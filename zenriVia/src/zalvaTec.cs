using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using Common;

namespace zenriVia
{
	/// <summary>
	/// Summary description for Widget.
	/// </summary>
	public class zalvaTec : System.Windows.Forms.Form
	{
		/// <summary>
		/// Must equal the "Licencia" string in the embedded config resources. Any mismatch,
		/// including leaving this unset while the resource has a value, marks the widget as
		/// protected and shows credits after a drag.
		/// </summary>
		public static string LICENCIA="";
        private bool Protegido=false;

		private bool HideControls=false;
		private bool Dragable=true;
		private System.Drawing.Bitmap btmFondo=null;
		private System.Drawing.Bitmap btmCerrar=null;
		/// <summary>
		/// Layered window that actually paints the skin and receives the mouse. This form sits on
		/// top of it at the same location and only hosts the child controls.
		/// </summary>
		private zalvaTec.FrmBase objFrmBase=null;
		private System.Drawing.Bitmap btmLastBackground=null;
		private bool Iniciado=false;
		public int CerrarX1=0;
		public int CerrarX2=0;
		public int CerrarY1=0;
		public int CerrarY2=0;
		private System.Collections.ArrayList ListaAreas;
		struct Area
		{
			public string Nombre;
			public int X1;
			public int X2;
			public int Y1;
			public int Y2;
		}
		/// <summary>
		/// Set by Cerrar so that OnClosing does not close the base form and unregister the widget a
		/// second time.
		/// </summary>
		private bool cerrandoDesdeCerrar=false;
		public bool PudeCerrar=false;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public zalvaTec()
		{
			ListaAreas=new System.Collections.ArrayList();
			InitializeComponent();
			// Every instance is registered at construction and removed again in Dispose and on
			// closing.
			GestionWin.Add(this);
			StartPosition=FormStartPosition.Manual;
			this.LocationChanged += new System.EventHandler(zalvaTec_LocationChanged);
			this.Disposed += new System.EventHandler(Widget_Disposed);
			this.Load += new System.EventHandler(this.Widget_Load);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Name = "zalvaTec";

        }
        #endregion

        #region eventos delegados
        /// <summary>
        /// Evento zalvaTec_MouseEvent
        /// </summary>
		public event Delegates.WidgetMouseEventHandler zalvaTec_MouseEvent;

        /// <summary>
        /// Evento zalvaTec_BeforeClose
        /// </summary>
		public event Delegates.WidgetBeforeCloseHandler zalvaTec_BeforeClose;

        /// <summary>
        /// Evento zalvaTec_BeforeLoad
        /// </summary>
		public event Delegates.WidgetBeforeLoadHandler zalvaTec_BeforeLoad;

        /// <summary>
        /// Evento zalvaTec_AreaClick
        /// </summary>
		public event Delegates.WidgetAreaClick zalvaTec_AreaClick;
        /// <summary>
        /// Evento zalvaTec_AreaOver
        /// </summary>
		public event Delegates.WidgetAreaOver zalvaTec_AreaOver;

        /// <summary>
        /// Evento zalvaTec_AfterMoveLocation
        /// </summary>
		public event Delegates.WidgetAfterMoveLocation zalvaTec_AfterMoveLocation;

        /// <summary>
        /// Evento zalvaTec_BeforeMove
        /// </summary>
		public event Delegates.WidgetBeforeMove zalvaTec_BeforeMove;
        /// <summary>
        /// Evento zalvaTec_AfterMove
        /// </summary>
		public event Delegates.WidgetAfterMove zalvaTec_AfterMove;
        /// <summary>
        /// Evento zalvaTec_MouseOver
        /// </summary>
		public event Delegates.WidgetMouseOver zalvaTec_MouseOver;

        /// <summary>
        /// Evento zalvaTec_RightClick
        /// </summary>
		public event Delegates.WidgetRightClick zalvaTec_RightClick;
		#endregion

        protected override void Dispose(bool disposing)
		{
			GestionWin.Remove(this);
			base.Dispose(disposing);
		}

        #region events

        /// <summary>
        /// Evento al cargar la aplicacion
        /// </summary>
		private void Widget_Load(object sender, System.EventArgs e)
		{
			// Skipped in the designer because resource loading and window styling fail there.
			if(!this.DesignMode) //To avoid exceptions at design time.
			{
				// Abrimos licencia de los controles
				// Abrimos licencia y Valores del setup
				string lic="";
				Assembly asm = Assembly.GetExecutingAssembly();
				ResourceManager rm = new ResourceManager("zenriVia.config", asm);
				lic=rm.GetString("Licencia");
				// An unset or mismatching licence does not block loading; it only sets Protegido.
				if(LICENCIA!=lic)
				{
					Protegido=true;
				}
				if(this.BackgroundImage!=null)
				{
					// The designer's background image is taken over and cleared, so this form
					// never paints it; only the layered base window does.
					btmFondo=(System.Drawing.Bitmap)this.BackgroundImage;
				}
				this.BackgroundImage=null;
				// El evento
				if(zalvaTec_BeforeLoad!=null)
					zalvaTec_BeforeLoad();
				// Hidden during setup so the unstyled form never flashes on screen.
				this.Opacity = 0;
				if(btmFondo==null)
				{
					// Cargamos el background por defecto
					btmFondo=this.ImagenDeRecursos("zenriVia.images.default.png");
					StartPosition=FormStartPosition.CenterScreen;
				}
				// All four close coordinates at zero mean no close region is defined; the default
				// button image is then loaded for hover.
				if(!(DefinidoCerrar()))
				{
					PudeCerrar=false;
					btmCerrar=this.ImagenDeRecursos("zenriVia.images.bot_cerrar.png");
				}
				this.FormBorderStyle = FormBorderStyle.None;
				this.ShowInTaskbar = false;
				this.BackColor=Color.Fuchsia;
				// Fuchsia pixels of this form become see-through, so only the child controls show
				// over the base window.
				this.TransparencyKey=Color.Fuchsia;
				Construir();
				// Hooked only after construction, so the initial background assignment does not
				// trigger a replacement.
				this.BackgroundImageChanged += new System.EventHandler(zalvaTec_BackgroundImageChanged);
				// Opacity is a fraction, so any value of 1 or more is fully opaque; 100 acts the
				// same as 1.
				this.Opacity = 100;
			}
		}

		private bool DefinidoCerrar()
		{
			// A region that starts at the origin but has any nonzero corner still counts as
			// defined.
			if((CerrarX1==0)&&(CerrarY1==0)&&(CerrarX2==0)&&(CerrarY2==0))
			{
				return(false);
			}
			else
			{
				return(true);
			}
		}



		private void zalvaTec_BackgroundImageChanged(object sender, System.EventArgs e)
		{
			// Reassigning BackgroundImage is redirected to the layered window; clearing it
			// re-raises this event with null, which CambiarFondo ignores.
			System.Drawing.Bitmap Fondo=(System.Drawing.Bitmap)this.BackgroundImage;
			this.BackgroundImage=null;
			CambiarFondo(Fondo);
		}

		private void zalvaTec_LocationChanged(object sender, System.EventArgs e)
		{
			// Guarded until Construir has created the base form; the base form mirrors this in the
			// other direction.
			if(Iniciado)
			{
				objFrmBase.Location=this.Location;
			}
		}

		
        /// <summary>
        /// Evento de limpieza 
        /// </summary>
		private void Widget_Disposed(object sender, System.EventArgs e)
		{
			if(objFrmBase!=null)
			{
				objFrmBase.Close();
			}
		}
        #endregion

        /// <summary>
        /// Construir el widget
        /// </summary>
		private void Construir()
		{
			// The widget size always follows the background bitmap.
			this.Width=btmFondo.Width;
			this.Height=btmFondo.Height;
			objFrmBase=new zalvaTec.FrmBase(btmFondo,this);
			objFrmBase.CerrarX1=this.CerrarX1;
			objFrmBase.CerrarY1=this.CerrarY1;
			objFrmBase.CerrarX2=this.CerrarX2;
			objFrmBase.CerrarY2=this.CerrarY2;
			objFrmBase.Location=this.Location;
			if(this.TopMost)
				objFrmBase.TopMost=true;
			// Making the base form the owner keeps this form above it and lets the two minimize
			// and close together.
			this.Owner=objFrmBase;
			objFrmBase.Show();
			// Subscribed after Show, so messages during the first show are not forwarded.
			objFrmBase.EventoRaton+=new zalvaTec.BaseEventoRatonHandler(objFrmBase_EventoRaton);
			Iniciado=true;
		}

        /// <summary>
        /// Cambiar el fondo del form
        /// </summary>
		private void CambiarFondo(System.Drawing.Bitmap nuevoFondo)
		{
			// A null background is ignored. The old bitmap is disposed and a clone kept, so the
			// caller still owns the bitmap it passed in.
			if(nuevoFondo!=null)
			{
				btmFondo.Dispose();
				btmFondo=(System.Drawing.Bitmap)nuevoFondo.Clone();
				if(objFrmBase!=null)
				{
					objFrmBase.Fondo.Dispose();
					// Size is changed only on mismatch to avoid extra layout and location events.
					if((this.Width!=btmFondo.Width)||(this.Height!=btmFondo.Height))
					{
						this.Width=btmFondo.Width;
						this.Height=btmFondo.Height;
					}
					// Both forms share the same bitmap instance after this, which is why the
					// base's old one is disposed first.
					objFrmBase.Fondo=btmFondo;
					objFrmBase.SetBitmap(btmFondo);
				}
				GC.Collect();
			}
		}

        /// <summary>
        /// Obtiene una imagen de los recursos
        /// </summary>
        /// <param name="nombreRecurso">Nombre imagen</param>
        /// <returns>Bitmap imagen obtenida</returns>
		private Bitmap ImagenDeRecursos(string nombreRecurso)
		{
			// Resources are read from the library's own assembly, not the caller's. A missing name
			// gives a null stream, and FromStream then fails.
			Stream myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(nombreRecurso);
			return((Bitmap)Image.FromStream(myStream));
		}

		#region Funciones y PROCEDIMIENTOS Publicos
        /// <summary>
        /// Color RGB
        /// </summary>
        /// <param name="txtColor">string de color</param>
        /// <returns>Color seleccionado</returns>
		private Color ColorRGB(string txtColor)
		{
			try
			{
				// Expects six hex digits RRGGBB without a prefix, e.g. "FF8000" gives 255,128,0.
				// Short or non-hex input falls back to gray.
				int R=(int)Convert.ToUInt32(txtColor.Substring(0,2),16);
				int G=(int)Convert.ToUInt32(txtColor.Substring(2,2),16);
				int B=(int)Convert.ToUInt32(txtColor.Substring(4,2),16);
				return(Color.FromArgb(R,G,B));
			}
			catch
			{
				return(Color.Gray);
			}

		}
        /// <summary>
        /// Detectar eventos en la ventana
        /// </summary>
        /// <param name="m">Evento</param>
		private void objFrmBase_EventoRaton(Message m)
		{
			if (zalvaTec_MouseEvent != null)
				zalvaTec_MouseEvent(m);
		}
		protected override void OnClosing(CancelEventArgs e)
		{
			if(!(cerrandoDesdeCerrar))
			{
				// A user close, as opposed to Cerrar, must also take down the credits window and
				// the base form, and unregister the widget.
				if(objFrmBase.winCreditos!=null)
				{
					objFrmBase.winCreditos.Close();
				}
				objFrmBase.Close();
				GestionWin.Remove(this);
			}
			base.OnClosing (e);
		}
		/// <summary>
		/// Cerrar widget
		/// </summary>
		public void Cerrar()
		{
			// The before-close handler runs before anything is torn down, so it can still use both
			// forms.
			cerrandoDesdeCerrar=true;
			if (zalvaTec_BeforeClose != null)
				zalvaTec_BeforeClose();
			objFrmBase.Close();
			GestionWin.Remove(this);
			this.Close();
		}
		/// <summary>
		/// Hacer el move active
		/// </summary>
		/// <param name="value"></param>
		public void zalvaTec_Dragable(bool value)
		{
			this.Dragable=value;
		}

		/// <summary>
		/// Hacer el TopMost
		/// </summary>
		public void zalvaTec_TopMost()
		{
			objFrmBase.TopMost=true;
			this.TopMost=true;
		}
		public void zalvaTec_TopMost(bool valor)
		{
			objFrmBase.TopMost=valor;
			this.TopMost=valor;
		}

		/// <summary>
		/// Activar el widget
		/// </summary>
		public void zalvaTec_Activate()
		{
			objFrmBase.Activate();
			this.Activate();
		}

        /// <summary>
        /// Cambiar fondo de window
        /// </summary>
        /// <param name="bitFondo">new fondo</param>
		public void zalvaTec_CambiarFondo(System.Drawing.Bitmap bitFondo)
		{
			CambiarFondo(bitFondo);
		}

        /// <summary>
        /// Obtiene el fondo de la venta
        /// </summary>
        /// <returns>Fondo bitmap</returns>
		public System.Drawing.Bitmap zalvaTec_Fondo()
		{
			return(objFrmBase.Fondo);
		}

        /// <summary>
        /// Captura form
        /// </summary>
        /// <returns></returns>
		public System.Drawing.Bitmap zalvaTec_Capture()
		{
			return(objFrmBase.CapturaShot());
		}
        /// <summary>
        /// Anadir area de click
        /// </summary>
        /// <param name="Nombre">El nombre del área</param>
        /// <param name="X1"></param>
        /// <param name="Y1"></param>
        /// <param name="X2"></param>
        /// <param name="Y2"></param>
		public void zalvaTec_AddAreaClick(string Nombre,int X1,int Y1,int X2,int Y2)
		{
			Area ar= new Area();
			// Duplicate names are allowed. Lookup returns the first match in insertion order, but
			// removal drops the last match.
			ar.Nombre=Nombre;
			ar.X1=X1;
			ar.X2=X2;
			ar.Y1=Y1;
			ar.Y2=Y2;
			ListaAreas.Add(ar);
		}

        /// <summary>
        /// Remove area click
        /// </summary>
        /// <param name="Nombre">nombre área</param>
		public void zalvaTec_RemoveAreaClick(string Nombre)
		{
			Area ar;
			int Index=-1;
			for(int i=0;i<ListaAreas.Count;i++)
			{
				ar=(Area)ListaAreas[i];
				if(ar.Nombre==Nombre)
					Index=i;
			}
			if(Index!=-1)
			{
				ListaAreas.RemoveAt(Index);
			}
		}

        /// <summary>
        /// Cierra una instancia de zalvaTec
        /// </summary>
        /// <param name="formName">Nombre de la ventana</param>
		public void zalvaTec_CloseForm(string formName)
		{
			GestionWin.Close(formName);
		}
        /// <summary>
        /// Cerrar windows except
        /// </summary>
        /// <param name="listForms">lista de ventanas</param>
		public void zalvaTec_CloseAllExcept(string[] listForms)
		{
			GestionWin.CloseAllExcept(listForms);
		}
        /// <summary>
        /// Cierra todas las ventanas
        /// </summary>
		public void zalvaTec_CloseAllOpened()
		{
			GestionWin.CloseAllOpened();
		}

        /// <summary>
        /// Oculta todas las ventanas
        /// </summary>
		public void zalvaTec_OcultarTodo()
		{
			GestionWin.OcultarTodo();
		}

        /// <summary>
        /// Muestra todas las ventanas
        /// </summary>
		public void zalvaTec_MostrarTodo()
		{
			GestionWin.MostrarTodo();
		}
	
		/// <summary>
		/// Devolver referencia 
		/// </summary>
		/// <param name="formName"></param>
		/// <returns></returns>
		public Form zalvaTec_FormRef(string formName)
		{
			return(GestionWin.Valor(formName));
		}
        /// <summary>
        /// Esconde los controles del widget
        /// </summary>
		public void zalvaTec_HideControls()
		{
			// Hides only this control layer; the skin on the base window stays visible.
			// HideControls also stops captures from drawing controls.
			this.Opacity=0;
			HideControls=true;
		}
        /// <summary>
        /// Muestra los controles
        /// </summary>
		public void zalvaTec_ShowControls()
		{
			this.Opacity=100;
			HideControls=false;
		}

        /// <summary>
        /// Cambiar la opacidad
        /// </summary>
        /// <param name="Opacity"></param>
		public void zalvaTec_Opacity(int Opacity)
		{
			// Values outside 0 to 255 are ignored. The stored background is not changed; only the
			// displayed alpha is.
			if((Opacity>=0)&&(Opacity<=255))
			{
				System.Drawing.Bitmap fondo=(System.Drawing.Bitmap)objFrmBase.Fondo.Clone();
				objFrmBase.SetBitmap(fondo,(byte)Opacity);
				fondo.Dispose();
			}
		}

        /// <summary>
        /// Dibujar una imagen en el fondo
        /// </summary>
        /// <param name="drawBitmap">Imagen</param>
        /// <param name="posX"></param>
        /// <param name="PosY"></param>
		public void zalvaTec_DrawImage(System.Drawing.Bitmap drawBitmap,int posX,int PosY)
		{
			System.Drawing.Bitmap fondo;
			Dibuja a=new Dibuja();
			fondo=(System.Drawing.Bitmap)objFrmBase.Fondo.Clone();
			// Keeps the background before this drawing so zalvaTec_ClearImage can undo only the
			// most recent draw.
			if(btmLastBackground!=null) btmLastBackground.Dispose();
			btmLastBackground=(System.Drawing.Bitmap)fondo.Clone();
			a.PonImagen(fondo,drawBitmap,posX,PosY);
			CambiarFondo(fondo);
			fondo.Dispose();
		}

        /// <summary>
        /// set de visibilidad
        /// </summary>
        /// <param name="value">valor</param>
		public void zalvaTec_Visible(bool value)
		{
			objFrmBase.Visible=value;
			this.Visible=value;
		}

        /// <summary>
        /// Borra los cambios
        /// </summary>
		public void zalvaTec_ClearImage()
		{
			// Does nothing before the first drawing. Repeated calls restore the same snapshot.
			if(btmLastBackground!=null)
			{
				CambiarFondo(btmLastBackground);
			}
		}

        /// <summary>
        /// Dibuja texto en la ventana
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="posX"></param>
        /// <param name="PosY"></param>
		public void zalvaTec_DrawText(string Text,int posX,int PosY)
		{
			System.Drawing.Bitmap fondo=(System.Drawing.Bitmap)objFrmBase.Fondo.Clone();
			if(btmLastBackground!=null) btmLastBackground.Dispose();
			btmLastBackground=(System.Drawing.Bitmap)fondo.Clone();
			Dibuja a=new Dibuja();
			a.PosX=posX;
			a.PosY=PosY;
			a.PonTexto(fondo,Text);
			CambiarFondo(fondo);
			fondo.Dispose();
		}
       
		/// <summary>
		/// Dibuja un texto en el background
		/// </summary>
		/// <param name="Text"></param>
		/// <param name="posX"></param>
		/// <param name="PosY"></param>
		/// <param name="Font"></param>
		/// <param name="RGBFont"></param>
		/// <param name="FontSize"></param>
		/// <param name="Shadow"></param>
		public void zalvaTec_DrawText(string Text,int posX,int PosY,string Font,string RGBFont,int FontSize,bool Shadow)
		{
			System.Drawing.Bitmap fondo=(System.Drawing.Bitmap)objFrmBase.Fondo.Clone();
			if(btmLastBackground!=null) btmLastBackground.Dispose();
			btmLastBackground=(System.Drawing.Bitmap)fondo.Clone();
			Dibuja a=new Dibuja();
			a.PosX=posX;
			a.PosY=PosY;
			a.Sombra=Shadow;
			a.Fuente=Font;
			a.ColorFuente=RGBFont;
			a.Tamano=FontSize;
			a.PonTexto(fondo,Text);
			CambiarFondo(fondo);
			fondo.Dispose();
		}
        /// <summary>
        /// Oculta el widget de la barra de tareas
        /// </summary>
		public void zalvaTec_HideFromTaskList()
		{
			// Window style can be changed only after Load has created the base form. Before that,
			// a message box is shown instead.
			if(objFrmBase!=null)
			{
				this.ShowInTaskbar = false;
				int style=Win32.GetWindowLong(this.Handle, -20);
				// The bit is OR-ed into the existing extended style of both windows, so other
				// style bits are kept.
				Win32.SetWindowLong(this.Handle, -20, style | (int)ExtendedWindowStyleFlags.WS_EX_TOOLWINDOW);
				objFrmBase.ShowInTaskbar = false;
				style=Win32.GetWindowLong(objFrmBase.Handle, -20);
				Win32.SetWindowLong(objFrmBase.Handle, -20, style | (int)ExtendedWindowStyleFlags.WS_EX_TOOLWINDOW);
			}
			else
			{
				string desc="Este metodo debe ser aplicado después del Load";
				System.Windows.Forms.MessageBox.Show("zalvaTec_HideFromTaskList: "+desc);
			}
		}
		#endregion
		#region Funciones Y Procedimientos Privados
        /// <summary>
        /// Check area click
        /// </summary>
        /// <param name="X1"></param>
        /// <param name="Y1"></param>
        /// <param name="X2"></param>
        /// <param name="Y2"></param>
        /// <returns>string</returns>
		private string CheckAreaClick(int X1,int Y1,int X2,int Y2)
		{
			Area ar;
			if(ListaAreas.Count>0)
			{
				for(int i=0;i<ListaAreas.Count;i++)
				{
					ar=(Area)ListaAreas[i];
					// The edges count as outside, e.g. an area 10..20 matches X from 11 to 19. An
					// empty string means no area; the first matching area in the list wins.
					if((X1>ar.X1)&&(X2<ar.X2))
					{
						if((Y1>ar.Y1)&&(Y2<ar.Y2))
						{
							return(ar.Nombre);
						}
					}
				}
			}
			return("");
		}
		#endregion

		public virtual void cambiaCursor(Cursor elCursor)
		{
			this.Cursor = elCursor;
		}

		#region Formulario internal de zalvaTec
		/// <summary>
		/// Clase para crear una capa transparente que hará que puedan detectarse los eventos del ratón
		/// </summary>
		internal class FrmBase : System.Windows.Forms.Form
		{
			#region delegate y protected
			protected override CreateParams CreateParams 
			{
				get 
				{
					const int WS_EX_LAYERED = 0x00080000;
					CreateParams ParentParams = base.CreateParams;
					// The base form is created as a layered window so UpdateLayeredWindow can draw
					// per-pixel alpha.
					ParentParams.ExStyle |= WS_EX_LAYERED;
					return ParentParams;
				}
			}

			#region eventos delegados
			/// <summary>
			/// Evento habilitado para el WndProc
			/// </summary>
			public event zalvaTec.BaseEventoRatonHandler EventoRaton;
			#endregion
			/// <summary>
			/// Métodos del padre
			/// </summary>
			/// <param name="bitmap"></param>
			public void SetBitmap(Bitmap bitmap)
			{
				SetBitmap(bitmap, 255);
			}

			/// <summary>
			/// Pushes the bitmap to the layered window with per-pixel alpha and a whole-window
			/// opacity from 0 to 255. Only 32-bit ARGB bitmaps are accepted; anything else throws
			/// before any GDI handle is taken.
			/// </summary>
			public void SetBitmap(Bitmap bitmap, byte opacity)
			{
				if(bitmap.PixelFormat != PixelFormat.Format32bppArgb)
					throw new ApplicationException("The bitmap must be 32ppp with alpha-channel.");

				IntPtr screenDc = Win32.GetDC(IntPtr.Zero);
				IntPtr memDc = Win32.CreateCompatibleDC(screenDc);
				IntPtr hBitmap = IntPtr.Zero;
				IntPtr oldBitmap = IntPtr.Zero;

				try
				{
					// The GDI handle is created with a fully transparent background so the alpha
					// channel survives.
					hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));  // grab a GDI handle from this GDI+ bitmap
					oldBitmap = Win32.SelectObject(memDc, hBitmap);

					Win32.Size size = new Win32.Size(bitmap.Width, bitmap.Height);
					Win32.Point pointSource = new Win32.Point(0, 0);
					// Drawing at the current Left/Top keeps the window in place while its image
					// changes.
					Win32.Point topPos = new Win32.Point(Left, Top);

					Win32.BLENDFUNCTION blend = new Win32.BLENDFUNCTION();
					blend.BlendOp = Win32.AC_SRC_OVER;
					blend.BlendFlags = 0;
					blend.SourceConstantAlpha = opacity;
					blend.AlphaFormat = Win32.AC_SRC_ALPHA;

					try
					{
						// Failures here are swallowed, so the window keeps its previous image
						// instead of raising an exception during design.
						Win32.UpdateLayeredWindow(Handle, screenDc, ref topPos, ref size, memDc, ref pointSource, 0, ref blend, Win32.ULW_ALPHA);
					}
					catch
					{
						// Aquí salta el error de siempre durante en design.
					}
				}
				finally
				{
					Win32.ReleaseDC(IntPtr.Zero, screenDc);
					if(hBitmap != IntPtr.Zero)
					{
						Win32.SelectObject(memDc, oldBitmap);
						Win32.DeleteObject(hBitmap);
					}
					Win32.DeleteDC(memDc);
				}
			}
			#endregion
			public zalvaTec FrmSuperior;
			public System.Drawing.Bitmap Fondo;
			private bool Movimiento=false;
			private System.Windows.Forms.Timer cronoBotonCerrar=null;
			private bool activoBotonCerrar=false;
			private System.Drawing.Bitmap tempFondo;
			private int botX1=0;
			private int botY1=0;
			private int botX2=0;
			private int botY2=0;
			public int CerrarX1=0;
			public int CerrarX2=0;
			public int CerrarY1=0;
			public int CerrarY2=0;
			public quaverexCreditos.creditos winCreditos;
			private System.ComponentModel.Container components = null;
			/// <summary>
			/// Crear el form y componentes necesarios
			/// </summary>
			/// <param name="btmFondo">Bitmap de fondo</param>
			/// <param name="FrmSuperior">Widget principal</param>
			public FrmBase(System.Drawing.Bitmap btmFondo,zalvaTec FrmSuperior)
			{
				// The base form works on its own clone of the background.
				Fondo=(System.Drawing.Bitmap)btmFondo.Clone();
				this.FrmSuperior=FrmSuperior;
				components = new System.ComponentModel.Container();
				FormBorderStyle = FormBorderStyle.None;
				ShowInTaskbar = false;
				StartPosition=FormStartPosition.Manual;
				Width = Fondo.Width;
				Height = Fondo.Height;
				SetBitmap(Fondo);
				// The hide timer exists only when PudeCerrar is false; PonBotonCerrar relies on
				// it.
				if(!FrmSuperior.PudeCerrar)
				{
					cronoBotonCerrar=new System.Windows.Forms.Timer();
					// The default close button disappears 4 seconds after it is shown unless the
					// mouse hovers again.
					cronoBotonCerrar.Interval=4000;//4 segundos
					cronoBotonCerrar.Tick+=new EventHandler(cronoBotonCerrar_Tick);
				}
			}

			/// <summary>
			/// Clean up any resources being used.
			/// </summary>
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
			#region funciones y procedimientos
			/// <summary>
			/// Captura la imagen y coloca como fondo en el form
			/// </summary>
			public void CapturaForm()
			{
				if(!FrmSuperior.HideControls)
				{
					System.Drawing.Bitmap img=null,imgTex=null;
					System.Drawing.Graphics Canvas;
					imgTex=(System.Drawing.Bitmap)Fondo.Clone();
					Canvas=System.Drawing.Graphics.FromImage(imgTex);
					// Each child control is captured and painted at its own position, with fuchsia
					// turned transparent to match the form's transparency key.
					foreach(Control MyControl in FrmSuperior.Controls)
					{
						img=LibCapture.Capture.Control(MyControl);
						img.MakeTransparent(Color.Fuchsia);
						Canvas.DrawImage(img,MyControl.Left,MyControl.Top,MyControl.Width,MyControl.Height);
						if(img!=null)
							img.Dispose();
					}
					SetBitmap(imgTex);
					if(img!=null)
						img.Dispose();
					imgTex.Dispose();
					Canvas.Dispose();
				}
			}

			/// <summary>
			/// Capturar la imagen y devolverla.
			/// </summary>
			/// <returns></returns>
			public System.Drawing.Bitmap CapturaShot()
			{
				if(!FrmSuperior.HideControls)
				{
					System.Drawing.Bitmap img=null;
					Bitmap imgTex=null;
					Graphics Canvas;
					imgTex=(System.Drawing.Bitmap)Fondo.Clone();
					Canvas=System.Drawing.Graphics.FromImage(imgTex);
					foreach(Control MyControl in FrmSuperior.Controls)
					{
						img=LibCapture.Capture.Control(MyControl);
						img.MakeTransparent(Color.Fuchsia);
						Canvas.DrawImage(img,MyControl.Left,MyControl.Top,MyControl.Width,MyControl.Height);
						img.Dispose();
					}
					Canvas.Dispose();
					return(imgTex);
				}
				else
				{
					return((System.Drawing.Bitmap)Fondo.Clone());
				}
			}
			/// <summary>
			/// Cerrar la aplicacion
			/// </summary>
			private void Cerrar()
			{
				if(winCreditos!=null)
				{
					winCreditos.Close();
				}
				FrmSuperior.Cerrar();
			}
			/// <summary>
			/// Mostrar los creditos
			/// </summary>
			private void MostrarCreditos()
			{
				if(FrmSuperior.Protegido)
				{
					if(!(quaverexCreditos.creditos.winCreditosVisible))
					{
						winCreditos=new quaverexCreditos.creditos(FrmSuperior);
						winCreditos.Show();
						quaverexCreditos.creditos.winCreditosVisible=true;
					}
				}
			}
			/// <summary>
			/// Poner boton para cerrar el widget
			/// </summary>
			private void PonBotonCerrar()
			{
				// The button is drawn on a copy, so Fondo stays clean and the tick can restore it.
				if(tempFondo!=null) tempFondo.Dispose();
				tempFondo=(Bitmap)Fondo.Clone();
				if(!(activoBotonCerrar))
				{
					activoBotonCerrar=true;
					botX1=Fondo.Width-FrmSuperior.btmCerrar.Width;
					botX2=Fondo.Width;
					botY1=0;
					botY2=FrmSuperior.btmCerrar.Height;
					Dibuja dt=new Dibuja();
					dt.PonImagen(tempFondo,FrmSuperior.btmCerrar,botX1,botY1);
					this.SetBitmap(tempFondo);
					cronoBotonCerrar.Start();
				}
			}
			/// <summary>
			/// controlar el boton de cerrar
			/// </summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void cronoBotonCerrar_Tick(object sender, EventArgs e)
			{
				// One-shot: the timer stops on its first tick and restarts only when the button is
				// shown again.
				cronoBotonCerrar.Stop();
				if(activoBotonCerrar)
				{
					activoBotonCerrar=false;
					this.SetBitmap(Fondo);
				}
			}
			private void EventoDetener()
			{
				if(FrmSuperior.zalvaTec_AfterMoveLocation!=null)
				{
					FrmSuperior.zalvaTec_AfterMoveLocation(Location.X,Location.Y);
				}
			}
			#endregion
			#region eventos internos
			protected override void OnKeyDown(KeyEventArgs e)
			{
				// Key and wheel input arrive at the base form because it takes the mouse, so they
				// are passed up to the widget.
				FrmSuperior.OnKeyDown(e);
			}
			protected override void OnMouseWheel(MouseEventArgs e)
			{
				FrmSuperior.OnMouseWheel(e);
			}
			protected override void OnLocationChanged(EventArgs e)
			{
				base.OnLocationChanged (e);
				// Keeps the control layer aligned with the skin while it is dragged.
				if(FrmSuperior.Iniciado)
				{
					FrmSuperior.Location=this.Location;
				}
			}

			/// <summary>
			/// metodo para detectar tos los eventos del ratón desde dentro del form
			/// </summary>
			/// <param name="m"></param>
			protected override void WndProc(ref Message m)
			{
				// Leer si debemos cargar el boton cerrar
				int posX=System.Windows.Forms.Cursor.Position.X-this.Left;
				int posY=System.Windows.Forms.Cursor.Position.Y-this.Top;
				// The area name is resolved on every message, so a click and a hover see the same
				// region for the same cursor position.
				string nombreClick=FrmSuperior.CheckAreaClick(posX,posY,posX,posY);
				// Mouse-down branch. The order matters: the close region is tested first, then a
				// named area, and only then a drag. This way a click on the close button or an
				// area never starts a move.
				if(m.Msg==0xA1)
				{
					// Levantar evento
					if(EventoRaton!=null)
						EventoRaton(m);
					if(FrmSuperior.DefinidoCerrar())
					{
						if((posX>CerrarX1)&&(posX<CerrarX2)&&(posY>CerrarY1)&&(posY<CerrarY2))
						{
							Cerrar();
							// Returning here skips base processing, so the closed window gets no
							// further handling of this message.
							return;
						}
						else
						{
							FrmSuperior.zalvaTec_Activate();
						}
					}
					else if(activoBotonCerrar)
					{
						if((posX>botX1)&&(posX<botX2)&&(posY>botY1)&&(posY<botY2))
						{
							Cerrar();
							return;
						}
					}
					else
					{
						FrmSuperior.zalvaTec_Activate();
					}
					if(nombreClick!="")
					{
						if(FrmSuperior.zalvaTec_AreaClick!=null)
						{
							FrmSuperior.zalvaTec_AreaClick(nombreClick);
						}
						// Returning without setting a result keeps the press from becoming a drag
						// of the window.
						return;//Salta al click sobre un botón y evita el move
					}
					if(FrmSuperior.Dragable)
					{
						// Anadir evento
						if(FrmSuperior.zalvaTec_BeforeMove!=null)
							FrmSuperior.zalvaTec_BeforeMove();
						// Before dragging, the child controls are baked into this layer's image
						// and the upper form is hidden. The whole widget then moves as one bitmap
						// instead of two windows lagging each other.
						CapturaForm();
						FrmSuperior.Opacity=0;
						Movimiento=true;
					}
					else
					{
						return;
					}
					// Setting this result tells the system to treat the press as a drag of the
					// window itself.
					m.Result = (System.IntPtr)2;
				}
				else if(m.Msg==0xA4)
				{
					if(FrmSuperior.zalvaTec_RightClick!=null)
					{
						FrmSuperior.zalvaTec_RightClick(posX,posY);
					}
					return;
				}
				else if(m.Msg==0xA3)
				{
					// This message is swallowed, so it never reaches the base handler.
					return;
				}
				else if(m.Msg==0xA0)
				{
					// Levantar evento
					if(EventoRaton!=null)
						EventoRaton(m);
					// Hover branch. A configured close rectangle only changes the cursor. Without
					// one, the first hover paints the default close button and starts its timer.
					if(FrmSuperior.DefinidoCerrar())
					{
						if((posX>CerrarX1)&&(posX<CerrarX2)&&(posY>CerrarY1)&&(posY<CerrarY2))
						{
							FrmSuperior.cambiaCursor(Cursors.Hand);
						}
					}
					else if(activoBotonCerrar)
					{
						if((posX>botX1)&&(posX<botX2)&&(posY>botY1)&&(posY<botY2))
						{
							FrmSuperior.cambiaCursor(Cursors.Hand);
						}
					}
					else
					{
						PonBotonCerrar();
					}
					if(nombreClick!="")
					{
						if(FrmSuperior.zalvaTec_AreaOver!=null)
							FrmSuperior.zalvaTec_AreaOver(nombreClick);
						FrmSuperior.cambiaCursor(Cursors.Hand);
					}
				}
				// This is also where a drag ends. The first message after Movimiento was set
				// restores the plain background, shows the upper form again and raises the
				// after-move events.
				if(m.Msg==0x84)
				{
					// Returning a fixed result for every position makes the whole surface behave
					// like a title bar; that is what lets it be dragged.
					m.Result = (System.IntPtr)2;
					// El evento
					if(FrmSuperior.zalvaTec_MouseOver!=null)
						FrmSuperior.zalvaTec_MouseOver();
					// Fin evento
					if((FrmSuperior.Dragable)&&(Movimiento))
					{
						this.SetBitmap(Fondo);
						if(!FrmSuperior.HideControls)
							FrmSuperior.Opacity=100;
						Movimiento=false;
						EventoDetener();
						// el dato
						if(!FrmSuperior.PudeCerrar)
						{
							if(activoBotonCerrar)
							{
								cronoBotonCerrar.Stop();
								activoBotonCerrar=false;
								PonBotonCerrar();
							}
						}
						// Credits are shown only when the licence check failed, and only if none
						// are already open.
						MostrarCreditos();
						if(FrmSuperior.zalvaTec_AfterMove!=null)
							FrmSuperior.zalvaTec_AfterMove();
					}

				}
				else base.WndProc (ref m);

			}
			#endregion
		}
		#endregion

		/// <summary>
		/// Delegate habilitado para el WndProc
		/// </summary>
		public delegate void BaseEventoRatonHandler(Message m);
	}
}
