/*
 * Reorders the grid's hero entries: heroes in the current party first, then the other heroes from
 * highest to lowest rarity, then the "Empty" and "IncreaseLimit" placeholder entries. Every query
 * below is deferred and only runs at the final ToList, which replaces addedItems with a new list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using SelviTor.Engine;

namespace SelviTor.UI
{
    public class HeroCollectionList : GridList
    {
        protected override void SortInternal()
        {
            // sort empty items last
            IMetagame metagame = SelviTor.Client.ClientHandler.Instance.GameEngine.Metagame;
            // Every item must carry a HeroElement, because GetComponent returns null when it is
            // missing and reading Id would then throw.
            IEnumerable<RectTransform> emptyItems = addedItems.Where(item => item.GetComponent<SelviTor.Client.HeroElement>().Id == "Empty" || item.GetComponent<SelviTor.Client.HeroElement>().Id == "IncreaseLimit");
            emptyItems = emptyItems.OrderBy(item => item.GetComponent<SelviTor.Client.HeroElement>().Id);
            IEnumerable<RectTransform> sorted = addedItems.Where(item => !emptyItems.Contains(item));
            // Sort party items to front
            IEnumerable<HeroId> party = metagame.Party;
            IEnumerable<RectTransform> partyItems = sorted.Where(item => party.Contains(item.GetComponent<SelviTor.Client.HeroElement>().HeroId));
            sorted = sorted.Where(item => !partyItems.Contains(item));
            sorted = sorted.OrderByDescending(item => (int)metagame.GetHeroRarity(item.GetComponent<SelviTor.Client.HeroElement>().HeroId));
            // Example: A (rarity 1), Empty, B (in party), C (rarity 3) becomes B, C, A, Empty.
            IEnumerable<RectTransform> newList = partyItems.Concat(sorted).Concat(emptyItems);
            addedItems = newList.ToList();
        }
    }
}
