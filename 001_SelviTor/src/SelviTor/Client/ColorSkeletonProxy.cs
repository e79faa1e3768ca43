/*
 * Each frame, this writes the public Color and AlphaFade fields into the _ColorizeColor and
 * _AlphaFade properties of this object's renderer material.
 */
using UnityEngine;

namespace SelviTor.Client
{
    public class ColorSkeletonProxy : MonoBehaviour
    {
        // exposed shader properties on SkeletonAnimator
        public Color Color;
        public float AlphaFade = 1f;
        
        Renderer renderer;
        Material materialClone;

        public void Awake()
        {
            renderer = GetComponent<Renderer>();
        }

        public void LateUpdate()
        {
            // On the first LateUpdate, the renderer gets its own copy of the material. Later
            // writes then change only this object, and that one copy is reused every frame.
            if ( materialClone == null )
            {
                materialClone = new Material(renderer.material);
                renderer.material = materialClone;
            }

            materialClone.SetColor("_ColorizeColor", Color);
            materialClone.SetFloat("_AlphaFade", AlphaFade);
            renderer.material = materialClone;
        }
    }
}
