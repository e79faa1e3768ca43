/*
 * Runs one player turn of a battle in which the hand's best value aims for 21. PlayerTurnRoutine
 * loops until finished is set: it handles a hand over 21, deals two cards into an empty hand, and
 * otherwise yields while waiting for actions. The HandleAction overloads answer player actions by
 * changing the hand and the shared flags (finished, deal, waitingForResponse, Won, GiveUp,
 * Restart, NewHand). Cards arrive through PickCard, which posts draw, combo, element and 21 events
 * and yields after each one so a caller stepping the enumerator can pace them. UpdateStrengths
 * then records per-hero strength and combo figures in two dictionaries.
 */
using SelviTor.Engine;
using SelviTor.Engine.Config;
using SelviTor.Engine.Impl;
using SelviTor.Engine.Impl.Battle;
using SelviTor.Engine.Messages;
using SelviTor.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Text = UnityEngine.UI.Text;
using SelviTor.Client;
using UnityEngine;
using System.Collections;

namespace SelviTor.Engine.Impl.Battle
{
    class PlayerTurn
    {
        internal readonly Hand hand;
        readonly BattleEngine dungeon;
        readonly Room room;
        readonly Deck deck;
        readonly Deck tutorialDeck;
        readonly Deck overrideDeck;
        readonly IRandomState random;
        readonly SelviTorConfig conf;
        readonly BattleEventQueue Events;
        
        /// <summary>
        /// playerHasActed switches HeroesCanAct from the live-state check to a check against the
        /// current hand; finished ends PlayerTurnRoutine's outer loop.
        /// </summary>
        bool playerHasActed, finished;

        /// <summary>
        /// Outcome flags. Won, GiveUp and Restart are set by the matching actions. NewHand is set
        /// while an overage notice is shown with NewHandOnOverage on.
        /// </summary>
        public bool Won, GiveUp, NewHand, Restart;
        /// <summary>
        /// waitingForResponse holds PlayerTurnRoutine while a notification's callbacks are pending;
        /// deal breaks the inner wait loop so the outer loop runs another pass.
        /// </summary>
        bool waitingForResponse;
        bool deal;

        /// <summary>
        /// Filled by UpdateStrengths and ResetStrengths. comboStats keys are a prefix joined to the
        /// hero id, for example "Combo_" plus the id.
        /// </summary>
        Dictionary<BattleHeroId, int> plainStrengths = new Dictionary<BattleHeroId, int>();
        Dictionary<string, int> comboStats = new Dictionary<string, int>();

        /// <summary>
        /// Screen to leave to; stays MainMenu unless GiveUpDungeonAction supplies another.
        /// </summary>
        internal ScreenType ExitScreen = ScreenType.MainMenu;
        
        public PlayerTurn(BattleEventQueue eq, SelviTorConfig c, BattleEngine adungeon, Room aroom, Deck adeck, Deck tdeck, Deck odeck, INoiseVal noise)
        {
            Events = eq;
            conf = c;
            dungeon = adungeon;
            room = aroom;
            deck = adeck;
            tutorialDeck = tdeck;
            overrideDeck = odeck;
            // random is derived once from the noise source; each later shuffle and spell takes a
            // fresh value from it with Next.
            random = noise.ToRng();
            hand = new Hand();
        }

