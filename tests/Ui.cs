using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Image3D_2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Image3D.Tests
{
	/// <summary>
	/// Opens the main window as Main does and closes it after the test; a fresh folder is at hand.
	/// </summary>
	public abstract class UiTest : IDisposable
	{
		protected readonly Image3D_2.Image3D main = Ui.Start();
		protected readonly string dir = Directory.CreateDirectory(
			Path.Combine(Path.GetTempPath(), "image3d-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Ui.StopAnswering();
			if (!main.IsDisposed)
				main.Close();
			Application.DoEvents();
			Directory.Delete(dir, true);
		}

		protected PictureBox PicMain { get { return Ui.Control<PictureBox>(main, "picMain"); } }
		protected HScrollBar SliceBar { get { return Ui.Control<HScrollBar>(main, "scrSliceDepth"); } }
		protected ComboBox BasisList { get { return Ui.Control<ComboBox>(main, "lstBasisVolume"); } }
		protected ComboBox OverlayList { get { return Ui.Control<ComboBox>(main, "lstOverlayVolume"); } }
		protected Slice MainSlice { get { return Ui.Get<Slice>(main, "mainPictureSlice"); } }
		protected SliceView View { get { return main.volumeData[0].currSliceView; } }

		/// <summary>
		/// Clicks an item of the main menu, e.g. Menu("File", "Exit").
		/// </summary>
		protected void Menu(string top, string item)
		{
			main.Menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == top)
				.MenuItems.Cast<MenuItem>().Single(m => m.Text == item).PerformClick();
		}

		protected void Tool(string button)
		{
			Ui.Control<RadioButton>(main, button).PerformClick();
		}

		/// <summary>
		/// Puts the volume into the slot and refreshes the window as File > Load volume does.
		/// </summary>
		protected void Show(Volume volume, int slot)
		{
			volume.copyTo(main.volumeData[slot].volume);
			Ui.Set(main, "mainSliceChanged", true);
			Ui.Call("setControls");
			main.paintAll();
		}

		/// <summary>
		/// Window pixel of a point of the main picture's slice, given in cm.
		/// </summary>
		protected Point Window(double x_cm, double y_cm, string trans = "mainPictureTrans")
		{
			var args = new object[] { Ui.Get<object>(main, trans), x_cm, y_cm, null, null };
			Ui.Call("getWindowCoord", args);
			return new Point((int) (double) args[3], (int) (double) args[4]);
		}

		protected Color MainPixel(Point p)
		{
			return Ui.Get<Bitmap>(main, "mainPicture").GetPixel(p.X, p.Y);
		}

		protected static int[] Size(Volume v)
		{
			return new[] { v.width, v.height, v.depth };
		}

		protected static double[] Points(Spline2D spline)
		{
			return Enumerable.Range(0, spline.numControlPoints)
				.SelectMany(i => new[] { spline.getControlPoint(i).x, spline.getControlPoint(i).y }).ToArray();
		}

		/// <summary>
		/// A volume whose voxels differ along every axis, so that turns and flips show.
		/// </summary>
		protected static Volume Sample(int w, int h, int d)
		{
			var v = new Volume();
			v.reset(w, h, d);
			for (int x = 0; x < w; x++)
				for (int y = 0; y < h; y++)
					for (int z = 0; z < d; z++)
						v.setVoxel(x, y, z, (byte) (1 + x + 3 * y + 11 * z));
			return v;
		}

		protected static Volume Filled(int w, int h, int d, byte value)
		{
			var v = new Volume();
			v.reset(w, h, d);
			for (int i = 0; i < v.voxel.Length; i++)
				v.voxel[i] = value;
			return v;
		}
	}

	/// <summary>
	/// Drives the main window as a user does: the modal windows that menus and buttons open are
	/// answered from a timer on the same thread, and mouse and keys go through the X server
	/// (XTest), so that the program sees real events.
	/// </summary>
	static class Ui
	{
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

		public static Image3D_2.Image3D Start()
		{
			Image3D_2.Image3D.image3D = new Image3D_2.Image3D();
			Image3D_2.Image3D.image3D.Show();
			// New windows open further down and right each time: the pictures must stay on screen.
			Image3D_2.Image3D.image3D.Location = Point.Empty;
			Pump();
			return Image3D_2.Image3D.image3D;
		}

		public static object Call(string method, params object[] args)
		{
			return typeof(Image3D_2.Image3D).GetMethod(method, Any).Invoke(Image3D_2.Image3D.image3D, args);
		}

		public static T Get<T>(object owner, string field)
		{
			return (T) owner.GetType().GetField(field, Any).GetValue(owner);
		}

		public static void Set(object owner, string field, object value)
		{
			owner.GetType().GetField(field, Any).SetValue(owner, value);
		}

		public static T Control<T>(Control parent, string name) where T : Control
		{
			return (T) parent.Controls.Find(name, true).Single();
		}

		/// <summary>
		/// Answers the next modal windows in order: each action gets the window once it is shown.
		/// </summary>
		public static void Answer(params Action<Form>[] actions)
		{
			var known = Application.OpenForms.Cast<Form>().ToList();
			int next = 0;
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timers.Add(timer);
			timer.Tick += delegate
			{
				Form form = Application.OpenForms.Cast<Form>()
					.LastOrDefault(f => f.Visible && f.Modal && !(f is ProgressDialog) && !known.Contains(f));
				if (form == null)
					return;
				known.Add(form);
				if (next == actions.Length - 1)
					timer.Dispose();
				actions[next++](form);
			};
			timer.Start();
		}

		static readonly List<System.Windows.Forms.Timer> timers =
			new List<System.Windows.Forms.Timer>();

		/// <summary>
		/// Drops the answers that no window asked for.
		/// </summary>
		public static void StopAnswering()
		{
			timers.ForEach(t => t.Dispose());
			timers.Clear();
		}

		public static Action<Form> Close(DialogResult result)
		{
			return form => form.DialogResult = result;
		}

		public static Action<Form> Press(string button)
		{
			return form => Control<Button>(form, button).PerformClick();
		}

		/// <summary>
		/// Picks slot i in a SelectVolumeDialog and presses OK.
		/// </summary>
		public static Action<Form> Slot(int i)
		{
			return form =>
			{
				Get<RadioButton[]>(form, "rbtnVolume")[i].Checked = true;
				Press("btnOK")(form);
			};
		}

		/// <summary>
		/// Types the text into a StringDialog and presses OK.
		/// </summary>
		public static Action<Form> Type(string text)
		{
			return form =>
			{
				Control<TextBox>(form, "txtInput").Text = text;
				Press("btnOK")(form);
			};
		}

		/// <summary>
		/// Closes a MessageBox with OK and hands its text to the list.
		/// </summary>
		public static Action<Form> Message(List<string> texts)
		{
			return form =>
			{
				texts.Add(Get<string>(form, "msgbox_text"));
				form.DialogResult = DialogResult.OK;
			};
		}

		public static void Pump(int ms = 100)
		{
			var end = DateTime.Now.AddMilliseconds(ms);
			do
			{
				Application.DoEvents();
				Thread.Sleep(5);
			} while (DateTime.Now < end);
		}

		[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
		[DllImport("libX11.so.6")] static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
		[DllImport("libXtst.so.6")] static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, IntPtr delay);
		[DllImport("libXtst.so.6")] static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, IntPtr delay);
		[DllImport("libXtst.so.6")] static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, IntPtr delay);

		static IntPtr display;

		static IntPtr Display()
		{
			if (display == IntPtr.Zero)
				display = XOpenDisplay(IntPtr.Zero);
			return display;
		}

		public static void MoveTo(Control control, Point p)
		{
			Point s = control.PointToScreen(p);
			XTestFakeMotionEvent(Display(), -1, s.X, s.Y, IntPtr.Zero);
			XFlush(Display());
			Pump(60);
		}

		public static void Button(uint button, bool press)
		{
			XTestFakeButtonEvent(Display(), button, press, IntPtr.Zero);
			XFlush(Display());
			Pump(60);
		}

		public static void Key(int keysym, bool press)
		{
			XTestFakeKeyEvent(Display(), XKeysymToKeycode(Display(), (IntPtr) keysym), press, IntPtr.Zero);
			XFlush(Display());
			Pump(60);
		}

		public const int ShiftKey = 0xffe1;

		/// <summary>
		/// Right-clicks at p and, once the context menu pops up, walks down to its n-th item with
		/// the arrow key and takes it.
		/// </summary>
		public static void ChooseFromMenu(Control control, Point p, ContextMenu menu, int downPresses)
		{
			EventHandler popup = null;
			popup = delegate
			{
				menu.Popup -= popup;
				var timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += delegate
				{
					timer.Dispose();
					for (int i = 0; i < downPresses; i++)
						Tap(0xff54);
					Tap(0xff0d);
				};
				timer.Start();
			};
			menu.Popup += popup;
			// Without a window manager the keyboard focus may stay with a closed dialog.
			control.FindForm().Focus();
			ClickAt(control, p, 3);
		}

		static void Tap(int keysym)
		{
			byte code = XKeysymToKeycode(Display(), (IntPtr) keysym);
			XTestFakeKeyEvent(Display(), code, true, IntPtr.Zero);
			XTestFakeKeyEvent(Display(), code, false, IntPtr.Zero);
			XFlush(Display());
		}

		/// <summary>
		/// Presses the left button at from, moves to to in a few steps, and releases it.
		/// </summary>
		public static void Drag(Control control, Point from, Point to)
		{
			MoveTo(control, from);
			Button(1, true);
			for (int i = 1; i <= 4; i++)
				MoveTo(control, new Point(from.X + (to.X - from.X) * i / 4, from.Y + (to.Y - from.Y) * i / 4));
			Button(1, false);
		}

		public static void ClickAt(Control control, Point p, uint button = 1)
		{
			MoveTo(control, p);
			Button(button, true);
			Button(button, false);
		}
	}
}
