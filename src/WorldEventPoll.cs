/*
 * Collects at most one vote per player for one of four world event types, reports the running
 * tally and picks a winner. Vote records or replaces a player's choice. GetCurrentVote and
 * Evaluate both count through VoteCount over the shared Votes list. Evaluate empties that list
 * after choosing, so each evaluation starts a fresh round, and Init clears it too.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Snake
{
    class WorldEventPoll
    {
        private int VoteCount(Worldevent.Type Selection)
        {
            int count = 0;

            for (int i = 0; i < Votes.Count; i++)
            {
                if (Votes[i].Selection == Selection)
                {
                    count++;
                }
            }

            return count;
            
        }

        public void Vote(PlayerVote playerVote)
        {
            Vote(playerVote.Player, playerVote.Selection);
        }

        public void Init()
        {
            Votes.Clear();
        }

        public int[] GetCurrentVote()
        {
            // Index i holds the count for type i+1, so index 0 is type 1 and index 3 is type 4.
            int[] result = new int[4];

            for (int i = 0; i <= 3; i++)
            {
                result[i] = VoteCount((Worldevent.Type)(i + 1));
            }

            return result;
        }

        Random rng = new Random();
        private List<PlayerVote> Votes = new List<PlayerVote>();

        /// <summary>
        /// Searches the list by player name. A repeated identical vote leaves the list unchanged, a
        /// changed vote is removed and re-added at the end, and a new player is appended.
        /// </summary>
        public void Vote(string player, Worldevent.Type selection)
        {
            bool found = false;
            int index = 0;

            while (!found && index < Votes.Count)
            {
                if (Votes[index].Player.Equals(player))
                {
                    found = true;
                }
                else
                {
                    index++;
                }
            }

            bool sameSelection = found && Votes[index].Selection.Equals(selection);

            if (found && !sameSelection)
            {
                Votes.RemoveAt(index);
            }

            if (!sameSelection)
            {
                Votes.Add(new PlayerVote(player, selection));
            }

        }

        public Worldevent.Type Evaluate()
        {
            int typeCount = 0, count = 0;

            Worldevent.Type mostVotes = Worldevent.Type.None;

            List<Worldevent.Type> multiWins = new List<Worldevent.Type>();

            // None is no choice of the poll, so only 1 to 4 are scanned.
            for (int l = 1; l <= 4; l++)
            {
                typeCount = VoteCount((Worldevent.Type)l);

                // Types that share the highest count build up in multiWins; for example, counts
                // 2,2,0,1 keep types 1 and 2. Since count starts at 0, type 1 is always added
                // first, and with no votes all four types tie.
                if (typeCount > count)
                {
                    count = typeCount;
                    multiWins.Clear();
                    multiWins.Add((Worldevent.Type)l);
                }
                else if (typeCount == count)
                {
                    multiWins.Add((Worldevent.Type)l);
                }
            }

            if (multiWins.Count == 0)
            {
                mostVotes = (Worldevent.Type)(rng.Next(4) + 1);
            }
            else if (multiWins.Count == 1)
            {
                mostVotes = multiWins[0];
            }
            else
            {
                // Ties are broken uniformly at random among the leading types.
                mostVotes = multiWins[rng.Next(multiWins.Count)];
            }

            // Clearing the votes here resets the poll so the next round starts empty.
            Votes.Clear();

            return mostVotes;
        }
    }

}
