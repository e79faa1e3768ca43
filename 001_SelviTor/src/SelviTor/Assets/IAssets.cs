/*
 * Generic lookup of Unity Object assets: one asset by name, all assets under a path, or preloading
 * a path.
 */
using UnityEngine;

namespace SelviTor.Assets
{
    public interface IAssets
    {
        T GetAsset<T>(string assetName, string subPath = "", bool isSubAsset = false, bool allowNull = false) where T : Object;

        T[] GetAssets<T>(string path) where T : Object;

        void PreloadAssets<T>(string path) where T : Object;
    }
}
