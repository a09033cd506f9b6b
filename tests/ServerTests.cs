/*
 * Client joins in its constructor and then filters the server's packets by id and payload test,
 * because a state broadcast arrives every 100 ms whether or not anything changed. Each test
 * therefore waits for the first packet that meets a condition instead of counting packets. Every
 * test starts its own server, so no state is shared between tests.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Snake.Tests
{
	/// <summary>
	/// A real Server on a free loopback port, driven by datagrams as a client sends them.
	/// </summary>
	public class ServerTests
	{
		private class Client
		{
			/// <summary>
			/// Port 0 lets the operating system pick a free local port for each client.
			/// </summary>
			private UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			private IPEndPoint server;

			public Client(int port, string name)
			{
				server = new IPEndPoint(IPAddress.Loopback, port);
				// When the server is silent, Receive throws after 10 s instead of blocking the
				// test forever.
				udp.Client.ReceiveTimeout = 10000;
				Send(DataIdentifier.Join, name);
				// This also holds for the empty name, whose refusal echoes an empty payload.
				Assert.Equal(name, Next(DataIdentifier.JoinAck).Payload);
			}

			public void Send(DataIdentifier id, string payload)
			{
				byte[] data = new Packet(id, payload).GetDataStream();
				udp.Send(data, data.Length, server);
			}

			/// <summary>
			/// The next packet of that id whose payload passes the test; fails after 10 seconds.
			/// </summary>
			public Packet Next(DataIdentifier id, Func<string, bool> test = null)
			{
				Stopwatch watch = Stopwatch.StartNew();
				// Packets that don't match are read and discarded, so earlier broadcasts never
				// satisfy a later wait.
				while (watch.ElapsedMilliseconds < 10000)
				{
					IPEndPoint from = null;
					Packet packet = new Packet(udp.Receive(ref from));
					if ((packet.Id == id) && ((test == null) || test(packet.Payload)))
					{
						return packet;
					}
				}
				throw new TimeoutException(id.ToString());
			}

			public Snake NextStatus(string name, Func<Snake, bool> test = null)
			{
				Snake snake = new Snake();
				// Each packet is parsed into the same Snake. Next returns on the first match, so
				// the returned snake holds that matching packet.
				Next(DataIdentifier.Status, p => snake.SetSerialize(p) && (snake.Name == name) && ((test == null) || test(snake)));
				return snake;
			}
		}

		private static int StartServer()
		{
			// A throwaway socket finds a free port and is closed so that the Server can bind it.
			UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			int port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
			probe.Close();
			new Server(port).Start();
			return port;
		}

		[Fact]
		public void JoinWithANameAndWithout()
		{
			int port = StartServer();
			Client anna = new Client(port, "Anna");
			Assert.Equal(new Point(5, 5), anna.NextStatus("Anna").Head());
			// The refused join adds no snake, so Bob is second and starts at (10, 5).
			new Client(port, "");
			Assert.Equal(new Point(10, 5), new Client(port, "Bob").NextStatus("Bob").Head());
		}

		[Fact]
		public void ReadyCountsDownAndStartsTheRound()
		{
			int port = StartServer();
			Client anna = new Client(port, "Anna");
			anna.Send(DataIdentifier.Ready, "");
			Assert.Equal("3", anna.Next(DataIdentifier.Countdown).Payload);
			Assert.Equal("2", anna.Next(DataIdentifier.Countdown).Payload);
			Assert.Equal("1", anna.Next(DataIdentifier.Countdown).Payload);
			anna.Next(DataIdentifier.Start);
			// The first Status after Start shows the placed head; one tick later, heading South,
			// it is at (5, 6).
			Assert.Equal(new Point(5, 5), anna.NextStatus("Anna").Head());
			Assert.Equal(new Point(5, 6), anna.NextStatus("Anna").Head());
			Food food = new Food(-1, -1);
			food.SetSerialize(anna.Next(DataIdentifier.Food).Payload);
			Assert.False(food.Empty());
		}

		[Fact]
		public void AktionTurnsButNotBack()
		{
			int port = StartServer();
			Client anna = new Client(port, "Anna");
			anna.Send(DataIdentifier.Aktion, ((int)Direction.West).ToString());
			// Turns are applied before a round too; the snake just does not move yet.
			anna.NextStatus("Anna", s => s.Direction == Direction.West);
			anna.Send(DataIdentifier.Aktion, ((int)Direction.East).ToString());
			// Two Refresh packets guarantee that a full server loop ran after East arrived, so the
			// next Status reflects how it was handled.
			anna.Next(DataIdentifier.Refresh);
			anna.Next(DataIdentifier.Refresh);
			Assert.Equal(Direction.West, anna.NextStatus("Anna").Direction);
		}

		[Fact]
		public void UpgradeSelectsWithinUpgradeCountAndFires()
		{
			int port = StartServer();
			Client anna = new Client(port, "Anna");
			// SnakeTests shows that "1" selects Relocate, yet Boost is expected, so the one-cell
			// snake's selection is refused; firing Boost sets Fast.
			anna.Send(DataIdentifier.Upgrade, "1");
			anna.Send(DataIdentifier.Upgrade, "");
			Snake snake = anna.NextStatus("Anna", s => s.UpgradeActive);
			Assert.Equal(Upgrade.Boost, snake.SelectedUpgrade);
			Assert.True(snake.Fast);
		}

		[Fact]
		public void AddKIAddsAComputerPlayerThatMoves()
		{
			int port = StartServer();
			Client anna = new Client(port, "Anna");
			anna.Send(DataIdentifier.AddKI, "");
			// The computer player is the second snake, so it starts at (10, 5); Ready from Anna
			// alone starts the round.
			Assert.Equal(new Point(10, 5), anna.NextStatus("KI-1").Head());
			anna.Send(DataIdentifier.Ready, "");
			anna.Next(DataIdentifier.Start);
			anna.NextStatus("KI-1", s => s.Body.Count == 1 && s.Head().Y > 5);
		}

		[Fact]
		public void VoteDuringThePollShowsInTheEvent()
		{
			int port = StartServer();
			Client anna = new Client(port, "Anna");
			anna.Send(DataIdentifier.Ready, "");
			anna.Next(DataIdentifier.Start);
			// Sent during the first 5 s poll; TRON's count is the fourth entry of the tally.
			anna.Send(DataIdentifier.Vote, new PlayerVote("Anna", Worldevent.Type.TRON).Serialize());
			Worldevent worldevent = new Worldevent();
			anna.Next(DataIdentifier.Event, p => worldevent.SetSerialize(p) && (worldevent.CurrentPoll[3] == 1));
			Assert.True(worldevent.IsPoll);
			Assert.Equal(new[] { 0, 0, 0, 1 }, worldevent.CurrentPoll);
		}

		[Fact]
		public void WallLeadsToGameOverWithTheWinnersName()
		{
			int port = StartServer();
			Client anna = new Client(port, "Anna");
			anna.Send(DataIdentifier.Ready, "");
			anna.Next(DataIdentifier.Start);
			// Heading West from (5, 5), the snake leaves the board at x = -1 on the sixth step; as
			// the only snake, Anna is the top scorer.
			anna.Send(DataIdentifier.Aktion, ((int)Direction.West).ToString());
			Assert.Equal("Anna", anna.Next(DataIdentifier.GameOver).Payload);
			Assert.True(anna.NextStatus("Anna").Dead);
		}

		[Fact]
		public void LeaveReachesTheOtherClient()
		{
			int port = StartServer();
			Client anna = new Client(port, "Anna");
			Client bob = new Client(port, "Bob");
			bob.Send(DataIdentifier.Leave, "");
			// Only the remaining client receives the Leave.
			Assert.Equal("Bob", anna.Next(DataIdentifier.Leave).Payload);
		}
	}
}
