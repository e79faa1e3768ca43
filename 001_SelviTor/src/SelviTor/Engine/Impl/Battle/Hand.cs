using System.Collections.Generic;
using System.Linq;

namespace SelviTor.Engine.Impl.Battle
{
    /// <summary>
    /// Data structure that represents the state of a personal hand in a battle
    /// Considers Alt values
    /// </summary>
    internal class Hand
    {
        internal Hand()
        {
            cards = new List<Card>();
        }

        internal List<Card> cards { get; private set; }
        public IEnumerable<Card> Cards => cards.ToArray();

        /// <summary>
        /// Each card whose AltValue differs from its Value doubles the hands: every existing hand
        /// is copied using the alt value, and CardsUsingAlt records the card's index. n such cards
        /// give 2^n hands.
        /// </summary>
        public IEnumerable<PossibleHand> PossibleHands 
        {
            get
            {
                var possibleHands = new List<PossibleHand>{ new PossibleHand {} };
                var i = 0;
                foreach (var card in cards)
                {
                    // Add to all hands
                    for (var x = 0; x < possibleHands.Count; x++)
                    {
                        possibleHands[x].Value += card.Value;
                    }

                    if (card.AltValue != card.Value)
                    {
                        // Clone actual list, but with updated substracted alt value
                        foreach (var currentHand in possibleHands.ToArray())
                        {
                            // There are three values to consider:
                            // Before (fullValue) > 21 and After (fullValue - alt value + normal value) < 21 
                            // Before <21 and After >21 
                            // Before >21 and After <21 

                            var currentValue = currentHand.Value;
                            var newValue = currentHand.Value - card.Value + card.AltValue;

                            var newAltList = new List<int>(currentHand.CardsUsingAlt); // Create a deep copy of the CardsUsingAlt for the currentHand
                            newAltList.Add(i); // add alt index to the list
                            possibleHands.Add(new PossibleHand(newValue, newAltList));
                        }
                    }
                    i++;
                }
                
                return possibleHands.ToArray();
            }
        }

        public int BestValue => BestHand.Value;

        /// <summary>
        /// Choice order: any hand at 21 or below beats any hand over it. Among hands at 21 or below
        /// the highest wins, and among hands over 21 the lowest wins. On a tie the earlier hand is
        /// kept.
        /// </summary>
        public PossibleHand BestHand
        {

            get
            {
                PossibleHand bestHandSoFar = null;

                var possibleHandsCache = PossibleHands.ToArray();
                foreach (var possibleHand in possibleHandsCache)
                {
                    var currentValue = possibleHand.Value;

                    if (bestHandSoFar == null ||
                        bestHandSoFar.Value > 21 && currentValue <= 21 || // We're using one hand that is above 21, and now we have one that is below (thus, 21 valid)
                        (currentValue > bestHandSoFar.Value && currentValue <= 21) ||
                        (currentValue < bestHandSoFar.Value && currentValue > 21 && bestHandSoFar.Value > 21)
                        )
                    {
                        bestHandSoFar = possibleHand;
                    }
                }

                if (bestHandSoFar != null)
                    return bestHandSoFar;

                // Only reached if no hands exist. PossibleHands always holds at least the empty
                // hand, so an empty card list gives value 0 through the loop.
                return new PossibleHand();
            }
        }

        public override string ToString()
        {
            string result = Utility.Str.Format("Total: {0}  Cards:", BestValue);

            foreach (var card in this.cards)
            {
                result = Utility.Str.Format("{0}, {1}", result, card);
            }

            return result;
        }

        internal class PossibleHand
        {
            internal int Value = 0;
            internal List<int> CardsUsingAlt = new List<int>();

            internal PossibleHand()
            {
                
            }
            
            internal PossibleHand(int value, List<int> cardsUsingAlt)
            {
                Value = value;
                // The list is kept by reference, not copied. PossibleHands passes a fresh list
                // each time.
                CardsUsingAlt = cardsUsingAlt;
            }
        }
    }
}
