/*
 * Loads one sprite per element from the client handler's assets and maps an Elements value to its
 * icon. Init must run before GetElementIcon, because until then every sprite field is null and
 * each lookup returns null.
 */
using UnityEngine;
using SelviTor.Engine;

namespace SelviTor.Client
{
    public class ElementIconCache
    {
        private Sprite fire, water, nature, light, dark, lightAndDark, chaos;

        private ClientHandler clientHandler { get { return ClientHandler.Instance; } }

        public void Init()
        {
            // Asset names are this prefix plus the element name, for example "ElementIcon_Fire" or
            // "ElementIcon_LightAndDark".
            const string prefix = "ElementIcon_";
            fire = clientHandler.GetAsset<Sprite>(prefix + "Fire");
            water = clientHandler.GetAsset<Sprite>(prefix + "Water");
            nature = clientHandler.GetAsset<Sprite>(prefix + "Nature");
            light = clientHandler.GetAsset<Sprite>(prefix + "Light");
            dark = clientHandler.GetAsset<Sprite>(prefix + "Dark");
            lightAndDark = clientHandler.GetAsset<Sprite>(prefix + "LightAndDark");
            chaos = clientHandler.GetAsset<Sprite>(prefix + "Chaos");
        }

        public Sprite GetElementIcon(Elements element)
        {
            switch (element)
            {
                case Elements.None: return null;
                case Elements.Fire: return fire;
                case Elements.Water: return water;
                case Elements.Nature: return nature;
                case Elements.Light: return light;
                case Elements.Dark: return dark;
                // Matches only the exact bitwise combination of Light and Dark, so any other
                // combination, such as Fire | Water, falls through to default and yields null.
                case Elements.Light | Elements.Dark: return lightAndDark;
                case Elements.Chaos: return chaos;
                default:
                    return null;
            }
        }
    }

}
