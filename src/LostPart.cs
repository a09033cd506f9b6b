/*
 * A severed piece of a snake, kept as a list of grid cells, drawn in dark gray and sent as
 * "Nr|cells". The cell list uses Packet's '°'-separated encoding, so it stays a single field when
 * the text is split on '|'.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Snake
{
	class LostPart : GameObject
	{
		List<Point> body = new List<Point>();
		public List<Point> Body
		{
			get { return body; }
		}

		public int Nr { get; set; }

		public LostPart(string data)
		{
			SetSerialize(data);
		}

		public LostPart(List<Point> parts)
		{
			body.AddRange(parts);
		}

		public override void Draw(Point Offset, int Scale, Graphics g)
		{
			SolidBrush brush = new SolidBrush(Color.DarkGray);
			foreach (Point p in body)
			{
				g.FillRectangle(brush, p.X * Scale + Offset.X, p.Y * Scale + Offset.Y, Scale, Scale);
			}
			brush.Dispose();
		}

		public override string Serialize()
		{
			return Nr.ToString() + '|' + Packet.GetSerialize(ref body);
		}

		public override bool SetSerialize(string data)
		{
			string[] values = data.Split('|');
			try
			{
				// On a missing or bad field this returns false; Nr may already be set while the
				// body still holds its earlier cells.
				Nr = int.Parse(values[0]);
				string listdata = values[1];
				Packet.SetSerialize(ref body, ref listdata);
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
