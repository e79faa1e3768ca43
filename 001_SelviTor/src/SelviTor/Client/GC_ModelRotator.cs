/*
 * Spins this object each frame, after Update, at separate X, Y and Z speeds in degrees per second,
 * scaled by frame time; an axis with speed zero is skipped.
 */
using UnityEngine;

namespace SelviTor.Client {

    public class GC_ModelRotator : MonoBehaviour {

        public float speedX;
        public float speedY;
        public float speedZ;

        protected void LateUpdate() {
            if (speedX != 0.0f) {
                transform.Rotate(Vector3.right * Time.deltaTime * speedX);
            }
            if (speedY != 0.0f) {
                transform.Rotate(Vector3.up * Time.deltaTime * speedY);
            } if (speedZ != 0.0f) {
                transform.Rotate(Vector3.forward * Time.deltaTime * speedZ);
            }
        }
    }
}
