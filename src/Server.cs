/*
 * Game server. A background loop drains and handles every waiting datagram, advances one tick,
 * broadcasts the full state and sleeps 100 ms. Handle maps packets from known endpoints onto their
 * SnakeClient, and Join adds new ones. Tick first runs a 3 s countdown once all clients are ready.
 * It then moves the snakes, applies Collide's rules and drives the world event and its poll, and
 * it ends the round when every client is dead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Snake
{
	/// <summary>
	/// Runs the rounds on one UDP port. One background thread takes every waiting datagram, runs
	/// one tick and broadcasts the state, 10 times a second; the state has no other thread.
	/// </summary>
	class Server
	{
		/// <summary>
		/// Valid cells run from 0 to 49 on each axis; HitTest(board) and RandomCell both use this
		/// rectangle.
		/// </summary>
		private static Rectangle board = new Rectangle(0, 0, 50, 50);

		private int port;
		private UdpClient udp;
		private Random rng = new Random();

		/// <summary>
		/// Holds clients, computer players and any other Snake; Clients filters out the SnakeClient
		/// entries.
		/// </summary>
		private List<Snake> snakes = new List<Snake>();
		private List<LostPart> parts = new List<LostPart>();
		private Food food = new Food(-1, -1);
		private Worldevent worldevent = new Worldevent();
		private WorldEventPoll poll = new WorldEventPoll();
		/// <summary>
		/// Counts every tick; its parity halves the speed of slow snakes.
		/// </summary>
		private int ticks = 0;
		/// <summary>
		/// Ticks left before a round starts; 0 means no countdown is running.
		/// </summary>
		private int countdown = 0;

		public Server(int port)
		{
			this.port = port;
		}

		private IEnumerable<SnakeClient> Clients
		{
			// Builds a new sequence on each use, so it reflects snakes added or removed since.
			get { return snakes.OfType<SnakeClient>(); }
		}

		public void Start()
		{
			// Binding before the thread starts makes a port that is already taken fail on the
			// caller's thread.
			udp = new UdpClient(port);
			Thread thread = new Thread(Run);
			thread.IsBackground = true;
			thread.Start();
		}

		private void Run()
		{
			while (true)
			{
				// Datagrams queued during the sleep are handled before the next tick, so a turn
				// takes effect on that tick.
				while (udp.Available > 0)
				{
					IPEndPoint sender = null;
					byte[] data = udp.Receive(ref sender);
					Handle(new Packet(data), sender);
				}
				Tick();
				Broadcast();
				Thread.Sleep(100);
			}
		}

		private void Send(Packet packet, EndPoint endPoint)
		{
			byte[] data = packet.GetDataStream();
			udp.Send(data, data.Length, (IPEndPoint)endPoint);
		}

		private void SendAll(DataIdentifier id, string payload)
		{
			SendAll(new Packet(id, payload));
		}

		private void SendAll(Packet packet)
		{
			foreach (SnakeClient client in Clients)
			{
				Send(packet, client.endPoint);
			}
		}

		private void Handle(Packet packet, EndPoint sender)
		{
			// Clients are known by endpoint; any packet other than Join from an unknown sender is
			// dropped.
			SnakeClient client = Clients.FirstOrDefault(c => c.endPoint.Equals(sender));
			if (packet.Id == DataIdentifier.Join)
			{
				Join(packet.Payload, sender);
			}
			else if (client != null)
			{
				int value;
				switch (packet.Id)
				{
					case DataIdentifier.Leave:
						// The leaver is removed before the broadcast, so it gets no Leave of its
						// own.
						snakes.Remove(client);
						SendAll(DataIdentifier.Leave, client.Name);
						break;
					case DataIdentifier.Ready:
						client.Ready = true;
						// Computer players are not in Clients and need not be ready. A start needs
						// no round and no countdown running, and 30 ticks make 3 s at 10 ticks a
						// second.
						if ((!worldevent.Active) && (countdown == 0) && Clients.All(c => c.Ready))
						{
							countdown = 3 * 10;
						}
						break;
					case DataIdentifier.Aktion:
						// The opposite direction is two steps away, see Direction.
						if (int.TryParse(packet.Payload, out value) && (value != ((int)client.Direction + 2) % 4))
						{
							client.Direction = (Direction)value;
						}
						break;
					case DataIdentifier.Upgrade:
						if (packet.Payload.Equals(""))
						{
							// Relocate moves only the head to a random cell; the other body cells
							// stay where they are.
							if (client.RunUpgrade() && (client.SelectedUpgrade == Upgrade.Relocate))
							{
								client.Body[0] = RandomCell();
							}
						}
						else if (int.TryParse(packet.Payload, out value))
						{
							client.SelectUpgrade(value);
						}
						break;
					case DataIdentifier.AddKI:
						SeekerSnake ki = new SeekerSnake();
						// Names count the existing SeekerSnakes, so the third one becomes KI-3;
						// the client that asked becomes its target.
						ki.Name = "KI-" + (snakes.OfType<SeekerSnake>().Count() + 1).ToString();
						ki.Target = client;
						snakes.Add(ki);
						// Added before Place, so IndexOf gives it the next start slot.
						Place(ki);
						break;
					case DataIdentifier.Vote:
						if (worldevent.IsPoll)
						{
							// Votes outside the poll are ignored; the tally is copied into
							// worldevent so that the next Event packet carries it.
							poll.Vote(new PlayerVote(packet.Payload));
							worldevent.CurrentPoll = poll.GetCurrentVote();
						}
						break;
				}
			}
		}

		/// <summary>
		/// An empty name is refused, since Snake.Draw shows the name's first letter.
		/// </summary>
		private void Join(string name, EndPoint sender)
		{
			if (name.Equals(""))
			{
				Send(new Packet(DataIdentifier.JoinAck, ""), sender);
			}
			else
			{
				SnakeClient client = new SnakeClient();
				client.Name = name;
				client.endPoint = sender;
				snakes.Add(client);
				// Place must follow Add, because IndexOf would return -1 otherwise and put the
				// snake at (0, 5).
				Place(client);
				Send(new Packet(DataIdentifier.JoinAck, name), sender);
			}
		}

		/// <summary>
		/// The i-th snake starts at (5 + 5 * i, 5), heading South.
		/// </summary>
		private void Place(Snake snake)
		{
			// IndexOf counts every snake, computer players included.
			snake.Init(new Point(5 + 5 * snakes.IndexOf(snake), 5));
			snake.Direction = Direction.South;
		}

		private Point RandomCell()
		{
			// Any board cell can be chosen, including cells that snakes or parts occupy.
			return new Point(rng.Next(board.Width), rng.Next(board.Height));
		}

		private void StartRound()
		{
			foreach (Snake snake in snakes)
			{
				Place(snake);
				snake.Ready = false;
			}
			// After this clear, Collide numbers lost parts from 1 again.
			parts.Clear();
			food = new Food(RandomCell());
			poll.Init();
			// Active makes Tick move the snakes from the next tick on.
			worldevent.Active = true;
			SendAll(DataIdentifier.Start, "");
		}

		private void Tick()
		{
			ticks++;
			if (countdown > 0)
			{
				// With 30, 20 and 10 ticks left it sends 3, 2 and 1; the round starts on the tick
				// where the counter drops from 1 to 0.
				if ((countdown % 10) == 0)
				{
					SendAll(DataIdentifier.Countdown, (countdown / 10).ToString());
				}
				countdown--;
				if (countdown == 0)
				{
					StartRound();
				}
			}
			else if (worldevent.Active)
			{
				foreach (Snake snake in snakes)
				{
					if (!snake.Dead)
					{
						if (snake is SeekerSnake)
						{
							((SeekerSnake)snake).Action();
						}
						// Fast or a running Boost event gives two steps per tick, and Fast takes
						// precedence over Slow. Slow gives no step on odd ticks, which makes one
						// step every two ticks.
						int steps = 1;
						if (snake.Fast || (worldevent.IsEvent && (worldevent.CurrentEvent == Worldevent.Type.Boost)))
						{
							steps = 2;
						}
						else if (snake.Slow && ((ticks % 2) == 1))
						{
							steps = 0;
						}
						// The loop stops after a step that kills, so a dead snake does not take
						// its second step.
						for (int i = 0; (i < steps) && (!snake.Dead); i++)
						{
							snake.Move();
							Collide(snake);
						}
					}
				}
				// Runs after all snakes have moved. When the poll ends, the winning type is set
				// and the tally is copied again, which WorldeventTests shows Evaluate has reset.
				worldevent.Tick(ref snakes);
				if (worldevent.IsPollEnd)
				{
					worldevent.CurrentEvent = poll.Evaluate();
					worldevent.CurrentPoll = poll.GetCurrentVote();
				}
				// Hunters are checked against the same rules as player snakes, after the event's
				// tick.
				foreach (SeekerSnake hunter in Hunters())
				{
					Collide(hunter);
				}
				// All is true for an empty set, so the round also ends once the last client has
				// left. The winner is the top scorer of all snakes, computer players included, and
				// FirstOrDefault gives null when no snake is left.
				if (Clients.All(c => c.Dead))
				{
					SendAll(DataIdentifier.GameOver, snakes.OrderByDescending(s => s.Points()).Select(s => s.Name).FirstOrDefault());
					worldevent.Active = false;
				}
			}
		}

		/// <summary>
		/// The living hunters of a SeekerSnakes event.
		/// </summary>
		private List<SeekerSnake> Hunters()
		{
			SeekerSnakes seekers = worldevent.EventObject as SeekerSnakes;
			if (seekers == null)
			{
				return new List<SeekerSnake>();
			}
			else
			{
				return seekers.Snakes.Where(s => !s.Dead).ToList();
			}
		}

		/// <summary>
		/// The collision rules for one snake after a step, in order; the first that kills ends them.
		/// </summary>
		private void Collide(Snake snake)
		{
			// Outside the board, a snake with TransportBorders wraps and the checks go on at the
			// new cell; any other snake dies.
			if (snake.HitTest(board))
			{
				if (snake.TransportBorders)
				{
					snake.Transport(board.Width, board.Height);
				}
				else
				{
					snake.Dead = true;
					return;
				}
			}
			if (snake.HitTest())
			{
				snake.Dead = true;
				return;
			}
			// A snapshot of the living snakes plus the hunters; dead snakes are no obstacle.
			foreach (Snake other in snakes.Where(s => !s.Dead).Concat(Hunters()).ToList())
			{
				if ((other != snake) && snake.HitTest(other))
				{
					// A Kamikaze snake survives the hit and cuts the other snake. Parts get
					// numbers 1, 2, 3 in the order they are cut, and the client uses these numbers
					// to tell them apart.
					if (snake.Kamikaze)
					{
						LostPart part = other.Cut(snake);
						if (part != null)
						{
							part.Nr = parts.Count + 1;
							parts.Add(part);
						}
					}
					else
					{
						snake.Dead = true;
						return;
					}
				}
			}
			if (parts.Any(p => snake.HitTest(p)))
			{
				snake.Dead = true;
				return;
			}
			PoisonFields poison = worldevent.EventObject as PoisonFields;
			if ((poison != null) && poison.HitTest(snake.Body))
			{
				snake.Dead = true;
				return;
			}
			Tron tron = worldevent.EventObject as Tron;
			if (tron != null)
			{
				if (snake.HitTest(tron.Body))
				{
					snake.Dead = true;
					return;
				}
				// Each surviving step during Tron leaves the head as a wall cell for every snake.
				tron.Body.Add(snake.Head());
			}
			// Food is checked last, so a step that kills never eats.
			if (snake.HitTest(food.Position))
			{
				snake.Grow();
				food = new Food(RandomCell());
			}
		}

		private void Broadcast()
		{
			// Food, every snake and every part go out on each tick, whether or not they changed.
			SendAll(DataIdentifier.Food, food.Serialize());
			foreach (Snake snake in snakes)
			{
				SendAll(new Packet(snake));
			}
			foreach (LostPart part in parts)
			{
				SendAll(DataIdentifier.Part, part.Serialize());
			}
			string data;
			// As WorldeventTests shows, GetData returns false when it has nothing new, and no
			// Event packet is sent then.
			if (worldevent.GetData(out data))
			{
				SendAll(DataIdentifier.Event, data);
			}
			// Sent last, so the client repaints only after the tick's other packets have arrived.
			SendAll(DataIdentifier.Refresh, "");
		}
	}
}
