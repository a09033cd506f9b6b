/*
 * Four square poison zones that widen over time. Tick calls Grow on ticks 0, 20, 40 and so on. The
 * first Grow places the squares at fixed corners with size 2. Each later Grow adds 2 to the size
 * and moves every corner up and left by one, which keeps the squares centred, until MaxSize 20.
 * Only the size is sent, and the receiver grows its own copy step by step to reach it.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Snake
{
	class PoisonFields : GameObject
	{
		List<Point> body = new List<Point>();
		public List<Point> Body
		{
			get { return body; }
		}
		private int ticks = 0;

		private int size = 0;

		public int Size
		{
			get { return size; }
		}

		public static int MaxSize = 20;

		public override void Draw(Point Offset, int Scale, Graphics g)
		{
			Pen p = new Pen(Color.Red);
			foreach (Point pt in body)
			{
				g.DrawRectangle(p, pt.X * Scale + Offset.X, pt.Y * Scale + Offset.Y, Scale * size, Scale * size);
			}
			p.Dispose();
		}

		private void Grow() 
		{
			if (size == 0)
			{
				body.Add(new Point(11, 11));
				body.Add(new Point(11, 37));
				body.Add(new Point(37, 11));
				body.Add(new Point(37, 37));
				size = 2;
			}
			else
			{
				if (size < MaxSize)
				{
					size += 2;
					Point p;
					for (int i = 0; i < body.Count; i++)
					{
						p = body[i];
						p.X--;
						p.Y--;
						body[i] = p;
					}
				}
			}
		}

		public bool HitTest(Point pt)
		{
			foreach (Point p in body)
			{
				// Each square covers its corner cell up to, but not including, corner plus size;
				// at size 4 the corner (10,10) covers 10..13 on both axes.
				if ((pt.X >= p.X) && (pt.X < p.X + size) && (pt.Y >= p.Y) && (pt.Y < p.Y + size))
				{
					return true;
				}
			}
			return false;
		}

		public List<Point> GetPoints()
		{
			List<Point> points = new List<Point>();
			foreach (Point p in body)
			{
				for (int i = p.X; i < p.X + size; i++)
				{
					for (int j = p.Y; j < p.Y + size; j++)
					{
						points.Add(new Point(i,j));
					}
				}
			}
			return points;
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

		public override void Tick()
		{
			base.Tick();
			if ((ticks % 20) == 0)
			{
				Grow();
			}
			ticks++;
		}

		public override string Serialize()
		{
			return size.ToString();
		}

		public override bool SetSerialize(string data)
		{
			int s;
			bool result = int.TryParse(data, out s);
			// Growth only ever enlarges, so a smaller or unparsable value leaves the fields
			// unchanged. Starting from size 0, a value of 6 gives three Grow calls with corners
			// ending at (9,9).
			while ((size < s) && (size < MaxSize))
			{
				Grow();
			}
			return result;
		}
	}
}
