/*
 * Draws onto System.Drawing bitmaps by overlaying images, filling colored rectangles and rendering
 * text. Each drawing method paints onto the bitmap it is given and returns that same bitmap. Text
 * appearance comes from the public fields, which PonTexto reads at call time, and Posicionar sets
 * the position that PonTexto and PonCuadrado use. Colors are six-hex-digit RRGGBB strings that
 * ColorRGB turns into a Color. When centering, PonTexto measures the text through AnchoFuente and
 * writes the computed X back into PosX.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace zenriVia
{
    public class Dibuja
    {
        //Parametros de configuración del texto
        public string Fuente;
        public string ColorFuente;
        public int Tamano;
        public Boolean Sombra;
        public int PosX;
        public int PosY;
        public Font drawFont;
        public Font drawSFont;
        public Boolean Center;
        public int OffSetX;
        public Boolean Wrap;

        public Dibuja()
        {
            Fuente = "Arial";
            Tamano = 12;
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
        /// Reads only the first six characters as three hex pairs, so "FF8000" gives r=255, g=128,
        /// b=0 with full alpha. Any parse failure, or a string shorter than six characters, is
        /// rethrown as InvalidCastException.
        /// </summary>
        public Color ColorRGB(string txtColor)
        {
            try
            {
                int r = (int)Convert.ToUInt32(txtColor.Substring(0, 2), 16);
                int g = (int)Convert.ToUInt32(txtColor.Substring(2, 2), 16);
                int b = (int)Convert.ToUInt32(txtColor.Substring(4, 2), 16);

                return Color.FromArgb(r, g, b);
            }
            catch
            {
                throw new System.InvalidCastException("Color RGB no valido");
            }
        }

        /// <summary>
        /// The parameters hide the PosX and PosY fields, so the overlay goes at the given
        /// coordinates at its own pixel size.
        /// </summary>
        public Bitmap PonImagen(Bitmap BitBase, Bitmap BitImagen, int PosX, int PosY)
        {
            Graphics Canvas = Graphics.FromImage(BitBase);
            Canvas.DrawImage(BitImagen, PosX, PosY, BitImagen.Width, BitImagen.Height);
            Canvas.Dispose();
            return BitBase;
        }

        public Bitmap PonCuadrado(Bitmap BitBase, string color)
        {
            Color DrawingColor = ColorRGB(color);
            Graphics Canvas = Graphics.FromImage(BitBase);
            SolidBrush myBrush = new SolidBrush(DrawingColor);

            // Fills a fixed 15x15 square, 5 pixels right of the stored position.
            Canvas.FillRectangle(myBrush, PosX + 5, PosY, 15, 15);
            Canvas.Dispose();
            myBrush.Dispose();
            return BitBase;

        }

        public Bitmap PonRectangulo(Bitmap BitBase, string color, int iniX, int iniY, int finX, int finY)
        {
            Color DrawingColor = ColorRGB(color);
            Graphics Canvas = Graphics.FromImage(BitBase);
            SolidBrush myBrush = new SolidBrush(DrawingColor);

            // Width and height come from the two corners, so (10,20) to (50,40) fills a 40x20
            // area.
            Canvas.FillRectangle(myBrush, iniX, iniY, finX - iniX, finY - iniY);
            Canvas.Dispose();
            myBrush.Dispose();
            return BitBase;
        }

        public void Posicionar(int X, int Y)
        {
            PosX = X;
            PosY = Y;
        }

        public Bitmap PonTexto(Bitmap BitBase, string Texto)
        {
            //Creamos objeto color desde la cadena RGB
            Color DrawingColor = ColorRGB(ColorFuente);
            

            //Creamos objeto gráfico asociado a imagen seleccionada
            Graphics Canvas = Graphics.FromImage(BitBase);
            Canvas.SmoothingMode = SmoothingMode.HighQuality;

            //Seleccionamos la fuente y tamaño
            drawSFont = new Font(Fuente, Tamano, FontStyle.Bold);
            // Both fonts are rebuilt on every call so changes to Fuente or Tamano take effect, and
            // both are disposed before returning.
            drawFont = new Font(Fuente, Tamano, FontStyle.Bold);
            

            //Comprobamos si centular
            if (Center)
            {
                //Calculamos el ancho de la fuente
                SizeF Ancho = AnchoFuente(BitBase, Texto);
                // The measured width is truncated to an int before it is used for centering.
                int AnchoBit = (int) Ancho.Width;

                //Recalculamos PosX
                PosX = (BitBase.Width - AnchoBit)/2 + OffSetX/2;
            }

            //Comprobamos si pintar con sombra
            if (Sombra)
            {
                //Creamos arbol pictorico y formato de cadena para Sombra
                SolidBrush myGreysBrush = new SolidBrush(Color.FromArgb(205, 107, 107, 109));
                StringFormat StrFormatS = new StringFormat();
                //Eliminamos Word Wrapping. Texto se sale de la imagen
                StrFormatS.FormatFlags = StringFormatFlags.NoWrap;
                Canvas.DrawString(Texto, drawSFont, myGreysBrush, PosX + 1, PosY + 1, StrFormatS);
            }

            //Creamos arbol pictorico y formato de cadena para texto normal
            SolidBrush myBrush = new SolidBrush(DrawingColor);

            //Dibujamos Texto sin Wrapping
            StringFormat StrFormat = new StringFormat();
            if (!Wrap)
            {
                StrFormat.FormatFlags = StringFormatFlags.NoWrap;
                Canvas.DrawString(Texto, drawFont, myBrush, PosX, PosY, StrFormat);
            }
            else
            {   // Con wrapping
                // With wrapping on, text is laid out inside a fixed 240x30 box at the current
                // position.
                RectangleF Recuadro = new RectangleF(PosX, PosY, 240, 30);
                Canvas.DrawString(Texto, drawFont, myBrush, Recuadro, StrFormat);
            }
            Canvas.Dispose();
            drawFont.Dispose();
            drawSFont.Dispose();
            myBrush.Dispose();
            StrFormat.Dispose();
            return BitBase;
        }

        public SizeF AnchoFuente(Bitmap bitmap, string texto)
        {
            // PonTexto disposes its fonts, so the measuring font is built again from Fuente and Tamano.
            drawSFont.Dispose();
            drawSFont = new Font(Fuente, Tamano, FontStyle.Bold);
            Graphics Canvas = Graphics.FromImage(bitmap);
            // Measures with the target bitmap's Graphics and the same bold font, so the size
            // matches what PonTexto draws.
            SizeF Ancho = Canvas.MeasureString(texto, drawSFont);
            Canvas.Dispose();
            return Ancho;
        }

    }
}
