using System;
using System.Linq;
 
namespace SelviTor.Utility
{
    /// <summary>
    /// Operations on byte arrays.
    /// </summary>
    internal static class ByteArrayTools 
    {
        /// <summary>
        /// Concatenates the given byte arrays.
        /// </summary>
        public static byte[] Cat(byte[] a, byte[] b) {
            return Enumerable.Concat(a, b).ToArray();
        }
 
        /// <summary>
        /// Returns a subset of the given array.
        /// </summary>
        public static byte[] Subarray(byte[] a, int start) {
            // Takes everything from start to the end of the array.
            return Subarray(a, start, a.Length - start);
        }
 
        /// <summary>
        /// Returns a subset of the given array.
        /// </summary>
        public static byte[] Subarray(byte[] a, int start, int len) {
            var bytes = new byte[len];
            // Array.Copy throws if start or len reach outside the source.
            Array.Copy(a, start, bytes, 0, len);
            return bytes;
        }
 
        /// <summary>
        /// Compares two byte arrays with an offset and length into each.
        /// Comparison completes when the length of the longer string is exceeded or
        /// the smaller string is less than the longer.
        /// </summary>
        public static int Compare(byte[] a, int ast, int al, byte[] b, int bst, 
int bl) {
            int discard;
            return Compare(a, ast, al, b, bst, bl, out discard);
        }
 
        /// <summary>
        /// Compares two byte arrays with an offset and length into each.
        /// Comparison completes when the length of the longer string is exceeded or
        /// the smaller string is less than the longer.
        /// </summary>
        public static int Compare(byte[] a, int ast, int al, byte[] b, 
            int bst, int bl, out int matchLength) {
 
            matchLength = 0;
 
            // Returns the first differing byte's difference; if one range is a prefix of the
            // other, the length difference decides, so the shorter sorts first.
            while(matchLength < al && matchLength < bl) {
                int diff = a[ast + matchLength] - b[bst + matchLength];
                if(diff != 0) {
                    return diff;
                } else {
                    // matchLength ends as the count of equal leading bytes.
                    matchLength++;
                }
            }
 
            return al - bl;
        }
 
        /// <summary>
        /// Returns the number of bytes that match between the two sources.
        /// </summary>
        public static int MatchLength(byte[] a, int ast, int al, byte[] b, 
            int bst, int bl) {
            int matchLength;
            Compare(a, ast, al, b, bst, bl, out matchLength);
            return matchLength;
        }
 
        /// <summary>
        /// Compares two byte arrays.
        /// Comparison completes when the length of the longer string is exceeded or
        /// the smaller string is less than the longer.
        /// </summary>
        public static int Compare(byte[] a, byte[] b) {
            int discard;
            return Compare(a, 0, a.Length, b, 0, b.Length, out discard);
        }
 
        /// <summary>
        /// Determines whether array 'a' starts with (or is equal to) 'b'
        /// </summary>
        public static bool StartsWith(byte[] a, byte[] b) {
            // True when b is a prefix of a, including equal arrays and an empty b.
            return MatchLength(a, 0, a.Length, b, 0, b.Length) == b.Length;
        }
    }
}
