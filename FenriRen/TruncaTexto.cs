using System;
using System.Windows.Forms;
using System.Drawing;

namespace FenriRen
{
    public class TruncaTexto
    {
        public TruncaTexto() { }


        //* Funciones principales
        public static string Truncar(Label unaLabel, string unString)
        {
            int etqAlto = unaLabel.Height;
            int etqAncho = unaLabel.Width;
            return (Truncar(etqAncho, etqAlto, unaLabel.Font, unString));
        }

        public static string Truncar(TextBox unTextBox, string unString)
        {
            int etqAlto = unTextBox.Height;
            int etqAncho = unTextBox.Width;
            return (Truncar(etqAncho, etqAlto, unTextBox.Font, unString));
        }

        public static string Truncar(RichTextBox unRichTextBox, string unString)
        {
            int etqAlto = unRichTextBox.Height;
            int etqAncho = unRichTextBox.Width;
            return (Truncar(etqAncho, etqAlto, unRichTextBox.Font, unString));
        }


        public static string Truncar(int boxWidth, int boxHeight, Font unaFont, string unString)
        {
            string outputString;
            Image unaImagen = new Bitmap(1, 1);
            Graphics dibujador = Graphics.FromImage(unaImagen);


            SizeF medidasUnArroba = dibujador.MeasureString("W", unaFont);
            // Not even one line fits.
            if (boxHeight < medidasUnArroba.Height)
            {
                dibujador.Dispose();
                unaImagen.Dispose();
                return string.Empty;
            }
            int promedioAnchoCaracteres = (int)medidasUnArroba.Width;

            // Newlines become spaces so the split below treats them as word breaks.
            outputString = unString.Replace("\n", " ");
            try
            {
                // Passing boxWidth makes MeasureString wrap, so Height counts every wrapped line.
                while (dibujador.MeasureString(outputString, unaFont, boxWidth).Height > boxHeight)
                {

                    // Reducimos el string.
                    int desde = Math.Max(0, Math.Min(outputString.Length - 1, outputString.Length - (boxWidth / promedioAnchoCaracteres)));
                    int lastIndex = outputString.LastIndexOfAny(new char[] { ' ', '.', ',' }, desde);
                    // Each pass searches back from one line's worth of characters before the end
                    // (at least one, at most all), so roughly a line is dropped per pass. For
                    // example, a 100 px box with a 12 px "W" gives 8. With no space, period or
                    // comma there, the text is cut at that index.
                    outputString = outputString.Substring(0, lastIndex < 0 ? desde : lastIndex);

                }

                dibujador.Dispose();
                unaImagen.Dispose();

                // Si el nuevo string es mas corto que el original. Cortar la ultima palabra y 
                // reemplazarla por "..."
                if (outputString.Length < unString.Length)
                {
                    string[] outputStringSplited = outputString.Split(' ');

                    // Replaces the possibly partial last word with the ellipsis.
                    outputStringSplited[outputStringSplited.Length - 1] = "...";

                    outputString = string.Join(" ", outputStringSplited);
                }

            }
            catch { dibujador.Dispose(); unaImagen.Dispose(); }

            return outputString;

        }
    }
}
