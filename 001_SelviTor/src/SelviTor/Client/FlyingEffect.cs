/*
 * Base for moving effect objects: holds a Speed value and passes an element to every active
 * ElementTinter among its children.
 */
using SelviTor.Client;
using SelviTor.Client.Battle;
using SelviTor.Utility;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;
using SelviTor.Engine;

namespace SelviTor.Client
{
    public class FlyingEffect : MonoBehaviour
    {
        public float Speed = 1;

        public void Tint(Elements element)
        {
            var tinters = GetComponentsInChildren<ElementTinter>();
            foreach (var tinter in tinters)
            {
                tinter.Init(element);
            }
        }
    }
}
