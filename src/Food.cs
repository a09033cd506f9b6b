/*
 * A single food cell on the grid, drawn as a filled square in its color and sent as text in the
 * form "x|y".
 */
using System;
using System.Drawing;

namespace Snake
{
	class Food : GameObject
	{
		private Point position = new Point();

		private Color color = Color.Green;

		public Color Color
		{
			get { return color; }
		}

		public Food(Point p)
		{
			position = p;
		}

		public Food(int x, int y)
		{
			position.X = x;
			position.Y = y;
		}

		public override void Draw(Point Offset, int Scale, Graphics g)
		{
			SolidBrush brush = new SolidBrush(color);
			g.FillRectangle(brush, position.X * Scale + Offset.X, position.Y * Scale + Offset.Y, Scale, Scale);
			brush.Dispose();
		}

		public Point Position
		{
			get { return position; }
		}

		public bool Empty()
		{
			// A coordinate of -1 on either axis counts as no food, so (5,-1) is empty.
			return ((Position.X == -1) || (Position.Y == -1));
		}

		public override string Serialize()
		{
			return position.X.ToString() + '|' + position.Y.ToString();
		}

		public override bool SetSerialize(string data)
		{
			string[] values = data.Split('|');
			try
			{
				// If the Y part fails to parse, X has already been overwritten, so a false result
				// can leave a half-updated position.
				position.X = int.Parse(values[0]);
				position.Y = int.Parse(values[1]);
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
