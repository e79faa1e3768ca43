/*
 * Spawns two kinds of battle visuals on UI targets: floating feedback text and pooled effect
 * prefabs. Feedback text is cloned from a per-message prefab, placed under the board's
 * FeedbackTexts object, optionally drifted, faded after one second and destroyed after three.
 * Effects get one PoolManager pool per effect id, created lazily from a prefab that EffectPrefabs
 * loads by Effect kind and caches. Spawned effects either despawn after two seconds or are queued
 * under a key built from the target's hash and the effect id for later retrieval or despawn.
 * Damage strings queued per target are consumed by the next effect with a DamageText child, and
 * the Init coroutine must finish before feedback text is shown, since the text prefabs load there.
 */
using SelviTor.Client.Battle;
using SelviTor.Engine;
using SelviTor.Utility;
using PathologicalGames;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SelviTor.Client
{
    public class EffectHandler : MonoBehaviour
    {
        /// <summary>
        /// Looked up once, on the first feedback text, and cached for the life of this component.
        /// </summary>
        Transform feedbackTextParent;

        /// <summary>
        /// Holds the six feedback text prefabs; its fields stay null until Init runs.
        /// </summary>
        FeedbackTextPrefabs feedbackTextPrefabs = new FeedbackTextPrefabs();
        /// <summary>
        /// Caches effect prefabs by id after their first load.
        /// </summary>
        EffectPrefabs effectPrefabs = new EffectPrefabs();
        /// <summary>
        /// Effects spawned with destroyAutomatically false, queued oldest first. The key is the
        /// decimal GetHashCode of the resolved target followed directly by the effect id, e.g.
        /// 12345 and MeleeHitEffect give 12345MeleeHitEffect.
        /// </summary>
        Dictionary<string, List<GameObject>> effectObjects = new Dictionary<string, List<GameObject>>();
        /// <summary>
        /// Damage strings waiting to be shown, queued oldest first under the same target hash
        /// string that prefixes effectObjects keys.
        /// </summary>
        Dictionary<string, List<string>> targetDamageText = new Dictionary<string, List<string>>();


        ClientHandler clientHandler { get { return ClientHandler.Instance; } }

        /// <summary>
        /// Loads the prefab sets in two steps, with a frame-rate-dependent wait before each, so the
        /// work can spread over frames; run it as a coroutine to completion before calling
        /// InstantiateFeedback.
        /// </summary>
        public IEnumerator Init()
        {
            yield return Coroutines.WaitIfLowFrameRate();

            feedbackTextPrefabs.Init();

            yield return Coroutines.WaitIfLowFrameRate();

            effectPrefabs.Init();
        }

        public void InstantiateFeedback(GameObject targetObj, FeedbackMessage feedbackMessage, string text, bool randomMovement = false, float offsetY = 0, bool destroyAutomatically = true)
        {
            InstantiateFeedback(targetObj, feedbackMessage, text, Elements.None, offsetY, destroyAutomatically);
        }
        public void InstantiateFeedback(GameObject targetObj, FeedbackMessage feedbackMessage, string text, float offsetY = 0, bool destroyAutomatically = true)
        {
            InstantiateFeedback(targetObj, feedbackMessage, text, Elements.None, offsetY, destroyAutomatically);
        }
        /// <summary>
        /// Forwards with randomMovement false, so the text does not drift.
        /// </summary>
        public void InstantiateFeedback(GameObject targetObj, FeedbackMessage feedbackMessage, string text, Elements element, float offsetY = 0, bool destroyAutomatically = true)
        {
            InstantiateFeedback(targetObj, feedbackMessage, text, element, false, offsetY, destroyAutomatically);
        }
        /// <summary>
        /// Shows text for a feedback message over targetObj. The position is the target's world
        /// position plus offsetY times clientHandler.CanvasScale, so an offset of 40 with a scale
        /// of 0.5 lifts the text by 20 world units.
        /// </summary>
        public void InstantiateFeedback(GameObject targetObj, FeedbackMessage feedbackMessage, string text, Elements element, bool randomMovement, float offsetY = 0, bool destroyAutomatically = true)
        {
            var battleClient = clientHandler.BattleClient;
            var board = battleClient.BattleBoard;
            var targetRectTransform = targetObj.GetComponent<RectTransform>();

            // Targets without a RectTransform get no feedback, and nothing is instantiated.
            if (targetRectTransform == null)
                return;

            // Only the six messages mapped in FeedbackTextPrefabs.GetPrefab yield a prefab; any
            // other value yields null here.
            var feedbackTextPrefab = feedbackTextPrefabs.GetPrefab(feedbackMessage);
            var newFeedback = GameObject.Instantiate(feedbackTextPrefab);
            var newFeedbackTransform = newFeedback.GetComponent<RectTransform>();

            // With null or empty text, the prefab's own text and color stay as authored.
            if (!String.IsNullOrEmpty(text))
            {
                var feedbackText = newFeedbackTransform.GetComponentInChildren<Text>();
                feedbackText.text = text;

                // Any nonzero element recolors the text; zero keeps the prefab color.
                if (element != 0)
                {
                    feedbackText.color = ClientUtils.GetElementColor(element);
                }
            }

            if (feedbackTextParent == null)
                feedbackTextParent = board.transform.FindRecursive("FeedbackTexts");

            // worldPositionStays false keeps the prefab's local layout under the new parent; the
            // scale is then forced to one and the world position is set explicitly.
            newFeedbackTransform.SetParent(feedbackTextParent, false);
            newFeedbackTransform.localScale = Vector3.one;
            offsetY *= clientHandler.CanvasScale;
            newFeedbackTransform.position = targetRectTransform.position + new Vector3(0, offsetY);

            if (randomMovement)
            {
                StartCoroutine(MoveFeedback(newFeedbackTransform, targetRectTransform.position + new Vector3(0, offsetY), .2f));
            }

            // Auto-destroyed text fades between one and two seconds and is destroyed at three
            // seconds.
            if (destroyAutomatically)
                DestroyFeedbackText(newFeedbackTransform);
        }
        /// <summary>
        /// Drifts feedback text: it first jumps 1 to 3 units in a random direction, then moves each
        /// frame toward a point in the direction of targetPosition, 0.8 to 2 times the jump length
        /// away. For a jump of 2 to the right and a factor of 1.5, the end point is 3 to the left
        /// of the jumped position, which is 1 past the start. The loop ends within 0.1 of that
        /// point.
        /// </summary>
        IEnumerator MoveFeedback(RectTransform feedback, Vector3 targetPosition, float speed)
        {
            // Apply some randomness
            Vector2 targetDirection = UnityEngine.Random.insideUnitCircle;
            // A zero vector stays zero after Normalize, and in that case there is no jump.
            targetDirection.Normalize();
            float targetDistance = UnityEngine.Random.Range(1f, 3f);
            Vector2 targetPos = targetDirection * targetDistance;
            feedback.position += new Vector3(targetPos.x, targetPos.y, 0);

            // Apply some randomness
            targetDirection = targetPosition - feedback.position;
            targetDirection = targetDirection.normalized * (targetDistance * UnityEngine.Random.Range(.8f, 2f));
            targetPos = feedback.position + new Vector3(targetDirection.x, targetDirection.y, 0);

            var distance = Vector2.Distance(feedback.position, targetPos);
            while (distance >= .1f)
            {
                feedback.MoveTowards(targetPos, Vector2.zero, 1f, speed);
                distance = Vector2.Distance(feedback.position, targetPos);
                yield return null;
            }
        }

        void DestroyFeedbackText(RectTransform text)
        {
            StartCoroutine(DestroyFeedbackTextWDelay(text));
        }
        /// <summary>
        /// The fade coroutine runs alongside this wait, so fading starts at one second and the
        /// object is destroyed at three.
        /// </summary>
        IEnumerator DestroyFeedbackTextWDelay(RectTransform text)
        {
            StartCoroutine(FadeoutFeedbackTextWDelay(text));

            yield return new WaitForSeconds(3f);

            // A text destroyed elsewhere during the wait compares equal to null under Unity's
            // object equality, so it is not destroyed a second time.
            if (text == null)
                yield break;

            GameObject.Destroy(text.gameObject);
        }
        IEnumerator FadeoutFeedbackTextWDelay(RectTransform text)
        {
            yield return new WaitForSeconds(1);

            if (text == null)
                yield break;

            // Fades only the first Text found, over one second, with ignoreTimeScale false so the
            // fade follows Time.timeScale.
            text.GetComponentInChildren<Text>().CrossFadeAlpha(0, 1f, false);
        }

        /// <summary>
        /// With a positive delay, a coroutine spawns the effect later and the caller gets no
        /// instance reference; otherwise it spawns immediately.
        /// </summary>
        public void InstantiateEffect(GameObject targetObj, Effect effect, string effectId, bool destroyAutomatically, float delay, Transform parent = null)
        {
            if (delay > 0)
            {
                StartCoroutine(InstantiateEffectWDelay(targetObj, effect, effectId, destroyAutomatically, delay, parent));
            }
            else
            {
                InstantiateEffect(targetObj, effect, effectId, destroyAutomatically, parent);
            }
        }
        IEnumerator InstantiateEffectWDelay(GameObject targetObj, Effect effect, string effectId, bool destroyAutomatically, float delay, Transform parent = null)
        {
            yield return new WaitForSeconds(delay);
            InstantiateEffect(targetObj, effect, effectId, destroyAutomatically, parent);
        }
        /// <summary>
        /// Returns false when InstantiateEffect gives null: a null target, a target without a
        /// RectTransform, or an effect id with no prefab.
        /// </summary>
        public bool TryInstantiateEffect(out RectTransform newEffect, GameObject targetObj, Effect effect, string effectId, bool destroyAutomatically, Transform parent = null)
        {        
            newEffect = InstantiateEffect(targetObj, effect, effectId, destroyAutomatically, parent);
            
            if (newEffect == null)
                return false;

            return true;
        }
        /// <summary>
        /// Spawns a pooled effect on the target's Effects child, or on the target itself, places it
        /// at the target's world position and fills any DamageText from the target's queue. It then
        /// schedules a despawn or records the instance for later lookup. Returns null and spawns
        /// nothing when the target is missing, has no RectTransform, or the effect has no prefab.
        /// </summary>
        public RectTransform InstantiateEffect(GameObject targetObj, Effect effect, string effectId, bool destroyAutomatically, Transform parent = null)
        {
            if (targetObj == null)
                return null;

            // the target for the effect can be a child game object named Effects
            targetObj = GetTargetEffectParent(targetObj);
            var targetRectTransform = targetObj.GetComponent<RectTransform>();
            if (targetRectTransform == null)
                return null;

            // "NoneHitEffect" falls back to the melee hit effect
            if (effectId == "NoneHitEffect")
                effectId = "MeleeHitEffect";

            // A missing prefab is logged as an exception with all arguments and null is returned;
            // nothing is thrown to the caller.
            if (!InitializeEffectPool(effect, effectId))
            {
                var missingEffect = new Exception(Str.Format("Tried to instantiate invalid effect '{0}', there is no such thing! Target Obj: {1}, Effect: {2}, DestroyAutomatically: {3}, Parent: {4}", effectId, targetObj, effect, destroyAutomatically, parent));
                ClientHandler.LogException(targetObj, missingEffect);
                return null;
            }

            var effectObj = PoolManager.Pools[Str.Format("{0}", effectId)].Spawn(effectId).gameObject;
            // Stamps the instance with its pool name so it can be returned to the pool from
            // elsewhere.
            var pooledObj = effectObj.GetOrAddComponent<PooledInstance>();
            pooledObj.Init(Str.Format("{0}", effectId));
            var newEffect = effectObj.GetComponent<RectTransform>();

            // set the new object parent and reset its local position
            newEffect.SetParent(parent != null ? parent : targetObj.transform, false);
            // The position is set after parenting, so a custom parent still puts the effect over
            // the target.
            newEffect.position = targetRectTransform.position;
            newEffect.localScale = Vector3.one;
            // The effect takes the layer of whichever object it was parented to.
            newEffect.gameObject.layer = parent != null ? parent.gameObject.layer : targetObj.layer;

            // also assign it to all children
            var childTransforms = newEffect.GetComponentsInChildren<Transform>();
            foreach(var childTransform in childTransforms)
            {
                childTransform.gameObject.layer = newEffect.gameObject.layer;
            }

            // setting the damage the number text below the sprite if it exists
            string damageText = string.Empty;

            // Built from the resolved Effects object, the same object that AddTargetDamageText
            // resolves, so text queued for a target is found here.
            string targetKey = Str.Format("{0}", targetObj.GetHashCode());
            // Only effects with a child named DamageText consume a queued string; the else branch
            // blanks text left over from an earlier use of the pooled instance.
            if (newEffect.TryFindComponentInChildren<Text>("DamageText", out Text text))
            {
                
                if (TargetHasDamageText(targetKey, out damageText))
                {
                    text.text = damageText;
                }                     
                else
                {
                    text.text = string.Empty;
                }
            }                

            // set the effect to be destroyed automatically
            if (destroyAutomatically)
            {
                // Despawns after the default two-second delay.
                DestroyEffectObject(effectObj, effectId);
            }
            else // or store it with a tag so that it is destroyed later on
            {
                // Instances with the same key are kept in spawn order, so GetEffectObject and
                // DestroyEffect take the oldest first.
                var effectKey = targetKey + effectId; 
                if (effectObjects.ContainsKey(effectKey))
                {
                    effectObjects[effectKey].Add(effectObj);
                }
                else
                {
                    effectObjects.Add(effectKey, new List<GameObject> { effectObj });
                }
            }

            return effectObj.GetComponent<RectTransform>();
        }
        /// <summary>
        /// Creates the pool for an effect id on first use, preloading six instances spread over
        /// three frames; later calls find the pool and return true without loading. Returns false
        /// when no prefab can be loaded. It applies the same NoneHitEffect remap as
        /// InstantiateEffect, so both refer to one pool.
        /// </summary>
        public bool InitializeEffectPool(Effect effect, string effectId)
        {
            // "NoneHitEffect" falls back to the melee hit effect
            if (effectId == "NoneHitEffect")
                effectId = "MeleeHitEffect";

            // Pools are keyed by effect id alone, so the Effect kind only matters for the call
            // that creates the pool.
            if (!PoolManager.Pools.ContainsKey(effectId))
            {
                if (!effectPrefabs.TryGetPrefab(effect, effectId, out GameObject effectPrefab))
                {
                    return false;
                }

                SpawnPool pool = PoolManager.Pools.Create(effectId);
                PrefabPool poolPref = new PrefabPool(effectPrefab.transform);
                poolPref.preloadAmount = 6;
                poolPref.preloadFrames = 3;
                pool.CreatePrefabPool(poolPref);
            }

            return true;
        }

        /// <summary>
        /// Finds the "Effects" game object with the same game object parent as targetObj.
        /// It might fail, in which case it'll just return the targetObj anyway.
        /// It was set this way because some buttons have 2 children and it's better to only apply the
        /// animation to the sprite rather than the whole button
        /// </summary>
        /// <param name="targetObj"></param>
        /// <returns></returns>
        public GameObject GetTargetEffectParent(GameObject targetObj)
        {
            if (targetObj.transform.TryFindRecursive("Effects", out Transform effectsObj))
            {
                return effectsObj.gameObject;
            }

            return targetObj;
        }
        
        

        /// <summary>
        /// Queues a string to be shown by the next effect with a DamageText child spawned on this
        /// target; empty strings are ignored. Queued "12" then "30" appear on the first and second
        /// such effects.
        /// </summary>
        public void AddTargetDamageText(GameObject targetObj, string damageText)
        {
            if (String.IsNullOrEmpty(damageText))
                return;

            // Resolved the same way as in InstantiateEffect, so both build the same key.
            targetObj = GetTargetEffectParent(targetObj);


            string targetKey = Str.Format("{0}", targetObj.GetHashCode());
            if (targetDamageText.ContainsKey(targetKey))
                targetDamageText[targetKey].Add(damageText);
            else
            {
                var list = new List<string>();
                list.Add(damageText);

                targetDamageText.Add(targetKey, list);
            }
        }
        /// <summary>
        /// Dequeues the oldest string for the key; returns false when there is no entry or the
        /// entry is empty, leaving damageText empty.
        /// </summary>
        bool TargetHasDamageText(string targetKey, out string damageText)
        {
            damageText = string.Empty;

            var list = new List<string>();
            if (targetDamageText.TryGetValue(targetKey, out list))
            {
                if (list.Count == 0)
                    return false;

                damageText = list[0];
                list.RemoveAt(0);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Hands over the oldest tracked instance of effectId on the target and stops tracking it,
        /// so DestroyEffect and DestroyEffects no longer despawn it; nothing is despawned here.
        /// Returns null when none is tracked.
        /// </summary>
        public GameObject GetEffectObject(GameObject targetObj, string effectId)
        {
            targetObj = GetTargetEffectParent(targetObj);

            var effectKey = Str.Format("{0}", targetObj.GetHashCode()) + effectId;

            return GetEffectObject(effectKey);
        }
        public GameObject GetEffectObject(string key)
        {
            List<GameObject> effectObjs = null;
            GameObject effect = null;
            if (effectObjects.TryGetValue(key, out effectObjs) && effectObjs.Count > 0)
            {
                effect = effectObjs[0];
                effectObjs.RemoveAt(0);
                return effect;
            }

            return null;
        }

        /// <summary>
        /// Despawns only the oldest tracked instance for this target and id; with none tracked it
        /// does nothing.
        /// </summary>
        public void DestroyEffect(GameObject targetObj, string effectId)
        {
            targetObj = GetTargetEffectParent(targetObj);

            List<GameObject> effectObjs = null;
            GameObject effect = null;

            var effectKey = Str.Format("{0}", targetObj.GetHashCode()) + effectId;
            if (effectObjects.TryGetValue(effectKey, out effectObjs))
            {
                if (effectObjs.Count > 0)
                {
                    effect = effectObjs[0];
                    effectObjs.RemoveAt(0);
                    PoolManager.Pools[effectId].Despawn(effect.transform);
                }
            }
        }

        /// <summary>
        /// Despawns every tracked instance whose key starts with this target's hash and whose
        /// remainder names an existing pool. It then empties those lists but keeps their keys, so
        /// the Keys collection is not changed during the loop.
        /// </summary>
        public void DestroyEffects(GameObject targetObj)
        {
            targetObj = GetTargetEffectParent(targetObj);

            var partialKey = Str.Format("{0}", targetObj.GetHashCode());
            foreach(var key in effectObjects.Keys)
            {
                if (key.StartsWith(partialKey, StringComparison.Ordinal) &&
                    PoolManager.Pools.ContainsKey(key.Substring(partialKey.Length)))
                {
                    // The effect id is whatever follows the target hash prefix of the key.
                    var effectId = key.Substring(partialKey.Length);

                    var effects = effectObjects[key];
                    foreach(var _effect in effects)
                    {
                        PoolManager.Pools[effectId].Despawn(_effect.transform);
                    }
                    effects.Clear();
                }
            }
        }



        #region Coroutines

        /// <summary>
        /// Auto-despawn path used by InstantiateEffect; these instances are not added to
        /// effectObjects.
        /// </summary>
        void DestroyEffectObject(GameObject effectObj, string effectId, float delay = 2f)
        {
           StartCoroutine(DestroyEffectWDelay(effectObj, effectId, delay));
        }
        IEnumerator DestroyEffectWDelay(GameObject effectObj, string effectId, float delay)
        {
            yield return new WaitForSeconds(delay);

            // Skips objects that were destroyed during the delay or are not currently spawned in
            // the pool.
            if (effectObj == null ||
                !PoolManager.Pools[effectId].IsSpawned(effectObj.transform))
                yield break;

            PoolManager.Pools[effectId].Despawn(effectObj.transform);
        }

        #endregion

        #region Prefabs Classes

        /// <summary>
        /// Loads the feedback prefabs from Effects/FeedbackEffects/FeedbackMessages/ during Init.
        /// </summary>
        class FeedbackTextPrefabs
        {
            GameObject damagePrefab;
            GameObject criticalHitPrefab;
            GameObject resistantHitPrefab;
            GameObject healPrefab;

            GameObject overchargePrefab;
            GameObject superchargePrefab;

            ClientHandler clientHandler { get { return ClientHandler.Instance; } }

            public void Init()
            {
                var richtextFeedbackManager = "Effects/FeedbackEffects/FeedbackMessages/";

                damagePrefab = clientHandler.GetAsset<GameObject>("Damage", richtextFeedbackManager, false, false);
                criticalHitPrefab = clientHandler.GetAsset<GameObject>("CriticalHit", richtextFeedbackManager, false, false);
                resistantHitPrefab = clientHandler.GetAsset<GameObject>("Damage", richtextFeedbackManager, false, false);
                healPrefab = clientHandler.GetAsset<GameObject>("Heal", richtextFeedbackManager, false, false);

                overchargePrefab = clientHandler.GetAsset<GameObject>("Overcharge", richtextFeedbackManager, false, false);
                superchargePrefab = clientHandler.GetAsset<GameObject>("Supercharge", richtextFeedbackManager, false, false);              
            }

            /// <summary>
            /// Maps a message to its prefab; unmapped values return null.
            /// </summary>
            public GameObject GetPrefab(FeedbackMessage message)
            {
                GameObject prefab = null;

                switch (message)
                {
                    case FeedbackMessage.Damage:
                        prefab = damagePrefab;
                        break;
                    case FeedbackMessage.CriticalHit:
                        prefab = criticalHitPrefab;
                        break;
                    case FeedbackMessage.ResistantHit:
                        prefab = resistantHitPrefab;
                        break;
                    case FeedbackMessage.Heal:
                        prefab = healPrefab;
                        break;
                    case FeedbackMessage.Overcharge:
                        prefab = overchargePrefab;
                        break;
                    case FeedbackMessage.Supercharge:
                        prefab = superchargePrefab;
                        break;
                }

                return prefab;
            }
        }

        /// <summary>
        /// Loads effect prefabs from Effects/ plus a subfolder chosen by Effect kind, with Other
        /// loading directly from Effects/, and caches hits by effect id.
        /// </summary>
        class EffectPrefabs
        {
            const string EffectsPath = "Effects/";
            const string AbilitiesPath = "Abilities/";
            const string ChargeEffectsPath = "Abilities/ChargeEffects/";
            const string StatusEffectsPath = "StatusEffects/";
            const string HitEffectsPath = "Abilities/HitEffects/";

            Dictionary<string, GameObject> effectPrefabs = new Dictionary<string, GameObject>(); 

            ClientHandler clientHandler { get { return ClientHandler.Instance; } }

            /// <summary>
            /// Clears the cache, so prefabs load again on their next request.
            /// </summary>
            public void Init()
            {
                effectPrefabs = new Dictionary<string, GameObject>();
            }

            /// <summary>
            /// Unknown Effect kinds log a warning and return false with a null prefab.
            /// </summary>
            public bool TryGetPrefab(Effect effect, string effectId, out GameObject prefab)
            {
                switch (effect)
                {
                    case Effect.Ability:
                        return TryGetPrefab(effectId, AbilitiesPath, out prefab);
                    case Effect.AbilityCharge:
                        return TryGetPrefab(effectId, ChargeEffectsPath, out prefab);
                    case Effect.Status:
                        return TryGetPrefab(effectId, StatusEffectsPath, out prefab);
                    case Effect.HitEffect:
                        return TryGetPrefab(effectId, HitEffectsPath, out prefab);
                    case Effect.Other:
                        return TryGetPrefab(effectId, string.Empty, out prefab);
                    default:
                        prefab = null;
                        ClientHandler.LogWarning(Str.Format("unknown effect type {0}", effect));
                        return false;
                }
            }

            /// <summary>
            /// Throwing counterpart of TryGetPrefab: an unknown kind or a missing prefab raises
            /// InvalidOperationException.
            /// </summary>
            public GameObject GetPrefab(Effect effect, string effectId)
            {
                switch (effect)
                {
                    case Effect.Ability:
                        return GetPrefab(effectId, AbilitiesPath);
                    case Effect.AbilityCharge:
                        return GetPrefab(effectId, ChargeEffectsPath);
                    case Effect.Status:
                        return GetPrefab(effectId, StatusEffectsPath);
                    case Effect.HitEffect:
                        return GetPrefab(effectId, HitEffectsPath);
                    case Effect.Other:
                        return GetPrefab(effectId, string.Empty);
                    default:
                        throw new InvalidOperationException();
                }
            }

            private GameObject GetPrefab(string effectId, string subPath)
            {
                if (TryGetPrefab(effectId, subPath, out GameObject prefab))
                {
                    return prefab;
                }
                throw new InvalidOperationException(Str.Format("prefab for effect {0}/{1} not found", subPath, effectId));
            }
            private bool TryGetPrefab(string effectId, string subPath, out GameObject prefab)
            {
                // The cache is checked by id before the folder is used, so an id cached under one
                // kind is returned for every kind.
                if (effectPrefabs.TryGetValue(effectId, out prefab))
                    return true;

                prefab = clientHandler.GetAsset<GameObject>(effectId, EffectsPath + subPath, false, false);
                if (prefab != null)
                {
                    effectPrefabs.Add(effectId, prefab);
                    return true;
                }
                
                // Misses are not cached, so each later request for the same id loads and warns
                // again.
                ClientHandler.LogWarning(Str.Format("prefab for effect {0}/{1} not found", subPath, effectId));
                return false;
            }

        }

        #endregion
    }
}
