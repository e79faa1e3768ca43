using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SelviTor.Utility
{
    /**
     * A builder for a ByteTree<T>.
     *
     * Each call to Add() has to specify the key as a sequence of bytes and the
     * T value to store.  This will store the value in a trie structure, where
     * each branch in the tree consumes a prefix of the key and where leaves in
     * the tree are of type T.  The finished structure is immutable and can be
     * shared and constructed piecewise for flexibility in its contents.
     *
     * Note that hash codes are calculated on the fly as this structure is
     * built.
     */

    public class ByteTreeBuilder : Builder<ByteTreeBuilder,ByteTreeBase>
    {
        // thread-local cache of bytestrings
        [ThreadStatic] static Dictionary<Int32,byte[]> bas;

        // thread-local cache of finished trees, keyed by content hash
        [ThreadStatic] static Dictionary<Int32,ByteTreeBase> objs;

        // thread-local cache of the constructors used by Finish()
        [ThreadStatic] static Dictionary<Type,ConstructorInfo> ctors;
        /// <summary>
        /// Reused argument array for ConstructorInfo.Invoke, so Finish does not allocate one per
        /// call; lazily created along with ctors.
        /// </summary>
        [ThreadStatic] static object[] ctorparam;

        /**
         * An entry in this trie branch.
         *
         * prefix is a non-empty sequence of bytes.
         *
         * subtree stores all of the keys that start with the bytes in the
         * prefix.  If a subtree is added with an empty prefix, its entries
         * are merged into this builder instead.
         */
        struct Entry
        {
            public byte [] prefix;
            public ByteTreeBase subtree;
        }
        List < Entry > entries = new List < Entry >();

        // cache the result of ContentHashCode() if we know it's not
        // going to change any more through this object's lifetime
        Int32 hashCode;

        public ByteTreeBuilder()
        {
        }

        /// <summary>
        /// Returns a byte array equal to arr[start..start+cnt), reusing a cached array when the
        /// hash slot holds identical bytes. A hash collision just overwrites the slot, so the cache
        /// never returns a wrong array, only misses.
        /// </summary>
        byte[] CreateBa ( byte[] arr , Int32 start , Int32 cnt )
        {
            if ( bas == null )
                bas = new Dictionary<Int32,byte[]>();

            // Seeding with the length keeps prefixes such as {0} and {0,0} apart before the bytes
            // are folded in.
            Int64 hash = cnt;
            for ( Int32 i = 0 ; i < cnt ; i++ )
                hash = hash * 287 + arr[start+i];
            Int32 hc = (Int32)(hash ^ (hash >> 19) ^ (hash >> 37));
                
            byte[] ba;
            // The length and byte comparison are required because different byte strings can share
            // a 32-bit hash.
            if ( bas.TryGetValue(hc,out ba) && ba.Length == cnt && ByteArrayTools.Compare(ba, 0, cnt, arr, start, cnt) == 0 )
                return ba;
            ba = new byte [cnt];
            for ( Int32 i = 0 ; i < cnt ; i++ )
                ba[i] = arr[start+i];
            bas[hc] = ba;
            return ba;
        }

        public override Int32 ContentHashCode ()
        {
            // Compactify sorts and merges entries and recomputes hashCode only when dirty, so the
            // hash is always for the normalized form.
            Compactify();
            return hashCode;
        }

        public override bool ContentEquals ( ByteTreeBase bt )
        {
            Compactify();
            // Compares against the compacted entries; subtrees are compared by reference, which
            // relies on Finish returning the shared instance for equal content.
            if ( HasEmpty != ByteTreeBase.HasEmpty(bt) )
                return false;
            if ( ByteTreeBase.GetSubkeys(bt).Length != entries.Count )
                return false;
            var subkeys = ByteTreeBase.GetSubkeys(bt);
            for ( var i = 0 ; i < subkeys.Length ; i++ )
            {
                var entry = entries[i];
                var subkey = subkeys[i];
                if ( ByteArrayTools.Compare(subkey,entry.prefix) != 0 )
                    return false;
                // GetSubtree walks bt with the full prefix, so a matching entry yields the exact
                // stored subtree object.
                if ( !object.ReferenceEquals(ByteTreeBase.GetSubtree(bt,entry.prefix,0,entry.prefix.Length),entry.subtree) )
                    return false;
            }
            return true;
        }

        protected override void Init ()
        {
            HasEmpty = false;
            dirty = true;
            entries.Clear();
        }
        
        public bool HasEmpty;

        /// <summary>
        /// Marks the empty key as present, meaning the node itself ends a key.
        /// </summary>
        public ByteTreeBuilder AddEmpty ()
        {
            HasEmpty = true;
            dirty = true;
            return this;
        }

        /// <summary>
        /// An empty prefix cannot be stored as an entry, so the subtree's contents are merged into
        /// this node instead.
        /// </summary>
        public ByteTreeBuilder Add ( byte [] prefarr , Int32 start , Int32 cnt , ByteTreeBase subtree )
        {
            dirty = true;
            if ( cnt == 0 )
                ByteTreeBase.AddTo(subtree,this);
            else
                entries.Add(new Entry { prefix = CreateBa(prefarr,start,cnt), subtree = subtree });
            return this;
        }

        public ByteTreeBuilder Add ( ByteTreeBase subtree )
        {
            dirty = true;
            ByteTreeBase.AddTo(subtree,this);
            return this;
        }

        public ByteTreeBuilder Add ( byte [] prefarr )
        {
            dirty = true;
            return Add(prefarr,0,prefarr.Length);
        }

        /// <summary>
        /// Adds a key that ends at a LeafEnd node; a zero-length key only sets HasEmpty.
        /// </summary>
        public ByteTreeBuilder Add ( byte [] prefarr , Int32 start , Int32 cnt )
        {
            dirty = true;
            if ( cnt == 0 )
                HasEmpty = true;
            else
                Add(prefarr,start,cnt,ByteTreeBase.LeafEnd);
            return this;
        }

        bool dirty;
        /// <summary>
        /// Normalizes entries into trie form: sorted, distinct first bytes, entries with empty
        /// subtrees dropped, keys sharing a leading byte grouped under their common prefix.
        /// Afterwards computes the content hash.
        /// </summary>
        internal void Compactify ()
        {
            if ( !dirty )
                return;
            dirty = false;
            using ( Prof.P("compactify") )
            {

                // quick check of trivial cases
                bool always_valid = true;
                // Any entry whose subtree has no empty key and no subkeys holds no keys and must
                // be removed.
                for ( Int32 i = 0 ; i < entries.Count ; i++ )
                {
                    // if there's an "empty prefix" in the subtree, we won't go down into it
                    if ( !ByteTreeBase.HasEmpty(entries[i].subtree) )
                    {
                        // if it's empty, it has to be dropped from this builder
                        if ( ByteTreeBase.GetSubkeys(entries[i].subtree).Length == 0 )
                            always_valid = false;
                    }
                }
                for ( Int32 i = 1 ; i < entries.Count ; i++ )
                {
                    // entries must be sorted with distinct first bytes
                    if ( entries[i-1].prefix[0] >= entries[i].prefix[0] )
                        always_valid = false;
                }

                // Sorting brings keys with the same first byte next to each other, so each run can
                // be merged in one pass.
                if ( !always_valid )
                {
                    // brute-force sort is pretty good :)
                    entries.Sort(
                        delegate ( Entry a , Entry b )
                        {
                            return ByteArrayTools.Compare ( a.prefix , b.prefix );
                        }
                    );

                    // n is the write index; surviving entries are packed to the front and the tail
                    // is cut off afterwards.
                    Int32 n = 0;
                    for ( Int32 i = 0 ; i < entries.Count ; )
                    {
                        // figure out the smallest length match of every key in this region
                        Int32 minmatch = entries[i].prefix.Length;
                        Int32 j;
                        // The run ends at the first key sharing no byte with entries[i]; minmatch
                        // is the shortest common prefix over the run, at least 1. Example: "abc"
                        // and "abd" give minmatch 2, so "ab" leads to a subtree holding "c" and
                        // "d".
                        for ( j = i + 1 ; j < entries.Count ; j++ )
                        {
                            Int32 match = ByteArrayTools.MatchLength(entries[i].prefix,0,entries[i].prefix.Length,
                                                                     entries[j].prefix,0,entries[j].prefix.Length);
                            if ( match == 0 )
                                break;
                            if ( match < minmatch )
                                minmatch = match;
                        }

                        // if there are any keys that share a few bytes, build that into a subtrie
                        if ( j > i + 1 )
                        {
                            // The run's suffixes go into a child builder, which compacts them
                            // recursively; a suffix of length 0 merges its subtree into the child.
                            ByteTreeBuilder bld = Builder < ByteTreeBuilder , ByteTreeBase >.Create();
                            byte [] first = CreateBa(entries[i].prefix,0,minmatch);
                            for ( ; i < j ; i++ )
                                bld.Add(entries[i].prefix,minmatch,entries[i].prefix.Length-minmatch,entries[i].subtree);
                            ByteTreeBase bt = bld.Finish<ByteTreeBase>();
                            // Drops the group if all of its subtrees turned out empty.
                            if ( ByteTreeBase.HasEmpty(bt) || ByteTreeBase.GetSubkeys(bt).Length > 0 )
                                entries[n++] = new Entry { prefix = first , subtree = bt };
                        }
                        else
                        {
                            if ( ByteTreeBase.HasEmpty(entries[i].subtree) || ByteTreeBase.GetSubkeys(entries[i].subtree).Length > 0 )
                                entries[n++] = entries[i];
                            i++;
                        }
                    }
                    // Removes the leftover slots past the packed entries.
                    entries.RemoveRange(n,entries.Count-n);
                }
            }
            
            // compute a hash code for the bag of keys in this trie using mingle(mingle(hash(prefix) + subtree.GetHashCode()) + ...)
            Int32 hc = HasEmpty ? 19088743 : 124076833;
            // The hash depends on entry order, which is sorted here, and on subtree hashes, which
            // are content hashes, so equal content gives an equal hash.
            for ( Int32 i = 0 ; i < entries.Count ; i++ )
            {
                Entry e = entries[i];
                Int32 keyhash = mingle(e.prefix.Length);
                for ( Int32 j = 0 ; j < e.prefix.Length ; j++ )
                    keyhash = keyhash * 287 + e.prefix[j];
                hc = mingle ( hc + mingle ( keyhash + e.subtree.GetHashCode() ) );
            }
            hashCode = mingle(hc);
        }
        
        /// <summary>
        /// Returns a shared tree from the thread-local cache when one with the same hash, type and
        /// content exists; otherwise builds a new T through its non-public (ByteTreeBuilder)
        /// constructor. The builder is disposed either way and must not be used afterwards.
        /// </summary>
        public T Finish < T > ()
            where T : ByteTreeBase
        {
                ByteTreeBase obj;
                Int32 hash = this.ContentHashCode();
                if ( objs == null ) objs = new Dictionary<Int32,ByteTreeBase>();
                // The type check keeps a cached base tree from being returned where a derived T
                // was asked for.
                if ( !objs.TryGetValue(hash,out obj) || !(obj is T) || !ContentEquals(obj) )
                {
                    if ( ctors == null || ctorparam == null )
                    {
                        ctors = new Dictionary<Type,ConstructorInfo>();
                        ctorparam = new object [1];
                    }
                    ConstructorInfo ctor;
                    if ( !ctors.TryGetValue ( typeof(T) , out ctor ) )
                        ctors [ typeof(T) ] = ctor = typeof(T).GetConstructor ( BindingFlags.Instance | BindingFlags.NonPublic , null , new Type [] { typeof(ByteTreeBuilder) } , null );
                    ctorparam[0] = this;
                    // A new tree replaces any cached tree with a colliding hash.
                    objs [ hash ] = obj = (ByteTreeBase) ( T ) ctor.Invoke ( ctorparam );
                }
                Dispose();
                return ( T ) ( object ) obj;
        }

        /// <summary>
        /// Multiplier and shift spread the bits, so sums of hashes don't cancel out easily.
        /// </summary>
        Int32 mingle ( Int32 a )
        {
            a *= 69069;
            return a ^ (a >> 17);
        }

        /**
         * The entries are read out by index.  GetEntry() copies the prefix
         * of the entry into the given array and returns its subtree.
         */

        public Int32 GetPrefixLength ( Int32 i )
        {
            return entries[i].prefix.Length;
        }

        /// <summary>
        /// pref must have room from start for GetPrefixLength(i) bytes.
        /// </summary>
        public ByteTreeBase GetEntry(Int32 i, byte[] pref, Int32 start)
        {
            Array.Copy(entries[i].prefix,0,pref,start,entries[i].prefix.Length);
            return entries[i].subtree;
        }
        
        public Int32 EntryCount { get { return entries . Count ; } }
    }
}
