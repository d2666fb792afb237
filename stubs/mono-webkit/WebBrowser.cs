// Stand-in for a browser engine behind Mono's WebBrowser, which has none on these machines. Mono's
// WinForms loads it when MONO_BROWSER_ENGINE=webkit. It reads XHTML pages, runs javascript: URLs
// with Jint against the current document, and plays the Java plug-in: the chat applet stand-in
// runs inside the host control while an APPLET element is in the page's body.
using System;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Jint;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
	public class WebBrowser : IWebBrowser, INavigation
	{
		internal static NotSupportedException No { get { return new NotSupportedException(); } }

		private Control host;
		private Document document;
		private ChatApplet applet;

		public bool Load(IntPtr handle, int width, int height)
		{
			host = Control.FromHandle(handle);
			return true;
		}

		public void Shutdown() { }
		public void FocusIn(FocusOption focus) { }
		public void FocusOut() { }

		/// <summary>
		/// Mono's WebBrowser makes its window before it is placed on a form, so the window stays
		/// under Mono's hidden foster parent: the real engines draw through a widget of their own.
		/// Once it is shown, the host's window is put under its parent's, where the applet shows.
		/// </summary>
		public void Activate()
		{
			typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI")
				.GetMethod("SetParent", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
				.Invoke(null, new object[] { host.Handle, host.Parent.Handle });
		}

		public void Deactivate() { }
		public void Resize(int width, int height) { }
		public IDocument Document { get { return document; } }
		public INavigation Navigation { get { return this; } }

		/// <summary>
		/// A page is read as XHTML; one that can't be read or parsed raises nothing. A javascript:
		/// URL runs at once in the current document. Either ends in LoadFinished for the same URL.
		/// </summary>
		public void Go(string url)
		{
			if (url.StartsWith("javascript:")) {
				Engine engine = new Engine();
				engine.SetValue("document", document);
				try {
					engine.Execute(Uri.UnescapeDataString(url.Substring("javascript:".Length)));
				} catch {
					// Script errors stay in the page, as with ScriptErrorsSuppressed.
				}
			} else {
				XmlDocument xml = new XmlDocument();
				xml.XmlResolver = null;
				try {
					using (WebResponse response = WebRequest.Create(url).GetResponse())
						xml.Load(response.GetResponseStream());
				} catch {
					return;
				}
				document = new Document(this, xml, url);
				SyncApplet(true);
			}
			if (LoadFinished != null)
				LoadFinished(this, new LoadFinishedEventArgs(url));
		}

		/// <summary>
		/// Mono's WebBrowser reloads on every change of Visible and drops its Document until
		/// LoadFinished comes. The page is kept as it is.
		/// </summary>
		public void Reload(ReloadOption option)
		{
			if (document != null && LoadFinished != null)
				LoadFinished(this, new LoadFinishedEventArgs(document.Url));
		}

		/// <summary>
		/// The Java plug-in's part: the applet runs while an APPLET element is in the body, and a new
		/// page (reload) starts it afresh.
		/// </summary>
		internal void SyncApplet(bool reload)
		{
			XmlNode body = document.BodyNode;
			bool inBody = body != null && body.SelectSingleNode(".//*[local-name()='applet']") != null;
			if (applet != null && (reload || !inBody)) {
				applet.Dispose();
				applet = null;
			}
			if (applet == null && inBody) {
				applet = new ChatApplet();
				host.Controls.Add(applet);
			}
		}

		public void Render(byte[] data) { throw No; }
		public void Render(string html) { throw No; }
		public void Render(string html, string uri, string contentType) { throw No; }
		public void ExecuteScript(string script) { throw No; }
		public bool Initialized { get { throw No; } }
		public IWindow Window { get { throw No; } }
		public bool Offline { get { throw No; } set { throw No; } }
		public bool Back() { throw No; }
		public bool Forward() { throw No; }
		public void Home() { throw No; }
		public void Reload() { throw No; }
		public void Stop() { throw No; }
		public void Go(int index) { throw No; }
		public void Go(int index, bool relative) { throw No; }
		public void Go(string url, LoadFlags flags) { throw No; }
		public bool CanGoBack { get { throw No; } }
		public bool CanGoForward { get { throw No; } }
		public int HistoryCount { get { throw No; } }

		public event LoadFinishedEventHandler LoadFinished;
		public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown,
			MouseEnter, MouseLeave, MouseMove, MouseUp;
		public event EventHandler Focus;
		public event CreateNewWindowEventHandler CreateNewWindow;
		public event AlertEventHandler Alert;
		public event LoadStartedEventHandler LoadStarted;
		public event LoadCommitedEventHandler LoadCommited;
		public event ProgressChangedEventHandler ProgressChanged;
		public event StatusChangedEventHandler StatusChanged;
		public event SecurityChangedEventHandler SecurityChanged;
		public event ContextMenuEventHandler ContextMenuShown;
		public event NavigationRequestedEventHandler NavigationRequested;
	}
}