        /// <summary>
        /// Draws one card into the hand and posts the events it triggers, yielding after each one.
        /// dodrawnevent controls whether the draw itself is announced; forceBlackjack draws a Joker
        /// instead of a real card.
        /// </summary>
        IEnumerator<SelviTor.Engine.Messages.Null> PickCard(bool dodrawnevent, bool forceBlackjack)
        {
            // Reshuffles the main deck before the source is chosen, so the main deck is rewound
            // even when this card then comes from the tutorial or override deck.
            if (deck.CardsLeft < conf.globals.ReshuffleLimit) deck.Shuffle(random.Next());
            
            Card card;
            
            // Source priority is the forced Joker, then the tutorial deck until it runs out, then
            // the override deck, then the main deck.
            if (forceBlackjack)
            {
                card = HitJoker();
            }
            else if (tutorialDeck.CardsLeft > 0)
            {
                card = tutorialDeck.Pick();
            }
            else if (overrideDeck.CardsLeft > 0)
            {
                card = overrideDeck.Pick();
            }
            else
            {
                card = deck.Pick();
            }
            hand.cards.Add(card);
            
            // index is the 1-based position of the new card, for example 3 after the third card.
            int index = hand.cards.Count;
            
            if (dodrawnevent)
            {
                if (forceBlackjack)
                {
                    Events.Post(new CardAutoDrawnEvent { Card = card});
                    yield return null;
                }
                else
                {
                    Events.Post(new CardDrawnEvent { Card = card, Hand = hand.Cards, HandIndex = index, BestValue=hand.BestValue });
                    yield return null;
                }   
            }

            // Combo and element bonuses are announced only while the hand is not over 21.
            if (hand.BestValue <= 21)
            {
                int comboMult = GetComboMultiplier();

                // 100 is the baseline that ResetStrengths and UpdateStrengths start from, so only
                // a value above it is announced.
                if (comboMult > 100)
                {
                    Events.Post(new CardComboEvent { HandIndex = index, ComboMultiplier = comboMult });
                    yield return null;
                }

                // elementCount counts the hand cards that share any element with the new card,
                // which is already in the hand.
                int elementMult = GetElementMultiplier(card.Elements);
                
                int elementCount = hand.Cards.Count(c => card.Elements.HasAny(c.Elements));

                if (elementMult > 100) 
                {
                    // The element combo is posted at most once, for the first hero whose elements
                    // overlap the card's; the break stops further posts.
                    foreach (BattleHeroId heroId in dungeon.Heroes)
                    {
                        if (dungeon.GetHeroElements(heroId).HasAny(card.Elements)) {
                            Events.Post(new ElementComboEvent { Elements = card.Elements, ElementMultiplier = elementMult, ElementCount = elementCount, HandIndex = index });
                            yield return null;
                            break;
                        }

                    }   
                }

            }
            // Runs whether or not the hand went over 21. Each hero sharing an element with the
            // card is activated, and gains a token if CardsGiveTokens is set. A Joker has
            // Elements.None, so it matches no hero here.
            foreach (BattleHero h in dungeon.HeroObjects)
            {
                if ((Events.LiveState.GetHeroElements(h.Id) & card.Elements) != 0)
                {
                    // Does the card actually affect the hero?
                    if (conf.globals.CardsGiveTokens) h.AddToken(1);
                    h.Activate();
                }
            }
            // Reaching exactly 21 gives every hero BlackjackTokens and activates them. The forced
            // Joker is sized to reach this total.
            if (hand.BestValue == 21)
            {
                foreach (BattleHero hero in dungeon.HeroObjects)
                {
                    hero.AddToken(conf.globals.BlackjackTokens);
                    hero.Activate();
                }
                Events.Post(new SuperchargeEvent());
                yield return null;
            }
        }

        /// <summary>
        /// Builds an element-free card whose two numeric values both equal the gap to 21. For
        /// example, a hand at 15 gets a Joker of 6.
        /// </summary>
        private Card HitJoker()
        {
            int value = 21 - hand.BestValue;
            var result = new Card(value, value, Elements.None, "Joker", "Joker");
            return result;
        }

        /// <summary>
        /// Returns the first live monster not marked Immune. If all are immune it falls back to the
        /// first live monster, and with none it returns BattleMonsterId.Empty.
        /// </summary>
        internal BattleMonsterId GetAutoTargetMonsterId()
        {
            foreach (BattleMonster m in room.LiveMonsterObjects)
            {
                if (Events.LiveState.GetActorStatus(m.Id).LacksAll(ActorStatus.Immune))
                {
                    return m.Id;
                }
            }
            if (room.LiveMonsters != null && room.LiveMonsters.Count() > 0)
            {
                return room.LiveMonsters.First();
            }
            return BattleMonsterId.Empty;
        }

