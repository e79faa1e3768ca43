/*
 * Looks up assets by key in a serialized list of key/asset pairs, returning the first pair whose
 * key matches and whose asset is of the requested type.
 */
using SelviTor.Client;
using SelviTor.Utility;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SelviTor.Assets
{
	[Serializable]
	public class AssetPair
	{
		public string Key;
		public Object Asset;
	}


	public class AssetRefContainer : MonoBehaviour
	{
		public AssetPair[] AssetPairs;

		public AssetRefContainer() { }

		/// <summary>
		/// Trys to load the asset from the AssetRefContainer
		/// </summary>
		public bool TryGetAsset<T>(string key, out T asset)
			where T : Object
		{
			asset = null; // Explicit default.

			foreach (var assetPair in AssetPairs)
			{
				if (assetPair.Key == key)
				{
					if (assetPair.Asset is T)
					{
						asset = assetPair.Asset as T;
						return true;
					}
					else
					{
						// A wrong-typed match is only logged and the loop continues, so a later
						// pair with the same key can still match.
						ClientHandler.LogWarning(assetPair.Asset, "Warning, asset with key '{0}' was found in the container, but was not type '{1}'!",
							key, typeof(T));
					}
				}
			}

			return false;
		}

		public void RefreshAllReferences()
		{
		}
	}
}
