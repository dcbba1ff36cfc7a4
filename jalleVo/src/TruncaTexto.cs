using System;
using System.Drawing;
using System.Windows.Forms;

namespace jalleVo
{
    public class TruncaTexto
    {
        public TruncaTexto() { }

        public static string Truncar(Label unaLabel, string unString)
        {
            int boxHeight = unaLabel.Height;
            int boxWidth = unaLabel.Width;
            return Truncar(boxWidth, boxHeight, unaLabel.Font, unString);
        }

        public static string Truncar(TextBox unTextBox, string unString)
        {
            int boxHeight = unTextBox.Height;
            int boxWidth = unTextBox.Width;
            return Truncar(boxWidth, boxHeight, unTextBox.Font, unString);
        }

        public static string Truncar(RichTextBox unRichTextBox, string unString)
        {
            int boxHeight = unRichTextBox.Height;
            int boxWidth = unRichTextBox.Width;
            return Truncar(boxWidth, boxHeight, unRichTextBox.Font, unString);
        }

        public static string Truncar(int boxWidth, int boxHeight, Font unaFont, string unString)
        {
            if (unString == "" || unString == null)
                return "";

            Image fakeImage = new Bitmap(1, 1); //As we only want to calculate the string
                                                // ...we dont need a real image
            Graphics graphics = Graphics.FromImage(fakeImage); //Make graphics object from 'fakeImage'
            // One measured "W" gives both the height of one text line and the width used to
            // estimate how many characters fit on a line.
            SizeF stringSize = graphics.MeasureString("W", unaFont);
            if (boxHeight < stringSize.Height)
            {
                // si la altura del text box es menor que la altura en pixeles que ocupa una fila de 
                // texto, devuelvo string vacio.
                graphics.Dispose();
                fakeImage.Dispose();
                return string.Empty;
            }
            int widthOfAverageChar = (int)stringSize.Width;

            string stringtoReturn = unString;
            int indexOfLastComplateWord;

            // Passing boxWidth makes MeasureString wrap the text, so the height counts every
            // wrapped line.
            while ((graphics.MeasureString(stringtoReturn, unaFont, boxWidth)).Height > boxHeight)
            {
                // The backward search starts about one line's worth of characters before the end
                // (at least one, at most all), so each pass drops at least that much. Example:
                // width 120 with "W" 12 wide is 10 characters; a 50-char string is searched from
                // index 40. With no space, period or comma there, the text is cut at that index.
                int desde = Math.Max(0, Math.Min(stringtoReturn.Length - 1, stringtoReturn.Length - boxWidth / widthOfAverageChar));
                indexOfLastComplateWord = stringtoReturn.LastIndexOfAny(new char[] { ' ', '.', ',' }, desde);
                stringtoReturn = stringtoReturn.Substring(0, indexOfLastComplateWord < 0 ? desde : indexOfLastComplateWord);
            }
            graphics.Dispose();
            fakeImage.Dispose();

            // Example: a cut to "uno dos tres" becomes "uno dos ...".
            if (stringtoReturn != "" && stringtoReturn.Length < unString.Length)
            {
                // roemplaza la ultima palabra por puntos spensivos tan solo si pudo cortar parte del string
                string[] parts = stringtoReturn.Split(' ');
                parts[parts.Length - 1] = "...";
                stringtoReturn = string.Join(" ", parts);
            }
            

            return stringtoReturn;

        }
 
    }
}