        public bool HeroesCanAct()
        {
            // Before any melee attack this turn, asks the live state whether a hero can act.
            // Afterwards, asks whether any hero can still cast its special ability or melee with
            // the current hand.
            if (playerHasActed) return dungeon.heroes.Values.Any(h => h.CanUseSpecialAbility(hand) || h.CanMeleeAttack(hand));
            else return dungeon.heroes.Values.Any(h => Events.LiveState.GetHeroCanAct(h.Id));
        }

        /// <summary>
        /// Adds up StrongValue over the cards that share an element with at least one hero and
        /// stores the totals for every hero. It walks the hand from the last card to the first and
        /// yields once per card. The element bonus keeps the card with the highest multiplier; only
        /// a strictly greater value replaces it, so with 150 on two cards the later card wins.
        /// </summary>
        internal IEnumerator<Null> UpdateStrengths()
        {
            int plainStr = 0;

            int comboValue = 0;
            int comboMult = GetComboMultiplier();

            int elementValue = 0;
            int elementMult = 100;

            for (int index = hand.cards.Count; index > 0; index--)
            {
                Card c = hand.cards[index - 1];

                var ts = dungeon.HeroObjects.Where(h => Events.LiveState.GetHeroElements(h.Id).HasAny(c.Elements));

                if (ts.Count() > 0)
                {
                    yield return null;

                    plainStr += c.StrongValue;

                    comboValue += c.StrongValue;

                    int localElementMult = GetElementMultiplier(c.Elements);
                    if (localElementMult > elementMult)
                    {
                        elementValue = c.StrongValue;
                        elementMult = localElementMult;
                    }
                }
                else yield return null;
            }

            // Every hero gets the same figures. plainStr and comboValue always match here, and
            // comboMult depends only on the hand size.
            foreach (var h in dungeon.HeroObjects)
            {
                plainStrengths[h.Id] = plainStr;
                comboStats["Combo_" + h.Id] = comboValue;
                comboStats["ComboMult_" + h.Id] = comboMult;
                comboStats["Element_" + h.Id] = elementValue;
                comboStats["ElementMult_" + h.Id] = elementMult;
            }
        }

        /// <summary>
        /// Zeroes the values and sets both multipliers to 100, the same start UpdateStrengths uses
        /// for the element multiplier.
        /// </summary>
        internal void ResetStrengths()
        {
            foreach (var h in dungeon.HeroObjects)
            {
                plainStrengths[h.Id] = 0;
                comboStats["Combo_" + h.Id] = 0;
                comboStats["ComboMult_" + h.Id] = 100;
                comboStats["Element_" + h.Id] = 0;
                comboStats["ElementMult_" + h.Id] = 100;
            }
        }

        /// <summary>
        /// Throws the hand away and deals two new cards, as at the start of a turn, for a spell
        /// that grants a new hand. The client is shown the new hand as a whole.
        /// </summary>
        internal IEnumerator<Null> DealNewHand()
        {
            hand.cards.Clear();
            // Passing false to PickCard only suppresses the drawn event; combo, element and 21
            // events are still posted, and strengths are recomputed after each of the two draws.
            for (int i = 0; i < 2; i++)
            {
                var pt = PickCard(false, false);
                while (pt.MoveNext()) yield return null;
                var ut = UpdateStrengths();
                while (ut.MoveNext()) yield return null;
            }
            Events.Post(new HandChangedEvent { Hand = hand.Cards, PrerequisiteEvents = new[] { typeof(SuperCastEvent), typeof(ComboCastEvent) } });
        }

