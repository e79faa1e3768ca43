/*
 * Stores a set of strings as UTF-8 byte sequences in the byte tree of its base class and reads
 * them back as strings. A key-value entry is held as a single string: the escaped key, then '=',
 * then the value. Subtree(key) therefore yields the tree of that key's values. Key lookups are
 * cached per thread in fixed-size tables, and string-to-byte conversions are memoized in static
 * dictionaries. Union and Create build trees through the builder, while the replace methods return
 * what ReplaceBranch produces.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace SelviTor.Utility
{
    public class StrTree : ByteTreeBase, IEnumerable<string>
    {
        protected StrTree(ByteTreeBuilder bld) : base(bld)
        {
        }

        /// <summary>
        /// Both caches keep every string ever converted, keyed by the source string. rawbytemapper
        /// holds plain UTF-8 and bytemapper holds the escaped key form.
        /// </summary>
        static Dictionary<string, byte[]> rawbytemapper = new Dictionary<string, byte[]>();
        static Dictionary<string, byte[]> bytemapper = new Dictionary<string, byte[]>();

        /// <summary>
        /// A builder finished with nothing added. RemoveKey and RemoveRaw replace a branch with it.
        /// </summary>
        public static readonly StrTree Empty = Builder<ByteTreeBuilder, ByteTreeBase>.Create().Finish<StrTree>();

        IEnumerator<string> IEnumerable<string>.GetEnumerator()
        {
            foreach (byte[] ba in Values)
            {
                yield return ToStr(ba);
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<string>)this).GetEnumerator();
        }

        /// <summary>
        /// Escaping '%' first and then '=' leaves the appended '=' as the only unescaped one, so a
        /// key cannot run into its value. For example, "a=b" becomes the bytes of "a%3Db=". The
        /// result is cached, so callers share the same array.
        /// </summary>
        public static byte[] ToKeyBytes(string s)
        {
            byte[] strb;
            if (!bytemapper.TryGetValue(s, out strb))
            {
                bytemapper[s] = strb = Encoding.UTF8.GetBytes(s.Replace("%", "%25").Replace("=", "%3D") + "=");
            }
            return strb;
        }
        /// <summary>
        /// Unlike ToKeyBytes, it adds no escaping and no '='. It is used for whole values and raw
        /// prefixes.
        /// </summary>
        public static byte[] ToRawBytes(string s)
        {
            byte[] strb;
            if (!rawbytemapper.TryGetValue(s, out strb))
            {
                rawbytemapper[s] = strb = Encoding.UTF8.GetBytes(s);
            }
            return strb;
        }

        public static string ToStr(byte[] b, int start, int len)
        {
            return ToStr(ByteArrayTools.Subarray(b, start, len));
        }
        public static string ToStr(byte[] b)
        {
            return Encoding.UTF8.GetString(b);
        }

        public static StrTree CreateRaw(string src)
        {
            return Builder<ByteTreeBuilder, ByteTreeBase>.Create().Add(ToRawBytes(src)).Finish<StrTree>();
        }
        public static StrTree CreateRaw(IEnumerable<string> src)
        {
            ByteTreeBuilder bld = Builder<ByteTreeBuilder, ByteTreeBase>.Create();
            foreach (string s in src)
            {
                byte[] b = ToRawBytes(s);
                bld.Add(b, 0, b.Length);
            }
            return bld.Finish<StrTree>();
        }

        struct subtreecachedata {
            public StrTree parent;
            public string key;
            public StrTree child;
        }

        /// <summary>
        /// ThreadStatic gives each thread its own table. The table is created lazily because a
        /// field initializer would only run on one thread.
        /// </summary>
        [ThreadStatic]
        static subtreecachedata[] subtreecache;
        public StrTree Subtree(string key)
        {
            using (Prof.P("strtree.subtree"))
            {
                if (subtreecache == null) {
                    subtreecache = new subtreecachedata[65536];
                }
                const int cacheEntryPower = 16;
                const int cacheMask = (1 << cacheEntryPower) - 1;
                // The two hashes are mixed with odd multipliers, shifted right by 9 and masked to
                // 16 bits, which gives a slot in 0..65535; the mask also clears any sign the shift
                // kept. Each slot holds one entry, so colliding lookups overwrite each other and
                // are recomputed the next time.
                int cacheIndex = ((this.GetHashCode() * 997) ^ (key.GetHashCode() * 929)) >> 9 & cacheMask;
                subtreecachedata cache = subtreecache[cacheIndex];
                // A hit needs the same tree instance and an equal key. An empty slot has a null
                // parent, so it misses before the key is compared.
                if (cache.parent != this || cache.key != key && !cache.key.Equals(key))
                {
                    using (Prof.P("uncached"))
                    {
                        using (Prof.P(key))
                        {
                            // On a miss, the subtree under the escaped key bytes is computed and
                            // stored in the slot.
                            cache = new subtreecachedata {
                                parent = this, key = key,
                                child = Cast<StrTree>(GetSubtree(this, ToKeyBytes(key)))
                            };
                            subtreecache[cacheIndex] = cache;
                        }
                    }
                }
                return cache.child;
            }
        }
        
        [ThreadStatic]
        static subtreecachedata[] rawsubtreecache;
        /// <summary>
        /// Uses the same caching as Subtree, in a separate table, but looks up the plain UTF-8
        /// bytes of the prefix with no escaping and no '=' appended.
        /// </summary>
        public StrTree RawSubtree(string prefix)
        {
            using (Prof.P("strtree.subtree"))
            {
                if (rawsubtreecache == null) {
                    rawsubtreecache = new subtreecachedata[65536];
                }
                const int cacheEntryPower = 16;
                const int cacheMask = (1 << cacheEntryPower) - 1;
                int cacheIndex = ((this.GetHashCode() * 997) ^ (prefix.GetHashCode() * 929)) >> 9 & cacheMask;
                subtreecachedata cache = rawsubtreecache[cacheIndex];
                if (cache.parent != this || cache.key != prefix && !cache.key.Equals(prefix))
                {
                    using (Prof.P("uncached"))
                    {
                        using (Prof.P(prefix))
                        {
                            cache = new subtreecachedata {
                                parent = this, key = prefix,
                                child = Cast<StrTree>(GetSubtree(this, ToRawBytes(prefix)))
                            };
                            rawsubtreecache[cacheIndex] = cache;
                        }
                    }
                }
                return cache.child;
            }
        }
        
        public StrTree Union(string another)
        {
            return Union(CreateRaw(another));
        }
        public StrTree Union(IEnumerable<string> another)
        {
            return Union(CreateRaw(another));
        }
        /// <summary>
        /// Adds both trees to a fresh builder and finishes it as a StrTree.
        /// </summary>
        public StrTree Union(StrTree another)
        {
            return Builder<ByteTreeBuilder, ByteTreeBase>.Create().Add(this).Add(another).Finish<StrTree>();
        }
        public StrTree RemoveKey(string prefix)
        {
            return ReplaceKey(prefix, Empty);
        }
        public StrTree ReplaceKey(string prefix, string value)
        {
            return ReplaceKey(prefix, CreateRaw(value));
        }
        /// <summary>
        /// The escaped key ends in '=', so replacing key "a" works on the branch under "a=" and
        /// does not reach entries of a longer key such as "ab". RemoveKey passes Empty.
        /// </summary>
        public StrTree ReplaceKey(string prefix, StrTree value)
        {
            using (Prof.P("replacekey"))
            {
                byte[] b = ToKeyBytes(prefix);
                return ReplaceBranch<StrTree>(this, b, 0, b.Length, value);
            }
        }
        public StrTree RemoveRaw(string prefix)
        {
            return ReplaceRaw(prefix, Empty);
        }
        public StrTree ReplaceRaw(string prefix, StrTree value)
        {
            using (Prof.P("replaceraw"))
            {
                byte[] b = ToRawBytes(prefix);
                return ReplaceBranch<StrTree>(this, b, 0, b.Length, value);
            }
        }
        
        /// <summary>
        /// Walks the tree depth first. A node that ends a value yields the bytes collected so far;
        /// then each subkey's bytes are appended before recursing into its subtree. For example,
        /// subkeys "a=" and then "1" yield "a=1".
        /// </summary>
        IEnumerable<byte[]> ValuesWithPref(byte[] pref)
        {
            if (HasEmpty(this)) {
                yield return pref;
            }
            for (int i=0; i<GetSubkeys(this).Length; ++i) {
                foreach (byte[] v in Cast<StrTree>(GetSubtrees(this)[i]).ValuesWithPref(
                    ByteArrayTools.Cat(pref, GetSubkeys(this)[i])))
                {
                    yield return v;
                }
            }
        }
        IEnumerable<byte[]> Values { get { return ValuesWithPref(new byte[0]); } }
        
        /// <summary>
        /// Accepts a node that holds exactly one value: the empty value when it has no subkeys but
        /// ends a value, or its only subkey when it does not end a value. Any other shape throws
        /// InvalidOperationException, which GetStringValue and GetIntValue catch.
        /// </summary>
        byte[] SingleValue
        {
            get
            {
                if (GetSubkeys(this).Length == 0)
                {
                    if (!HasEmpty(this))
                    {
                        throw new InvalidOperationException("no bytetree value not found");
                    }
                    return new byte[0];
                }
                if (GetSubkeys(this).Length == 1 && !HasEmpty(this))
                {
                    return GetSubkeys(this)[0];
                }
                throw new InvalidOperationException("too many values in bytetree");
            }
        }
        public string StringValue
        {
            get { return ToStr(SingleValue); }
        }
        public int IntValue
        {
            get
            {
                byte[] v = SingleValue;
                int r = 0;
                // Non-digit bytes are skipped and a leading '-' negates the result. For example,
                // "-12" gives -12 and "1a2" gives 12.
                foreach (byte b in v) if (b >= '0' && b <= '9') r = r * 10 + b - '0';
                return v[0] == '-' ? -r : r;
            }
        }
        
        /// <summary>
        /// Places the values under the escaped key, so Subtree(key) on the result reaches them.
        /// </summary>
        public static StrTree Create(string key, StrTree values)
        {
            byte[] b = ToKeyBytes(key);
            return Builder<ByteTreeBuilder, ByteTreeBase>.Create().Add(b, 0, b.Length, values).Finish<StrTree>();
        }
        /// <summary>
        /// Takes the text before the first '=' of every stored string that has one, removes
        /// duplicates and sorts. Keys stay in escaped form, so a key "a=b" is listed as "a%3Db".
        /// </summary>
        public IEnumerable<string> Keys
        { get {
            return (from v in this
                    where v.Contains('=')
                    select v.Substring( 0, v.IndexOf( '=' )))
                   .Distinct()
                   .OrderBy(x => x); } }

        public T GetTreeValue<T>(string key) where T : StrTree
        {
            return Cast<T>(Subtree(key));
        }

        /// <summary>
        /// True when the key's subtree holds any value, including an empty one.
        /// </summary>
        public bool ContainsKey(string key)
        {
            StrTree sub = Subtree(key);
            return HasEmpty(sub) || GetSubkeys(sub).Length > 0;
        }
        /// <summary>
        /// On failure, rethrows with the key and every stored string, one per line, to show what
        /// the tree held.
        /// </summary>
        public string GetStringValue(string key) {
            try {
                return Subtree(key).StringValue;
            } catch (InvalidOperationException) {
                throw new InvalidOperationException(
                    Str.Format( "strtree value not found for key {0}{1}", key,
                    this.Aggregate( string.Empty, (s,v) => s + "\n" + v)));
            }
        }
        public int GetIntValue(string key) {
            try {
                return Subtree(key).IntValue;
            } catch (InvalidOperationException) {
                throw new InvalidOperationException(
                    Str.Format( "strtree value not found for key {0}{1}", key,
                    this.Aggregate( string.Empty, (s,v) => s + "\n" + v)));
            }
        }
    }
}
