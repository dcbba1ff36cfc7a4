using System.Drawing;
using System.Windows.Forms;

namespace LibCapture
{
	/// <summary>
	/// Captura la imagen de un control tal como se ve.
	/// </summary>
	public class Capture
	{
		public static Bitmap Control(Control control)
		{
			Bitmap imagen = new Bitmap(control.Width, control.Height);
			control.DrawToBitmap(imagen, new Rectangle(0, 0, control.Width, control.Height));
			return imagen;
		}
	}
}
