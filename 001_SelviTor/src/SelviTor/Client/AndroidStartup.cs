using UnityEngine;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System;
using UnityEngine.SceneManagement;

namespace SelviTor.Client {
	/// <summary>
	/// Checks the expansion files at launch, downloads them again up to a few times if the check
	/// fails, then loads the main scene.
	/// </summary>
	public class AndroidStartup : BaseBehaviour 
	{
		/// <summary>
		/// Returns the MD5 of the file as 32 lowercase hex digits with no dashes, the same form the
		/// check file is expected to hold.
		/// </summary>
		private string ComputeHash(string fName)
		{
			using (var md5 = MD5.Create())
			{
				using (var stream = File.OpenRead(fName))
				{
					return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLower();
				}
			}
		}
		
		private string ReadFirstLine(string fName)
		{
			using (StreamReader sr = new StreamReader(fName))
			{
				// The first line is trimmed so a trailing newline or spaces do not break the hash
				// comparison.
				return sr.ReadLine().Trim();
			}
		}
		
		string GetMainOBBPath() 
		{
			return GooglePlayDownloader.GetMainOBBPath(GooglePlayDownloader.GetExpansionFilePath());
		}
		
		string GetPatchOBBPath() 
		{
			return GooglePlayDownloader.GetPatchOBBPath(GooglePlayDownloader.GetExpansionFilePath());
		}		
		
		bool ObbExists()
		{
			// Both files must be present, because the patch file holds the expected hash for the
			// main file.
			return ((GetMainOBBPath() != null) && (GetPatchOBBPath() != null));
		}
		
		bool CheckObb()
		{
			var mainObb = GetMainOBBPath();
			var patchObb = GetPatchOBBPath();
			if ((mainObb == null) || (patchObb == null)) {
				PlayerPrefs.DeleteKey("validobbsize");
				return false;
			}
			
			// A cached size that matches the current main file skips rehashing the large file on
			// every launch.
			if (PlayerPrefs.HasKey("validobbsize") && (PlayerPrefs.GetInt("validobbsize") == new FileInfo(mainObb).Length)) {
				return true;				
			}

			// we need to do our cache invalidation.
			PlayerPrefs.DeleteKey("validobbsize");
			
			var computedHash = ComputeHash(mainObb);
			var validHash = ReadFirstLine(patchObb);
			
			if (computedHash == validHash) {
				// Caches the file size as an int, so a file over int.MaxValue bytes would never
				// match and gets rehashed each time.
				PlayerPrefs.SetInt("validobbsize", (int)new FileInfo(mainObb).Length);
				return true;
			}
			
			return false;
		}
		
		void GetObb()
		{
			// delete the obbs if they exist
			var mainObb = GetMainOBBPath();
			var patchObb = GetPatchOBBPath();
			// Old files are removed first so the wait loop below only ends once a new download has
			// produced both files.
			if (mainObb != null) File.Delete(mainObb);
			if (patchObb != null) File.Delete(patchObb);
			
			GooglePlayDownloader.FetchOBB();
		}
			
		// Use this for initialization
		public IEnumerator Start ()
		{
			// if initresx und initresy exist in the prefs, then we use it
			if (PlayerPrefs.HasKey("initresx") && PlayerPrefs.HasKey("initresy")) {
				Screen.SetResolution(PlayerPrefs.GetInt("initresx"), PlayerPrefs.GetInt("initresy"), true);
			}
			
			var obbcount = 0;

			// The count rises after each download, so up to five downloads happen before the start
			// gives up.
			while (!CheckObb()) {
				if (obbcount > 3) {
					// we've tried to download the obb several times, we'll give up for now
					yield break;
				}	
				
				GetObb();
			
				// wait while it's invalid
				while (!ObbExists()) {
					// Polls once per frame until the downloader has written both files.
					yield return null;
				}			

				obbcount++;
			}
			
			// Go straight into the main game scene
			SceneManager.LoadScene("Main");
		}
	}
}
