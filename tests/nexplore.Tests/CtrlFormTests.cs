/*
 * Drives the control panel that a started main window owns, on the shared UI thread: function
 * buttons, opacity, following the main window and refusing a close. All four tests write a fresh
 * 1.03 settings file first, so none sees another's saved values. The saving test closes the window
 * and starts it again to read back what was written on close.
 */
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace nexplore.Tests
{
	public class CtrlFormTests : AppTest
	{
		[Fact]
		public void HidnFromAFunctionButtonOrTheParserTogglesTheCover()
		{
			Ui.WriteSettings();
			MainForm form = Start();
			CtrlForm ctrl = Ctrl(form);
			Ui.Do(() => {
				ctrl.F1Command.Text = "HIDN";
				ctrl.F1Visible.Checked = true;
				Assert.True(FunctionButton(form, 1).Visible);
				Assert.Equal("絵隠し", FunctionButton(form, 1).Text);
				// Clicking runs HIDN and shows the cover; parsing HIDN again hides it, so the
				// command toggles rather than sets.
				FunctionButton(form, 1).PerformClick();
				Assert.True(form.hiddenBoxVisible);
				form.cmdParser.Parse("HIDN");
				Assert.False(form.hiddenBoxVisible);
			});
		}

		[Fact]
		public void PanelChangesAreSavedOnCloseAndLoadedOnNextStart()
		{
			Ui.WriteSettings();
			MainForm form = Start();
			Ui.Do(() => {
				Ctrl(form).F2Command.Text = "SVPA";
				Ctrl(form).F2Visible.Checked = true;
				// The box holds a percentage: 70 comes back after restart as CtrlOpacity 70 and
				// form Opacity 0.7.
				Ui.Field<NumericUpDown>(Ctrl(form), "ctrlOpacityBox").Value = 70;
			});
			Close(form);
			form = Start();
			Ui.Do(() => {
				Assert.Equal("SVPA", Ctrl(form).F2Command.Text);
				Assert.True(FunctionButton(form, 2).Visible);
				Assert.Equal("絵保存", FunctionButton(form, 2).Text);
				Assert.Equal(70, Ctrl(form).CtrlOpacity);
				Assert.Equal(0.7, Ctrl(form).Opacity, 2);
			});
		}

		[Fact]
		public void PanelFollowsTheMainWindowWhenItIsMoved()
		{
			Ui.WriteSettings();
			MainForm form = Start();
			// Moved as a user's drag arrives: from the X server. Mono raises Move for a move made in
			// code before the server has it, so that can't stand in for one.
			Process.Start("xdotool", "search --name \" Explorer$\" windowmove 200 150").WaitForExit();
			// The panel sits one pixel up and left of the client origin; the X check waits for the
			// xdotool move to land, since the panel already matched the old origin.
			Ui.WaitFor(() => {
				Point origin = form.PointToScreen(form.ClientRectangle.Location);
				return origin.X >= 200 && Ctrl(form).Location == new Point(origin.X - 1, origin.Y - 1);
			});
		}

		[Fact]
		public void UserCloseIsRefusedWhileBlockCloseIsSet()
		{
			Ui.WriteSettings();
			MainForm form = Start();
			Ui.Do(() => {
				// BlockClose starts set, so this close is refused; AppTest.Close clears it before
				// closing the panel.
				Ctrl(form).Close();
				Assert.True(Ctrl(form).Visible);
			});
		}
	}
}
