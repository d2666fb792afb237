using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace nexplore.Tests
{
	/// <summary>
	/// One UI thread for the whole run, as the program has; tests act on it through Do. The stand-in
	/// browser engine is chosen before any WebBrowser is made, and a proxy on this machine that
	/// answers nothing keeps the default TargetURL from going out.
	/// </summary>
	static class Ui
	{
		static Form host;

		static Ui()
		{
			Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", "webkit");
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
			ManualResetEvent ready = new ManualResetEvent(false);
			Form created = null;
			// The UI thread must not touch Ui's statics while this type initializer waits for it.
			Thread thread = new Thread(() => {
				created = new Form();
				IntPtr handle = created.Handle;
				ready.Set();
				Application.Run();
			});
			thread.IsBackground = true;
			thread.Start();
			ready.WaitOne();
			host = created;
		}

		public static T Do<T>(Func<T> call) { return (T)host.Invoke(call); }
		public static void Do(Action call) { host.Invoke(call); }
		public static void Post(Action call) { host.BeginInvoke(call); }

		public static void WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 200 && !Do(condition); i++)
				Thread.Sleep(50);
			Assert.True(Do(condition), "timed out");
		}

		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
		}

		public static string SettingsPath { get { return Path.Combine(Application.StartupPath, "settings.xml"); } }

		public static string PageUrl = new Uri(Path.GetFullPath(Path.Combine(
			AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/chat.xhtml"))).AbsoluteUri;

		/// <summary>
		/// A 1.03 settings file aimed at the stand-in page with short retry intervals; pairs of key and
		/// value replace what they name.
		/// </summary>
		public static void WriteSettings(params string[] pairs)
		{
			Dictionary<string, string> values = new Dictionary<string, string> {
				{ "SettingVersion", "1.03" }, { "TargetURL", PageUrl }, { "LogCheckInterval", "50" },
				{ "PageCheckRetryInterval", "50" }, { "PageCheckRetryCount", "20" },
				{ "AppletExtractCheckRetryInterval", "50" }, { "AppletExtractCheckRetryCount", "20" },
				{ "AppletGetRetryInterval", "50" }, { "AppletGetRetryCount", "20" }, { "NonowaTouchEnabled", "False" },
				{ "CtrlOpacity", "90" }, { "PictureSavePath", "" }, { "EnableShortcutKey", "False" } };
			for (int i = 1; i <= 6; i++) {
				values["F" + i + "Command"] = "";
				values["F" + i + "Visible"] = "False";
			}
			for (int i = 0; i < pairs.Length; i += 2)
				values[pairs[i]] = pairs[i + 1];
			File.WriteAllText(SettingsPath, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><nexplore>"
				+ string.Concat(values.Select(v => "<" + v.Key + ">" + SecurityElement.Escape(v.Value) + "</" + v.Key + ">"))
				+ "</nexplore>");
		}

		/// <summary>
		/// Answers the open dialog (Mono's InputBox or SaveFileDialog) with text and accepts it.
		/// </summary>
		public static void Answer(string text)
		{
			Form dialog = null;
			WaitFor(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.AcceptButton != null)) != null);
			Do(() => {
				dialog.Controls.Cast<Control>().First(c => c is TextBox
					|| c.GetType() == typeof(ComboBox) && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown).Text = text;
				((Button)dialog.AcceptButton).PerformClick();
			});
		}
	}

	/// <summary>
	/// Starts the main window as the program does, and closes whatever a test opened.
	/// </summary>
	public abstract class AppTest : IDisposable
	{
		private List<MainForm> opened = new List<MainForm>();

		protected MainForm Start()
		{
			MainForm form = Ui.Do(() => { MainForm f = new MainForm(); f.Show(); return f; });
			opened.Add(form);
			Ui.WaitFor(() => form.settings != null);
			return form;
		}

		protected MainForm StartCaptured()
		{
			MainForm form = Start();
			Ui.WaitFor(() => NonowaText(form) == "のヮの");
			return form;
		}

		protected static CtrlForm Ctrl(MainForm form) { return Ui.Field<CtrlForm>(form, "ctrlForm"); }
		protected static string NonowaText(MainForm form) { return Ui.Field<Button>(Ctrl(form), "nonowaButton").Text; }
		protected static Button FunctionButton(MainForm form, int n) { return Ui.Field<Button>(Ctrl(form), "F" + n); }

		protected static void Close(MainForm form)
		{
			Ui.Do(() => {
				form.Close();
				// Mono leaves owned forms open when their owner closes; Windows closes them.
				Ctrl(form).BlockClose = false;
				Ctrl(form).Close();
			});
		}

		public void Dispose()
		{
			foreach (MainForm form in opened)
				if (!form.IsDisposed)
					Close(form);
			File.Delete(Ui.SettingsPath);
		}
	}
}
