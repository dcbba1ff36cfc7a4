using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
	/// <summary>
	/// Runs every piece of Windows Forms work of the tests on one thread, as a program would.
	/// </summary>
	static class Ui
	{
		static Exception pendiente;

		static Ui()
		{
			Application.ThreadException += (s, e) =>
			{
				// Under Mono a widget closed through its owner still gets a paint message that
				// Windows never sends; Pump drops it.
				if (e.Exception is ObjectDisposedException) throw e.Exception;
				if (pendiente == null) pendiente = e.Exception;
			};
		}

		/// <summary>
		/// Runs the action on a new UI thread of its own, so that an Application.Exit of the code
		/// under test ends only that thread's message queue.
		/// </summary>
		public static void Run(Action accion)
		{
			Exception error = null;
			Thread hilo = new Thread(() =>
			{
				try { accion(); Pump(); }
				catch (Exception e) { error = e; }
			});
			hilo.IsBackground = true;
			hilo.SetApartmentState(ApartmentState.STA);
			pendiente = null;
			hilo.Start();
			if (!hilo.Join(120000)) throw new TimeoutException("UI thread did not answer");
			if (error == null) error = pendiente;
			if (error != null) throw new Exception("UI: " + error.Message, error);
		}

		/// <summary>Takes the exception the UI thread's handlers raised, if any.</summary>
		public static Exception TakeThreadException()
		{
			Exception e = pendiente;
			pendiente = null;
			return e;
		}

		/// <summary>Pumps the pending messages; a message Mono keeps for a window already disposed is dropped.</summary>
		public static void Pump()
		{
			for (int i = 0; i < 20; i++)
			{
				try { Application.DoEvents(); return; }
				catch (ObjectDisposedException) { }
			}
		}

		/// <summary>Pumps messages until the condition holds or the time runs out.</summary>
		public static bool Until(Func<bool> condicion, int ms = 5000)
		{
			DateTime fin = DateTime.Now.AddMilliseconds(ms);
			while (!condicion() && DateTime.Now < fin) { Pump(); Thread.Sleep(10); }
			return condicion();
		}

		public static object Field(object obj, string name)
		{
			for (Type t = obj.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
				if (f != null) return f.GetValue(obj);
			}
			throw new MissingFieldException(name);
		}

		/// <summary>A click at (x, y) of a widget, as Windows delivers it to its skin window.</summary>
		public static void Click(zenriVia.zalvaTec w, int x, int y, int msg = 0xA1)
		{
			System.Windows.Forms.Cursor.Position = new System.Drawing.Point(w.Left + x, w.Top + y);
			Send((Form)Field(w, "objFrmBase"), msg);
		}

		/// <summary>
		/// Closes every message box the code opens from now on, keeping its text, until disposed.
		/// </summary>
		public static IDisposable CloseMessageBoxes(System.Collections.Generic.List<string> textos)
		{
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
			t.Interval = 100;
			t.Tick += (s, e) =>
			{
				foreach (Form f in new System.Collections.ArrayList(Application.OpenForms))
					if (f.GetType().Name.Contains("MessageBox"))
					{
						FieldInfo texto = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
						textos.Add(texto == null ? f.Text : (string)texto.GetValue(f));
						f.Close();
					}
			};
			t.Start();
			return t;
		}

		public static object Call(object obj, string name, params object[] args)
		{
			return obj.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(obj, args);
		}

		/// <summary>Delivers a window message to the form's WndProc, as Windows would.</summary>
		public static Message Send(Control form, int msg)
		{
			Message m = Message.Create(form.Handle, msg, IntPtr.Zero, IntPtr.Zero);
			object[] args = { m };
			form.GetType().GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
			return (Message)args[0];
		}
	}
}
