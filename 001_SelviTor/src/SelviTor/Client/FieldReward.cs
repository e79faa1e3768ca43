/*
 * Animates a collected battle reward to a target point and then finishes it. Without a pfx object
 * it eases its own position over half a second; with one it hides content and lets the child
 * coinAttract fly to the target until it reports fin. It then spawns RewardSparks from the
 * Particles pool at the target, tells the battle client to drop this reward, invokes OnFinish and
 * destroys itself.
 */
using DarkTonic.MasterAudio;
using SelviTor.Client.Battle;
using SelviTor.Engine;
using PathologicalGames;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SelviTor.Client
{
    public class FieldReward : FlyingEffect
    {
        public delegate void FinishAction(FieldReward fieldReward);
        public FinishAction OnFinish;
        protected RectTransform rectTransform;
        public RewardType RewardType;
        public int Value;
        public GameObject content;
        public GameObject pfx;
        public GameObject pfxSparks;
        private coinAttract pfxScript;

        float currentLerpTime;
        float totalTime;
        Vector3 startPos;

        ClientHandler clientHandler { get { return ClientHandler.Instance; } }

        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();

            totalTime = .5f;
            currentLerpTime = 0;
        }

        public void MoveToCollect(Vector3 targetPosition)
        {
            StartCoroutine(MoveAndCollect(targetPosition));
        }
        IEnumerator MoveAndCollect(Vector3 targetPosition)
        {
            var battleClient = clientHandler.BattleClient;

            if (pfx == null)
            {
                startPos = rectTransform.position;

                // Quartic ease-in over totalTime: at 0.25 s of 0.5 s, xp is 0.5 and perc is
                // 0.0625, so the reward has covered about 6% of the way and speeds up toward the
                // end. Time is clamped so the last frame lands exactly on targetPosition.
                while (currentLerpTime < totalTime)
                {
                    currentLerpTime += Time.deltaTime;
                    if (currentLerpTime > totalTime)
                    {
                        currentLerpTime = totalTime;
                    }

                    var xp = currentLerpTime / totalTime;
                    var perc = xp * xp* xp* xp;

                    rectTransform.position = Vector3.Lerp(startPos, targetPosition, perc);

                    yield return null;
                }
            }
            else
            {
                // If pfx is already active, the target is not reassigned and the coroutine only
                // waits for fin.
                if(!pfx.activeSelf)
                {
                    content.SetActive(false);
                    pfx.SetActive(true);
                    pfx.GetComponentInChildren<coinAttract>().target = targetPosition;
                }

                while (!pfx.GetComponentInChildren<coinAttract>().fin)
                    yield return null;
            }

            var sparks = PoolManager.Pools["Particles"].Spawn("RewardSparks");
            sparks.transform.position = targetPosition;

            // Started through Coroutines rather than this component, because coroutines run by
            // this component stop when its game object is destroyed below.
            Coroutines.Start(SparkLinger(sparks));

            // finish up and return the value to the player
            if (battleClient != null)
                battleClient.RemoveFieldReward(this);
            if (OnFinish != null)
                OnFinish(this);

            Destroy(gameObject);
        }

        IEnumerator SparkLinger(Transform sparks)
        {
            yield return new WaitForSeconds(5f);
            PoolManager.Pools["Particles"].Despawn(sparks);

        }

    }
}
