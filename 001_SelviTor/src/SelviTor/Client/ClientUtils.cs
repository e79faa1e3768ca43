/*
 * Static UI helpers for the client. Two pointer lookups raycast through the current EventSystem
 * and return the first component of a requested type under the pointer. Two color tables map
 * elements and rune rarities to colors. The rest are factories for hero portraits and skill or
 * status icons. Icon creation runs from InstantiateStatusIcon or the SpecialSkills overload
 * through InstantiateStatusIconInternal into the string overload. That overload builds the icon
 * from a shared prefab and a sprite, both loaded through ClientHandler.Instance. The caller then
 * sets the icon's InfoButton key.
 */
namespace SelviTor.Client
{
    using SelviTor;
    using SelviTor.Engine;
    using SelviTor.Utility;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    class ClientUtils
    {
        // try to get the IInteractableElement from the object that was hit.
        public static bool TryGetElementAtPosition<T>(PointerEventData eventData, out T result) where T : class, IInteractableElement
        {
            // The results list is fresh on every call. Hits are visited in the order the event
            // system returns them, and the first matching component wins.
            var objectsHit = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, objectsHit);
            foreach ( var cur in objectsHit )
            {
                var go = cur.gameObject;
                if ( go != null )
                {
                    // This collects every component that implements IInteractableElement, then
                    // keeps only those that are also T. An object whose interactable components
                    // are of other types is therefore skipped, and the search moves on to the next
                    // hit.
                    var components = go.GetComponents(typeof(IInteractableElement));
                    foreach ( var c in components )
                    {
                        result = c as T;
                        if ( result != null )
                        {
                            return true;
                        }
                    }
                }
            }

            // If no hit has a matching component, result is null and the method returns false.
            result = null;
            return false;
        }

        public static bool TryGetObjectAtPosition<T>(PointerEventData eventData, out T result) where T : Component
        {
            var objectsHit = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, objectsHit);
            foreach ( var cur in objectsHit )
            {
                var go = cur.gameObject;
                if ( go != null )
                {
                    // This asks directly for components of type T, so the cast below is only a
                    // null filter.
                    var components = go.GetComponents(typeof(T));
                    foreach ( var c in components )
                    {
                        result = c as T;
                        if ( result != null )
                        {
                            return true;
                        }
                    }
                }
            }

