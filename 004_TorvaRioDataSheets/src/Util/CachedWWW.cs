using System.Security.Cryptography;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Linq;

namespace TorvaRio.DataSheets.Util
{
	/// <summary>
	/// Wraps a WWW request and keeps the last good response for each endpoint, post data and header
	/// set.
	/// </summary>
	class CachedWWW
	{
		WWW www; 
		string _error; 
		string _cachedText; 

		string endpoint;
		byte[] postdata; 
		Dictionary<string, string> headers; 

		public bool isDone 
		{ 
			get
			{ 
				// Every read goes through the cache, so a finished request is saved or looked up
				// again on each property access.
				UpdateCache(); 
				return www.isDone; 
			}
		}

		public string error 
		{ 
			get
			{ 
				UpdateCache(); 
				return _error; 
			}
		}

		public string text 
		{ 
			get
			{ 
				UpdateCache(); 
				return _cachedText ?? www.text; 
			}
		}

		public CachedWWW(string endpoint, byte[] postData, Dictionary<string, string> headers)
		{
			this.endpoint = endpoint;
			this.postdata = postData;
			this.headers = headers;
			this.www = new WWW(endpoint, postData, headers);
		}

		private void UpdateCache()
		{
			if (www.isDone)
			{
				if (www.error != null)
				{
					// Replace contents with cached data, if it exists. 
					string data = CheckForCache(endpoint, postdata, headers);
					// _error stays null when cached data exists, and text returns the cached data.
					_cachedText = data; 
					if (data == null)
					{	
						_error = www.error; 
					}
				}
				else
				{
					// Save 
					SaveInCache(endpoint, postdata, headers, www.text); 
				}
			}
		}

		/// <summary>
		/// Static and shared by all instances; it is filled lazily the first time it is used.
		/// </summary>
		static Dictionary<long, string> cache; 

		/// <summary>
		/// Checks for cached response (data) to requests of particular endpoint, postData and http headers. 
		/// </summary>
		private static string CheckForCache ( string endpoint, byte[] postData, Dictionary<string, string> headers)
		{
			if (cache == null)
			{
				cache = LoadCache(); 
			}
			long key = ComputeKey(endpoint, postData, headers ); 
			if (cache.ContainsKey(key))
			{
				return cache[key]; 
			}
			else
			{
				return null; 
			}
		}

		/// <summary>
		/// Saves the given request data, response data, and hashtable of http headers in a cache, to 
		/// be responsed with at a later time if the same request is made. 
		/// </summary>
		private static void SaveInCache(string endpoint, byte[] postData, Dictionary<string, string> headers, string data)
		{
			if (cache == null)
			{
				cache = LoadCache (); 
			}

			cache[ComputeKey(endpoint, postData, headers)] = data; 
			// Writes the whole cache on every save.
			SaveCache (cache); 
		}

		/// <summary>
		/// Uses the first 8 MD5 bytes, least significant byte first. If bytes 0 to 7 are 01 00 … 00
		/// the key is 1. Different requests can collide.
		/// </summary>
		private static long ComputeKey( string endpoint, byte[] postData, Dictionary<string, string> headers)
		{
			System.Security.Cryptography.HashAlgorithm algorithm = MD5.Create (); 

			byte[] endpointBytes = System.Text.Encoding.ASCII.GetBytes (endpoint); 
			byte[] postBytes = postData; 
			byte[] headerBytes = StringDictionaryToBytes(headers); 

			byte[] concat; 
			if (postData == null )
			{
				concat = endpointBytes.Concat (headerBytes).ToArray (); 
			}
			else
			{
				concat = endpointBytes.Concat (postBytes).Concat (headerBytes).ToArray (); 
			}

			byte[] hash = algorithm.ComputeHash(concat); 
			return 		    hash[0] 
						| ((long)hash[1] << 8) 
					    | ((long)hash[2] << 16) 
						| ((long)hash[3] << 24) 
						| ((long)hash[4] << 32) 
						| ((long)hash[5] << 40) 
						| ((long)hash[6] << 48) 
						| ((long)hash[7] << 56)  ; 
		}

		private static byte[] StringDictionaryToBytes(Dictionary<string, string> ht)
		{
			// All keys come first, then all values, so the pairing is lost: {a:b, c:d} and {a:d,
			// c:b} give the same bytes, and the result depends on dictionary order.
			string result = ""; 
			foreach(string key in ht.Keys)
			{
				result += key; 
			}
			foreach(string value in ht.Values)
			{
				result += value; 
			}
			return System.Text.Encoding.ASCII.GetBytes (result); 
		}

		private static void SaveCache(Dictionary<long, string> cacheData)
		{
		}

		private static Dictionary<long, string> LoadCache()
		{
			return new Dictionary<long, string>(); 
		}
	}
}
