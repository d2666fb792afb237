using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace nexplore.Tests
{
	public class AppletTests : AppTest
	{
		/// <summary>
		/// The name is appended right after the GUID, so a name starting with "/" makes the GUID a
		/// folder, which is created here. For example, Temp("/log.txt") gives
		/// &lt;temp&gt;/nexplore-&lt;guid&gt;/log.txt.
		/// </summary>
		static string Temp(string name)
		{
			string path = Path.Combine(Path.GetTempPath(), "nexplore-" + Guid.NewGuid().ToString("N") + name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			return path;
		}

		static void Run(MainForm form, string command)
		{
			Ui.Post(() => form.cmdParser.Parse(command));
		}

		[Fact]
		public void StartCapturesTheApplet()
		{
			Ui.WriteSettings();
			MainForm form = StartCaptured();
			Assert.Equal(AppletController.AppletStatus.Connected, Ui.Do(() => form.appletCtrl.GetAppletStatus()));
		}

		[Fact]
		public void SendPutsTheTextFirstInTheAppletLogAndAsksForAMissingValue()
		{
			// F2's SEND carries no text, so clicking it opens the prompt that Ui.Answer fills.
			Ui.WriteSettings("F1Command", "SEND こんにちは", "F1Visible", "True", "F2Command", "SEND", "F2Visible", "True");
			MainForm form = StartCaptured();
			Ui.Do(() => FunctionButton(form, 1).PerformClick());
			Ui.WaitFor(() => form.appletCtrl.GetLogText().StartsWith("こんにちは"));
			Ui.Post(() => FunctionButton(form, 2).PerformClick());
			Ui.Answer("やあ");
			Ui.WaitFor(() => form.appletCtrl.GetLogText().StartsWith("やあ"));
		}

		[Fact]
		public void NewLogLinesAreKeptAndSvtuSavesThem()
		{
			Ui.WriteSettings();
			MainForm form = StartCaptured();
			Run(form, "SEND 一行目");
			Run(form, "SEND 二行目");
			// The applet log puts the newest line first, so once the second line leads, both sends
			// have reached chatLog.
			Ui.WaitFor(() => Ui.Field<string>(Ctrl(form), "chatLog").StartsWith("二行目"));
			string log = Ui.Do(() => Ui.Field<string>(Ctrl(form), "chatLog"));
			Assert.Contains("一行目", log);
			string file = Temp("/log.txt");
			Run(form, "SVTU");
			Ui.Answer(file);
			Ui.WaitFor(() => File.Exists(file));
			Assert.Equal(log, File.ReadAllText(file));
		}

		[Fact]
		public void LogThatIsClearedAndStartsAgainIsReportedAnew()
		{
			Ui.WriteSettings();
			MainForm form = StartCaptured();
			Run(form, "SEND とても長い一行目");
			Ui.WaitFor(() => Ui.Field<string>(Ctrl(form), "chatLog") != "");
			// The applet clears its log, as on reconnecting.
			Ui.Do(() => Ui.Field<System.Collections.Generic.List<FNF.WindowController.Window>>(form.appletCtrl, "appletWindows")[2]
				.GetChildList()[0].SetText(""));
			Run(form, "SEND 二");
			Ui.WaitFor(() => Ui.Field<string>(Ctrl(form), "chatLog").StartsWith("二\r\n"));
		}

		[Fact]
		public void SvpaAndSvpuSaveThePictureAsPng()
		{
			// Temp("/") ends in a slash, so GetDirectoryName yields the new, empty folder, and the
			// test can expect exactly one PNG in it.
			string folder = Path.GetDirectoryName(Temp("/"));
			Ui.WriteSettings("PictureSavePath", folder);
			MainForm form = StartCaptured();
			Run(form, "SVPA");
			Ui.WaitFor(() => Directory.GetFiles(folder, "*.png").Length == 1);
			using (Image saved = Image.FromFile(Directory.GetFiles(folder, "*.png")[0])) {
				Assert.Equal(new Size(800, 450), saved.Size);
			}
			string file = Path.Combine(folder, "named.png");
			Run(form, "SVPU");
			Ui.Answer(file);
			Ui.WaitFor(() => File.Exists(file));
			using (Image saved = Image.FromFile(file)) {
				Assert.Equal(new Size(800, 450), saved.Size);
			}
		}

		[Fact]
		public void ArstCapturesANewApplet()
		{
			Ui.WriteSettings();
			MainForm form = StartCaptured();
			AppletController first = form.appletCtrl;
			Run(form, "ARST");
			// ARST replaces appletCtrl, so the wait needs a new non-null controller and NonowaText
			// back at "のヮの" before the status is checked.
			Ui.WaitFor(() => form.appletCtrl != null && form.appletCtrl != first && NonowaText(form) == "のヮの");
			Assert.Equal(AppletController.AppletStatus.Connected, Ui.Do(() => form.appletCtrl.GetAppletStatus()));
		}

		[Fact]
		public void PageWithoutAnAppletIsShownAsItIs()
		{
			string page = Temp("/page.xhtml");
			File.WriteAllText(page, "<html xmlns=\"http://www.w3.org/1999/xhtml\"><body><h1>お知らせ</h1><p>本日休み</p></body></html>");
			Ui.WriteSettings("TargetURL", new Uri(page).AbsoluteUri);
			MainForm form = Start();
			WebBrowser browser = Ui.Field<WebBrowser>(form, "webBrowser1");
			Ui.WaitFor(() => browser.Visible);
			Ui.Do(() => {
				// The body holds only h1 and p, so Children counts 2.
				Assert.Equal(2, browser.Document.Body.Children.Count);
				Assert.Null(form.appletCtrl);
				Assert.Equal("Zzz...", NonowaText(form));
			});
		}

		[Fact]
		public void PageThatCantBeReadEndsInTheTimeout()
		{
			Ui.WriteSettings("TargetURL", new Uri(Temp("/missing.xhtml")).AbsoluteUri);
			MainForm form = Start();
			Ui.WaitFor(() => Ui.Field<Label>(form, "label1").Text == "ページ読み込みがタイムアウトしました。");
		}
	}
}
