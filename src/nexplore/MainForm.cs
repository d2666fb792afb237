/*
 * Hosts a WebBrowser that loads a configured page, strips everything except an APPLET element from
 * the page body, re-attaches that applet and then obtains an AppletController for it. The capture
 * runs in a background delegate that does every control access through Invoke on the UI thread.
 * The Shown handler attaches an owned CtrlForm and creates the command parser. It then loads
 * settings from an XML file beside the executable, rebuilding or upgrading them as needed, and
 * starts loading; closing the form saves the settings. Settings keeps a flat XML document whose
 * root children are name/value elements, and KeyboardHook filters this program's own keyboard
 * messages so F1–F6 releases can reach CtrlForm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace nexplore {
    public class MainForm : Form {
        /// <summary>
        /// Joined to Application.StartupPath in LoadSettings, so the file is read from and written
        /// beside the executable.
        /// </summary>
        private const string settingFileName = @"settings.xml";
        /// <summary>
        /// Newest settings layout this code knows. A stored SettingVersion above this makes
        /// LoadSettings discard the file and rebuild defaults; a lower one runs the upgrade steps.
        /// </summary>
        private const float settingVersion = 1.03f;
        
        
        public Settings settings;

        private Uri targetUri;
        /// <summary>
        /// Written by webBrowser1_DocumentCompleted on the UI thread and polled by the background
        /// loop in SetBrowser.
        /// </summary>
        private bool documentLoaded;
        /// <summary>
        /// One signature for every block passed to Invoke, so the same type can read a control
        /// value (Document, Handle, child count) or run an action that just returns null.
        /// </summary>
        private delegate object InvokeDelegate();

        /// <summary>
        /// Null until SetBrowser's background work obtains a controller; it is reset to null before
        /// each capture attempt.
        /// </summary>
        public AppletController appletCtrl;
        private HtmlElement appletElement;

        private CalmeDor.Utilities.Gui.KeyboardHook kbhk;
        public CommandParser.CommandParser cmdParser;
        
        public MainForm() {
            InitializeComponent();
        }
        
        public bool hiddenBoxVisible {
            get {
                return hiddenBox.Visible;
            }
            set {
                hiddenBox.Visible = value;
            }
        }

        /// <summary>
        /// Starts navigation on the calling thread, then polls on a thread-pool thread so the UI
        /// stays responsive. Each stage checks retc &gt; Count before sleeping, so with the
        /// defaults (Count 40, Interval 500) it sleeps 41 times, about 20.5 s, before giving up.
        /// The delegate's bool result is not read here; it only ends the work early. Settings must
        /// already be loaded.
        /// </summary>
        public void SetBrowser(Uri url) {
            targetUri = url;
            // Reset before the new Url is assigned, so only the DocumentCompleted for this
            // targetUri can end the first wait.
            documentLoaded = false;
            label1.Text = "Now loading...";
            webBrowser1.Visible = false;

            ctrlForm.nonowaButtonSetText("Zzz...");
            webBrowser1.Url = targetUri;
            InvokeDelegate bkBrowserSettingDelegate = delegate { // 通知が必要な時はInvokeでスレッドセーフに
                // ページに移動するまで待機（InvokeしないのはWebBrowser.Documentが他スレッドからアクセス不能と怒られるので）
                int retc = 0;
                // Stage one: wait for the completion flag, showing a timeout message in label1 if
                // the retries run out.
                while (!documentLoaded) {
                    if (retc > Convert.ToInt32(settings.GetValue("PageCheckRetryCount"))) {
                        this.Invoke((InvokeDelegate)delegate {
                            label1.Text = @"ページ読み込みがタイムアウトしました。";
                            return null;
                        });
                        return false;
                    } else {
                        System.Threading.Thread.Sleep(Convert.ToInt32(settings.GetValue("PageCheckRetryInterval")));
                        retc++;
                    }
                }
                // Documentが得られるまで待機（DocumentCompletedで通知が送られるがスレッドセーフでないので）
                // ……DocumentがNullだとダメっぽい。
                if (this.Invoke((InvokeDelegate)delegate { return webBrowser1.Document; }) == null) {
                    // With no Document there is nothing to search, so the page is shown as loaded
                    // and capture stops.
                    this.Invoke((InvokeDelegate)delegate {
                        webBrowser1.Visible = true;
                        label1.Text = "";
                        return null;
                    });
                    return false;
                }
                // The first APPLET found drives the whole capture, and the method returns from
                // inside the loop, so later applets are never looked at.
                foreach (HtmlElement elt in (HtmlElementCollection)this.Invoke((InvokeDelegate)delegate { return webBrowser1.Document.All; })) {
                    if (elt.TagName == "APPLET") {
                        // body内に要素があると安定しないため除去
                        this.Invoke((InvokeDelegate)delegate {
                            string script = "";
                            script += "(function(){";
                            script += "while(document.getElementsByTagName('body')[0].childNodes.length > 0){";
                            script += "    body = document.getElementsByTagName('body')[0];";
                            script += "    body.removeChild(body.firstChild);";
                            script += "}";
                            script += "})()";
                            // Running the script through a javascript: URL empties the body in
                            // place; elt still references the applet element, so it can be
                            // appended again afterwards.
                            webBrowser1.Url = new Uri("javascript:" + Uri.EscapeDataString(script) + ";");
                            return null;
                        });
                        // アプレット以外を除去したDOMツリーが書き換わるまで待機（待たないとAppendChildできないっぽい）
                        retc = 0;
                        // Stage two: poll until the body has no children, meaning the clearing
                        // script has taken effect.
                        while ((int)this.Invoke((InvokeDelegate)delegate { return webBrowser1.Document.Body.Children.Count; }) > 0) {
                            if (retc > Convert.ToInt32(settings.GetValue("AppletExtractCheckRetryCount"))) {
                                this.Invoke((InvokeDelegate)delegate {
                                    label1.Text = @"アプレット抽出に失敗しました。";
                                    return null;
                                });
                                return false;
                            } else {
                                System.Threading.Thread.Sleep(Convert.ToInt32(settings.GetValue("AppletExtractCheckRetryInterval")));
                                retc++;
                            }
                        }
                        // 抽出したアプレットをBodyに追加 
                        appletElement = elt;
                        // Re-attaches the applet as the only body content and shows the browser
                        // again.
                        this.Invoke((InvokeDelegate)delegate {
                            webBrowser1.Document.Body.AppendChild(appletElement);
                            webBrowser1.Visible = true;
                            label1.Text = "";
                            ctrlForm.nonowaButtonSetText("捕捉中");
                            return null;
                        });
                        // URLが書き換わってアプレットを生成するまで待機（スクリプトなので取得時に失敗する）……
                        appletCtrl = null;
                        retc = 0;
                        while (appletCtrl == null) {
                            if (retc > Convert.ToInt32(settings.GetValue("AppletGetRetryCount"))) {
                                this.Invoke((InvokeDelegate)delegate {
                                    MessageBox.Show(@"アプレット補足に失敗しました。", @"Nonowa Explorer",
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                    return null;
                                });
                                return false;
                            }
                            // The sleep comes before each attempt, so the first try happens one
                            // interval after the applet is appended; the browser handle is read on
                            // the UI thread.
                            System.Threading.Thread.Sleep(Convert.ToInt32(settings.GetValue("AppletGetRetryInterval")));
                            // アプレットを制御するため、操作権限を取得
                            appletCtrl = AppletController.NewAppletController((IntPtr)this.Invoke((InvokeDelegate)delegate { return webBrowser1.Handle; }));
                            retc++;
                        }
                        // 後処理
                        this.Invoke((InvokeDelegate)delegate {
                            ctrlForm.LoadLogProcessor();
                            appletCtrl.LogCheckInterval = Convert.ToDouble(settings.GetValue("LogCheckInterval"));
                            appletCtrl.LogCheckEnabled = true;
                            ctrlForm.nonowaButtonSetText("のヮの");
                            return null;
                        });
                        return true;
                    }
                }
                // Reached when the document has no APPLET: the page stays as loaded and false is
                // returned.
                this.Invoke((InvokeDelegate)delegate {
                    webBrowser1.Visible = true;
                    label1.Text = "";
                    return null;
                });
                return false;
            };
            // Returns at once; the steps above then run on a pool thread.
            bkBrowserSettingDelegate.BeginInvoke(null, null);
        }

        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
            // Other completions, such as those for frames or the javascript: navigation, leave the
            // flag unchanged.
            if (e.Url == targetUri) {
                documentLoaded = true;
            }
        }

        /// <summary>
        /// Order matters: CtrlForm must be shown and linked back to this form before settings are
        /// pushed into it, and settings must be loaded before SetBrowser reads TargetURL and the
        /// retry values.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e) {
            this.AddOwnedForm(ctrlForm);
            ctrlForm.Show();
            ctrlForm.BlockClose = true;
            ctrlForm.mainForm = this;
            this.Activate();
            SyncFormPosition();

            cmdParser = new CommandParser.CommandParser(ctrlForm);

            LoadSettings();
            SetBrowser(new Uri(settings.GetValue("TargetURL")));
        }

        /// <summary>
        /// A failed load or a newer version starts from defaults marked 1.01. These then pass both
        /// upgrade steps: CtrlOpacity, F1–F6 and PictureSavePath are added at 1.02, and
        /// EnableShortcutKey at 1.03. A file already at 1.02 runs only the second step.
        /// </summary>
        private void LoadSettings() {
            settings = new Settings("nexplore");
            if (!settings.Load(System.Windows.Forms.Application.StartupPath + @"\" + settingFileName)
                    || Convert.ToSingle(settings.GetValue("SettingVersion"), CultureInfo.InvariantCulture) > MainForm.settingVersion) {
                // The path constructor records the file name, so saving on close writes the
                // rebuilt defaults over the file that failed to load.
                settings = new Settings("nexplore", System.Windows.Forms.Application.StartupPath + @"\" + settingFileName);
                settings.Add("SettingVersion", "1.01");
                settings.Add("TargetURL", "http://oekakichat.example/user/oekakichat3.php?userid=100000");
                settings.Add("LogCheckInterval", "250");
                settings.Add("PageCheckRetryInterval", "500");
                settings.Add("PageCheckRetryCount", "40");
                settings.Add("AppletExtractCheckRetryInterval", "500");
                settings.Add("AppletExtractCheckRetryCount", "40");
                settings.Add("AppletGetRetryInterval", "500");
                settings.Add("AppletGetRetryCount", "40");
                settings.Add("NonowaTouchEnabled", "False");
            }
            // InvariantCulture makes "1.02" parse with a dot under any user locale.
            if (Convert.ToSingle(settings.GetValue("SettingVersion"), CultureInfo.InvariantCulture) < 1.02f) {
                settings.Add("CtrlOpacity", "90");
                // Unableだと書き込みできないためvalueを持たせる必要あり
                for (int i = 1; i <= 6; i++) {
                    settings.Add("F" + i + "Command", "");
                    settings.Add("F" + i + "Visible", "False");
                }
                settings.Add("PictureSavePath", "");
                settings.SetValue("SettingVersion", "1.02");
            }
            if (Convert.ToSingle(settings.GetValue("SettingVersion"), CultureInfo.InvariantCulture) < MainForm.settingVersion) {
                settings.Add("EnableShortcutKey", "False");
                settings.SetValue("SettingVersion", "1.03");
            }
            // Pushes each stored value into CtrlForm; Convert.ToBoolean reads the "True"/"False"
            // text the defaults are written with.
            ctrlForm.NonowaTouchEnabled =
                Convert.ToBoolean(
                    settings.GetValue(
                        "NonowaTouchEnabled"
                        )
                    );
            ctrlForm.CtrlOpacity =
                Convert.ToInt32(
                    settings.GetValue(
                        "CtrlOpacity"
                    )
                );
            ctrlForm.F1Command.Text = settings.GetValue("F1Command");
            ctrlForm.F1Visible.Checked =
                Convert.ToBoolean(
                    settings.GetValue(
                        "F1Visible"
                        )
                    );
            ctrlForm.F2Command.Text = settings.GetValue("F2Command");
            ctrlForm.F2Visible.Checked =
                Convert.ToBoolean(
                    settings.GetValue(
                        "F2Visible"
                    )
                );
            ctrlForm.F3Command.Text = settings.GetValue("F3Command");
            ctrlForm.F3Visible.Checked =
                Convert.ToBoolean(
                    settings.GetValue(
                        "F3Visible"
                    )
                );
            ctrlForm.F4Command.Text = settings.GetValue("F4Command");
            ctrlForm.F4Visible.Checked =
                Convert.ToBoolean(
                    settings.GetValue(
                        "F4Visible"
                    )
                );
            ctrlForm.F5Command.Text = settings.GetValue("F5Command");
            ctrlForm.F5Visible.Checked =
                Convert.ToBoolean(
                    settings.GetValue(
                        "F5Visible"
                    )
                );
            ctrlForm.F6Command.Text = settings.GetValue("F6Command");
            ctrlForm.F6Visible.Checked =
                Convert.ToBoolean(
                    settings.GetValue(
                        "F6Visible"
                    )
                );
            ctrlForm.PictureSavePath = settings.GetValue("PictureSavePath");
            ctrlForm.EnableShortcutKey =
                Convert.ToBoolean(
                    settings.GetValue(
                        "EnableShortcutKey"
                    )
                );
            ctrlForm.TargetURL = settings.GetValue("TargetURL");
        }

        private void MainForm_Move(object sender, EventArgs e) {
            SyncFormPosition();
        }

        /// <summary>
        /// Places CtrlForm one pixel up and left of the client area's top-left corner on screen, so
        /// it overlays the browser; called when the form is shown and on every move.
        /// </summary>
        public void SyncFormPosition() {
            ctrlForm.Location = new Point(
                                    this.PointToScreen(this.ClientRectangle.Location).X - 1,
                                    this.PointToScreen(this.ClientRectangle.Location).Y - 1);
        }

        /// <summary>
        /// Writes to the path recorded by Load or the path constructor; the bool result is ignored.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
            settings.Save();
        }

        /// <summary>
        /// The hook is active exactly when kbhk is non-null. Turning it on twice keeps a single
        /// hook, and turning it off disposes it, which removes the message filter.
        /// </summary>
        public bool KeyboardHooking {
            get {
                if (kbhk == null) return false;
                return true;
            }
            set {
                if (value) {
                    if (!this.KeyboardHooking) {
                        kbhk =
                            new global::CalmeDor.Utilities.Gui.KeyboardHook(
                                new global::CalmeDor.Utilities.Gui.KeyboardHookedEventHandler(
                                    KeyboardHook_KeyboardHooked
                                        )
                                );
                    }
                } else {
                    if (this.KeyboardHooking) {
                        kbhk.Dispose();
                        kbhk = null;
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to key releases while the browser has focus; F1–F6 reach CtrlForm by name
        /// ("F1" to "F6"). Cancel is never set, so the key message still reaches the browser.
        /// </summary>
        private void KeyboardHook_KeyboardHooked(object sender, global::CalmeDor.Utilities.Gui.KeyboardHookedEventArgs e) {
            if (webBrowser1.Focused
                && e.UpDown == global::CalmeDor.Utilities.Gui.KeyboardUpDown.Up) {
                switch (e.KeyCode) {
                    case Keys.F1:
                    case Keys.F2:
                    case Keys.F3:
                    case Keys.F4:
                    case Keys.F5:
                    case Keys.F6:
                        ctrlForm.function_Click(e.KeyCode.ToString());
                        break;
                    default:
                        break;
                }
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.label1 = new System.Windows.Forms.Label();
            this.hiddenBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.hiddenBox)).BeginInit();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Top;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.Margin = new System.Windows.Forms.Padding(0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScriptErrorsSuppressed = true;
            this.webBrowser1.ScrollBarsEnabled = false;
            this.webBrowser1.Size = new System.Drawing.Size(880, 660);
            this.webBrowser1.TabIndex = 0;
            this.webBrowser1.Visible = false;
            this.webBrowser1.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser1_DocumentCompleted);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("MS UI Gothic", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(-2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(882, 660);
            this.label1.TabIndex = 3;
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // hiddenBox
            // 
            this.hiddenBox.Location = new System.Drawing.Point(56, 7);
            this.hiddenBox.Name = "hiddenBox";
            this.hiddenBox.Size = new System.Drawing.Size(800, 450);
            this.hiddenBox.TabIndex = 4;
            this.hiddenBox.TabStop = false;
            this.hiddenBox.Visible = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(880, 660);
            this.Controls.Add(this.hiddenBox);
            this.Controls.Add(this.webBrowser1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "のヮの Explorer";
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.Move += new System.EventHandler(this.MainForm_Move);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.hiddenBox)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.WebBrowser webBrowser1;
        /// <summary>
        /// Created with the form, so it exists before MainForm_Shown shows and configures it.
        /// </summary>
        private CtrlForm ctrlForm = new CtrlForm();
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox hiddenBox;
    }

    /// <summary>
    /// One root element named after settingName; each setting is a direct child whose tag is the
    /// name and whose inner text is the value. xmlElements maps names to those nodes, so lookups
    /// never search the tree.
    /// </summary>
    public class Settings {
        private System.Xml.XmlDocument xml;
        private System.Xml.XmlNode xmlRoot;
        private Dictionary<String, XmlNode> xmlElements = new Dictionary<String, XmlNode>();
        private String fn;
        private String settingName;
        /// <summary>
        /// The dictionary entry comes first, so a duplicate name makes Dictionary.Add throw before
        /// any node is attached.
        /// </summary>
        public void Add(String name) { // xmlElements.ContainsKeyしていない場合は追加しない
            xmlElements.Add(name, xml.CreateElement(name));
            xmlRoot.AppendChild(xmlElements[name]);
        }
        public void Add(String name, String value) {
            Add(name);
            xmlElements[name].InnerText = value;
        }
        public void Remove(String name) { // xmlElements.ContainsKeyしていない場合は除外しない
            xmlRoot.RemoveChild(xmlElements[name]);
            xmlElements.Remove(name);
        }
        public bool Exist(String name) {
            return xmlElements.ContainsKey(name);
        }
        public String GetValue(String name) { // xmlElements.ContainsKeyしていない場合はnull
            if (!Exist(name)) return null;
            return xmlElements[name].InnerText;
        }
        /// <summary>
        /// Unlike Add, this works for new and existing names alike, creating the element when
        /// missing; it returns true in every case.
        /// </summary>
        public bool SetValue(String name, String value) {
            if (!Exist(name)) Add(name);
            xmlElements[name].InnerText = value;
            return true;
        }
        private void newXml() {
            xml = new XmlDocument();
            // With no resolver, loading does not fetch external resources such as DTDs.
            xml.XmlResolver = null;
            xml.AppendChild(xml.CreateXmlDeclaration("1.0", "UTF-8", null));
            xmlRoot = xml.CreateElement(settingName);
            xml.AppendChild(xmlRoot);
        }
        public Settings(String settingName, String filePath) {
            this.settingName = settingName;
            newXml();
            fn = filePath;
        }
        public Settings(String settingName) {
            this.settingName = settingName;
            newXml();
        }
        /// <summary>
        /// On success, switches to the loaded document, indexes each top-level child by its tag
        /// name and records the path for Save(). It returns false when the root name differs or
        /// anything throws, such as a missing file, malformed XML or a repeated child name.
        /// </summary>
        public bool Load(String filePath) {
            try {
                xml.Load(filePath);
                xmlRoot = xml.DocumentElement;
                if (xmlRoot.Name != this.settingName) return false;
                foreach (XmlNode node in xmlRoot.ChildNodes) {
                    xmlElements.Add(node.Name, node);
                }
                fn = filePath;
            } catch {
                return false;
            }
            return true;
        }
        public bool Save(String filePath) {
            try {
                xml.Save(filePath);
            } catch {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Save without a path is refused when none was recorded.
        /// </summary>
        public bool Save() {
            if (fn == String.Empty) return false;
            return Save(fn);
        }
    }
}
namespace CalmeDor.Utilities.Gui {
    /// <summary>
    /// Wraps one keyboard message for handlers; KeyboardHook returns the inherited Cancel to the
    /// message loop.
    /// </summary>
    public class KeyboardHookedEventArgs : CancelEventArgs {
        private KeyboardMessage message;
        private KeyboardState state;
        internal KeyboardHookedEventArgs(KeyboardMessage message,ref KeyboardState state) {
            this.message=message;
            this.state=state;
        }
        /// <summary>
        /// Only KeyDown and SysKeyDown count as Down; KeyUp and SysKeyUp both map to Up.
        /// </summary>
        public KeyboardUpDown UpDown { get {
                if(message==KeyboardMessage.KeyDown||message==KeyboardMessage.SysKeyDown) return KeyboardUpDown.Down;
                return KeyboardUpDown.Up;
            }
        }
        public Keys KeyCode { get { return state.KeyCode; } }
        public int ScanCode { get { return state.ScanCode; } }
        public bool IsExtendedKey { get { return state.Flag.IsExtended; } }
        public bool AltDown { get { return state.Flag.AltDown; } }
    }
    /// <summary>
    /// Packs the key flags into one int, one bit mask per property: 0x01 extended, 0x10 injected,
    /// 0x20 Alt, 0x80 up. Flag sets a bit with OR or clears it with AND NOT, leaving the other bits
    /// alone.
    /// </summary>
    internal struct KeyboardStateFlag {
        private int flag;
        private bool IsFlagging(int value) { return (flag&value)!=0; }
        private void Flag(bool value,int digit) { if(value) flag|=digit; else flag&=~digit; }
        public bool IsExtended { get{ return IsFlagging(0x01); } set { Flag(value,0x01); } }
        public bool IsInjected { get{ return IsFlagging(0x10); } set { Flag(value,0x10); } }
        public bool AltDown { get{ return IsFlagging(0x20); } set { Flag(value,0x20); } }
        public bool IsUp { get{ return IsFlagging(0x80); } set { Flag(value,0x80); } }
    }
    public delegate void KeyboardHookedEventHandler(object sender, KeyboardHookedEventArgs e);
    public enum KeyboardUpDown { Up, Down }
    /// <summary>
    /// Values are the Win32 WM_KEYDOWN, WM_KEYUP, WM_SYSKEYDOWN and WM_SYSKEYUP message numbers,
    /// which PreFilterMessage matches against Message.Msg.
    /// </summary>
    public enum KeyboardMessage { KeyDown = 0x100, KeyUp = 0x101, SysKeyDown = 0x104, SysKeyUp = 0x105 }
    internal struct KeyboardState {
        public Keys KeyCode;
        public int ScanCode;
        public KeyboardStateFlag Flag;
    }
    /// <summary>
    /// Hooks the keyboard messages of this program's message loop. A handler that sets Cancel
    /// swallows the message.
    /// </summary>
    public class KeyboardHook : IMessageFilter, IDisposable {
        private KeyboardHookedEventHandler handler;
        /// <summary>
        /// Registers on the message loop at construction, so the handler starts receiving messages
        /// at once.
        /// </summary>
        public KeyboardHook(KeyboardHookedEventHandler handler) {
            this.handler=handler;
            Application.AddMessageFilter(this);
        }
        /// <summary>
        /// Splits lParam by the Win32 keystroke layout: bits 16–23 scan code, bit 24 extended, bit
        /// 29 Alt, bit 31 transition. For example, lParam 0x001E0001 gives scan code 0x1E with no
        /// flags set. Returning true removes the message from dispatch.
        /// </summary>
        public bool PreFilterMessage(ref Message m) {
            // Messages other than the four keyboard kinds are left for normal dispatch.
            if(!Enum.IsDefined(typeof(KeyboardMessage),m.Msg)) return false;
            long lParam=m.LParam.ToInt64();
            KeyboardState state=new KeyboardState();
            state.KeyCode=(Keys)m.WParam.ToInt32();
            state.ScanCode=(int)((lParam>>16)&0xFF);
            state.Flag.IsExtended=(lParam&0x01000000)!=0;
            state.Flag.AltDown=(lParam&0x20000000)!=0;
            state.Flag.IsUp=(lParam&0x80000000)!=0;
            KeyboardHookedEventArgs e=new KeyboardHookedEventArgs((KeyboardMessage)m.Msg,ref state);
            handler(this,e);
            return e.Cancel;
        }
        /// <summary>
        /// Removing the filter stops all further handler calls.
        /// </summary>
        public void Dispose() {
            Application.RemoveMessageFilter(this);
        }
    }
}