            result = null;
            return false;
        }

        public static Color GetElementColor(Elements element)
        {
            switch ( element )
            {
                case Elements.Water:
                    // Color32 channels are bytes that become 0–1 floats, so 180 becomes about
                    // 0.706 in green.
                    return new Color32(0, 180, 255, 255);

                case Elements.Fire:
                    return Color.red;

                case Elements.Nature:
                    return Color.green;

                // The switch compares exact values, so this case matches only the combined Light
                // and Dark value. Any other unlisted combination falls through to default and
                // returns black.
                case Elements.Light | Elements.Dark:
                    return Color.grey;

                case Elements.Light:
                    return Color.yellow;

                case Elements.Dark:
                    return Color.magenta;

                case Elements.All:
                    return Color.white;

                case Elements.None:
                // None, and any value without a case, returns black.
                default:
                    return Color.black;
            }
        }

        public static Color GetRarityColor(RuneRarity rarity)
        {
            switch ( rarity )
            {
                case RuneRarity.Common:
                // Common, and any unlisted rarity, returns white.
                default:
                    return Color.white;

                case RuneRarity.Rare:
                    return Color.green;

                case RuneRarity.Epic:
                    return Color.magenta;

                case RuneRarity.Legendary:
                    return new Color32(0xFF, 0x99, 0x33, 0xFF);

                case RuneRarity.Unique:
                    return Color.cyan;
            }
        }

        /// <summary>
        /// This is read from ClientHandler.Instance on every access and is never cached.
        /// </summary>
        static ClientHandler clientHandler { get { return ClientHandler.Instance; } }

        public static RectTransform InstantiatePortrait(HeroId heroId, HeroDataId heroDataId, Transform parent, int sortingOrder = 5, string sortingLayerName = "Default")
        {
            var heroHandler = clientHandler.HeroHandler;
            parent.DespawnChildren();
            var obj = heroHandler.InstantiateHeroLayoutLarge(heroId, heroDataId);
            var animator = obj.GetComponent<Animator>();
            if ( animator != null )
            {
                animator.enabled = false;
            }
            // Passing false keeps the layout's local position, rotation and scale instead of its
            // world ones. The scale is then forced to one, whatever the prefab held.
            obj.SetParent(parent, false);
            obj.localScale = Vector3.one;
            SkeletonAnimator skeleton;
            // The Skeleton child is optional. When it exists, its Renderer gets a fixed sorting
            // layer and order so it draws in a known order.
            if ( obj.TryFindComponentInChildren("Skeleton", out skeleton) )
            {
                var renderer = skeleton.GetComponent<Renderer>();
                renderer.sortingLayerName = "Default";                
                renderer.sortingOrder = 5;
            }
            obj.name = "HeroLargeUILayout";
            return obj;
        }

        // instantiates the appropriate status icon prefab for the status, and sets its language key.
        internal static Transform InstantiateStatusIcon(ActorStatus status, bool isResistance = false)
        {
            var statusIcon = InstantiateStatusIconInternal(status, isResistance);
            // The key is built as "ActorStatus." plus the status name, with ".Immune" added for
            // resistances. For a status X this gives "ActorStatus.X" or "ActorStatus.X.Immune".
            statusIcon.GetComponent<InfoButton>().InfoId = "ActorStatus.{0}".Format(status) + (isResistance ? ".Immune" : string.Empty);
            return statusIcon;
        }

        static Transform InstantiateStatusIconInternal(ActorStatus status, bool isResistance = false)
        {
            // The sprite id is the status name followed by "StatusIcon".
            return InstantiateSkillIcon("{0}StatusIcon".Format(status), isResistance);
        }

        // instantiates the appropriate skill icon prefab for the skill, or actor status
        // icon if the skill has a corresponding actor status, and sets the correct language key
        internal static Transform InstantiateSkillIcon(SpecialSkills skill, bool isResistance = false)
        {
            // When the skill maps to ActorStatus.None, the sprite is the skill name plus
            // "SkillIcon". Otherwise the status icon sprite is reused.
            var status = skill.CorrespondingActorStatus();
            var skillIcon = status == ActorStatus.None
                            ? InstantiateSkillIcon("{0}SkillIcon".Format(skill), isResistance)
                            : InstantiateStatusIconInternal(status, isResistance);
            // InstantiateStatusIconInternal sets no key, so this line always gives the icon a
            // SpecialSkills key, even when the status sprite was used.
            skillIcon.GetComponent<InfoButton>().InfoId = "SpecialSkills.{0}".Format(skill);
            return skillIcon;
        }

        // instantiates the skill icon with the given icon id.
        internal static Transform InstantiateSkillIcon(string iconId, bool isResistance = false)
        {
            // Every icon is made from this one prefab. Only the sprite and the Resistance overlay
            // differ between icons.
            var iconPrefab = clientHandler.GetAsset<GameObject>("SkillIconPrefab", "Abilities/SkillIcons/");
            var skillIcon = UnityEngine.Object.Instantiate(iconPrefab).transform;
            var iconSprite = clientHandler.GetAsset<Sprite>(Str.Format("{0}", iconId), "Abilities/SkillIcons/");
            // The prefab must contain descendants named Icon and Resistance. The Icon child must
            // carry an Image.
            var iconImage = skillIcon.FindRecursiveBreadthFirst("Icon").GetComponent<Image>();
            iconImage.sprite = iconSprite;
            // The Resistance overlay is active only when isResistance is true, and inactive
            // otherwise.
            skillIcon.FindRecursiveBreadthFirst("Resistance").gameObject.SetActive(isResistance);
            return skillIcon;
        }
    }
}
