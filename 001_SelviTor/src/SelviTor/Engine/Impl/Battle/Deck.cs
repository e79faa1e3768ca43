/*
 * Keeps an array of cards and a cursor. Pick deals from the cursor onward and CardsLeft counts
 * what remains. Shuffle swaps in a permuted array, rewinds and posts an event. Deplete jumps the
 * cursor to the end.
 */
using SelviTor.Engine;
using SelviTor.Engine.Impl.Battle;
using SelviTor.Engine.Messages;
using SelviTor.Utility;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Text = UnityEngine.UI.Text;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace SelviTor.Engine.Impl.Battle
{
    class Deck
    {
        Card[] cards;
        int index;

        readonly BattleEventQueue Events;

        public Deck(BattleEventQueue eq, IEnumerable<Card> src)
        {
            Events = eq;
            cards = src.ToArray();
            index = 0;
        }

        public int CardsLeft
        {
            get { return cards.Length - index; }
        }

        public Card Pick()
        {
            return cards[index++];
        }

        public void Shuffle(INoiseVal noise)
        {
            cards = noise.Permute(cards).ToArray();
            index = 0;
            Events.Post(new DeckShuffledEvent());
        }

        public void Deplete()
        {
            // Makes CardsLeft zero without clearing the array, so a later Shuffle still permutes
            // every card.
            index = cards.Length;
        }
    }
}
