// Stand-in for FNF.WindowController, a Win32 window library that no registry serves. These machines
// have no Win32 windows, so it works on the windows of this process, which under Mono are WinForms
// controls: a window's class name is its control's type name. It holds only what AppletController
// calls. Like Win32's SendMessage, every call runs on the window's own UI thread.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace FNF.WindowController
{
	public enum KOtherBtn { None }

	public enum KBtn { VK_RETURN = 0x0D }

	public class Window
	{
		private const int WM_KEYDOWN = 0x100;
		private const int WM_KEYUP = 0x101;

		private Control control;

		private Window(Control control)
		{
			this.control = control;
		}

		public static Window GetWindow(IntPtr handle)
		{
			return new Window(Control.FromHandle(handle));
		}

		/// <summary>
		/// Runs call on the window's thread. A window that no longer exists answers gone.
		/// </summary>
		private T Call<T>(Func<T> call, T gone)
		{
			try {
				if (control == null || control.IsDisposed)
					return gone;
				return control.InvokeRequired ? (T)control.Invoke(call) : call();
			} catch (ObjectDisposedException) {
				return gone;
			} catch (InvalidOperationException) {
				return gone;
			}
		}

		public List<Window> GetChildList()
		{
			return GetChildList(null, null);
		}

		public List<Window> GetChildList(string className, string windowText)
		{
			return Call(() => {
				List<Window> children = new List<Window>();
				foreach (Control child in control.Controls)
					if ((className == null || child.GetType().Name == className)
							&& (windowText == null || child.Text == windowText))
						children.Add(new Window(child));
				return children;
			}, new List<Window>());
		}

		public bool IsVisible()
		{
			return Call(() => control.Visible, false);
		}

		public string GetText()
		{
			return Call(() => control.Text, "");
		}

		public void SetText(string text)
		{
			Call(() => control.Text = text, "");
		}

		public Bitmap GetImage(bool clientOnly, bool withCursor)
		{
			return Call(() => {
				Bitmap image = new Bitmap(control.ClientSize.Width, control.ClientSize.Height);
				control.DrawToBitmap(image, new Rectangle(Point.Empty, image.Size));
				return image;
			}, null);
		}

		/// <summary>
		/// Presses the key in the window: WM_KEYDOWN then WM_KEYUP, as SendMessage delivers them.
		/// </summary>
		public void KeyM(KOtherBtn otherKey, KBtn key)
		{
			Call(() => {
				foreach (int msg in new int[] { WM_KEYDOWN, WM_KEYUP }) {
					Message m = Message.Create(control.Handle, msg, (IntPtr)key, IntPtr.Zero);
					control.WindowTarget.OnMessage(ref m);
				}
				return true;
			}, false);
		}
	}
}
