/*
 * Reorders the draggable list's hero entries into three groups: current party members, then the
 * other heroes by descending rarity, then the "Empty" and "IncreaseLimit" placeholders. The
 * deferred queries are evaluated together when the final ToList builds the new addedItems.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using SelviTor.Engine;

namespace SelviTor.UI
{
    public class HeroDragList : DragableList
    {
        protected override void SortInternal()
        {
            IMetagame metagame = SelviTor.Client.ClientHandler.Instance.GameEngine.Metagame;
            IEnumerable<RectTransform> emptyItems = addedItems.Where(item => item.GetComponent<SelviTor.Client.HeroElement>().Id == "Empty" || item.GetComponent<SelviTor.Client.HeroElement>().Id == "IncreaseLimit");
            emptyItems = emptyItems.OrderBy(item => item.GetComponent<SelviTor.Client.HeroElement>().Id);
            IEnumerable<RectTransform> sorted = addedItems.Where(item => !emptyItems.Contains(item));
            IEnumerable<HeroId> party = metagame.Party;
            // Party heroes keep their current order in the list, not the order they have in
            // metagame.Party.
            IEnumerable<RectTransform> partyItems = sorted.Where(item => party.Contains(item.GetComponent<SelviTor.Client.HeroElement>().HeroId));
            sorted = sorted.Where(item => !partyItems.Contains(item));
            // OrderByDescending is stable, so heroes of equal rarity keep their previous relative
            // order.
            sorted = sorted.OrderByDescending(item => (int)metagame.GetHeroRarity(item.GetComponent<SelviTor.Client.HeroElement>().HeroId));
            IEnumerable<RectTransform> newList = partyItems.Concat(sorted).Concat(emptyItems);
            addedItems = newList.ToList();
        }
    }
}
