/*
 * P ignores its label and returns one shared object whose Dispose does nothing, so using blocks
 * around it only scope their bodies.
 */
using UnityEngine;

namespace SelviTor.Utility
{
    static class Prof
    {
        static EndsampleAtDispose endsampleAtDispose = new EndsampleAtDispose();
        public static EndsampleAtDispose P(string s)
        {
           return endsampleAtDispose;
        }
        public class EndsampleAtDispose : System.IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
