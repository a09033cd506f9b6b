/*
 * A snake on the grid, kept as a list of cells with the head first, plus a heading, pending growth
 * and an upgrade counter. Move updates the counter, pushes a new head one cell in the current
 * direction and drops the tail unless growth is pending. The HitTest overloads compare the head
 * with its own body, borders, other snakes or cell lists, and Cut splits off a part when another
 * head lands on the body. The signed tokens counter is positive while an upgrade runs, below -50
 * during overload, negative during cooldown, and zero when an upgrade can start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Snake
{
	class Snake : GameObject
	{
		private Direction direction = Direction.South;
		private List<Point> body = new List<Point>();
		private int growCount = 0;
		private int tokens = 0;
		private Color color = Color.Black;

		private Upgrade selectedUpgrade;
		private Upgrade lastUpgrade;


		public bool UpgradeReady
		{
			get { return (tokens == 0); }
		}

		public bool UpgradeActive
		{
			get { return (tokens > 0); }
		}

		public bool UpgradeOverload
		{
			get { return (tokens < -50); }
		}

		public bool UpgradeCooldown
		{
			get { return (tokens < 0); }
		}

		public bool Fast
		{
			// Fast and Slow apply to Boost and to any upgrade value above Kamikaze. Fast holds
			// while the upgrade runs, and Slow holds during the overload that follows.
			get { return ((lastUpgrade == Upgrade.Boost) || (lastUpgrade > Upgrade.Kamikaze)) && (UpgradeActive); }
		}

		public bool Slow
		{
			get { return ((lastUpgrade == Upgrade.Boost) || (lastUpgrade > Upgrade.Kamikaze)) && (UpgradeOverload); }
		}

		public bool TransportBorders
		{
			get { return (UpgradeActive) && ((lastUpgrade == Upgrade.TransportBorders) || (lastUpgrade == Upgrade.TransportBordersPlus) || (lastUpgrade == Upgrade.Ultimate)); }
		}

		public virtual bool Kamikaze
		{
			get { return UpgradeActive && ((lastUpgrade == Upgrade.Kamikaze) || (lastUpgrade == Upgrade.KamikazePlus) || (lastUpgrade == Upgrade.Ultimate)); }
		}

		public Color Color
		{
			get { return color; }
			set { color = value; }
		}


		public Upgrade SelectedUpgrade
		{
			get { return selectedUpgrade; }
		}

		public string SelectedUpgradeName
		{
			get
			{
				switch (SelectedUpgrade)
				{
					case Upgrade.Boost:
						return "Turbo";
					case Upgrade.Relocate:
						return "Verlegen";
					case Upgrade.TransportBorders:
						return "Grenzenlos";
					case Upgrade.Kamikaze:
						return "Kamikaze";
					case Upgrade.TransportBordersPlus:
						return "Grenzenlos+";
					case Upgrade.KamikazePlus:
						return "Kamikaze+";
					case Upgrade.Ultimate:
						return "Ultimate";
					default:
						return "unbekannt";
				}
			}
		}

		/// <summary>
		/// Anzahl der möglichen Upgrades in Abhängigkeit von der Schlangenlänge (temporär)
		/// </summary>
		public int UpgradeCount
		{
			get
			{
				// Example: a 12-cell snake has 2, so SelectUpgrade accepts indices 0 to 2.
				if (body.Count > 30) { return 6; }
				if (body.Count > 25) { return 5; }
				if (body.Count > 20) { return 4; }
				if (body.Count > 15) { return 3; }
				if (body.Count > 10) { return 2; }
				if (body.Count > 5) { return 1; }
				else { return 0; }
			}
		}

		/// <summary>
		/// Indices up to UpgradeCount inclusive are accepted; returns whether the index was taken.
		/// </summary>
		public bool SelectUpgrade(int upgradeIndex)
		{
			if ((upgradeIndex >= 0) && (upgradeIndex <= UpgradeCount))
			{
				selectedUpgrade = (Upgrade)upgradeIndex;
				return true;
			}
			return false;
		}

		public bool RunUpgrade()
		{
			if (UpgradeReady)
			{
				// A 5-cell snake gets 15 tokens; Move counts them down, and the 15th move switches
				// to the -60 cooldown.
				tokens = body.Count() + 10; //zusätzliche Minuspunkte
				lastUpgrade = SelectedUpgrade;
				return true;
			}
			else
			{
				return false;
			}
		}

		public Direction Direction
		{
			get { return direction; }
			set { direction = value; }
		}

		public bool Dead { get; set; }

		public bool Ready { get; set; }

		public string Name { get; set; }

		public List<Point> Body
		{
			get { return body; }
		}

		public Snake()
		{
			Dead = false;
			Ready = false;
			Name = "";
		}

		public Snake(Color _color)
		{
			Dead = false;
			Ready = false;
			color = _color;
		}


		public int Points()
		{
			// The score is the cells behind the head plus growth still pending, so a 4-cell snake
			// with 2 pending scores 5.
			return (body.Count - 1) + growCount;
		}

		public Point Head()
		{
			if (body.Count>0)
			{
				return body[0];
			}
			else
			{
				return Point.Empty;
			}
		}

		public void Init(Point start)
		{
			body.Clear();
			body.Add(start);
			Dead = false;
		}

		public void TurnLeft()
		{
			switch (direction)
			{
				case Direction.North:
					direction = Direction.West;
					break;
				case Direction.East:
					direction = Direction.North;
					break;
				case Direction.South:
					direction = Direction.East;
					break;
				case Direction.West:
					direction = Direction.South;
					break;
			}
		}

		public void TurnRight()
		{
			switch (direction)
			{
				case Direction.North:
					direction = Direction.East;
					break;
				case Direction.East:
					direction = Direction.South;
					break;
				case Direction.South:
					direction = Direction.West;
					break;
				case Direction.West:
					direction = Direction.North;
					break;
			}
		}

		public bool HitTest()
		{
			// Self-collision compares the head with each later cell; bodies of one or two cells
			// never collide with themselves.
			if (body.Count > 2)
			{
				for (int i = 1; i < body.Count; i++)
				{
					if (HitTest(body[i]))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool HitTest(Point p)
		{
			return (Head().Equals(p));
		}

		public bool HitTest(Rectangle Borders)
		{
			// Right and Bottom are exclusive, so a head at X 50 is outside a 50-wide rectangle
			// starting at 0.
			return ((Head().X < Borders.Left) || (Head().X >= Borders.Right) || (Head().Y < Borders.Top) || (Head().Y >= Borders.Bottom));
		}

		public bool HitTest(Snake player)
		{
			return HitTest(player.Body);
		}

		public bool HitTest(List<Point> points)
		{
			foreach (Point p in points)
			{
				if (HitTest(p))
				{
					return true;
				}
			}
			return false;
		}

		public bool HitTest(LostPart part)
		{
			return HitTest(part.Body);
		}

		public void Move()
		{
			if ((tokens > 0))
			{
				tokens--; //Tokens sind in jedem Tick auf 0 zu bringen.
				// Relocate ends after a single move, and any other upgrade ends when the tokens
				// reach zero. Either way the cooldown starts at -60, so its first ten values, -60
				// to -51, count as overload.
				if ((tokens == 0) || (lastUpgrade == Upgrade.Relocate))
				{
					tokens = -60; //Overload kommt immer am Ende des ActiveUpgrade.
				}
			}
			else if (tokens < 0)
			{
				// Cooldown climbs by one per move and takes 60 moves to get back to zero.
				tokens++; //Upgrades sind im 1s-Rythmus zu sammeln.
			}

			Point newHead = Head();
			switch (direction)
			{
				case Direction.North:
					newHead.Y--;
					break;
				case Direction.East:
					newHead.X++;
					break;
				case Direction.South:
					newHead.Y++;
					break;
				case Direction.West:
					newHead.X--;
					break;
			}
			body.Insert(0, newHead);
			// Growth is used only while the body stays at most 100 cells; at 100 the tail is
			// dropped and growCount stays pending.
			if ((growCount > 0) && (body.Count <= 100)) //maximale Schlangenlänge
			{
				growCount--;
			}
			else
			{
				body.RemoveAt(body.Count - 1);
			}
		}

		public void Grow()
		{
			growCount++;
			// Eating during overload moves the counter to -50, which ends overload but leaves 50
			// moves of cooldown.
			if (UpgradeOverload)
			{
				tokens = -50; //Folgt direkt wenn Overload aktiv ist.
			}
		}

		public LostPart Cut(Snake snake)
		{
			// Scans from the tail. If the other head is on this head, the snake dies and null is
			// returned. Otherwise the hit cell is removed, the cells behind it become a LostPart,
			// and the selected upgrade resets to index 0. For a 6-cell body hit at index 2, cells
			// 3 to 5 are returned and cells 0 and 1 remain.
			for (int i = body.Count - 1; i >= 0; i--)
			{
				if (snake.Head().Equals(body[i]))
				{
					if (i == 0)
					{
						Dead = true;
						break;
					}
					else
					{
						LostPart part = new LostPart(body.GetRange(i + 1, body.Count - i - 1));
						body.RemoveRange(i, body.Count - i);
						SelectUpgrade(0);
						return part;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Moves the head to the first or last cell of the opposite edge.
		/// </summary>
		public void Transport(int width, int height)
		{
			switch (this.Direction)
			{
				case Direction.North:
					// Only the head is replaced; the rest of the body stays where it was, on the
					// other side.
					body[0] = new Point(Head().X, height - 1);
					break;
				case Direction.East:
					body[0] = new Point(0, Head().Y);
					break;
				case Direction.South:
					body[0] = new Point(Head().X, 0);
					break;
				case Direction.West:
					body[0] = new Point(width - 1, Head().Y);
					break;
			}
		}

		public override string Serialize()
		{
			// The fields are, in order: name, direction, dead flag, tokens, selected upgrade, last
			// upgrade and cells. The cell list goes last and uses '°', so it stays one '|' field,
			// and Name must not contain '|'.
			return Name + '|' + ((int)this.Direction).ToString() + '|' + this.Dead.ToString() + '|' + tokens.ToString() + '|' + ((int)selectedUpgrade).ToString() + '|' + ((int)lastUpgrade).ToString() + '|' + Packet.GetSerialize(ref body);
		}

		public override bool SetSerialize(string data)
		{
			string[] values = data.Split('|');
			try
			{
				Name = values[0];
				direction = (Direction)int.Parse(values[1]);
				Dead = bool.Parse(values[2]);
				tokens = int.Parse(values[3]);
				selectedUpgrade = (Upgrade)int.Parse(values[4]);
				lastUpgrade = (Upgrade)int.Parse(values[5]);
				string listdata = values[6];
				Packet.SetSerialize(ref body, ref listdata);
				return true;
			}
			catch
			{
				return false;
			}
		}

		public Color CurrentColor
		{
			get
			{
				// Priority: gray when dead, then purple during overload of a boost-type upgrade,
				// red while active, yellow in cooldown, and otherwise the snake's own color.
				if (Dead)
				{
					return Color.Gray;
				}
				else
				{
					if (Slow)
					{
						return Color.Purple;
					}
					else
					{
						if (UpgradeActive)
						{
							return Color.Red;
						}
						else
						{
							if (UpgradeCooldown)
							{
								return Color.Yellow;
							}
							else
							{
								return color;
							}
						}
					}
				}
			}
		}

		public override void Draw(Point Offset, int Scale, Graphics g)
		{
			SolidBrush brush = new SolidBrush(CurrentColor);
			foreach (Point p in body)
			{
				g.FillRectangle(brush, p.X * Scale + Offset.X, p.Y * Scale + Offset.Y, Scale, Scale);
			}
			brush.Dispose();
			brush = new SolidBrush(Color.White);
			// The first letter of Name is written in white at the head cell.
			g.DrawString(Name.Substring(0, 1), SystemFonts.DefaultFont, brush, new PointF(Head().X * Scale + Offset.X, Head().Y * Scale + Offset.Y));
			brush.Dispose();
		}
	}
}
