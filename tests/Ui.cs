using System;
using System.Collections.Concurrent;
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
		static readonly BlockingCollection<Action> cola = new BlockingCollection<Action>();
		static Exception pendiente;

		static Ui()
		{
			Thread hilo = new Thread(() =>
			{
				// Under Mono a widget closed through its owner still gets a paint message; Windows
				// never sends it. Ending the thread's windows, as Mono does by default, drops it.
				Application.ThreadException += (s, e) =>
				{
					if (e.Exception is ObjectDisposedException) Application.Exit();
					else if (pendiente == null) pendiente = e.Exception;
				};
				foreach (Action a in cola.GetConsumingEnumerable()) a();
			});
			hilo.IsBackground = true;
			hilo.SetApartmentState(ApartmentState.STA);
			hilo.Start();
		}

		public static void Run(Action accion)
		{
			Exception error = null;
			using (ManualResetEventSlim hecho = new ManualResetEventSlim())
			{
				cola.Add(() =>
				{
					try { accion(); Pump(); }
					catch (Exception e) { error = e; }
					if (pendiente != null) { error = pendiente; pendiente = null; }
					hecho.Set();
				});
				if (!hecho.Wait(60000)) throw new TimeoutException("UI thread did not answer");
			}
			if (error != null) throw new Exception("UI: " + error.Message, error);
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
