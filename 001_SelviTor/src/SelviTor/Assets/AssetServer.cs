using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using SelviTor.Client;
using SelviTor.Utility;

namespace SelviTor.Assets
{
	public class AssetServer : IAssets
	{
		internal readonly AssetRefContainer AssetContainer;
		/// <summary>
		/// Static and keyed by name only, so every instance shares it, and each constructor call
		/// empties it.
		/// </summary>
		static Dictionary<string, Object> assetCache;

		public AssetServer()
		{
			assetCache = new Dictionary<string, Object>();
		}

		public AssetServer(AssetRefContainer assetContainer) : this()
		{
			AssetContainer = assetContainer;
		}

		/// <summary>
		/// Gets an asset based on the name.
		/// </summary>
		/// <param name="assetName"></param>
		/// <returns></returns>
		public T GetAsset<T>(string assetName, string subPath = "", bool isSubAsset = false, bool allowNull = false)
			where T : Object
		{
			T asset = default(T);
			asset = GetAssetInternal<T>(assetName, subPath, isSubAsset, allowNull);

			return asset;
		}

		T GetAssetInternal<T>(string assetName, string subPath = "", bool isSubAsset = false, bool allowNull = false)
			where T : Object
		{
			T asset = default(T);
			var path = subPath;

			Object obj;
			if (assetCache.TryGetValue(assetName, out obj) && obj is T)
			{
				// A cached object of another type is skipped and loaded below as T.
				asset = obj as T;
				return asset;
			}

			if (AssetContainer.TryGetAsset(assetName, out asset))
			{
			}
			else
			{
				// Sub-assets skip the direct load and go straight to the folder scan below.
				if (!isSubAsset)
				{
					string finalPath;
					// Example: subPath "UI" and "UI/" both give "UI/Icon"; an empty subPath gives
					// "/Icon".
					if (!path.EndsWith(@"/"))
					{
						// Make sure to add a seperator
						finalPath = Str.Format("{0}/{1}", path, assetName);
					}
					else
					{
						finalPath = Str.Format("{0}{1}", path, assetName);
					}

					asset = LoadAsset<T>(finalPath);
				}
			}

			if (asset == null)
			{
				// Also reached when the direct load fails; scans every T under the path by name.
				asset = LoadSubAsset<T>(path, assetName);
			}

			// Only real hits are cached, so a miss is retried on the next call and the placeholder
			// is never cached.
			if (asset != null || allowNull)
			{
				if (asset != null)
				{
					assetCache[assetName] = asset;
				}

				return asset;
			}

			return LoadMissingIcon<T>();
		}

		/// <summary>
		/// Loads all artworks w/ specified type.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public T[] GetAssets<T>(string path)
			where T : Object
		{
			var assets = LoadAssets<T>(path);
			return assets;
		}

		/// <summary>
		/// Helper method that loads the object at the path (if it exists).
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="path"></param>
		/// <returns></returns>
		internal static T LoadAsset<T>(string path)
			where T : Object
		{
			var asset = Resources.Load(path, typeof(T)) as T;
			return asset;
		}

		internal static T LoadSubAsset<T>(string path, string assetName)
			 where T : Object
		{
			Object[] obj = Resources.LoadAll(path, typeof(T));
			if (obj == null)
			{
				ClientHandler.LogWarning("AssetsAsObjects is null");
				return null;
			}
			T[] assets = new T[obj.Length];
			for (var i = 0; i < assets.Length; i++)
			{
				assets[i] = obj[i] as T;
			}

			T asset = null;
			foreach (var item in assets)
			{
				// No break, so with duplicate names the last match wins.
				if (item.name.Equals(assetName))
				{
					asset = item;
				}
			}

			return asset;
		}

		public void PreloadAssets<T>(string path)
			where T : Object
		{
			LoadAssets<T>(path);
		}

		/// <summary>
		/// Loads all specified assets at the path with type T.
		/// </summary>
		internal static T[] LoadAssets<T>(string path, bool useCache = true)
			where T : Object
		{
			var obj = Resources.LoadAll(path, typeof(T));
			var assets = new T[obj.Length];

			for (var i = 0; i < assets.Length; i++)
			{
				var asset = obj[i];
				assets[i] = asset as T;

				var name = asset.name;
				if (useCache)
				{
					// The first asset loaded under a name is kept; later ones with the same name
					// are not cached.
					if (!assetCache.ContainsKey(name))
					{
						assetCache.Add(name, asset);
					}
				}
			}

			return assets;
		}

		static T LoadMissingIcon<T>()
			where T : Object
		{
			var type = typeof(T);

			// Only sprites get a placeholder; other types return null.
			if (type == typeof(Sprite))
			{
				// Default
				var asset = LoadAsset<T>("Misc/MissingIcon");
				return asset;
			}

			return null;
		}
	}
}