        public IEnumerator<SelviTor.Engine.Messages.Null> HandleAction(DealAction action)
        {
            // Only raises the flag. PlayerTurnRoutine sees it, leaves its wait loop, and deals
            // again on its next pass if the hand is empty.
            deal = true;
            yield break;
        }
        public IEnumerator<SelviTor.Engine.Messages.Null> HandleAction(HitAction action)
        {
            // A hand already over 21 ignores further hits.
            if (hand.BestValue > 21) yield break;
            Events.Post(new HitCardEvent());
            
            var pt = PickCard(true, false);
            // The draw is run to completion in one step, so its events are posted without yielding
            // back to the caller.
            while (pt.MoveNext()) { }

            // Going over 21 posts OverchargeEvent and ends the turn; strengths are recomputed only
            // for a hand still at or below 21.
            if (hand.BestValue > 21)
            {
                Events.Post(new OverchargeEvent { PrerequisiteEvents=new[]{typeof(CardDrawnEvent)} });
                finished = true; 
                yield break;
            }
            else
            {
                var ut = UpdateStrengths();
                while (ut.MoveNext()) { }
            }
        }
        /// <summary>
        /// Deactivates heroes that cannot melee with this hand. The rest then attack one by one,
        /// each time the one dealing the most damage to the current target, until none can or the
        /// turn is finished.
        /// </summary>
        public IEnumerator<Null> HandleAction(StandAction action)
        {
            BattleMonsterId prevmid = BattleMonsterId.Empty;
            List<BattleHero> heroObjs = dungeon.HeroObjects.ToList();

            bool success = false;

            foreach (BattleHero hero in heroObjs.Where(h => !h.CanMeleeAttack(hand)))
            {
                var et = HandleAction(new DeactivateAction { HeroId = hero.Id });
                while (et.MoveNext()) yield return null;
            }

            while (!finished)
            {
                // Targets the requested monster while it lives, else the auto target. If neither
                // exists the previous target is reused, and with no target at all the attacks
                // stop.
                BattleMonsterId mid = dungeon.LiveMonsters.Contains(action.MonsterId) ? action.MonsterId : GetAutoTargetMonsterId();
                if (mid.ToString().Length == 0) mid = prevmid;
                if (mid.ToString().Length == 0) break;

                // The ranking passes the hero's melee strength for this hand through
                // EngineUtils.GetDamage together with its effectiveness against the target.
                BattleHero hero = heroObjs.Where(h => h.CanMeleeAttack(hand)).OrderByDescending(h => EngineUtils.GetDamage(dungeon.heroes[h.Id].GetMeleeAttackStrength(hand), dungeon.GetHeroAbilityEffectiveness(h.Id, mid))).FirstOrDefault();
                if (hero == null) break;

                // Removing the chosen hero means each hero attacks at most once per stand.
                heroObjs.Remove(hero);
                
                var et = HandleAction(new MeleeAttackAction { HeroId = hero.Id, MonsterId = mid });
                while (et.MoveNext()) yield return null;

                success = true;
                
                prevmid = mid;
            }

            // TurnsGiveTokens gives every hero one token, but only if at least one attack was
            // made.
            if (conf.globals.TurnsGiveTokens && success)
            {
                foreach (var h in dungeon.HeroObjects)
                {
                    h.AddToken(1);
                    yield return null;
                }
            }
            Events.Post(new StandEvent());
            yield return null;
            finished = true;
        }
        /// <summary>
        /// Casts the hero's special ability. If the hand or tokens do not allow it, it posts a
        /// CastEndEvent that keeps the turn going and does nothing else.
        /// </summary>
        public IEnumerator<Null> HandleAction(UseSpecialAbilityAction action)
        {
            BattleHero hero = dungeon.heroes[action.HeroId];
            AbilityData spell = hero.Ability;
            
            if (!hero.CanUseSpecialAbility(hand) || !hero.HasEnoughTokens)
            {
                Events.Post(new CastEndEvent { EndTurn = false });
                yield return null;
                yield break;
            }

            SpellType st = spell.Type;

            // Offensive spells hit every live monster when they are area spells, otherwise the
            // requested monster or the auto target.
            IEnumerable<BattleMonster> targetMonsters = st.IsOffensive() ? (st.IsArea() ? room.LiveMonsterObjects : Enumerable.Repeat(room.monsters[action.MonsterId.IsEmpty() ? GetAutoTargetMonsterId() : action.MonsterId],1)) : new BattleMonster[0];
            // There are no hero targets for offensive spells other than OffDefArea, nor for
            // Support. Otherwise an area spell targets every hero, and any other spell targets the
            // chosen hero, or none if no hero was chosen.
            IEnumerable<BattleHero> targetHeroes = (st.IsOffensive() && st!=SpellType.OffDefArea) || st == SpellType.Support ? new BattleHero[0] : (st.IsArea() ? dungeon.HeroObjects : (action.TargetHeroId.IsEmpty() ? new BattleHero[0] : Enumerable.Repeat(dungeon.heroes[action.TargetHeroId],1)));

            var et = hero.UseSingleSpecialAbility(hand, spell, targetMonsters, targetHeroes, random.Next());
            while (et.MoveNext()) yield return null;

            Events.Post(new CastEndEvent { EndTurn = false });
        }
        public IEnumerator<Null> HandleAction(UseComboAbilityAction action)
        {
            BattleHero hero = dungeon.heroes[action.HeroId];
            AbilityData spell = hero.ComboAbility;
            
            if (!hero.CanUseCombo(hand, spell))
            {
                Events.Post(new CastEndEvent { EndTurn = false });
                yield return null;
                yield break;
            }

            SpellType st = spell.Type;

            IEnumerable<BattleMonster> targetMonsters = st.IsOffensive() ? (st.IsArea() ? room.LiveMonsterObjects : Enumerable.Repeat(room.monsters[action.MonsterId.IsEmpty() ? GetAutoTargetMonsterId() : action.MonsterId], 1)) : new BattleMonster[0];
            // Unlike the special ability, any offensive combo gets no hero targets, with no
            // exception for OffDefArea.
            IEnumerable<BattleHero> targetHeroes = st.IsOffensive() ? new BattleHero[0] : (st.IsArea() ? dungeon.HeroObjects : (action.TargetHeroId.IsEmpty() ? new BattleHero[0] : Enumerable.Repeat(dungeon.heroes[action.TargetHeroId], 1)));

            IEnumerator et = hero.UseComboAbility(hand, spell, targetMonsters, targetHeroes, random.Next());
            while (et.MoveNext()) yield return null;

            Events.Post(new CastEndEvent { EndTurn = false });
        }
        public IEnumerator<Null> HandleAction(DeactivateAction action)
        {
            BattleHero hero = dungeon.heroes[action.HeroId];
            hero.Deactivate();
            yield return null;
            
        }
        /// <summary>
        /// Melee against an Immune target is refused with a CastEndEvent that keeps the turn going,
        /// and does not count as acting. After an attack, playerHasActed makes HeroesCanAct judge
        /// by the hand, and the turn ends once no hero can still act.
        /// </summary>
        public IEnumerator<Null> HandleAction(MeleeAttackAction action)
        {
            BattleHero hero = dungeon.heroes[action.HeroId];
            AbilityData spell = hero.Ability;
            
            if (!hero.CanMeleeAttack(hand))
            {
                Events.Post(new CastEndEvent { EndTurn = false });
                yield return null;
                yield break;
            }
            
            BattleMonster targetMonster = room.monsters[action.MonsterId.IsEmpty() ? GetAutoTargetMonsterId() : action.MonsterId];

            if (Events.LiveState.GetActorStatus(targetMonster.Id).LacksAll(ActorStatus.Immune))
            {
                var et = hero.MeleeAttack(hand, spell, targetMonster);
                while (et.MoveNext()) yield return null;
            }
            else
            {
                Events.Post(new CastEndEvent { EndTurn = false });
                yield return null;
                yield break;
            }
            
            playerHasActed = true;

            if (HeroesCanAct())
            {
                Events.Post(new CastEndEvent { EndTurn = false });
                yield return null;
            }
            else
            {
                Events.Post(new CastEndEvent { EndTurn = true });
                yield return null;
                finished = true;
            }
        }
        public IEnumerator<Null> HandleAction(UseItemAction action)
        {
            // StartGroupEvent and EndGroupEvent bracket everything posted for the item, even when
            // no hero can take it.
            Events.Post(new StartGroupEvent());

            ItemData itemdata = conf.items[action.ItemId];
            
            // With no target chosen, the first hero is used.
            if (action.TargetHeroId.IsEmpty()) action.TargetHeroId = dungeon.Heroes.ToArray()[0];
            
            // A Single item goes to the target hero. Any other item goes to every hero sharing its
            // elements, or to all heroes when the item has no elements.
            IEnumerable<BattleHero> heroes = itemdata.Type == ItemType.Single ? new BattleHero[] { dungeon.heroes[action.TargetHeroId] } : dungeon.HeroObjects.Where(h => itemdata.Elements == (Elements)0 || (itemdata.Elements & Events.LiveState.GetHeroElements(h.Id)) != 0);

            // If any selected hero can take the item, it is applied to all of them and one copy is
            // removed from the player's items; otherwise nothing is used up.
            if (heroes.Any(h => h.CanApplyItem(itemdata)))
            {
                foreach (BattleHero h in heroes)
                {
                    var et = h.ApplyItem(itemdata);
                    while (et.MoveNext()) yield return null;
                }
                
                dungeon.game.metagame.Player.RemoveItem(itemdata.Id);

                Events.Post(new ItemUsedEvent { ItemId = action.ItemId, TargetHeroIds = heroes.Select(h => h.Id) });
                yield return null;
                
            }

            Events.Post(new EndGroupEvent());
        }
        public IEnumerator<Null> HandleAction(SkipTurnAction action)
        {
            finished = true;
            yield break;
        }
        public IEnumerator<Null> HandleAction(BlackjackAction action)
        {
            // Draws a Joker that tops the hand up to 21, announced as an auto-drawn card.
            var et = PickCard(true, true);
            while (et.MoveNext()) yield return null;
        }
        public IEnumerator<Null> HandleAction(WinRoomAction action)
        {
            finished = true;
            Won = true;
            yield break;
        }
        public IEnumerator<Null> HandleAction(GiveUpDungeonAction action)
        {
            finished = true;
            GiveUp = true;
            ExitScreen = action.ExitScreen;
            yield break;
        }
        /// <summary>
        /// Restarts at once when energy covers the dungeon cost. Otherwise it posts an
        /// EnergyRequired notice priced from the FullEnergy shop entry, or Int32.MaxValue if there
        /// is none, and holds the turn. The first purchase callback set restarts; the second, and
        /// declining, only clear the wait.
        /// </summary>
        public IEnumerator<Null> HandleAction(RestartDungeonAction action)
        {
            waitingForResponse = false;
            if (dungeon.dungeonData.EnergyCost > dungeon.game.metagame.Player.Energy)
            {
                waitingForResponse=true;
                ShopData shopData;
                int cost;
                if (conf.shop.TryGetValue((ShopDataId)"FullEnergy", out shopData))
                {
                    cost = shopData.GemCost;
                }
                else cost = Int32.MaxValue;
                Events.Post(new InfoEvent {
                    NotificationId = (NotificationDataId)"EnergyRequired",
                    DescriptionVariables = new object[] { cost, dungeon.game.metagame.Player.Energy, dungeon.dungeonData.EnergyCost },
                    Calls = new UnityAction[] {
                        () =>
                        {
                            dungeon.game.BuyFullEnergy(
                                new Action[] { () => { waitingForResponse = false; finished = true; Won = false; Restart = true; } },
                                new Action[] { () => { waitingForResponse=false; } });
                            },
                        () => { waitingForResponse=false; }
                    }
                });
            }
            else
            {
                finished = true;
                Won=false;
                Restart = true;
            }
            yield break;
        }

        

