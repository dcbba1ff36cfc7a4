namespace FenriRen
{
	using System;
    	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Drawing.Drawing2D;

	/// <summary>
	///
	/// Clase con utilidades para dibujar informacion sobre imagenes
	/// incluyendo texto, lineas, rectangulos
	/// 	
	/// </summary>
	public class Dibuja
	{
		/// <summary>
		/// Text settings read by PonTexto. Fuente and Tamano are turned into new fonts on every
		/// PonTexto and AnchoFuente call, so a change takes effect on the next draw.
		/// </summary>
		public string Fuente;
		public string ColorFuente;
		public int Tamano;
		public bool Sombra;
		public int PosX;
		public int PosY;
		public Font drawFont;
		public Font drawSFont;
		public bool Center;
		public int OffSetX;
		public bool Wrap;
    
		public Dibuja() 
		{
			Fuente = "Arial";
			Tamano = 12;
			// The colour is six hex digits, RRGGBB, with no leading '#', which is the form
			// ColorRGB parses.
			ColorFuente = "FFFFFF";
			Sombra = true;
			Center = false;        
			PosX = 10;
			PosY = 10;
			OffSetX = 0;
			Wrap = false;
            		drawSFont = new Font(Fuente, Tamano, FontStyle.Bold);
			drawFont = new Font(Fuente, Tamano, FontStyle.Bold);
		}

		/// <summary>
		/// Reads the first six characters as hex pairs. For example, "FF8000" gives R=255, G=128,
		/// B=0. Any further characters are ignored and alpha is always 255. A null, short or
		/// non-hex string surfaces as InvalidCastException.
		/// </summary>
		public System.Drawing.Color ColorRGB(string txtColor)
		{

			try 
			{
				int R = Convert.ToInt32 (Convert.ToUInt32(txtColor.Substring(0,2),16) );
				int G = Convert.ToInt32 (Convert.ToUInt32(txtColor.Substring(2,2),16) );
				int B = Convert.ToInt32 (Convert.ToUInt32(txtColor.Substring(4,2),16) );

				return System.Drawing.Color.FromArgb(R, G, B);
			}	
			catch
			{
				throw new System.InvalidCastException("Color RGB no valido");
			}
		}

		
		//Acepta medios con trasparencia
		/// <summary>
		/// 
		/// Coloca una imagen en uan posicion determinada sobre la imagen base
		/// </summary>
		/// <param name="BitBase">Imagen base</param>
		/// <param name="BitImagen">Imagen a colocar</param>
		/// <param name="PosX">Posicion en X </param>
		/// <param name="PosY">Posicion en Y</param>
		/// <returns>Imagen modificada</returns>
		public Bitmap PonImagen(Bitmap BitBase, Bitmap BitImagen, int PosX, int PosY)
		{
			// PosX and PosY here are the parameters, not the fields, so the text position is left
			// unchanged. The image is drawn at its own size and its transparency blends over
			// BitBase, which is changed in place and also returned.
			Graphics Grafico = Graphics.FromImage(BitBase);
			Grafico.DrawImage(BitImagen,PosX,PosY,BitImagen.Width,BitImagen.Height);
			Grafico.Dispose();
			return BitBase;
		}

		/// <summary>
		/// Pone un cuadrado sobre la imagen determinada
		/// </summary>
		/// <param name="BitBase">Imagen base</param>
		/// <param name="color">Color del cuadro en RGB string</param>
		/// <returns>Imagen modificada</returns>
		public Bitmap PonCuadrado(Bitmap BitBase, string color)
		{
	
			Color rgb = ColorRGB(color);
			Graphics Grafico = Graphics.FromImage(BitBase);
			SolidBrush Pincel = new SolidBrush(rgb);
			// The square is always 15x15 px, placed 5 px right of the current text position set by
			// Posicionar.
			Grafico.FillRectangle(Pincel, PosX + 5, PosY, 15, 15);
			Grafico.Dispose();		
			Pincel.Dispose();
			return BitBase;
		}

		/// <summary>
		/// Pone un rectangulo sobre la imagen determinada
		/// </summary>
		/// <param name="BitBase">Imagen base</param>
		/// <param name="color">Color del cuadro en RGB string</param>
		/// <param name="iniX">Origen en X</param>
		/// <param name="iniY">Origen en Y</param>
		/// <param name="finX">Fin en X</param>
		/// <param name="finY">Fin en Y</param>
		/// <returns>Imagen modificada</returns>
		public Bitmap PonRectangulo(Bitmap BitBase, string color, int iniX, int iniY, int finX, int finY)
		{

			Color rgb = ColorRGB(color);
			Graphics Grafico = Graphics.FromImage(BitBase);
			SolidBrush Pincel = new SolidBrush(rgb);
			Grafico.FillRectangle(Pincel,iniX , iniY, finX - iniX, finY - iniY);
			Grafico.Dispose();
			Pincel.Dispose();
			
			return BitBase;
		}

		/// <summary>
		/// Define la posicion del texto sobre la imagen
		/// </summary>
		/// <param name="X">Posicion en X</param>
		/// <param name="Y">Posicion en Y</param>
		public void Posicionar(int X,int Y)
		{
			this.PosX = X;
			this.PosY = Y;
		}

		/// <summary>
		/// Coloca el texto sobre la imagen con los parametros definidos
		/// </summary>
		/// <param name="BitBase">Imagen base</param>
		/// <param name="Texto">Texto a colocar</param>
		/// <returns>Imagen modificada</returns>
		public Bitmap PonTexto(Bitmap BitBase, string Texto)
		{

			Color Letras = this.ColorRGB(this.ColorFuente);             
			Graphics Grafico = Graphics.FromImage(BitBase);			
			Grafico.SmoothingMode = SmoothingMode.HighQuality;
            		
			drawSFont.Dispose();
			drawFont.Dispose();
			drawSFont = new Font(this.Fuente, Tamano, FontStyle.Bold);
			drawFont = new Font(this.Fuente, Tamano, FontStyle.Bold);
            
			// Centring overwrites the PosX field, so the centred X stays after Center is turned
			// off, until Posicionar is called.
			if (Center)
			{	SizeF tam = AnchoFuente(BitBase, Texto);
				int Ancho = (int) tam.Width;
				// Only half of OffSetX is applied. For example, width 300, text 100 and OffSetX 20
				// give (300-100)/2 + 10 = 110.
				this.PosX = ((BitBase.Width - Ancho) / 2) + OffSetX / 2;
				
			}

			// The shadow is drawn first so the text covers it. It sits one pixel down and right,
			// in grey with alpha 205, and never wraps.
			if (Sombra)
			{
				SolidBrush pincelSombra = new SolidBrush(Color.FromArgb(205, 107, 107, 109));
				StringFormat drawformatS = new StringFormat();						
				drawformatS.FormatFlags = StringFormatFlags.NoWrap;							
				Grafico.DrawString(Texto, drawSFont, pincelSombra, this.PosX + 1, this.PosY + 1, drawformatS);	
				pincelSombra.Dispose();
				drawformatS.Dispose();
			}
            
			SolidBrush pincel = new SolidBrush(Letras);
			StringFormat drawformat = new StringFormat();
			
			if (!Wrap)
			{
				
				drawformat.FormatFlags = StringFormatFlags.NoWrap;
				Grafico.DrawString(Texto, drawFont, pincel, PosX, PosY , drawformat);	
			}
			else
			{	
				
                // In wrap mode the text is laid out in a fixed 240x30 box at (PosX, PosY), and
                // anything outside that box is clipped.
                RectangleF cuadro = new RectangleF(PosX, PosY, 240, 30);
				
				Grafico.DrawString(Texto, drawFont, pincel, cuadro, drawformat);

			}
			Grafico.Dispose();
			pincel.Dispose();
			drawformat.Dispose();
			return (BitBase);
		}


		/// <summary>
		/// Devuelve el tamaño requerido por una fuente en la imagen dada
		/// </summary>
		/// <param name="bitmap">Imagen base</param>
		/// <param name="texto">Texto a medir</param>
		/// <returns>Tamaño de la fuente del texto</returns>
		public SizeF AnchoFuente(Bitmap bitmap, string texto)
		{
            
			// As a side effect this rebuilds both fonts. It measures with the same bold font used
			// for drawing, so the centring matches the drawn width. The fonts they replace are disposed.
			drawSFont.Dispose();
			drawFont.Dispose();
			drawSFont = new Font(this.Fuente, Tamano, FontStyle.Bold);
			drawFont = new Font(this.Fuente, Tamano, FontStyle.Bold);

			Graphics Grafico = Graphics.FromImage(bitmap);		
			SizeF drawSize = Grafico.MeasureString(texto, drawSFont);
			Grafico.Dispose();
			return (drawSize);
            
		}
	}
}
