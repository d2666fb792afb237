/*
 * Reads state and the chat log from four applet panels hosted in a browser control, and sends
 * messages into them. The factory walks a fixed chain of first children to reach the panels and
 * returns null for any other layout. A timer, switched on through LogCheckEnabled, polls LogCheck,
 * which raises NewLog with only the newly added text.
 */
using System;
using System.Collections.Generic;
using FNF.WindowController;
using System.Windows.Forms;
using System.Drawing;

namespace nexplore
{
	public class NewLogEventArgs : EventArgs
	{
		private string logText;

		public NewLogEventArgs(string LogText)
		{
			this.logText = LogText;
		}
		public string LogText
		{
			get { return logText; }
		}
	}

	public class AppletController
	{
		/// <summary>
		/// アプレット状態
		/// </summary>
		public enum AppletStatus
		{
			LoginPromptFree,
			LoginPromptProtected,
			Connected,
			Disconnected,
			Unknown,
		}
		private List<FNF.WindowController.Window> appletWindows;
		private System.Timers.Timer logCheckTimer;
		public delegate void NewLogEventHandler(object sender, NewLogEventArgs e);
		public event NewLogEventHandler NewLog;

		/// <summary>
		/// Log text from the previous check, used as the baseline for finding what is new.
		/// </summary>
		private string pastLog = "";

		private AppletController()
		{
		}
		
		public static AppletController NewAppletController(IntPtr webBrowserHandle)
		{
			try {
				AppletController newAC = new AppletController();
				newAC.appletWindows = FNF.WindowController.Window.GetWindow(webBrowserHandle).GetChildList()[0]
					.GetChildList()[0]
					.GetChildList()[0]
					.GetChildList()[0]
					.GetChildList()[0]
					.GetChildList()[0]
					.GetChildList()[0]
					.GetChildList()[0]
					.GetChildList();
				// Exactly four panels are expected, one per status in GetAppletStatus order.
				if (newAC.appletWindows.Count != 4)
					return null;

				// A new System.Timers.Timer starts disabled. Elapsed fires on pool threads, so the
				// lock keeps overlapping ticks from running LogCheck at once.
				newAC.logCheckTimer = new System.Timers.Timer(250);
				newAC.logCheckTimer.Elapsed += new System.Timers.ElapsedEventHandler(
					(object sender,System.Timers.ElapsedEventArgs e) => { 
						lock (newAC)
							newAC.LogCheck();
				});
				return newAC;
			} catch {
				return null;
			}
		}

		public double LogCheckInterval
		{
			get { return logCheckTimer.Interval; }
			set { logCheckTimer.Interval = value; }
		}

		public bool LogCheckEnabled
		{
			get { return logCheckTimer.Enabled; }
			set { logCheckTimer.Enabled = value; }
		}

		/// <summary>
		/// The index of the first visible panel selects the status. If none is visible, the loop
		/// ends at four and Unknown is returned.
		/// </summary>
		public AppletStatus GetAppletStatus()
		{
			int i;
			for (i = 0; i < 4;i++ )
				if (appletWindows[i].IsVisible())
					break;

			switch (i) {
				case 0:
					return AppletStatus.LoginPromptFree;
				case 1:
					return AppletStatus.LoginPromptProtected;
				case 2:
					return AppletStatus.Connected;
				case 3:
					return AppletStatus.Disconnected;
				default:
					return AppletStatus.Unknown;
			}
		}

		/// <summary>
		/// 録画ログの取得。未接続では取得不可
		/// </summary>
		/// <returns></returns>
		public string GetLogText()
		{
			try {
				// Returns null when the third panel's tree lacks this child, for example while not
				// connected.
				return appletWindows[2].GetChildList()[0].GetText();
			} catch {
				return null;
			}
		}

		/// <summary>
		/// 新規ログの取得。新規でないログなら取得できない。
		/// </summary>
		public string LogCheck()
		{
			string tmpLog = GetLogText();

			if (tmpLog == null || tmpLog == "")
				return null;
				
			if (pastLog == tmpLog)
				return null;

			// A shorter log was cleared and started again, e.g. on reconnecting: all of it is new.
			if (tmpLog.Length - pastLog.Length < 0)
				pastLog = "";

			// New text is taken from the start, so the log grows at the top. Example: past "abc"
			// and now "xyabc" gives "xy".
			string newlog = tmpLog.Substring(0, tmpLog.Length - pastLog.Length);

			pastLog = tmpLog;

			// Handlers run on the thread that called LogCheck, which is a timer thread when
			// polled.
			if (NewLog != null)
				NewLog(this,new NewLogEventArgs(newlog));

			return newlog;
		}

		/// <summary>
		/// 録画画像の取得。会話画面の絵でなく、録画アイコン等のスタンプが大きくなる欠点がある。
		/// </summary>
		/// <returns></returns>
		public Bitmap GetPicture()
		{
			FNF.WindowController.Window chatImg = appletWindows[2].GetChildList("SunAwtCanvas", null)[1];
			return chatImg.GetImage(true, false);
		}

		public void SendTextMessage(string text)
		{
			try {
				// Fills the third panel's first edit box, then presses Enter in it to send.
				appletWindows[2].GetChildList("Edit", null)[0].SetText(text);
				appletWindows[2].GetChildList("Edit", null)[0].KeyM(KOtherBtn.None, KBtn.VK_RETURN);
			} catch (Exception e) {
				MessageBox.Show(e.Message, "メッセージ送信", 
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning);
			}
		}
	}
}