        /// <summary>
        /// Main loop of the turn. Each pass sets the phase, handles a hand over 21, deals two cards
        /// into an empty hand, then waits for actions until the turn finishes, a deal is asked for
        /// or a response is pending. On exit the phase passes to the opponent.
        /// </summary>
        internal IEnumerator<Null> PlayerTurnRoutine()
        {
            while (!finished)
            {
                dungeon.phase = Phase.Player;
                waitingForResponse=false;

                deal = false;
                
                if (hand.BestValue > 21)
                {
                    if (conf.globals.NewHandOnOverage)
                    {
                        NewHand=true;
                        // In this branch finished is left to the notice's callback, unlike the
                        // same case after dealing below, which sets it at once.
                        Events.Post(new InfoEvent {NotificationId = (NotificationDataId)"Oops, too high!", DescriptionVariables = new object[] { hand.BestValue }, Calls = new UnityAction[] { () => { NewHand=false; finished = true; } } });
                    }
                    else
                    {
                        Events.Post(new OverchargeEvent  { PrerequisiteEvents = new[] { typeof(CardDrawnEvent)}});
                        yield return null;
                        finished=true;
                    }
                }
                else if (hand.cards.Count == 0)
                {
                    Events.Post(new HitCardEvent {DealCards=2 });
                    
                    var tt = PickCard(true, false);
                    while (tt.MoveNext()) yield return Null.Instance;
                    var rt = UpdateStrengths();
                    while (rt.MoveNext()) yield return Null.Instance;
                    
                    var qt = PickCard(true, false);
                    while (qt.MoveNext()) yield return Null.Instance;
                    var st = UpdateStrengths();
                    while (st.MoveNext()) yield return Null.Instance;
                    
                    if (hand.BestValue > 21)
                    {
                        if (conf.globals.NewHandOnOverage)
                        {
                            NewHand=true;
                            finished = true;
                            Events.Post(new InfoEvent {NotificationId = (NotificationDataId)"Oops, too high!", DescriptionVariables = new object[] { hand.BestValue }, Calls = new UnityAction[] { () => { NewHand=false; finished = true; } } });
                        }
                        else
                        {
                            Events.Post(new OverchargeEvent  { PrerequisiteEvents = new[] { typeof(CardDrawnEvent)}});
                            yield return null;
                            finished=true;
                        }
                    }
                    
                    // A fresh hand that no hero can use makes the turn stand immediately.
                    if (!HeroesCanAct())
                    {
                        Events.Post(new StandEvent());
                        finished = true;
                    }
                }
                
                while (waitingForResponse) yield return null;
                // Each pass yields once so actions can run in between; a pending response breaks
                // out to the outer loop.
                while (!finished && !deal)
                {
                    yield return null; // waiting for action
                    
                    if (waitingForResponse) break;
                    
                    if (!HeroesCanAct())
                    {
                        Events.Post(new StandEvent());
                        yield return null;
                        finished = true;
                        break;
                    }
                }
            }
            dungeon.phase = Phase.Opponent;
        }

