/*
 * Checks that F1 key messages posted straight to the browser's handle reach the shortcut hook,
 * which runs F1Command on key-up only while shortcut keys are enabled. Post calls Mono's internal
 * PostMessage by reflection, then sleeps so the UI thread can handle the message.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace nexplore.Tests
{
	public class KeyboardHookTests : AppTest
	{
		const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101;

		/// <summary>
		/// Posts a key message to the browser, through the UI thread's message loop (Mono's PostMessage).
		/// </summary>
		static void Post(MainForm form, int msg, Keys key)
		{
			Type xplatUI = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
			Type msgType = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
			IntPtr browser = Ui.Do(() => Ui.Field<WebBrowser>(form, "webBrowser1").Handle);
			xplatUI.GetMethod("PostMessage", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public,
				null, new[] { typeof(IntPtr), msgType, typeof(IntPtr), typeof(IntPtr) }, null)
				.Invoke(null, new object[] { browser, Enum.ToObject(msgType, msg), (IntPtr)key, IntPtr.Zero });
			// Without this pause, the next check could read hiddenBoxVisible before the message is
			// handled.
			Thread.Sleep(300);
		}

		[Fact]
		public void F1KeyUpInTheBrowserRunsF1CommandWhileShortcutKeysAreOn()
		{
			Ui.WriteSettings("EnableShortcutKey", "True", "F1Command", "HIDN");
			MainForm form = StartCaptured();
			Ui.Do(() => Ui.Field<WebBrowser>(form, "webBrowser1").Focus());
			Post(form, WM_KEYDOWN, Keys.F1);
			// A key-up for another key must not run the F1 command.
			Post(form, WM_KEYUP, Keys.A);
			Assert.False(Ui.Do(() => form.hiddenBoxVisible));
			Post(form, WM_KEYUP, Keys.F1);
			Ui.WaitFor(() => form.hiddenBoxVisible);
			Ui.Do(() => Ctrl(form).EnableShortcutKey = false);
			// With shortcuts off, this F1 key-up must leave the cover shown rather than toggle it
			// back.
			Post(form, WM_KEYUP, Keys.F1);
			Assert.True(Ui.Do(() => form.hiddenBoxVisible));
		}
	}
}
