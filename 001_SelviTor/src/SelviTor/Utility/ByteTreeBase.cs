namespace SelviTor.Utility
{
    using System;
    using UnityEngine;

    /**
     * An immutable set of byte strings implemented as a trie.  Trees are
     * built through ByteTreeBuilder, which shares finished trees by their
     * content, so equal trees can share storage.
     */
    public class ByteTreeBase : IEquatable < ByteTreeBase >
    {
        /**
         * Returns true if there is an empty byte array in this node.
         *
         * This would happen when the builder was given an item
         * that is a prefix of some other key in this branch.
         */
        readonly bool hasEmpty;
        /// <summary>
        /// These static accessors take the tree as an argument; a null tree throws.
        /// </summary>
        public static bool HasEmpty(ByteTreeBase bt)
        {
            return bt.hasEmpty;
        }

        /**
         * The sorted key prefixes of the branches of this node.
         */
        readonly byte[][] subkeys;
        public static byte[][] GetSubkeys(ByteTreeBase bt)
        {
            return bt.subkeys;
        }

        /**
         * The items that this node points to.
         */
        readonly ByteTreeBase[] subtrees;
        public static ByteTreeBase[] GetSubtrees(ByteTreeBase bt)
        {
            return bt.subtrees;
        }

        readonly int hc;

        /// <summary>
        /// Copies the builder's entries, which ContentHashCode has just compacted, so subkeys stay
        /// sorted with distinct first bytes.
        /// </summary>
        protected ByteTreeBase(ByteTreeBuilder bld)
        {
            hc = bld.ContentHashCode();
            using ( Prof.P("btcreate") )
            {
                Int32 l = bld.EntryCount;
                subkeys  = new byte[l][];
                subtrees = new ByteTreeBase[l];
                for ( Int32 i = 0 ; i < l ; i++ )
                {
                    subkeys[i] = new byte[ bld.GetPrefixLength ( i ) ];
                    subtrees[i] = bld.GetEntry(i,subkeys[i],0);
                }
                hasEmpty = bld.HasEmpty;
            }
        }

        /// <summary>
        /// Empty holds no keys. LeafEnd holds only the empty key and marks the end of a stored key.
        /// </summary>
        public static readonly ByteTreeBase Empty = Builder < ByteTreeBuilder , ByteTreeBase >.Create().Finish < ByteTreeBase > ();
        public static readonly ByteTreeBase LeafEnd = Builder < ByteTreeBuilder , ByteTreeBase >.Create().AddEmpty().Finish < ByteTreeBase > ();

        /// <summary>
        /// Returns bt when it already is a T; otherwise builds a T with the same contents.
        /// </summary>
        public static T Cast < T > ( ByteTreeBase bt )
            where T : ByteTreeBase
        {
            T obj = bt as T;
            if ( obj == null )
                obj = Builder < ByteTreeBuilder , ByteTreeBase >.Create().Add(bt).Finish < T > ();
            return obj;
        }

        public override bool Equals ( object obj )
        {
            return Equals ( obj as ByteTreeBase );
        }

        /// <summary>
        /// Structural equality; for trees from Finish this is normally reached only on hash
        /// collisions, since equal content shares one instance.
        /// </summary>
        public bool Equals ( ByteTreeBase obj )
        {
            if ( obj == null )
                return false;
            if ( (object) obj == (object) this )
                return true;
            if ( hasEmpty != obj.hasEmpty )
                return false;
            if ( subkeys.Length != obj.subkeys.Length )
                return false;
            if ( subtrees.Length != obj.subtrees.Length )
                return false;
            for ( Int32 i = 0 ; i < subkeys.Length ; i++ )
                if ( ByteArrayTools.Compare(subkeys[i],obj.subkeys[i]) != 0 )
                    return false;
            for ( Int32 i = 0 ; i < subtrees.Length ; i++ )
                if ( !subtrees[i] . Equals ( obj.subtrees[i] ) )
                    return false;
            return true;
        }

        public override Int32 GetHashCode()
        {
            return hc;
        }

        /**
         * Add all of the entries in the binary tree to the given
         * builder.
         */
        public static void AddTo ( ByteTreeBase bt , ByteTreeBuilder bld )
        {
            if ( HasEmpty(bt) )
                bld.HasEmpty = true;
            for ( Int32 i = 0 ; i < GetSubkeys(bt).Length ; i++ )
                bld.Add(GetSubkeys(bt)[i],0,GetSubkeys(bt)[i].Length,GetSubtrees(bt)[i]);
        }

        /**
         * Maps a string of bytes to some binary tree in this tree.
         */
        public static ByteTreeBase GetSubtree ( ByteTreeBase bt , byte [] branch )
        {
            return GetSubtree(bt,branch,0,branch.Length);
        }
        /// <summary>
        /// Returns the tree of all suffixes that follow the bytes in branch, or Empty when no key
        /// begins with them.
        /// </summary>
        public static ByteTreeBase GetSubtree ( ByteTreeBase bt , byte [] branch , Int32 start , Int32 cnt )
        {
            using ( Prof.P("subtree") )
            {
                Int32 end = start + cnt ;
                while ( start < end )
                {
                    // find a prefix that can possibly match
                    byte first = branch[start];
                    Int32 i;
                    for ( i = 0 ; true ; i++ )
                    {
                        if ( i >= bt.subkeys.Length )
                            return Empty; // no key can match
                        // Subkeys are sorted by distinct first bytes, so the first one not below
                        // the byte is the only candidate; a mismatch is caught in the byte loop
                        // below.
                        if ( bt.subkeys[i][0] >= first )
                            break;
                    }

                    // see if the rest of the bytes all match
                    byte [] pref = bt.subkeys[i];
                    Int32 j;
                    for ( j = 0 ; j < pref.Length && start < end ; j++ )
                    {
                        if ( pref[j] != branch[start] )
                            return Empty;
                        start++;
                    }

                    // move to the next subtree
                    bt = bt.subtrees[i];

                    // if this subtree is longer than possible, focus on just the part we're interested in
                    if ( j < pref.Length )
                        bt = Builder < ByteTreeBuilder , ByteTreeBase >.Create().Add(pref,j,pref.Length-j,bt).Finish<ByteTreeBase>();

                }
                return bt;
            }
        }

        /// <summary>
        /// Returns a copy of bt in which everything under branch[start..start+cnt) is replaced by
        /// subtree. With cnt 0 the whole tree is replaced.
        /// </summary>
        public static T ReplaceBranch<T> ( ByteTreeBase bt , byte [] branch , Int32 start , Int32 cnt , ByteTreeBase subtree )
            where T : ByteTreeBase
        {
            if ( cnt == 0 )
                return ByteTreeBase.Cast<T>(subtree);

            ByteTreeBuilder bld = Builder < ByteTreeBuilder , ByteTreeBase > .Create();
            bool replaced = false;
            for ( Int32 i = 0 ; i < bt.subkeys.Length ; i++ )
            {
                if ( bt.subkeys[i][0] == branch[start] )
                {
                    Int32 match = ByteArrayTools.MatchLength(bt.subkeys[i],0,bt.subkeys[i].Length,branch,start,cnt);
                    // The existing prefix is fully consumed, so the replacement recurses into its
                    // subtree with the rest of branch.
                    if ( match == bt.subkeys[i].Length )
                    {
                        bld.Add(bt.subkeys[i],0,bt.subkeys[i].Length,ReplaceBranch<ByteTreeBase>(bt.subtrees[i],branch,start+match,cnt-match,subtree));
                        replaced = true;
                    }
                    else if ( match < cnt )
                    {
                        bld.Add(bt.subkeys[i],0,bt.subkeys[i].Length,bt.subtrees[i]);
                    }
                }
                else
                {
                    bld.Add(bt.subkeys[i],0,bt.subkeys[i].Length,bt.subtrees[i]);
                }
            }
            if ( !replaced )
                bld.Add(branch,start,cnt,subtree);

            return bld.Finish<T>();
        }
    }
}
