using UnityEngine;

namespace SelviTor.Client.Battle
{
    /// <summary>
    /// Marks a battle actor that attacks are aimed at. AttackPoint is the spot on the actor's body
    /// that attacks hit; without one the actor's own position is used.
    /// </summary>
    public class Victim : MonoBehaviour
    {
        public Transform AttackPoint;

        /// <summary>
        /// The position within the actor's parent field, so actors laid out in the same field can
        /// be compared and mirrored in another field of the same layout.
        /// </summary>
        public Vector3 GetAttackPosition()
        {
            if (AttackPoint == null)
            {
                return transform.localPosition;
            }

            return transform.parent.InverseTransformPoint(AttackPoint.position);
        }
    }
}
