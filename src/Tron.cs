/*
 * Gray trail cells of a TRON event, sent as a 50-by-50 row bitmask, so only cells within 0..49
 * survive and their order is lost; SetSerialize always reports success.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Snake
{
	class Tron : GameObject
	{
		List<Point> body = new List<Point>();
		public List<Point> Body
		{
			get { return body; }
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
			return Packet.GetSerializeBin(ref body);
		}

		public override bool SetSerialize(string data)
		{
			Packet.SetSerializeBin(ref body, ref data);
			return true;
		}
	}
}
