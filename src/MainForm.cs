/*
 * Client window for the networked snake game. Host starts a Server in this process and then joins
 * it, while Join sends a Join packet to the host named in the text box. A 20 ms Timer drains the
 * UdpClient on the UI thread, and Apply folds each packet into local copies of the snakes, lost
 * parts, food and world event. The server's Refresh packet starts the repaint. Once a JoinAck has
 * accepted the player, keys go to the server as packets, and OnPaint draws the board and a text
 * column from the local copies.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Snake
{
	/// <summary>
	/// The window: joins a server, sends the player's keys, applies the server's packets and draws
	/// the game. It polls its UdpClient from a Timer, so it needs no thread of its own.
	/// </summary>
	class MainForm : Form
	{
		/// <summary>
		/// Client and server share this port: HostClick starts the Server on it, and JoinClick
		/// sends to it on the chosen host.
		/// </summary>
		private static int port = 11000;
		/// <summary>
		/// OnPaint's frame spans 50 * scale = 500 pixels from this corner.
		/// </summary>
		private static Point offset = new Point(10, 40);
		private static int scale = 10;
		// The arrow keys in the order of Direction.
		private static Keys[] arrows = { Keys.Up, Keys.Right, Keys.Down, Keys.Left };

		private TextBox nameBox = new TextBox();
		private TextBox hostBox = new TextBox();
		private Button hostButton = new Button();
		private Button joinButton = new Button();
		private Timer timer = new Timer();

		/// <summary>
		/// No local port is given here; the first Send binds one, and until then Receive's IsBound
		/// check keeps it from reading.
		/// </summary>
		private UdpClient udp = new UdpClient();
		private IPEndPoint server;
		private string name = "";
		/// <summary>
		/// Only an accepted JoinAck sets this, and Escape clears it; while it is false,
		/// ProcessCmdKey passes every key on.
		/// </summary>
		private bool joined = false;
		private string message = "";

		private List<Snake> snakes = new List<Snake>();
		private List<LostPart> parts = new List<LostPart>();
		private Food food = new Food(-1, -1);
		private Worldevent worldevent = new Worldevent();

		public MainForm()
		{
			Text = "Snake";
			ClientSize = new Size(800, 550);
			// Double buffering avoids flicker, since the whole board is redrawn on each Refresh.
			DoubleBuffered = true;
			Label nameLabel = new Label();
			nameLabel.SetBounds(10, 12, 40, 20);
			nameLabel.Text = "Name";
			nameBox.SetBounds(50, 10, 120, 20);
			Label hostLabel = new Label();
			hostLabel.SetBounds(180, 12, 50, 20);
			hostLabel.Text = "Server";
			hostBox.SetBounds(230, 10, 120, 20);
			hostBox.Text = "localhost";
			hostButton.SetBounds(360, 8, 80, 24);
			hostButton.Text = "Host";
			hostButton.Click += HostClick;
			joinButton.SetBounds(450, 8, 80, 24);
			joinButton.Text = "Join";
			joinButton.Click += JoinClick;
			Controls.AddRange(new Control[] { nameLabel, nameBox, hostLabel, hostBox, hostButton, joinButton });
			// Polls five times per 100 ms server tick.
			timer.Interval = 20;
			timer.Tick += Receive;
			timer.Start();
		}

		private void HostClick(object sender, EventArgs e)
		{
			// Binds port 11000 and runs on a background thread; the button is disabled so a second
			// server is not started on the same port.
			new Server(port).Start();
			hostButton.Enabled = false;
			hostBox.Text = "localhost";
			JoinClick(sender, e);
		}

		private void JoinClick(object sender, EventArgs e)
		{
			// Takes the first IPv4 address, which matches the IPv4 socket that UdpClient(port)
			// binds on the server side; First throws when the host has no IPv4 address.
			server = new IPEndPoint(Dns.GetHostAddresses(hostBox.Text).First(a => a.AddressFamily == AddressFamily.InterNetwork), port);
			Send(DataIdentifier.Join, nameBox.Text);
		}

		private void Send(DataIdentifier id, string payload)
		{
			byte[] data = new Packet(id, payload).GetDataStream();
			udp.Send(data, data.Length, server);
		}

		private void Receive(object sender, EventArgs e)
		{
			// Every datagram that is waiting is read in one tick, so the window keeps up with
			// several packets per server broadcast.
			while (udp.Client.IsBound && (udp.Available > 0))
			{
				IPEndPoint from = null;
				Apply(new Packet(udp.Receive(ref from)));
			}
		}

		private void Apply(Packet packet)
		{
			switch (packet.Id)
			{
				case DataIdentifier.JoinAck:
					// An empty payload is how the server refuses an empty name.
					if (packet.Payload.Equals(""))
					{
						message = "Name fehlt";
					}
					else
					{
						name = packet.Payload;
						joined = true;
						joinButton.Enabled = false;
						message = "";
					}
					Invalidate();
					break;
				case DataIdentifier.Countdown:
					message = "Start in " + packet.Payload;
					break;
				case DataIdentifier.Start:
					// The server numbers parts from 1 again each round, so the old parts must go
					// before new ones with the same Nr arrive.
					parts.Clear();
					message = "";
					break;
				case DataIdentifier.GameOver:
					message = "Spielende, Sieger: " + packet.Payload;
					break;
				case DataIdentifier.Food:
					food.SetSerialize(packet.Payload);
					break;
				case DataIdentifier.Status:
					Snake snake = new Snake();
					snake.SetSerialize(packet.Payload);
					// Snakes are keyed by name: a known name is replaced by the new state and an
					// unknown one is added.
					int index = snakes.FindIndex(s => s.Name == snake.Name);
					if (index < 0)
					{
						snakes.Add(snake);
					}
					else
					{
						snakes[index] = snake;
					}
					break;
				case DataIdentifier.Part:
					LostPart part = new LostPart(packet.Payload);
					// Replacing by Nr keeps one copy per part, even though the server resends
					// every part each tick.
					parts.RemoveAll(p => p.Nr == part.Nr);
					parts.Add(part);
					break;
				case DataIdentifier.Event:
					worldevent.SetSerialize(packet.Payload);
					break;
				case DataIdentifier.Leave:
					snakes.RemoveAll(s => s.Name == packet.Payload);
					break;
				case DataIdentifier.Refresh:
					// Refresh is the last packet of each server broadcast, so one repaint shows
					// the whole tick.
					Invalidate();
					break;
			}
		}

		/// <summary>
		/// Takes the game's keys before any control does, so the arrows never reach a text box.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Game keys count only after an accepted join; any key Key does not claim goes to the
			// base handling.
			if (joined && Key(keyData))
			{
				return true;
			}
			else
			{
				return base.ProcessCmdKey(ref msg, keyData);
			}
		}

		private bool Key(Keys key)
		{
			// The index in arrows is the Direction value sent; for example, Keys.Left sends "3".
			// The server refuses the reverse of the current heading.
			int arrow = Array.IndexOf(arrows, key);
			if (arrow >= 0)
			{
				Send(DataIdentifier.Aktion, arrow.ToString());
				return true;
			}
			switch (key)
			{
				case Keys.Space:
					Send(DataIdentifier.Upgrade, "");
					break;
				case Keys.Enter:
					Send(DataIdentifier.Ready, "");
					break;
				case Keys.K:
					Send(DataIdentifier.AddKI, "");
					break;
				case Keys.Escape:
					Send(DataIdentifier.Leave, "");
					// Clearing joined lets keys reach the text boxes again, and re-enabling Join
					// allows a new join.
					joined = false;
					joinButton.Enabled = true;
					break;
				default:
					// D1 to D7 select upgrades 0 to 6, and F1 to F4 vote for event types 1 to 4.
					if ((key >= Keys.D1) && (key <= Keys.D7))
					{
						Send(DataIdentifier.Upgrade, (key - Keys.D1).ToString());
					}
					else if ((key >= Keys.F1) && (key <= Keys.F4))
					{
						Send(DataIdentifier.Vote, new PlayerVote(name, (Worldevent.Type)(key - Keys.F1 + 1)).Serialize());
					}
					else
					{
						// Unclaimed keys make ProcessCmdKey fall through to the base class.
						return false;
					}
					break;
			}
			return true;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Tells the server to drop this snake, so the other clients receive a Leave.
			if (joined)
			{
				Send(DataIdentifier.Leave, "");
			}
			base.OnFormClosing(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			// The frame is drawn one pixel outside the 50 by 50 cell board.
			g.DrawRectangle(Pens.Black, offset.X - 1, offset.Y - 1, 50 * scale + 1, 50 * scale + 1);
			if (!food.Empty())
			{
				food.Draw(offset, scale, g);
			}
			foreach (LostPart part in parts)
			{
				part.Draw(offset, scale, g);
			}
			foreach (Snake snake in snakes)
			{
				snake.Draw(offset, scale, g);
			}
			if (worldevent.EventObject != null)
			{
				worldevent.EventObject.Draw(offset, scale, g);
			}
			// The text column starts 20 pixels right of the board, at x = 10 + 500 + 20 = 530.
			g.DrawString(string.Join("\n", Lines()), Font, Brushes.Black, offset.X + 50 * scale + 20, offset.Y);
		}

		/// <summary>
		/// The text beside the board.
		/// </summary>
		private List<string> Lines()
		{
			List<string> lines = new List<string>();
			foreach (Snake snake in snakes)
			{
				lines.Add(snake.Name + ": " + snake.Points().ToString() + " Punkte");
			}
			// The own snake is found by the name the JoinAck returned.
			Snake own = snakes.Find(s => s.Name == name);
			if (own != null)
			{
				lines.Add("Upgrade: " + own.SelectedUpgradeName);
			}
			lines.Add("");
			if (worldevent.IsPoll)
			{
				lines.Add("Abstimmung, noch " + worldevent.SecondsTillPollEnds.ToString() + " s:");
				for (int i = 1; i <= 4; i++)
				{
					// CurrentPoll[i - 1] holds the votes for type i, the same numbering the F keys
					// send.
					lines.Add("F" + i.ToString() + " " + Worldevent.TypeToString((Worldevent.Type)i) + ": " + worldevent.CurrentPoll[i - 1].ToString());
				}
			}
			else if (worldevent.IsCountDown)
			{
				lines.Add(Worldevent.TypeToString(worldevent.CurrentEvent) + " in " + worldevent.SecondsTillStart.ToString() + " s");
			}
			else if (worldevent.IsEvent)
			{
				lines.Add(Worldevent.TypeToString(worldevent.CurrentEvent) + ", noch " + worldevent.SecondsTillNextPoll.ToString() + " s");
			}
			// The last line carries the countdown, the winner or a refusal.
			lines.Add(message);
			return lines;
		}
	}
}