        /// <summary>
        /// Runs the metagame routine while waitingForResponse is set, keeping nested enumerators on
        /// a stack. A yielded GameEvent is posted, a yielded IEnumerator is pushed and run first,
        /// and a finished one is popped. Nesting past 20 throws.
        /// </summary>
        IEnumerator<SelviTor.Engine.Messages.Null> WaitForResponse()
        {
            Stack<IEnumerator> ets = new Stack<IEnumerator>();

            while (waitingForResponse)
            {
                ets.Push(dungeon.game.metagame.MetagameRoutine());

                while (ets.Count > 0)
                {
                    IEnumerator top = ets.Peek();
                    if (top.MoveNext())
                    {
                        var ge = top.Current as SelviTor.Engine.Messages.GameEvent;
                        var ie = top.Current as IEnumerator;
                        if (ge != null)
                        {
                            Events.Post(ge);
                        }
                        if (ie != null)
                        {
                            if (ets.Count > 20) throw new Exception("recursion wtf srsly");
                            ets.Push(ie);
                        }
                    }
                    else
                    {
                        ets.Pop();
                    }

                    yield return null;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Looks the multiplier up by hand size; for example, a three-card hand reads
        /// ComboMultipliers[3], so the table must cover every size a hand reaches.
        /// </summary>
        internal int GetComboMultiplier()
        {
            int result = conf.globals.ComboMultipliers[hand.Cards.Count()];
            return result;
        }

        /// <summary>
        /// Indexed by how many hand cards share any of the given elements. When called from
        /// PickCard, the new card is already counted.
        /// </summary>
        internal int GetElementMultiplier(Elements elements)
        {
            int result = conf.globals.ElementMultipliers[hand.Cards.Count(c => elements.HasAny(c.Elements))];
            return result;
        }
    }
}
