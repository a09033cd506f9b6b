/*
 * A computer-driven snake that hunts a target snake and always counts as Kamikaze. Action predicts
 * the target's next head cell and rotates both positions into a frame where the seeker travels
 * toward +Y. It then picks a turn from the target's offset and from the room left toward the
 * edges.
 */
using System;
using System.Drawing;

namespace Snake
{
	class SeekerSnake : Snake
	{
		private int width = 50;
		private int height = 50;

		public Snake Target;
		private int turnRarity = 10;

		private Random rng = new Random();

		public SeekerSnake()
		{
			Color = Color.Orange;
		}

		public override bool Kamikaze
		{
			get {return true;}
		}

		/// <summary>
		/// The rotation maps the seeker's travel direction to +Y and its left turn to +X; for a
		/// seeker heading East, the cell (10,3) becomes (46,10).
		/// </summary>
		private Point Norm(Snake snake, Point p)
		{
			switch (snake.Direction)
			{
				case Direction.North:
					return new Point(((width - p.X) - 1), ((height - p.Y) - 1));
				case Direction.East:
					return new Point(((height - p.Y) - 1), p.X);
				case Direction.West:
					return new Point(p.Y, ((width - p.X) - 1));
				default:
					return p;
			}
		}

		private Point Norm(Point p)
		{
			return Norm(this, p);
		}

		private Point Predict(Snake snake, Point p)
		{
			if (!snake.Dead)
			{
				int Jump = 1;
				// A fast snake other than this one is assumed to cover two cells per move.
				if (snake.Fast && (snake != this))
				{
					Jump = 2;
				}
				int pointIndex = snake.Body.IndexOf(p);
				if ((pointIndex == 0) || ((Jump == 2) && (pointIndex == 1)))
				{
					switch (snake.Direction)
					{
						case Direction.North:
							p.Y = p.Y - Jump;
							break;
						case Direction.East:
							p.X = p.X + Jump;
							break;
						case Direction.South:
							p.Y = p.Y + Jump;
							break;
						case Direction.West:
							p.X = p.X - Jump;
							break;
					}
				}
				else
				{
					// A body cell moves into the cell of the segment ahead of it.
					return snake.Body[pointIndex - 1];
				}
			}
			return p;
		}

		public void Action()
		{
			if ((Target != null) && (!Target.Dead))
			{
				Point tp = Predict(Target, Target.Head());
				Point p = Norm(Head());
				Point tpn = Norm(tp);

				int xd = tpn.X - p.X;
				int yd = tpn.Y - p.Y;
				// vr and vl count the columns on the +X and -X sides, including the current one,
				// and hr counts the rows ahead; hr of 1 means the seeker is on the last row before
				// the edge.
				int vr = width - p.X;
				int hr = height - p.Y;
				int vl = p.X + 1;

				if (hr <= 1)
				{
					if ((vr > 2) && (vl > 2))
					{
						if (xd > 0)
						{
							TurnLeft();
						}
						else
						{
							TurnRight();
						}
					}
					else
					{
						if (vr > vl)
						{
							TurnLeft();
						}
						else
						{
							TurnRight();
						}
					}
				}
				else
				{
					// Random turns toward a target ahead; each one raises turnRarity so further
					// turns grow rarer until a reset to 10.
					if ((yd > 0) && (xd > 0) && (vr > 1) && (rng.Next(turnRarity) <= 1))
					{
						TurnLeft();
						turnRarity += 10;
					}
					else
					{
						if ((yd > 0) && (xd < 0) && (vl > 1) && (rng.Next(turnRarity) <= 1))
						{
							TurnRight();
							turnRarity += 10;
						}
						else
						{
							// A target behind or level makes the seeker turn toward its side every
							// time and resets turnRarity. The random turns above have a chance of
							// 2 in 10 at turnRarity 10, and 2 in 20 at 20.
							if ((yd < 0) || ((yd == 0) && (xd != 0)))
							{
								if ((vr > 1) || (vl > 1))
								{
									turnRarity = 10;
									if (xd > 0)
									{
										if (vr > 1)
										{
											TurnLeft();
										}
									}
									else
									{
										if (xd < 0)
										{
											if (vl > 1)
											{
												TurnRight();
											}
										}
										else
										{
											if (vr > vl)
											{
												TurnLeft();
											}
											else
											{
												TurnRight();
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
