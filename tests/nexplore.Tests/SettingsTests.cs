/*
 * Checks how the settings file is loaded, upgraded or rejected as the main window starts. A
 * missing or newer file falls back to defaults, a 1.01 file is raised to 1.03 with its new keys
 * filled in, and a root other than nexplore fails to load. Saved reads the file back through a
 * fresh Settings, so checks see what was written to disk, not what the form holds.
 */
using System.Globalization;
using System.IO;
using Xunit;

namespace nexplore.Tests
{
	public class SettingsTests : AppTest
	{
		const string DefaultURL = "http://oekakichat.example/user/oekakichat3.php?userid=100000";

		static Settings Saved()
		{
			Settings saved = new Settings("nexplore");
			Assert.True(saved.Load(Ui.SettingsPath));
			return saved;
		}

		[Fact]
		public void MissingFileGivesDefaultsAt103AndIsWrittenOnClose()
		{
			File.Delete(Ui.SettingsPath);
			MainForm form = Start();
			Assert.Equal("1.03", form.settings.GetValue("SettingVersion"));
			Assert.Equal(DefaultURL, form.settings.GetValue("TargetURL"));
			Close(form);
			// The file written on Close carries the version and the defaulted shortcut flag.
			Assert.Equal("1.03", Saved().GetValue("SettingVersion"));
			Assert.Equal("False", Saved().GetValue("EnableShortcutKey"));
		}

		[Fact]
		public void Version101FileIsUpgradedAndKeepsItsValues()
		{
			File.WriteAllText(Ui.SettingsPath, "<nexplore><SettingVersion>1.01</SettingVersion><TargetURL>" + Ui.PageUrl
				+ "</TargetURL><LogCheckInterval>50</LogCheckInterval><PageCheckRetryInterval>50</PageCheckRetryInterval>"
				+ "<PageCheckRetryCount>20</PageCheckRetryCount><AppletExtractCheckRetryInterval>50</AppletExtractCheckRetryInterval>"
				+ "<AppletExtractCheckRetryCount>20</AppletExtractCheckRetryCount><AppletGetRetryInterval>50</AppletGetRetryInterval>"
				+ "<AppletGetRetryCount>20</AppletGetRetryCount><NonowaTouchEnabled>True</NonowaTouchEnabled></nexplore>");
			MainForm form = Start();
			Assert.Equal("1.03", form.settings.GetValue("SettingVersion"));
			// Keys absent from 1.01 get defaults (opacity 90, empty commands, shortcuts off),
			// while values the file had, such as TargetURL and NonowaTouchEnabled, survive.
			Assert.Equal("90", form.settings.GetValue("CtrlOpacity"));
			Assert.Equal("", form.settings.GetValue("F6Command"));
			Assert.Equal("False", form.settings.GetValue("EnableShortcutKey"));
			Assert.Equal(Ui.PageUrl, form.settings.GetValue("TargetURL"));
			Assert.True(Ctrl(form).NonowaTouchEnabled);
		}

		[Fact]
		public void NewerFileIsReplacedByDefaults()
		{
			// 1.04 is above the version known here, so the whole file is dropped: TargetURL
			// reverts too, not just the version.
			Ui.WriteSettings("SettingVersion", "1.04");
			MainForm form = Start();
			Assert.Equal("1.03", form.settings.GetValue("SettingVersion"));
			Assert.Equal(DefaultURL, form.settings.GetValue("TargetURL"));
		}

		[Fact]
		public void Version103FileIsKeptUnderACommaDecimalCulture()
		{
			Ui.WriteSettings();
			// Under de-DE a culture-sensitive decimal parse of "1.03" would misread the dot; the
			// kept URL shows the file was still taken as 1.03.
			CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
			try {
				MainForm form = Start();
				Assert.Equal(Ui.PageUrl, form.settings.GetValue("TargetURL"));
			} finally {
				// Reset in finally, so later tests in this process don't inherit the comma-decimal
				// culture.
				CultureInfo.DefaultThreadCurrentCulture = null;
			}
		}

		[Fact]
		public void WrongRootElementFailsToLoad()
		{
			File.WriteAllText(Ui.SettingsPath, "<settings><SettingVersion>1.03</SettingVersion></settings>");
			Assert.False(new Settings("nexplore").Load(Ui.SettingsPath));
		}
	}
}
