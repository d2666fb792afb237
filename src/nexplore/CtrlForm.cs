/*
 * Holds the small borderless panel that sits at the corner of MainForm, and drives that form's
 * settings, the applet's chat log and its picture. Every handler goes through mainForm, so
 * MainForm_Shown must set it, along with cmdParser and settings, before LoadSettings fills these
 * controls. Filling them raises setting_Changed, which writes each value straight back into
 * mainForm.settings and redraws F1-F6. The F1-F6 buttons run their commands through
 * mainForm.cmdParser. Log text pushed by the applet controller is kept in chatLog and written out
 * by logSaveAs.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace nexplore {
    /// <summary>
    /// The control panel on the main window's top-left corner: the nonowa button, which opens the
    /// settings panel, the 絵隠し toggle and the function buttons F1-F6.
    /// </summary>
    public class CtrlForm : Form {
        /// <summary>
        /// Null until MainForm_Shown assigns it, and every handler and save method dereferences it.
        /// </summary>
        public MainForm mainForm;
        public bool BlockClose;
        // Newest first, as the applet shows it. It carries on across ARST.
        private string chatLog = "";

        public CtrlForm() {
            InitializeComponent();
        }

        public bool NonowaTouchEnabled {
            get { return nonowaTouchEnabledBox.Checked; }
            set { nonowaTouchEnabledBox.Checked = value; }
        }

        /// <summary>
        /// A percent; setting_Changed applies it as Opacity.
        /// </summary>
        public int CtrlOpacity {
            get { return (int)ctrlOpacityBox.Value; }
            // The NumericUpDown keeps its default range of 0 to 100, so a value outside it throws;
            // 0 makes the whole panel invisible.
            set { ctrlOpacityBox.Value = value; }
        }

        public string PictureSavePath {
            get { return pictureSavePathBox.Text; }
            set { pictureSavePathBox.Text = value; }
        }

        /// <summary>
        /// setting_Changed applies it as mainForm.KeyboardHooking.
        /// </summary>
        public bool EnableShortcutKey {
            get { return enableShortcutKeyBox.Checked; }
            set { enableShortcutKeyBox.Checked = value; }
        }

        public string TargetURL {
            get { return targetURLBox.Text; }
            set { targetURLBox.Text = value; }
        }

        public void nonowaButtonSetText(string text) {
            nonowaButton.Text = text;
        }

        public void hiddenButtonToggle() {
            hiddenButton.Checked = !hiddenButton.Checked;
        }

        public void LoadLogProcessor() {
            // Needs appletCtrl to exist already; SetBrowser calls this on the UI thread only after
            // it has taken a controller.
            mainForm.appletCtrl.NewLog += new AppletController.NewLogEventHandler(appletCtrl_NewLog);
        }

        private void appletCtrl_NewLog(object sender, NewLogEventArgs e) {
            // With "b" already held and "a" arriving, chatLog becomes "ab".
            chatLog = e.LogText + chatLog;
        }

        public void logSaveAs() {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "テキスト ファイル (*.txt)|*.txt";
            if (dialog.ShowDialog(this) == DialogResult.OK) {
                File.WriteAllText(dialog.FileName, chatLog, Encoding.UTF8);
            }
        }

        public void PictureSaveAs() {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "PNG ファイル (*.png)|*.png";
            if (dialog.ShowDialog(this) == DialogResult.OK) {
                mainForm.appletCtrl.GetPicture().Save(dialog.FileName, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Saves into PictureSavePath under the current time; without a path it asks, as SVPU does.
        /// </summary>
        public void PictureSave() {
            if (PictureSavePath == "") {
                PictureSaveAs();
                return;
            }
            // The stamp runs to the second, so two saves within the same second get the same file
            // name.
            mainForm.appletCtrl.GetPicture().Save(
                Path.Combine(PictureSavePath, DateTime.Now.ToString("yyyyMMddHHmmss") + ".png"), ImageFormat.Png);
        }

        /// <summary>
        /// Runs the command of key ("F1" to "F6"). A command that needs a value and has none asks for
        /// it, and runs nothing when the answer is empty.
        /// </summary>
        public void function_Click(string key) {
            // A key of "F3" reads the text of the F3Command box in the settings panel.
            string command = settingPanel.Controls[key + "Command"].Text;
            if (mainForm.cmdParser.RequireValue(command) && mainForm.cmdParser.GetValue(command) == "") {
                // The first four characters of the command text are matched against each Command's
                // Name.
                CommandParser.Command cmd = mainForm.cmdParser.GetCommandList().Find(
                    delegate(CommandParser.Command c) { return c.Name == command.Substring(0, 4); });
                // InputBox also returns an empty string when the user cancels, so cancelling runs
                // nothing too.
                string value = Microsoft.VisualBasic.Interaction.InputBox(cmd.ValueDescription, cmd.LongName, "", -1, -1);
                if (value == "") return;
                // Rebuilds the text as name, a space, then the value.
                command = cmd.Name + " " + value;
            }
            mainForm.cmdParser.Parse(command);
        }

        private void functionButton_Click(object sender, EventArgs e) {
            // InitializeComponent names each button by its key, so the sender's Name is "F1" to
            // "F6".
            function_Click(((Control)sender).Name);
        }

        private void hiddenButton_CheckedChanged(object sender, EventArgs e) {
            mainForm.hiddenBoxVisible = hiddenButton.Checked;
        }

        private void nonowaButton_Click(object sender, EventArgs e) {
            ShowSettings(!settingPanel.Visible);
        }

        private void nonowaButton_MouseEnter(object sender, EventArgs e) {
            // Hovering only opens the panel; closing it needs a click.
            if (NonowaTouchEnabled) ShowSettings(true);
        }

        private void ShowSettings(bool visible) {
            settingPanel.Visible = visible;
            // Open, the form is 356 wide, the 56-pixel button column plus the 300-pixel panel.
            // Closed, it is 56 by 208, which is 64 for the top two buttons plus 6 × 24 for F1-F6.
            ClientSize = visible ? new System.Drawing.Size(356, 312) : new System.Drawing.Size(56, 208);
        }

        /// <summary>
        /// Every change in the settings panel is written at once into mainForm.settings under the
        /// control's name, the key that LoadSettings reads, and applied to the panel.
        /// </summary>
        private void setting_Changed(object sender, EventArgs e) {
            Control setting = (Control)sender;
            CheckBox box = setting as CheckBox;
            // A checkbox is stored as "True" or "False" and the opacity box as a whole number,
            // which are the forms that Convert.ToBoolean and Convert.ToInt32 in LoadSettings read
            // back.
            mainForm.settings.SetValue(setting.Name,
                box != null ? box.Checked.ToString() : setting == ctrlOpacityBox ? CtrlOpacity.ToString() : setting.Text);
            // A stored 90 gives an Opacity of 0.9.
            Opacity = CtrlOpacity / 100.0;
            mainForm.KeyboardHooking = EnableShortcutKey;
            // Every change refreshes all six buttons, whichever control raised it; the buttons
            // belong to the form itself, while their settings live in settingPanel.
            for (int i = 1; i <= 6; i++) {
                Controls["F" + i].Visible = ((CheckBox)settingPanel.Controls["F" + i + "Visible"]).Checked;
                Controls["F" + i].Text = mainForm.cmdParser.GetButtonName(settingPanel.Controls["F" + i + "Command"].Text);
            }
        }

        /// <summary>
        /// The user can't close the panel while BlockClose is set; MainForm closing still closes it.
        /// </summary>
        private void CtrlForm_FormClosing(object sender, FormClosingEventArgs e) {
            if (BlockClose && e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The F-buttons and their FnVisible and FnCommand boxes are created by field initializers,
        /// which run before the constructor calls this method, so the arrays below hold live
        /// controls; every other control is created here.
        /// </summary>
        private void InitializeComponent() {
            this.nonowaButton = new System.Windows.Forms.Button();
            this.hiddenButton = new System.Windows.Forms.CheckBox();
            this.settingPanel = new System.Windows.Forms.Panel();
            this.targetURLLabel = new System.Windows.Forms.Label();
            this.targetURLBox = new System.Windows.Forms.TextBox();
            this.pictureSavePathLabel = new System.Windows.Forms.Label();
            this.pictureSavePathBox = new System.Windows.Forms.TextBox();
            this.ctrlOpacityLabel = new System.Windows.Forms.Label();
            this.ctrlOpacityBox = new System.Windows.Forms.NumericUpDown();
            this.enableShortcutKeyBox = new System.Windows.Forms.CheckBox();
            this.nonowaTouchEnabledBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.ctrlOpacityBox)).BeginInit();
            this.settingPanel.SuspendLayout();
            this.SuspendLayout();
            this.nonowaButton.Location = new System.Drawing.Point(0, 0);
            this.nonowaButton.Size = new System.Drawing.Size(56, 40);
            this.nonowaButton.Text = "Zzz...";
            this.nonowaButton.Click += new System.EventHandler(this.nonowaButton_Click);
            this.nonowaButton.MouseEnter += new System.EventHandler(this.nonowaButton_MouseEnter);
            this.hiddenButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.hiddenButton.Location = new System.Drawing.Point(0, 40);
            this.hiddenButton.Size = new System.Drawing.Size(56, 24);
            this.hiddenButton.Text = "絵隠し";
            this.hiddenButton.CheckedChanged += new System.EventHandler(this.hiddenButton_CheckedChanged);
            // F1-F6: the function button, and in the settings panel FnVisible and FnCommand. Each is
            // named by the key that it is run or stored under.
            System.Windows.Forms.Button[] buttons = { this.F1, this.F2, this.F3, this.F4, this.F5, this.F6 };
            System.Windows.Forms.CheckBox[] visibles = { this.F1Visible, this.F2Visible, this.F3Visible, this.F4Visible, this.F5Visible, this.F6Visible };
            System.Windows.Forms.TextBox[] commands = { this.F1Command, this.F2Command, this.F3Command, this.F4Command, this.F5Command, this.F6Command };
            for (int i = 0; i < 6; i++) {
                string key = "F" + (i + 1);
                buttons[i].Location = new System.Drawing.Point(0, 64 + 24 * i);
                buttons[i].Name = key;
                buttons[i].Size = new System.Drawing.Size(56, 24);
                buttons[i].Visible = false;
                buttons[i].Click += new System.EventHandler(this.functionButton_Click);
                visibles[i].Location = new System.Drawing.Point(4, 4 + 24 * i);
                visibles[i].Name = key + "Visible";
                visibles[i].Size = new System.Drawing.Size(44, 20);
                visibles[i].Text = key;
                visibles[i].CheckedChanged += new System.EventHandler(this.setting_Changed);
                commands[i].Location = new System.Drawing.Point(52, 4 + 24 * i);
                commands[i].Name = key + "Command";
                commands[i].Size = new System.Drawing.Size(244, 20);
                commands[i].TextChanged += new System.EventHandler(this.setting_Changed);
                this.Controls.Add(buttons[i]);
                this.settingPanel.Controls.Add(visibles[i]);
                this.settingPanel.Controls.Add(commands[i]);
            }
            this.targetURLLabel.Location = new System.Drawing.Point(4, 148);
            this.targetURLLabel.Size = new System.Drawing.Size(292, 16);
            this.targetURLLabel.Text = "接続先URL";
            this.targetURLBox.Location = new System.Drawing.Point(4, 166);
            this.targetURLBox.Name = "TargetURL";
            this.targetURLBox.Size = new System.Drawing.Size(292, 20);
            this.targetURLBox.TextChanged += new System.EventHandler(this.setting_Changed);
            this.pictureSavePathLabel.Location = new System.Drawing.Point(4, 194);
            this.pictureSavePathLabel.Size = new System.Drawing.Size(292, 16);
            this.pictureSavePathLabel.Text = "絵の保存先";
            this.pictureSavePathBox.Location = new System.Drawing.Point(4, 212);
            this.pictureSavePathBox.Name = "PictureSavePath";
            this.pictureSavePathBox.Size = new System.Drawing.Size(292, 20);
            this.pictureSavePathBox.TextChanged += new System.EventHandler(this.setting_Changed);
            this.ctrlOpacityLabel.Location = new System.Drawing.Point(4, 242);
            this.ctrlOpacityLabel.Size = new System.Drawing.Size(120, 16);
            this.ctrlOpacityLabel.Text = "不透明度(%)";
            this.ctrlOpacityBox.Location = new System.Drawing.Point(128, 240);
            this.ctrlOpacityBox.Name = "CtrlOpacity";
            this.ctrlOpacityBox.Size = new System.Drawing.Size(60, 20);
            this.ctrlOpacityBox.Value = new decimal(100);
            this.ctrlOpacityBox.ValueChanged += new System.EventHandler(this.setting_Changed);
            this.enableShortcutKeyBox.Location = new System.Drawing.Point(4, 266);
            this.enableShortcutKeyBox.Name = "EnableShortcutKey";
            this.enableShortcutKeyBox.Size = new System.Drawing.Size(292, 20);
            this.enableShortcutKeyBox.Text = "F1-F6をショートカットキーにする";
            this.enableShortcutKeyBox.CheckedChanged += new System.EventHandler(this.setting_Changed);
            this.nonowaTouchEnabledBox.Location = new System.Drawing.Point(4, 288);
            this.nonowaTouchEnabledBox.Name = "NonowaTouchEnabled";
            this.nonowaTouchEnabledBox.Size = new System.Drawing.Size(292, 20);
            this.nonowaTouchEnabledBox.Text = "のヮのに触れて設定を開く";
            this.nonowaTouchEnabledBox.CheckedChanged += new System.EventHandler(this.setting_Changed);
            this.settingPanel.Controls.Add(this.targetURLLabel);
            this.settingPanel.Controls.Add(this.targetURLBox);
            this.settingPanel.Controls.Add(this.pictureSavePathLabel);
            this.settingPanel.Controls.Add(this.pictureSavePathBox);
            this.settingPanel.Controls.Add(this.ctrlOpacityLabel);
            this.settingPanel.Controls.Add(this.ctrlOpacityBox);
            this.settingPanel.Controls.Add(this.enableShortcutKeyBox);
            this.settingPanel.Controls.Add(this.nonowaTouchEnabledBox);
            this.settingPanel.Location = new System.Drawing.Point(56, 0);
            this.settingPanel.Size = new System.Drawing.Size(300, 312);
            this.settingPanel.Visible = false;
            // Borderless before the size: Mono widens a small bordered window to its minimum size.
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.ClientSize = new System.Drawing.Size(56, 208);
            this.Controls.Add(this.nonowaButton);
            this.Controls.Add(this.hiddenButton);
            this.Controls.Add(this.settingPanel);
            this.Name = "CtrlForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CtrlForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.ctrlOpacityBox)).EndInit();
            this.settingPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button nonowaButton;
        private System.Windows.Forms.CheckBox hiddenButton;
        private System.Windows.Forms.Panel settingPanel;
        private System.Windows.Forms.Button F1 = new System.Windows.Forms.Button();
        private System.Windows.Forms.Button F2 = new System.Windows.Forms.Button();
        private System.Windows.Forms.Button F3 = new System.Windows.Forms.Button();
        private System.Windows.Forms.Button F4 = new System.Windows.Forms.Button();
        private System.Windows.Forms.Button F5 = new System.Windows.Forms.Button();
        private System.Windows.Forms.Button F6 = new System.Windows.Forms.Button();
        /// <summary>
        /// Public so that MainForm.LoadSettings can set them directly.
        /// </summary>
        public System.Windows.Forms.CheckBox F1Visible = new System.Windows.Forms.CheckBox();
        public System.Windows.Forms.CheckBox F2Visible = new System.Windows.Forms.CheckBox();
        public System.Windows.Forms.CheckBox F3Visible = new System.Windows.Forms.CheckBox();
        public System.Windows.Forms.CheckBox F4Visible = new System.Windows.Forms.CheckBox();
        public System.Windows.Forms.CheckBox F5Visible = new System.Windows.Forms.CheckBox();
        public System.Windows.Forms.CheckBox F6Visible = new System.Windows.Forms.CheckBox();
        public System.Windows.Forms.TextBox F1Command = new System.Windows.Forms.TextBox();
        public System.Windows.Forms.TextBox F2Command = new System.Windows.Forms.TextBox();
        public System.Windows.Forms.TextBox F3Command = new System.Windows.Forms.TextBox();
        public System.Windows.Forms.TextBox F4Command = new System.Windows.Forms.TextBox();
        public System.Windows.Forms.TextBox F5Command = new System.Windows.Forms.TextBox();
        public System.Windows.Forms.TextBox F6Command = new System.Windows.Forms.TextBox();
        private System.Windows.Forms.Label targetURLLabel;
        private System.Windows.Forms.TextBox targetURLBox;
        private System.Windows.Forms.Label pictureSavePathLabel;
        private System.Windows.Forms.TextBox pictureSavePathBox;
        private System.Windows.Forms.Label ctrlOpacityLabel;
        private System.Windows.Forms.NumericUpDown ctrlOpacityBox;
        private System.Windows.Forms.CheckBox enableShortcutKeyBox;
        private System.Windows.Forms.CheckBox nonowaTouchEnabledBox;
    }
}
