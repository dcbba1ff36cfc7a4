/*
 * Collects stateless helpers: placing a popup next to a form, choosing black or white text for a
 * hex background, Spanish month names and weekday letters, and downloading images and files.
 * Others validate and escape strings, load embedded resources from this assembly or from
 * Complementos.dll, and shrink images into a fixed box. No method shares state with another; each
 * builds what it needs, such as its own WebClient or Random, on every call. Several report failure
 * by returning null, Color.Gray, an empty string or a plain white image instead of throwing.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.IO;

namespace jalleVo
{
    public class Util
    {
        public Util() { }

        #region Posicionar

        /// <summary>
        /// Places a popup the size of the bitmap above Padre, or below it when there isn't room
        /// above the top of the screen. For example, Padre.Top 50 with a bitmap 100 pixels high
        /// gives Arriba = Top + Height.
        /// </summary>
        public System.Drawing.Point Posicionar(System.Windows.Forms.Form Padre, System.Drawing.Bitmap fondo)
        {
            System.Drawing.Point result = new System.Drawing.Point();
            int Izquierda = Padre.Left;
            int Arriba;

            if ((Padre.Top - fondo.Height) < 0)
            {
                Arriba = (Padre.Top + Padre.Height);
            }
            else
            {
                Arriba = (Padre.Top - fondo.Height);
            }

            // When the popup would run past the right edge of the primary screen, it is shifted
            // left so its right edge lines up with Padre's. Left 1800, Padre width 100 and bitmap
            // width 300 on a screen 1920 wide give 1800 - 200 = 1600, ending at 1900.
            if ((Padre.Left + fondo.Width) > Screen.PrimaryScreen.Bounds.Width)
            {
                Izquierda = (Padre.Left - (fondo.Width - Padre.Width));
            }

            result.X = Izquierda;
            result.Y = Arriba;
            return result;
        }

        /// <summary>
        /// Keeps Padre's top and places the bitmap to its left when it fits there, otherwise
        /// directly to its right. A bitmap exactly as wide as Padre.Left goes to the right because
        /// the test is strictly greater than zero.
        /// </summary>
        public System.Drawing.Point PosicionarLado(System.Windows.Forms.Form Padre, System.Drawing.Bitmap fondo)
        {
            System.Drawing.Point result = new Point();
            int Arriba;
            int Izquierda;

            Arriba = Padre.Top;
            if ((Padre.Left - fondo.Width) > 0)
            {
                Izquierda = (Padre.Left - fondo.Width);
            }
            else
            {
                Izquierda = (Padre.Left + Padre.Width);
            }

            result.X = Izquierda;
            result.Y = Arriba;
            return result;
        }

        #endregion
        #region Colores y fuente

        /// <summary>
        /// Expects at least six hex digits in the form RRGGBB; shorter or non-hex input throws.
        /// Each channel above 0x7F votes for black, each other channel votes for white, and the
        /// majority wins; with three channels there is never a tie.
        /// </summary>
        public string ColorFuenteFondo(string colorFondo)
        {
            ////ColorFondo
            string rojoHx = colorFondo.Substring(0, 2);
            string verdeHx = colorFondo.Substring(2, 2);
            string azuHx = colorFondo.Substring(4, 2);
            string ColorFuente;
            string RF, VF, AF;
            int F = 0;
            int B = 0;

            if ((Convert.ToUInt32(rojoHx, 16)) > 0x7F)
            {
                RF = "00";
            }
            else
            {
                RF = "FF";
            }

            if ((Convert.ToUInt32(verdeHx, 16)) > 0x7F)
            {
                VF = "00";
            }
            else
            {
                VF = "FF";
            }

            if ((Convert.ToUInt32(azuHx, 16)) > 0x7F)
            {
                AF = "00";
            }
            else
            {
                AF = "FF";
            }
            ColorFuente = RF + VF + AF;
            // Each channel contributes two equal characters, so every vote is counted twice.
            // C08020 gives 0000FF, so F = 2 and B = 4 and the result is 000000.
            for (int i = 0; i < ColorFuente.Length; i++)
            {
                if (ColorFuente[i] == 'F')
                {
                    F++;
                }
                if (ColorFuente[i] == '0')
                {
                    B++;
                }


            }
            if (F > B)
            {
                ColorFuente = "FFFFFF";
            }
            else
            {
                ColorFuente = "000000";
            }
            return ColorFuente;
        }

        /// <summary>
        /// Returns the Spanish month name for 1 to 12; any other number gives an empty string.
        /// </summary>
        public string NombreMes(int numero)
        {
            string nombre = "";
            switch (numero)
            {
                case 1: nombre = "Enero"; break;
                case 2: nombre = "Febrero"; break;
                case 3: nombre = "Marzo"; break;
                case 4: nombre = "Abril"; break;
                case 5: nombre = "Mayo"; break;
                case 6: nombre = "Junio"; break;
                case 7: nombre = "Julio"; break;
                case 8: nombre = "Agosto"; break;
                case 9: nombre = "Septiembre"; break;
                case 10: nombre = "Octubre"; break;
                case 11: nombre = "Noviembre"; break;
                case 12: nombre = "Diciembre"; break;
            } return nombre;

        }

        /// <summary>
        /// Takes a DayOfWeek number. Monday through Saturday map to their letters and 7 maps to D;
        /// any other number gives an empty string.
        /// </summary>
        public string LetraDia(int numDia)
        {
            string letra = "";
            switch (numDia)
            {
                case (int)DayOfWeek.Monday: letra = "L";
                    break;
                case (int)DayOfWeek.Tuesday: letra = "M";
                    break;
                case (int)DayOfWeek.Wednesday: letra = "X";
                    break;
                case (int)DayOfWeek.Thursday: letra = "J";
                    break;
                case (int)DayOfWeek.Friday: letra = "V";
                    break;
                case (int)DayOfWeek.Saturday: letra = "S";
                    break;
                case 7: letra = "D";
                    break;
            }
            return letra;
        }

        #endregion
        #region Imagen

        /// <summary>
        /// Any failure, whether in the download or in decoding the bytes, yields a new 200 by 200
        /// white bitmap instead of null.
        /// </summary>
        public Bitmap ImageFromWeb(string archivo)
        {
            byte[] Datos;
            System.Net.WebClient cliente = new System.Net.WebClient();
            Bitmap foto = null;
            try
            {
                Datos = cliente.DownloadData(archivo);
                // The MemoryStream is left open, because Image.FromStream needs its stream to stay
                // open for the life of the image.
                System.IO.MemoryStream Stream = new System.IO.MemoryStream();
                Stream.Write(Datos, 0, Datos.Length);
                foto = (Bitmap)Bitmap.FromStream(Stream);
            }
            catch
            {
                SolidBrush fondo = new SolidBrush(Color.White);
                Bitmap mapa = new Bitmap(200, 200);
                Graphics aux = Graphics.FromImage(mapa);
                aux.FillRectangle(fondo, 0, 0, 200, 200);
                foto = mapa;
            }
            return foto;
        }

        #endregion
        #region Datos a Web

        /// <summary>
        /// Saves the download under the relative path archivo in the current directory. It returns
        /// the ASCII bytes of that name, not the file's contents; null means the path was rejected
        /// or the download failed.
        /// </summary>
        public byte[] StreamFromWeb(string URL, string archivo)
        {
            byte[] Datos = new byte[256];
            System.Net.WebClient cliente = new System.Net.WebClient();

            try
            {
                // The path check runs before any network access.
                if (!DentroDeCarpetaActual(archivo))
                {
                    return null;
                }
                cliente.DownloadFile(URL + archivo, archivo);
                Datos = System.Text.Encoding.ASCII.GetBytes(archivo);
            }
            catch
            {
                return null;
            }
            return Datos;
        }

        /// <summary>
        /// Resolves archivo against the current directory and accepts it only if the result stays
        /// inside it. An absolute archivo replaces the base in Path.Combine and is then judged by
        /// the same prefix test, which ignores case.
        /// </summary>
        private static bool DentroDeCarpetaActual(string archivo)
        {
            string carpetaBase = Path.GetFullPath(Environment.CurrentDirectory);
            // The trailing separator stops a sibling folder such as C:\app2 from passing as inside
            // C:\app.
            if (!carpetaBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                carpetaBase += Path.DirectorySeparatorChar;
            }
            // GetFullPath collapses .. segments, so sub\..\..\x resolves outside the base and
            // fails the test.
            string destino = Path.GetFullPath(Path.Combine(carpetaBase, archivo));
            return destino.StartsWith(carpetaBase, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
        #region Desarrolo

        /// <summary>
        /// Accepts only ASCII letters and digits; an empty string returns true.
        /// </summary>
        public bool SoloLetrasyNumeros(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (!(c >= 'a' && c <= 'z') && !(c >= 'A' && c <= 'Z') && !(c >= '0' && c <= '9'))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Digits and spaces pass, so 12 34, an all-space string and an empty string all return
        /// true.
        /// </summary>
        public bool SoloNumeros(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if ((c != ' ') && (c<'0' || c>'9'))
                {
                    return false;
                }
            }
            return true;
        }


        #endregion
        #region Pasar de texto a Color

        /// <summary>
        /// Reads the first six characters as RRGGBB hex and ignores any after them; short or
        /// non-hex input gives Color.Gray.
        /// </summary>
        public Color ColorRGB(string txtColor)
        {
            try
            {
                int red = Convert.ToInt32(Convert.ToUInt32(txtColor.Substring(0, 2), 16));
                int green = Convert.ToInt32(Convert.ToUInt32(txtColor.Substring(2, 2), 16));
                int blue = Convert.ToInt32(Convert.ToUInt32(txtColor.Substring(4, 2), 16));
                return Color.FromArgb(red, green, blue);
            }
            catch
            {
                return Color.Gray;
            }

        }

        #endregion
        #region Sacar un recurso de la DLL de complementos

        /// <summary>
        /// Looks up a resource by its full manifest name in this assembly; a missing one shows the
        /// name in a message box and returns null.
        /// </summary>
        public Stream IconoDeRecursos(string nombreIcono)
        {
            Assembly MiAssembly = Assembly.GetExecutingAssembly();
            Stream stream = MiAssembly.GetManifestResourceStream(nombreIcono);
            if (stream == null)
            {
                MessageBox.Show(nombreIcono);
            }
            return stream;
        }

        public Bitmap ImagenDeRecursos(string nombreRecurso)
        {
            string rutaComplementos = Assembly.GetExecutingAssembly().Location;

            // Keeps the directory of this assembly's file, including its trailing separator.
            rutaComplementos = rutaComplementos.Substring(0, rutaComplementos.LastIndexOf(Path.DirectorySeparatorChar) + 1);

            // Complementos.dll is loaded from that directory on each call.
            Assembly MiAssembly = Assembly.LoadFile(rutaComplementos + "\\Complementos.dll");
            Stream stream = MiAssembly.GetManifestResourceStream(nombreRecurso);

            if (stream == null)
            {
                MessageBox.Show(nombreRecurso);
                return null;
            }
            return (Bitmap)Bitmap.FromStream(stream);
        }

        public byte[] SonidoDeRecursos(string nombreRecurso)
        {
            string rutaComplementos = Assembly.GetExecutingAssembly().Location;

            rutaComplementos = rutaComplementos.Substring(0, rutaComplementos.LastIndexOf("\\") + 1);

            Assembly MiAssembly = Assembly.LoadFile(rutaComplementos + "\\Complementos.dll");
            Stream stream = MiAssembly.GetManifestResourceStream(nombreRecurso);

            if (stream == null)
            {
                MessageBox.Show(nombreRecurso);
                return null;
            }

            // The whole resource goes into one array sized from the stream length.
            byte[] Datos = new byte[stream.Length];

            stream.Read(Datos, 0, (int)stream.Length);

            return Datos;

        }

        #endregion
        #region Funciones manejo imagenes

        /// <summary>
        /// Uses white for the padding.
        /// </summary>
        public Image FixedSize(Image imgPhoto, int Width, int Height)
        {
            return FixedSize(imgPhoto, Width, Height, Color.White);
        }

        /// <summary>
        /// Only shrinks: an image that already fits in Width by Height is returned as the same
        /// object cast to Bitmap, at its own size. Larger images are scaled by the smaller of the
        /// two ratios to keep proportions and centred on a Width by Height canvas filled with
        /// Fondo.
        /// </summary>
        public Image FixedSize(Image imgPhoto, int Width, int Height, Color Fondo)
        {
            int sourceWidth = imgPhoto.Width;
            int sourceHeight = imgPhoto.Height;
            int sourceX = 0;
            int sourceY = 0;
            int destX = 0;
            int destY = 0;

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            Bitmap bmPhoto;

            if (imgPhoto.Width > Width || imgPhoto.Height > Height)
            {
                nPercentW = ((float)Width / (float)sourceWidth);
                nPercentH = ((float)Height / (float)sourceHeight);
                // The tighter ratio wins and the leftover space on the other axis is split evenly.
                // For 800x400 into 200x200, the ratios are 0.25 and 0.5, so nPercent is 0.25, the
                // image is drawn at 200x100 and destY = (200 - 100) / 2 = 50.
                if (nPercentH < nPercentW)
                {
                    nPercent = nPercentH;
                    destX = System.Convert.ToInt16((Width -
                                  (sourceWidth * nPercent)) / 2);
                }
                else
                {
                    nPercent = nPercentW;
                    destY = System.Convert.ToInt16((Height -
                                  (sourceHeight * nPercent)) / 2);
                }

                int destWidth = (int)(sourceWidth * nPercent);
                int destHeight = (int)(sourceHeight * nPercent);

                // The canvas has no alpha channel, so transparent parts of the source show Fondo.
                bmPhoto = new Bitmap(Width, Height,
                                  PixelFormat.Format24bppRgb);
                bmPhoto.SetResolution(imgPhoto.HorizontalResolution,
                                imgPhoto.VerticalResolution);

                Graphics grPhoto = Graphics.FromImage(bmPhoto);
                grPhoto.Clear(Fondo);
                grPhoto.CompositingQuality = CompositingQuality.HighQuality;
                grPhoto.SmoothingMode = SmoothingMode.HighQuality;
                grPhoto.InterpolationMode = InterpolationMode.HighQualityBicubic;

                grPhoto.DrawImage(imgPhoto,
                    new Rectangle(destX, destY, destWidth, destHeight),
                    new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                    GraphicsUnit.Pixel);

                grPhoto.Dispose();
            }
            else
            {
                bmPhoto = (Bitmap)imgPhoto;
            }
            return bmPhoto;
        }
        #endregion

        #region Comprobar mail

        public bool CheckEmail(string email)
        {
            string patternEmail = "^(([^<>()[\\]\\\\.,;:\\s@\\\"]+(\\.[^<>()[\\]\\\\.,;:\\s@\\\"]+)*)|(\\\".+\\\"))@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\])|(([a-zA-Z\\-0-9]+\\.)+[a-zA-Z]{2,}))$";

            System.Text.RegularExpressions.Regex check = new System.Text.RegularExpressions.Regex(patternEmail);
            return check.IsMatch(email);
        }

        #endregion

        #region Funciones de cadenas

        /// <summary>
        /// Trims the text and doubles each single quote, the form a quote takes inside a
        /// single-quoted SQL string literal, so O'Neil becomes O''Neil. Null input throws.
        /// </summary>
        public string LimpiaCadena(string str)
        {
            string cadena = str.Trim();
            cadena = cadena.Replace("'", "''");

            return cadena;
        }

        /// <summary>
        /// Gives the same result as LimpiaCadena.
        /// </summary>
        public string LimpiaCadenaDB(string str)
        {
            string cadena = str.Trim();
            cadena = cadena.Replace("'", "''");

            return cadena;
        }

        public string RandomString(int longitud)
        {
            // Esta funcion genera una cadena aleatoria de mayusculas

            string cadena = "";
            Random Rnd = new Random();

            for (int i = 0; i < longitud; i++)
            {
                // 26 * NextDouble() + 65 floors to 65 through 90, the character codes of A to Z.
                char letra = Convert.ToChar(Convert.ToUInt32(Math.Floor(26 * Rnd.NextDouble() + 65)));
                cadena = cadena + Convert.ToString(letra);
            }
            return cadena.ToUpper();
        }

        /// <summary>
        /// min is inclusive and max is exclusive; Random.Next throws when min is greater than max.
        /// </summary>
        public int RandomNumber(int min, int max)
        {
            // Esta funcion genera un numero aleatorio menor que max
            Random Rnd = new Random();
            return Rnd.Next(min, max);
        }

        /// <summary>
        /// Each match takes as many characters as it can, up to longitud, ending just before
        /// whitespace or at the end of the text, and becomes one line followed by
        /// Environment.NewLine. For example, hola que tal with 7 gives hola and que tal. Empty
        /// input gives an empty string, and longitud must be at least 1 for the pattern to be
        /// valid.
        /// </summary>
        public string WrapText(string cadena, int longitud)
        {
            string aux = "";

            System.Text.RegularExpressions.MatchCollection lineasMatches = System.Text.RegularExpressions.Regex.Matches(cadena, @"(.{1," + longitud + @"})(\s+|$)");

            foreach (System.Text.RegularExpressions.Match lineaMatch in lineasMatches)
            {
                aux = aux + lineaMatch.Groups[1].ToString() + System.Environment.NewLine;

            }
            return aux;
        }

        #endregion
   }
}
