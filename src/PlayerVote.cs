/*
 * One player's vote for a world event, sent as "player|number", where the number is the event
 * type's integer value.
 */
using System;


namespace Snake
{
	class PlayerVote
	{
		public Worldevent.Type Selection;
		public string Player;

		public PlayerVote(string player, Worldevent.Type Selection)
		{
			Player = player;
			this.Selection = Selection;
		}

		public PlayerVote(string data)
		{
			SetSerialize(data);
		}

		public string Serialize()
		{
			return Player.ToString() + '|' + ((int)Selection).ToString();
		}

		public bool SetSerialize(string data)
		{
			string[] values = data.Split('|');
			try
			{
				// Player is set before the type is parsed, so a failed parse still changes Player.
				Player = values[0];
				Selection = (Worldevent.Type)int.Parse(values[1]);
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
