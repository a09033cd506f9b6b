/*
 * Runs a repeating 28-second event cycle: 5 seconds of voting, a 3-second countdown, then 20
 * seconds of the chosen event. Tick counts ticks and advances seconds every 10 ticks. At tick 80
 * it creates the event object, then steps that object on every later tick until the cycle wraps
 * and drops it. The phase properties are derived from ticks and seconds. Serialize packs the
 * state, the event data and the four poll counts into one '|'-separated string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Snake
{
	class Worldevent
	{
		public enum Type
		{
			None = 0,
			SeekerSnakes = 1,
			Boost = 2,
			PosionFields = 3,
			TRON = 4
		}

		public static string TypeToString(Type t)
		{
			switch (t)
			{
				case Type.SeekerSnakes:
					return "Seekerdrones";
				case Type.Boost:
					return "Turbo";
				case Type.PosionFields:
					return "Poisonfields";
				case Type.TRON:
					return "TRON";
				default:
					return "Nothing";
			}
		}

		private static int TicksPerSecond = 10;
		private static int SecondsPoll = 5;
		private static int SecondsCountdown = 3;
		private static int SecondsEvent = 20;
		private static int SecondsAll = SecondsPoll + SecondsCountdown + SecondsEvent;
		public GameObject EventObject;
		private int ticks = 0;
		private int seconds = 0;
		private bool active;
		private Type currentEvent;
		public int[] CurrentPoll = new int[4];

		/// <summary>
		/// Boost and None have no event object, so only seeker, poison and TRON events get one.
		/// </summary>
		private GameObject CreateCurrentEventObject()
		{
			switch (CurrentEvent)
			{
				case Type.SeekerSnakes:
					return new SeekerSnakes();
				case Type.PosionFields:
					return new PoisonFields();
				case Type.TRON:
					return new Tron();
				default:
					return null;
			}
		}

		public int SecondsTillPollEnds
		{
			get { return SecondsPoll - seconds; }
		}

		public int SecondsTillNextPoll
		{
			get { return SecondsAll - seconds; }
		}

		public int SecondsTillStart
		{
			get { return (SecondsPoll + SecondsCountdown) - seconds; }
		}

		public bool IsPoll
		{
			get { return (Active && (seconds<SecondsPoll)); }
		}

		/// <summary>
		/// True only on the single tick 50, when voting ends.
		/// </summary>
		public bool IsPollEnd
		{
			get { return (Active && (ticks == SecondsPoll * TicksPerSecond)); }
		}

		public bool IsCountDown
		{
			get { return (Active && (!IsPoll) && (seconds < SecondsPoll+SecondsCountdown)); }
		}

		public bool IsStart
		{
			get { return (Active && (ticks == (SecondsPoll + SecondsCountdown) * TicksPerSecond)); }
		}

		public bool IsEvent
		{
			get { return (Active && (!IsPoll) && (!IsCountDown) && (CurrentEvent != Type.None)); }
		}

		public Type CurrentEvent
		{
			get { return currentEvent; }
			set { currentEvent = value; }
		}

		public bool Active
		{
			get { return active; }
			set
			{
				// Setting Active, even to the same value, restarts the cycle and clears the event,
				// its object and the cached data.
				active = value;
				ticks = 0;
				seconds = 0;
				lastData = "";
				currentEvent = Type.None;
				EventObject = null;
			}
		}

		public Worldevent()
		{
			Active = false;
		}

		public void Tick(ref List<Snake> snakes)
		{
			ticks++;
			if (IsStart)
			{
				EventObject = CreateCurrentEventObject();
				if (EventObject is SeekerSnakes)
				{
					SeekerSnakes seekers = (SeekerSnakes)EventObject;
					foreach (Snake snake in snakes)
					{
						// Each living snake gets its own hunter when the event starts.
						if (!snake.Dead)
						{
							seekers.Add(snake);
						}
					}
				}
			}
			if (EventObject != null)
			{
				EventObject.Tick();
			}
			if ((ticks % TicksPerSecond) == 0)
			{
				seconds++;
				if (seconds >= SecondsAll)
				{
					seconds = 0;
					ticks = 0;
					EventObject = null;
				}
			}
		}


		private string lastData = "";

		public bool GetData(out string data)
		{
			data = Serialize();
			// Returns true when the text differs from the previous call; after Active is set the
			// cache is empty, so the next call always reports a change.
			bool changed = !data.Equals(lastData);
			lastData = data;
			return changed;
		}

		public string Serialize()
		{
			string events = "";
			if (EventObject != null)
			{
				events = EventObject.Serialize();
			}
			// Event objects serialize to '°'-separated text or a bare number, so their data fits
			// in one '|' field; ticks are not sent.
			return active.ToString() + '|' + seconds.ToString() + '|' + ((int)currentEvent).ToString() + '|' + events + '|' + string.Join("|", CurrentPoll);
		}

		public bool SetSerialize(string data)
		{
			string[] values = data.Split('|');
			try
			{
				active = bool.Parse(values[0]);
				seconds = int.Parse(values[1]);
				currentEvent = (Type)int.Parse(values[2]);
				// The event object is rebuilt from scratch on every update, so a PoisonFields
				// object grows again from size 0.
				EventObject = CreateCurrentEventObject();
				if (EventObject != null)
				{
					EventObject.SetSerialize(values[3]);
				}
				for (int i = 0; i <= 3; i++)
				{
					CurrentPoll[i] = int.Parse(values[i + 4]);
				}
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
