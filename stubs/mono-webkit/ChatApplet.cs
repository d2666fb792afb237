// Stand-in for the chat page's Java applet: WinForms controls laid out as the applet's windows. The
// host holds 8 nested windows; the 8th holds 4 cards: login prompt (free room), login prompt
// (protected room), chat room, disconnected. It enters the room at once, so only the chat room
// shows: the chat log (newest line first), the message line (Edit) and two SunAwtCanvas, a palette
// and the shared picture.
using System.Drawing;
using System.Windows.Forms;

namespace Mono.WebKit
{
	internal class ChatApplet : Panel
	{
		internal ChatApplet()
		{
			Dock = DockStyle.Fill;
			Control window = this;
			for (int i = 1; i < 8; i++) {
				Panel inner = new Panel();
				inner.Dock = DockStyle.Fill;
				window.Controls.Add(inner);
				window = inner;
			}
			for (int i = 0; i < 4; i++) {
				Panel card = new Panel();
				card.Dock = DockStyle.Fill;
				card.Visible = i == 2;
				window.Controls.Add(card);
				if (i == 2) {
					TextBox log = new TextBox();
					log.Multiline = true;
					log.ReadOnly = true;
					log.SetBounds(0, 460, 880, 170);
					card.Controls.Add(log);
					card.Controls.Add(new Edit(log));
					card.Controls.Add(new SunAwtCanvas(new Rectangle(856, 7, 24, 450)));
					card.Controls.Add(new SunAwtCanvas(new Rectangle(56, 7, 800, 450)));
				}
			}
		}
	}

	/// <summary>
	/// The message line: Enter sends its text, and the chat server echoes it back as the log's new
	/// first line.
	/// </summary>
	internal class Edit : TextBox
	{
		private TextBox log;

		internal Edit(TextBox log)
		{
			this.log = log;
			SetBounds(0, 634, 880, 22);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Return && Text != "") {
				log.Text = Text + "\r\n" + log.Text;
				Text = "";
			}
		}
	}

	/// <summary>
	/// A drawing surface: a white bitmap that the left mouse button draws black lines on.
	/// </summary>
	internal class SunAwtCanvas : Control
	{
		private Bitmap picture;
		private Point last;

		internal SunAwtCanvas(Rectangle bounds)
		{
			Bounds = bounds;
			picture = new Bitmap(bounds.Width, bounds.Height);
			using (Graphics g = Graphics.FromImage(picture))
				g.Clear(Color.White);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			last = e.Location;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button != MouseButtons.Left)
				return;
			using (Graphics g = Graphics.FromImage(picture))
				g.DrawLine(Pens.Black, last, e.Location);
			last = e.Location;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.DrawImage(picture, 0, 0);
		}
	}
}
