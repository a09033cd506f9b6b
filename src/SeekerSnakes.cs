/*
 * Holds the hunter snakes of a seeker event and advances them. Tick removes dead hunters, then on
 * every second tick lets each hunter choose a turn and move, so hunters move at half the tick
 * rate. Serialization sends only each hunter's name, head cell and target name. The receiver
 * rebuilds one-cell hunters without a target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Snake
{
	class SeekerSnakes : GameObject
	{
		private List<SeekerSnake> snakes = new List<SeekerSnake>();
		public List<SeekerSnake> Snakes
		{
			get { return snakes; }
		}
		private int ticks = 0;

		public override void Draw(Point Offset, int Scale, Graphics g)
		{
			foreach (SeekerSnake snake in snakes)
			{
				snake.Draw(Offset, Scale, g);
			}
		}

		public override void Tick()
		{
			base.Tick();
			ticks++;
			// Walking backwards keeps RemoveAt from skipping the element after a removed one.
			for (int i = snakes.Count - 1; i >= 0; i--)
			{
				if (snakes[i].Dead)
				{
					snakes.RemoveAt(i);
				}
			}
			if ((ticks % 2) == 0)
			{
				foreach (SeekerSnake snake in snakes)
				{
					snake.Action();
					snake.Move();
				}
			}
		}

		public SeekerSnake Add(Snake target)
		{
			SeekerSnake s = new SeekerSnake();
			snakes.Add(s);
			s.Name = "Jäger-" + snakes.Count.ToString();
			s.Target = target;
			// The n-th hunter starts at (2n,2n) facing South, so the third is placed at (6,6).
			Point start = new Point(2 * snakes.Count,2 * snakes.Count);
			s.Init(start);
			s.Direction = Direction.South;
			return s;
		}

		public override string Serialize()
		{
			List<string> data = new List<string>();
			data.Add(snakes.Count.ToString());
			foreach (SeekerSnake snake in snakes)
			{
				data.Add(snake.Name);
				data.Add(snake.Head().X.ToString());
				data.Add(snake.Head().Y.ToString());
				if (snake.Target == null)
				{
					data.Add("");
				}
				else
				{
					data.Add(snake.Target.Name);
				}
			}
			return string.Join("°", data.ToArray());
		}

		public override bool SetSerialize(string data)
		{
			snakes.Clear();
			if (!data.Equals(""))
			{
				string[] values = data.Split('°');
				try
				{
					int count = int.Parse(values[0]);
					int index = 1;
					for (int i = 0; i < count; i++)
					{
						SeekerSnake snake = new SeekerSnake();
						snake.Name = values[index];
						Point start = new Point(int.Parse(values[index + 1]), int.Parse(values[index + 2]));
						snake.Init(start);
						snakes.Add(snake);
						// Each hunter takes four fields: name, X, Y and target name; the target
						// name is skipped.
						index = index + 4;
					}
					return true;
				}
				catch
				{
					return false;
				}
			}
			else
			{
				return true;
			}
		}
	}
}
