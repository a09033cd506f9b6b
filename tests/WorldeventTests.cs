/*
 * Tests of the world event cycle and its parts, stepped tick by tick as Server.Tick does: the poll
 * and its tally, the phase timing, event objects and their serialization, poison fields and a
 * seeker's steering.
 */
using System.Collections.Generic;
using System.Drawing;
using Xunit;

namespace Snake.Tests
{
	public class WorldeventTests
	{
		[Fact]
		public void PollMajorityWinsAndRevoteMoves()
		{
			WorldEventPoll poll = new WorldEventPoll();
			poll.Vote("a", Worldevent.Type.TRON);
			poll.Vote("b", Worldevent.Type.TRON);
			poll.Vote(new PlayerVote("c|2"));
			poll.Vote("a", Worldevent.Type.Boost);
			// a's switch to Boost moves its vote, leaving TRON with only b; c's vote shares the
			// second entry with a.
			Assert.Equal(new[] { 0, 2, 0, 1 }, poll.GetCurrentVote());
			poll.Vote("c", Worldevent.Type.TRON);
			// c's move to TRON gives TRON two of the three votes; Evaluate then clears the tally.
			Assert.Equal(Worldevent.Type.TRON, poll.Evaluate());
			Assert.Equal(new[] { 0, 0, 0, 0 }, poll.GetCurrentVote());
		}

		[Fact]
		public void NoVotesNeverGiveNone()
		{
			WorldEventPoll poll = new WorldEventPoll();
			for (int i = 0; i < 50; i++)
			{
				// Even with no votes, Evaluate picks a real event, 50 times in a row.
				Assert.NotEqual(Worldevent.Type.None, poll.Evaluate());
			}
		}

		[Fact]
		public void CycleOf28Seconds()
		{
			List<Snake> snakes = new List<Snake>();
			Worldevent worldevent = new Worldevent();
			worldevent.Active = true;
			Assert.True(worldevent.IsPoll);
			// Ticks 1 to 49 poll, tick 50 ends the poll, ticks 50 to 79 count down and ticks 80 to
			// 279 run the event; tick 280 polls again, 28 s at 10 ticks a second.
			for (int tick = 1; tick < 280; tick++)
			{
				worldevent.Tick(ref snakes);
				Assert.Equal(tick == 50, worldevent.IsPollEnd);
				if (worldevent.IsPollEnd)
				{
					// Mirrors Server.Tick, which sets the winning type on IsPollEnd.
					worldevent.CurrentEvent = Worldevent.Type.TRON;
				}
				Assert.Equal(tick < 50, worldevent.IsPoll);
				Assert.Equal(tick >= 50 && tick < 80, worldevent.IsCountDown);
				Assert.Equal(tick >= 80, worldevent.IsEvent);
			}
			Assert.Equal(1, worldevent.SecondsTillNextPoll);
			worldevent.Tick(ref snakes);
			Assert.True(worldevent.IsPoll);
			Assert.Null(worldevent.EventObject);
		}

		[Fact]
		public void EventObjectIsMadeAtStartAndTravels()
		{
			Snake alive = new Snake();
			alive.Init(new Point(5, 5));
			Snake dead = new Snake();
			dead.Dead = true;
			List<Snake> snakes = new List<Snake> { alive, dead };
			Worldevent worldevent = new Worldevent();
			worldevent.Active = true;
			worldevent.CurrentEvent = Worldevent.Type.SeekerSnakes;
			worldevent.CurrentPoll = new[] { 1, 0, 2, 0 };
			// The object appears exactly at tick 80, when the event starts, with one seeker aimed
			// at the only living snake.
			for (int tick = 1; tick <= 80; tick++)
			{
				worldevent.Tick(ref snakes);
				Assert.Equal(tick == 80, worldevent.EventObject != null);
			}
			Assert.Same(alive, Assert.Single(((SeekerSnakes)worldevent.EventObject).Snakes).Target);

			string data;
			// GetData reports data once; without another tick, the second call returns false.
			Assert.True(worldevent.GetData(out data));
			Assert.False(worldevent.GetData(out data));
			Worldevent copy = new Worldevent();
			Assert.True(copy.SetSerialize(data));
			Assert.True(copy.IsEvent);
			Assert.Equal(new[] { 1, 0, 2, 0 }, copy.CurrentPoll);
			// The copy keeps the phase and the tally, and its seeker starts at (2, 2).
			Assert.Equal(new Point(2, 2), Assert.Single(((SeekerSnakes)copy.EventObject).Snakes).Head());

			worldevent.Active = false;
			// Deactivating drops the event object.
			Assert.Null(worldevent.EventObject);
		}

		[Fact]
		public void PoisonFieldsGrowAndHit()
		{
			PoisonFields fields = new PoisonFields();
			fields.Tick();
			// One tick poisons (12, 12) but not (13, 13); after 21 ticks Size is 4 and a body
			// holding (39, 39) is hit.
			Assert.True(fields.HitTest(new Point(12, 12)));
			Assert.False(fields.HitTest(new Point(13, 13)));
			for (int i = 0; i < 20; i++)
			{
				fields.Tick();
			}
			Assert.Equal(4, fields.Size);
			Assert.True(fields.HitTest(new List<Point> { new Point(0, 0), new Point(39, 39) }));
			Assert.False(fields.HitTest(new Point(41, 41)));
			for (int i = 0; i < 300; i++)
			{
				fields.Tick();
			}
			Assert.Equal(PoisonFields.MaxSize, fields.Size);
		}

		[Fact]
		public void SeekerTurnsTowardItsTarget()
		{
			Snake target = new Snake();
			target.Init(new Point(20, 30));
			SeekerSnake seeker = new SeekerSnake();
			seeker.Target = target;
			seeker.Init(new Point(10, 40));
			// Each case expects a turn toward the target's side on the x axis.
			seeker.Action();
			Assert.Equal(Direction.East, seeker.Direction);

			seeker.Init(new Point(10, 10));
			seeker.Direction = Direction.North;
			seeker.Action();
			Assert.Equal(Direction.East, seeker.Direction);

			target.Init(new Point(2, 30));
			seeker.Direction = Direction.North;
			seeker.Action();
			Assert.Equal(Direction.West, seeker.Direction);
		}
	}
}
