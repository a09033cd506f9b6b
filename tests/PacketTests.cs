/*
 * Round trips of Packet's datagram format and of its two encodings for lists of cells.
 */
using System.Collections.Generic;
using System.Drawing;
using Xunit;

namespace Snake.Tests
{
	public class PacketTests
	{
		[Fact]
		public void DatagramRoundTrip()
		{
			Packet received = new Packet(new Packet(DataIdentifier.Join, "Anna").GetDataStream());
			Assert.Equal(DataIdentifier.Join, received.Id);
			Assert.Equal("Anna", received.Payload);
		}

		[Fact]
		public void PathRoundTripKeepsJumps()
		{
			// Neighbouring cells are written as one letter each, and the jump from (4, 3) to (49,
			// 3), as after a wrap, is written as full coordinates.
			List<Point> body = new List<Point> { new Point(3, 4), new Point(3, 3), new Point(4, 3), new Point(49, 3), new Point(49, 4) };
			string data = Packet.GetSerialize(ref body);
			Assert.Equal("3,4°s°e°49,3°n", data);
			List<Point> back = new List<Point>();
			Packet.SetSerialize(ref back, ref data);
			Assert.Equal(body, back);
		}

		[Fact]
		public void BitmapRoundTripDropsCellsOffTheGrid()
		{
			List<Point> cells = new List<Point> { new Point(0, 2), new Point(3, 2), new Point(49, 49), new Point(50, 1) };
			string data = Packet.GetSerializeBin(ref cells);
			// (50, 1) lies off the 50 by 50 grid and is dropped; the other three cells come back
			// in their order.
			Assert.Equal("9", data.Split('°')[2]);
			List<Point> back = new List<Point>();
			Packet.SetSerializeBin(ref back, ref data);
			Assert.Equal(cells.GetRange(0, 3), back);
		}
	}
}
