/*
 * Turns point lists into compact strings and wraps text messages into byte frames for sending.
 * GetSerialize writes the first point as "x,y" and each later point as one compass letter when it
 * is one cell from the previous point, and as "x,y" otherwise; SetSerialize replays the letters
 * from the last decoded point. GetSerializeBin and SetSerializeBin instead store a fixed 50x50
 * grid as one bitmask per row. Instances hold an identifier and a text payload, stored in a frame
 * of a 4-byte identifier, a 4-byte length and the UTF-8 payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;

namespace Snake
{
	class Packet
	{
		public static string GetSerialize(ref List<Point> points)
		{
			// Example: (5,5),(5,4),(6,4) becomes "5,5°s°e"; a step to Y-1 is "s", Y+1 is "n", X-1
			// is "w" and X+1 is "e".
			if (points.Count>0)
			{
				string[] data = new string[points.Count];
				for (int i = 0; i < points.Count; i++)
				{
					int dirX, dirY;
					if (i > 0)
					{
						dirX = points[i - 1].X - points[i].X;
						dirY = points[i - 1].Y - points[i].Y;
					}
					else
					{
						dirX = 0;
						dirY = 0;
					}
					string dir;
					if ((dirX == 0) && (dirY == 1))
					{
						dir = "s";
					}
					else if ((dirX == 0) && (dirY == -1))
					{
						dir = "n";
					}
					else if ((dirX == 1) && (dirY == 0))
					{
						dir = "w";
					}
					else if ((dirX == -1) && (dirY == 0))
					{
						dir = "e";
					}
					else
					{
						// The first point, and any jump larger than one cell such as a wrap across
						// the border, is written as absolute coordinates.
						dir = points[i].X.ToString() + ',' + points[i].Y.ToString();
					}
					data[i] = dir;
				}
				return string.Join("°", data);
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Undoes GetSerialize; empty entries are skipped, so an empty string gives an empty list. A
		/// letter before any absolute point is taken relative to (0,0), and any other unparsable
		/// entry repeats the previous point.
		/// </summary>
		public static void SetSerialize(ref List<Point> points, ref string listdata)
		{
			points.Clear();
			string[] data = listdata.Split(new char[] { '°' }, StringSplitOptions.RemoveEmptyEntries);
			Point pt = Point.Empty;
			Point oldpt = Point.Empty;
			for (int i = 0; i < data.Length; i++)
			{
				switch (data[i])
				{
					case "s":
						pt = new Point(oldpt.X, oldpt.Y - 1);
						break;
					case "n":
						pt = new Point(oldpt.X, oldpt.Y + 1);
						break;
					case "w":
						pt = new Point(oldpt.X - 1, oldpt.Y);
						break;
					case "e":
						pt = new Point(oldpt.X + 1, oldpt.Y);
						break;
					default:
						string[] xydata = data[i].Split(',');
						try
						{
							pt.X = int.Parse(xydata[0]);
							pt.Y = int.Parse(xydata[1]);
						}
						catch
						{ }
						break;
				}
				points.Add(pt);
				oldpt = pt;
			}
		}


		public static string GetSerializeBin(ref List<Point> points)
		{
			// Only cells with X and Y in 0..49 are encoded. Bit X of row Y's number is set when a
			// point lies there, so (0,0) and (3,0) give row 0 the value 9. Order and duplicates
			// are not kept.
			string[] data = new string[50];
			Boolean found;
			long code;
			for (int y = 0; y < 50; y++)
			{
				code = 0;
				for (int x = 0; x < 50; x++)
				{
					found = false;
					for (int i = 0; i < points.Count; i++)
					{
						if (points[i].X == x)
						{
							if (points[i].Y == y)
							{
								found = true;
								break;
							}
						}
					}
					if (found)
					{
						code = code + (1L << x);
					}
				}
				data[y] = code.ToString();
			}
			return string.Join("°", data);
		}

		public static void SetSerializeBin(ref List<Point> points, ref string listdata)
		{
			string[] data = listdata.Split('°');
			points.Clear();
			// Anything other than exactly 50 rows leaves the list empty; rows that don't parse or
			// are not positive add nothing.
			if (data.Length == 50)
			{
				long code;
				for (int y = 0; y < 50; y++)
				{
					if (Int64.TryParse(data[y], out code))
					{
						if (code > 0)
						{
							for (int x = 0; x < 50; x++)
							{
								if ((code & (1L << x)) != 0)
								{
									points.Add(new Point(x, y));
								}
							}
						}
					}
				}

			}
		}

		public DataIdentifier Id { get; set; }
		public string Payload { get; set; }

		public Packet()
		{
			this.Id = DataIdentifier.Null;
			this.Payload = "";
		}

		public Packet(DataIdentifier Id, string Payload)
		{
			this.Id = Id;
			this.Payload = Payload;
		}

		public Packet(Snake player)
		{
			this.Id = DataIdentifier.Status;
			this.Payload = player.Serialize();
		}

		public Packet(byte[] dataStream)
		{
			// The frame needs at least 8 bytes. The length field is clamped to the bytes actually
			// present, and the decoded text is trimmed.
			this.Id = (DataIdentifier)BitConverter.ToInt32(dataStream, 0);
			int payloadLength = Math.Min(BitConverter.ToInt32(dataStream, 4), dataStream.Length - 8);
			if (payloadLength > 0)
			{
				this.Payload = Encoding.UTF8.GetString(dataStream, 8, payloadLength).Trim();
			}
			else
			{
				this.Payload = "";
			}
		}

		public byte[] GetDataStream()
		{
			List<byte> data = new List<byte>();
			// BitConverter writes in the machine's byte order, and the byte[] constructor reads it
			// back the same way; a payload of "ab" gives a 10-byte frame.
			data.AddRange(BitConverter.GetBytes((int)this.Id));
			if (this.Payload != null)
			{
				byte[] pl = Encoding.UTF8.GetBytes(this.Payload);
				data.AddRange(BitConverter.GetBytes(pl.Length));
				data.AddRange(pl);
			}
			else
			{
				data.AddRange(BitConverter.GetBytes(0));
			}
			return data.ToArray();
		}
	}
}
