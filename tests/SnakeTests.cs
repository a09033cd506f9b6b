/*
 * Unit tests of Snake on its own, using snakes built by Make so that a snake of n cells runs from
 * (5, 4 + n) back to (5, 5), heading South. The expected cells in each test are traced from that
 * layout.
 */
using System.Drawing;
using Xunit;

namespace Snake.Tests
{
	public class SnakeTests
	{
		private static Snake Make(int length)
		{
			// Heading South from (5,5); the tail trails behind to the north.
			Snake snake = new Snake();
			snake.Name = "Anna";
			snake.Init(new Point(5, 5));
			// Each Grow adds one cell on the next Move; for example, Make(4) gives (5, 8), (5, 7),
			// (5, 6), (5, 5).
			for (int i = 1; i < length; i++)
			{
				snake.Grow();
				snake.Move();
			}
			return snake;
		}

		[Fact]
		public void SerializeRoundTrip()
		{
			Snake snake = Make(4);
			// Turning left while heading South gives East.
			snake.TurnLeft();
			Snake copy = new Snake();
			Assert.True(copy.SetSerialize(snake.Serialize()));
			Assert.Equal("Anna", copy.Name);
			Assert.Equal(Direction.East, copy.Direction);
			Assert.Equal(snake.Body, copy.Body);
		}

		[Fact]
		public void MoveTurnGrowAndPoints()
		{
			Snake snake = Make(1);
			snake.Move();
			Assert.Equal(new Point(5, 6), snake.Head());
			snake.TurnRight();
			Assert.Equal(Direction.West, snake.Direction);
			// Grow scores a point at once but adds the cell only on the next Move, which keeps the
			// tail where it was.
			snake.Grow();
			Assert.Equal(1, snake.Points());
			snake.Move();
			Assert.Equal(new[] { new Point(4, 6), new Point(5, 6) }, snake.Body);
			snake.Move();
			Assert.Equal(2, snake.Body.Count);
			Assert.Equal(1, snake.Points());
		}

		[Fact]
		public void HitTests()
		{
			Snake snake = Make(5);
			Assert.False(snake.HitTest());
			// From head (5, 9) the moves go East to (6, 9), North to (6, 8) and West to (5, 8),
			// the cell the tail still holds.
			snake.TurnLeft();
			snake.Move();
			snake.TurnLeft();
			snake.Move();
			snake.TurnLeft();
			snake.Move();
			Assert.True(snake.HitTest());

			Rectangle board = new Rectangle(0, 0, 50, 50);
			Assert.False(snake.HitTest(board));
			// x = 50 and y = -1 lie just outside the cells 0 to 49.
			snake.Body[0] = new Point(50, 3);
			Assert.True(snake.HitTest(board));
			snake.Body[0] = new Point(3, -1);
			Assert.True(snake.HitTest(board));

			Snake other = Make(3);
			other.Body[0] = new Point(6, 7);
			// Make(3) holds (5, 7), (5, 6), (5, 5); a head at (6, 7) misses it, and one at (5, 6)
			// hits it.
			Assert.False(other.HitTest(Make(3)));
			other.Body[0] = new Point(5, 6);
			Assert.True(other.HitTest(Make(3)));
		}

		[Fact]
		public void CutLeavesTailAsLostPartAndAHeadHitKills()
		{
			Snake snake = Make(6);
			Snake biter = Make(1);
			// The bite lands on (5, 8), the third cell from (5, 10). The cells behind it become
			// the part, the two in front stay, and the bitten cell is gone.
			biter.Body[0] = snake.Body[2];
			LostPart part = snake.Cut(biter);
			Assert.Equal(new[] { new Point(5, 7), new Point(5, 6), new Point(5, 5) }, part.Body);
			Assert.Equal(2, snake.Body.Count);
			Assert.False(snake.Dead);

			// A bite into the head gives no part and kills the bitten snake.
			biter.Body[0] = snake.Head();
			Assert.Null(snake.Cut(biter));
			Assert.True(snake.Dead);
		}

