/*
 * Starts the Facebook SDK when this object awakes. If the SDK is not initialized yet, it calls
 * Init and activates the app from the callback. If the SDK is already initialized, it activates
 * the app at once. A failed init is only logged.
 */
using UnityEngine;

namespace SelviTor.Client {

    public class FacebookLauncher : MonoBehaviour {

        private void Awake() {
            if (!Facebook.Unity.FB.IsInitialized) {
                Facebook.Unity.FB.Init(InitCallback);
            }
            else {
                Facebook.Unity.FB.ActivateApp();
            }
        }

        private void InitCallback() {
            if (Facebook.Unity.FB.IsInitialized) {
                Facebook.Unity.FB.ActivateApp();
            }
            else {
                Debug.Log("Failed to Initialize the Facebook SDK");
            }
        }
    }
}
