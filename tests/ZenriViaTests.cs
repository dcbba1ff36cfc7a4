/*
 * Checks the zalvaTec widget through a small subclass. The tests cover that its size follows the
 * background image, that area and close rectangles react to clicks, that dragging raises move
 * events in order, and that drawn text changes the background until cleared. They also check that
 * GestionWin tracks open forms by type name. The widget is compared with its base form, read by
 * reflection from objFrmBase. zalvaTec.LICENCIA and the credits flag are static, so tests that set
 * LICENCIA reset it at the end. Dibuja's colour parsing and rectangles are checked without a
 * window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Common;
using Xunit;
using zenriVia;

namespace Tests
{
	/// <summary>A small widget with a background of the given size.</summary>
	public class Widget : zalvaTec
	{
		public Widget(int ancho, int alto)
		{
			// The tests expect both the widget and its base form to take exactly this bitmap's
			// dimensions.
			BackgroundImage = new Bitmap(ancho, alto, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			Location = new Point(100, 100);
		}
	}

	[Collection("ui")]
	public class ZenriViaTests
	{
		/// <summary>
		/// Reads the private base form behind a widget.
		/// </summary>
		static Form Base(zalvaTec w) { return (Form)Ui.Field(w, "objFrmBase"); }


		[Fact]
		public void SkinFollowsBackgroundAndAreaClickFires()
		{
			Ui.Run(() =>
			{
				Widget w = new Widget(120, 80);
				string clicado = "";
				// The area runs from (10,10) to (40,40): a click at 40,40 misses and one at 20,20
				// hits, so the end corner lies outside the area.
				w.zalvaTec_AddAreaClick("boton", 10, 10, 40, 40);
				w.zalvaTec_AreaClick += n => clicado = n;
				w.Show();
				Assert.Equal(new Size(120, 80), w.Size);
				Assert.Equal(new Size(120, 80), Base(w).Size);
				// A new background resizes the widget to that bitmap, 150x90.
				w.zalvaTec_CambiarFondo(new Bitmap(150, 90, System.Drawing.Imaging.PixelFormat.Format32bppArgb));
				Assert.Equal(new Size(150, 90), w.Size);
				Ui.Click(w, 40, 40);
				Assert.Equal("", clicado);
				Ui.Click(w, 20, 20);
				Assert.Equal("boton", clicado);
				w.Cerrar();
			});
		}

		[Fact]
		public void CloseRectangleCloses()
		{
			Ui.Run(() =>
			{
				Widget w = new Widget(100, 100);
				// The close rectangle runs from (80,0) to (100,20) in widget coordinates.
				w.CerrarX1 = 80; w.CerrarY1 = 0; w.CerrarX2 = 100; w.CerrarY2 = 20;
				bool antes = false;
				w.zalvaTec_BeforeClose += () => antes = true;
				w.Show();
				Ui.Click(w, 50, 50);
				Assert.False(w.IsDisposed);
				Ui.Click(w, 90, 10);
				Assert.True(antes);
				// Closing may finish after the click returns, so either disposed or hidden passes.
				Assert.True(Ui.Until(() => w.IsDisposed || !w.Visible));
			});
		}

		[Fact]
		public void DragRaisesMoveEventsAndUnlicensedShowsCredits()
		{
			Ui.Run(() =>
			{
				zalvaTec.LICENCIA = "00000000-0000-0000-0000-000000000000";
				Widget w = new Widget(100, 60);
				string eventos = "";
				w.zalvaTec_BeforeMove += () => eventos += "antes;";
				w.zalvaTec_AfterMove += () => eventos += "despues;";
				w.zalvaTec_AfterMoveLocation += (x, y) => eventos += x + "," + y + ";";
				w.Show();
				Ui.Click(w, 50, 30);
				// A press fires only BeforeMove, and the widget's opacity drops to 0 until the
				// drag ends.
				Assert.Equal("antes;", eventos);
				Assert.Equal(0.0, w.Opacity);
				Base(w).Location = new Point(130, 140);
				Ui.Send(Base(w), 0x84);
				// After the base form moves to (130,140), the message sent to it ends the drag:
				// the new location is reported before AfterMove.
				Assert.Equal("antes;130,140;despues;", eventos);
				Assert.True(quaverexCreditos.creditos.winCreditosVisible);
				((Form)Ui.Field(Base(w), "winCreditos")).Close();
				Assert.False(quaverexCreditos.creditos.winCreditosVisible);
				w.Cerrar();
				// LICENCIA is static, so it is reset to keep later tests from seeing this value.
				zalvaTec.LICENCIA = "";
			});
		}

		[Fact]
		public void ClosingOtherWidgetsLeavesTheCreditsOfTheDraggedOne()
		{
			Ui.Run(() =>
			{
				zalvaTec.LICENCIA = "00000000-0000-0000-0000-000000000000";
				Widget w = new Widget(100, 60), otro = new Widget(100, 60), conBoton = new Widget(100, 60);
				conBoton.CerrarX1 = 80; conBoton.CerrarY1 = 0; conBoton.CerrarX2 = 100; conBoton.CerrarY2 = 20;
				w.Show(); otro.Show(); conBoton.Show();
				Ui.Pump();
				Ui.Click(w, 50, 30);
				Ui.Send(Base(w), 0x84);
				Assert.True(quaverexCreditos.creditos.winCreditosVisible);
				otro.Close();
				Ui.Click(conBoton, 90, 10);
				Assert.True(otro.IsDisposed && Ui.Until(() => conBoton.IsDisposed));
				// Closing other widgets, by Close or by their close rectangle, leaves the credits
				// of the dragged widget open; only closing that widget hides them.
				Assert.True(quaverexCreditos.creditos.winCreditosVisible);
				w.Close();
				Assert.True(Ui.Until(() => !quaverexCreditos.creditos.winCreditosVisible));
				zalvaTec.LICENCIA = "";
			});
		}

		[Fact]
		public void DrawTextChangesBackground()
		{
			Ui.Run(() =>
			{
				Widget w = new Widget(200, 60);
				w.Show();
				// A clone is kept so the reference state is not changed by the drawing below.
				Bitmap antes = (Bitmap)w.zalvaTec_Fondo().Clone();
				w.zalvaTec_DrawText("Hola", 5, 5, "Arial", "FF0000", 14, false);
				Assert.False(Iguales(antes, w.zalvaTec_Fondo()));
				w.zalvaTec_ClearImage();
				Assert.True(Iguales(antes, w.zalvaTec_Fondo()));
				w.Cerrar();
			});
		}

		/// <summary>
		/// Compares pixel by pixel over a's size; b must be at least as large, or GetPixel throws.
		/// </summary>
		static bool Iguales(Bitmap a, Bitmap b)
		{
			for (int x = 0; x < a.Width; x++)
				for (int y = 0; y < a.Height; y++)
					if (a.GetPixel(x, y) != b.GetPixel(x, y)) return false;
			return true;
		}

		[Fact]
		public void DibujaParsesColoursAndRefusesBadOnes()
		{
			Dibuja d = new Dibuja();
			// Hex pairs are read as red FF = 255, green 80 = 128, blue 00 = 0.
			Assert.Equal(Color.FromArgb(255, 128, 0), d.ColorRGB("FF8000"));
			// Input that is too short or not hex throws InvalidCastException.
			Assert.Throws<InvalidCastException>(() => d.ColorRGB("F8"));
			Assert.Throws<InvalidCastException>(() => d.ColorRGB("GG0000"));
			// A rectangle fills from its start corner to its end corner, in both drawing helpers.
			foreach (Bitmap b in new[] { d.PonRectangulo(new Bitmap(40, 40), "FF0000", 10, 10, 20, 20), new FenriRen.Dibuja().PonRectangulo(new Bitmap(40, 40), "FF0000", 10, 10, 20, 20) })
				Assert.Equal(new[] { Color.Red.ToArgb(), 0 }, new[] { b.GetPixel(15, 15).ToArgb(), b.GetPixel(25, 25).ToArgb() });
		}

		[Fact]
		public void GestionWinHidesShowsAndClosesExcept()
		{
			Ui.Run(() =>
			{
				Widget w = new Widget(50, 50);
				w.Show();
				// Forms are registered by type name, so the widget is found as "Widget".
				Assert.Same(w, w.zalvaTec_FormRef("Widget"));
				w.zalvaTec_OcultarTodo();
				Assert.False(Base(w).Visible);
				w.zalvaTec_MostrarTodo();
				Assert.True(Base(w).Visible);
				// The widget is on the except list, so it survives.
				w.zalvaTec_CloseAllExcept(new[] { "Widget" });
				Assert.False(w.IsDisposed);
				w.zalvaTec_CloseForm("Widget");
				// Closing through the manager also drops the entry.
				Assert.Null(GestionWin.Valor("Widget"));

				// Kept by type name; removing another instance of the type keeps the tracked one.
				Formularios.Ventana v1 = new Formularios.Ventana(), v2 = new Formularios.Ventana();
				// The key is the bare type name, without the Tests.Formularios namespace.
				GestionWin.Add(v1);
				GestionWin.Add(v2);
				GestionWin.Remove(v2);
				Assert.Same(v1, GestionWin.Valor("Ventana"));
				GestionWin.Remove(v1);
			});
		}
	}
}

namespace Tests.Formularios
{
	class Ventana : System.Windows.Forms.Form { }
}