		[Fact]
		public void TransportLandsOnTheOppositeEdge()
		{
			Snake snake = Make(1);
			// Each case puts the head one cell past an edge in its heading and expects the cell on
			// the opposite edge, in the same row or column.
			snake.Body[0] = new Point(7, -1);
			snake.Direction = Direction.North;
			snake.Transport(50, 50);
			Assert.Equal(new Point(7, 49), snake.Head());
			snake.Body[0] = new Point(50, 8);
			snake.Direction = Direction.East;
			snake.Transport(50, 50);
			Assert.Equal(new Point(0, 8), snake.Head());
			snake.Body[0] = new Point(7, 50);
			snake.Direction = Direction.South;
			snake.Transport(50, 50);
			Assert.Equal(new Point(7, 0), snake.Head());
			snake.Body[0] = new Point(-1, 8);
			snake.Direction = Direction.West;
			snake.Transport(50, 50);
			Assert.Equal(new Point(49, 8), snake.Head());
		}

		[Fact]
		public void UpgradeTokenCycle()
		{
			// A 16-cell snake can fire: Boost gives Fast but not Kamikaze, and a second RunUpgrade
			// is refused.
			Snake snake = Make(16);
			Assert.True(snake.UpgradeReady);
			Assert.True(snake.RunUpgrade());
			Assert.False(snake.RunUpgrade());
			Assert.True(snake.Fast);
			Assert.False(snake.Kamikaze);
			// After 26 more moves Fast has ended and Slow has begun; Grow ends Slow and starts a
			// cooldown, which 50 moves clear.
			for (int i = 0; i < 16 + 10; i++)
			{
				snake.Move();
			}
			Assert.False(snake.Fast);
			Assert.True(snake.Slow);
			snake.Grow();
			Assert.False(snake.Slow);
			Assert.True(snake.UpgradeCooldown);
			for (int i = 0; i < 50; i++)
			{
				snake.Move();
			}
			Assert.True(snake.UpgradeReady);

			// The Kamikaze upgrade sets Kamikaze without TransportBorders or Fast.
			Assert.True(snake.SelectUpgrade((int)Upgrade.Kamikaze));
			snake.RunUpgrade();
			Assert.True(snake.Kamikaze);
			Assert.False(snake.TransportBorders);
			Assert.False(snake.Fast);
		}

		[Fact]
		public void RelocateAndTransportBordersUpgrades()
		{
			Snake snake = Make(11);
			Assert.True(snake.SelectUpgrade((int)Upgrade.TransportBorders));
			snake.RunUpgrade();
			Assert.True(snake.TransportBorders);

			snake = Make(11);
			snake.SelectUpgrade((int)Upgrade.Relocate);
			snake.RunUpgrade();
			snake.Move();
			// Firing Relocate and moving once is expected to raise UpgradeOverload.
			Assert.True(snake.UpgradeOverload);
		}

		[Fact]
		public void SelectUpgradeIsLimitedByUpgradeCount()
		{
			Snake snake = Make(6);
			// Six cells give an UpgradeCount of 1. Index 1 is accepted, while 2 and -1 are refused
			// and leave the selection at Relocate.
			Assert.Equal(1, snake.UpgradeCount);
			Assert.True(snake.SelectUpgrade(1));
			Assert.False(snake.SelectUpgrade(2));
			Assert.False(snake.SelectUpgrade(-1));
			Assert.Equal(Upgrade.Relocate, snake.SelectedUpgrade);
		}

		[Fact]
		public void DrawColoursTheBodyCells()
		{
			Snake snake = Make(3);
			snake.Color = Color.Blue;
			using (Bitmap bitmap = new Bitmap(100, 100))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.White);
					// At scale 10 with no offset, cell (x, y) is expected to cover pixels 10x to
					// 10x + 9, so (5, 5) and (5, 6) are blue and (6, 5) is not.
					snake.Draw(new Point(0, 0), 10, g);
				}
				Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(55, 55).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(55, 65).ToArgb());
				Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(65, 55).ToArgb());
			}
		}
	}
}
