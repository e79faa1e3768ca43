/*
 * Reorders the scroll list's hero entries so that current party members come first, then the
 * remaining heroes by descending rarity, with the "Empty" and "IncreaseLimit" placeholder entries
 * at the end. The queries share one metagame lookup and are only evaluated when ToList builds the
 * replacement for addedItems.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using SelviTor.Engine;

namespace SelviTor.UI
{
    public class HeroScrollList : ScrollList
    {
        protected override void SortInternal()
        {
            // sort empty items last
            IMetagame metagame = SelviTor.Client.ClientHandler.Instance.GameEngine.Metagame;
            IEnumerable<RectTransform> emptyItems = addedItems.Where(item => item.GetComponent<SelviTor.Client.HeroElement>().Id == "Empty" || item.GetComponent<SelviTor.Client.HeroElement>().Id == "IncreaseLimit");
            // Ordering by the Id string puts "Empty" entries before "IncreaseLimit" entries.
            emptyItems = emptyItems.OrderBy(item => item.GetComponent<SelviTor.Client.HeroElement>().Id);
            IEnumerable<RectTransform> sorted = addedItems.Where(item => !emptyItems.Contains(item));
            // Sort party items to front
            IEnumerable<HeroId> party = metagame.Party;
            IEnumerable<RectTransform> partyItems = sorted.Where(item => party.Contains(item.GetComponent<SelviTor.Client.HeroElement>().HeroId));
            sorted = sorted.Where(item => !partyItems.Contains(item));
            sorted = sorted.OrderByDescending(item => (int)metagame.GetHeroRarity(item.GetComponent<SelviTor.Client.HeroElement>().HeroId));
            IEnumerable<RectTransform> newList = partyItems.Concat(sorted).Concat(emptyItems);
            // ToList runs all the deferred queries here and assigns a new list, rather than
            // reordering the existing one in place.
            addedItems = newList.ToList();
        }
    }
    
}
