/*
 * Turns four-letter command strings into actions on a CtrlForm. The constructor registers one
 * instance of each Command subclass against the same form. Parse, GetButtonName and RequireValue
 * look a command up by the input's first four characters. Parse and GetValue treat everything
 * after one separator character as the argument.
 */
using System;
using System.Collections.Generic;
using nexplore;

namespace CommandParser
{
	public class CommandParser
	{
		/// <summary>
		/// Registration order is the lookup order, and the first command whose Name equals the
		/// prefix wins.
		/// </summary>
		private List<Command> cmd = new List<Command>();

		/// <summary>
		/// Every command name is exactly this long, and one separator character follows before the
		/// value.
		/// </summary>
		private const int CommandLength = 4;
		
		public CommandParser(CtrlForm CtrlForm)
		{
			cmd.Add(new ARST(CtrlForm));
			cmd.Add(new PRST(CtrlForm));
			cmd.Add(new HIDN(CtrlForm));
			cmd.Add(new SEND(CtrlForm));
			cmd.Add(new SVPU(CtrlForm));
			cmd.Add(new SVPA(CtrlForm));
			cmd.Add(new SVTU(CtrlForm));
		}

		public List<Command> GetCommandList()
		{
			return cmd;
		}

		/// <summary>
		/// Input shorter than four characters and unknown prefixes are ignored. Example: "SEND
		/// hello" runs SEND with "hello", while "ARST" alone runs with an empty value. "SENDx" also
		/// gives an empty value, because Substring(5) on a five-character string is empty.
		/// </summary>
		public void Parse(string command)
		{
			if (command.Length < CommandLength)
				return;
			string name = command.Substring(0, CommandLength);

			foreach (Command c in cmd) {
				if (c.Name == name) {
					if (command.Length < CommandLength + 1)
						c.Execute("");
					else
						c.Execute(command.Substring(CommandLength + 1));
					return;
				}
			}
		}

		public string GetButtonName(string command)
		{
			if (command.Length < CommandLength)
				return "";
			string name = command.Substring(0, CommandLength);

			foreach (Command c in cmd) {
				if (c.Name == name) {
					return c.BtnName;
				}
			}
			return "";
		}

		/// <summary>
		/// True only when the matched command has a non-empty ValueDescription, and among the
		/// registered commands only SEND has one. Unknown or too-short input gives false.
		/// </summary>
		public bool RequireValue(string command)
		{
			if (command.Length < CommandLength)
				return false;
			string name = command.Substring(0, CommandLength);

			foreach (Command c in cmd) {
				if (c.Name == name) {
					if (c.ValueDescription == "")
						return false;
					else
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Takes the same slice that Parse passes to Execute, without checking that the prefix
		/// names a command.
		/// </summary>
		public string GetValue(string command)
		{
			if (command.Length <CommandLength + 1)
				return "";
			return command.Substring(CommandLength + 1);
		}
	}

	/// <summary>
	/// Subclasses supply the display texts and Execute, and the constructor stores the form they
	/// act on.
	/// </summary>
	public abstract class Command
	{
		protected CtrlForm ctlFrm;
		/// <summary>
		/// 表示されるボタン名
		/// </summary>
		public abstract string BtnName { get; }
		/// <summary>
		/// コマンドの機能名
		/// </summary>
		public abstract string LongName { get; }
		/// <summary>
		/// 値の説明。値がなければ空値
		/// </summary>
		public abstract string ValueDescription { get; }

		public Command(CtrlForm CtrlForm)
		{
			ctlFrm = CtrlForm;
		}

		/// <summary>
		/// コマンドの実行
		/// </summary>
		/// <param name="Value"></param>
		public abstract void Execute(string Value);

		/// <summary>
		/// The default ToString gives the namespace-qualified type name, e.g. "CommandParser.ARST",
		/// and the segment after the first dot is taken. So a class name must equal the
		/// four-character prefix that is typed.
		/// </summary>
		public string Name { 
			get { return this.ToString().Split('.')[1]; } 
		}
	}

	internal class ARST : Command{

		public ARST(nexplore.CtrlForm CtrlForm) : base(CtrlForm) { }

		public override string BtnName
		{
			get { return "リセット"; }
		}

		public override string LongName
		{
			get { return "アプレット リセット"; }
		}

		public override string ValueDescription
		{
			get { return ""; }
		}

		public override void Execute(string Value)
		{
			// Reloads the browser at the TargetURL stored in the main form's settings.
			ctlFrm.mainForm.SetBrowser(new Uri( ctlFrm.mainForm.settings.GetValue("TargetURL")));
		}
	}

	internal class PRST : Command
	{
		public PRST(nexplore.CtrlForm CtrlForm) : base(CtrlForm) { }

		public override string BtnName
		{
			get { return "再起動"; }
		}

		public override string LongName
		{
			get { return "再起動"; }
		}

		public override string ValueDescription
		{
			get { return ""; }
		}

		public override void Execute(string Value)
		{
			// Shuts down and relaunches the whole application, not only the applet.
			System.Windows.Forms.Application.Restart();
		}
	}

	internal class HIDN : Command
	{
		public HIDN(nexplore.CtrlForm CtrlForm) : base(CtrlForm) { }
		
		public override string BtnName
		{
			get { return "絵隠し"; }
		}

		public override string LongName
		{
			get { return "絵隠し"; }
		}

		public override string ValueDescription
		{
			get { return ""; }
		}

		public override void Execute(string Value)
		{
			ctlFrm.hiddenButtonToggle();
		}
	}

	internal class SEND : Command
	{
		public SEND(nexplore.CtrlForm CtrlForm) : base(CtrlForm) { }

		public override string BtnName
		{
			get { return "送信"; }
		}

		public override string LongName
		{
			get { return "メッセージ送信"; }
		}

		public override string ValueDescription
		{
			get { return "送信するメッセージを入力(コマンドも可)"; }
		}

		public override void Execute(string Value)
		{
			// The value is passed on unchanged, and SendTextMessage reports its own failures in a
			// message box.
			ctlFrm.mainForm.appletCtrl.SendTextMessage(Value);
		}
	}

	internal class SVPU : Command
	{
		public SVPU(nexplore.CtrlForm CtrlForm) : base(CtrlForm) { }

		public override string BtnName
		{
			get { return "絵保存(名付)"; }
		}

		public override string LongName
		{
			get { return "名前を付けて保存(絵)"; }
		}

		public override string ValueDescription
		{
			get { return ""; }
		}

		public override void Execute(string Value)
		{
			ctlFrm.PictureSaveAs();
		}
	}

	internal class SVPA : Command
	{
		public SVPA(nexplore.CtrlForm CtrlForm) : base(CtrlForm) { }

		public override string BtnName
		{
			get { return "絵保存"; }
		}

		public override string LongName
		{
			get { return "指定場所に保存(絵)"; }
		}

		public override string ValueDescription
		{
			get { return ""; }
		}

		public override void Execute(string Value)
		{
			ctlFrm.PictureSave();
		}
	}

	internal class SVTU : Command
	{
		public SVTU(nexplore.CtrlForm CtrlForm) : base(CtrlForm) { }

		public override string BtnName
		{
			get { return "ログ保存(名付)"; }
		}

		public override string LongName
		{
			get { return "名前を付けて保存(チャットログ)"; }
		}

		public override string ValueDescription
		{
			get { return ""; }
		}

		public override void Execute(string Value)
		{
			ctlFrm.logSaveAs();
		}
	}
}
