/*
 * Two- and three-key dictionaries built from nested Dictionary instances. Dict2 maps k1 to an
 * inner dictionary keyed by k2, and Dict3 maps k1 to a Dict2. The setters create missing inner
 * levels on demand. TryGetValue and the getters never create anything, and the getters throw
 * KeyNotFoundException when any level lacks its key.
 */
namespace SelviTor.Utility
{
  using System.Collections.Generic;

  class Dict2<K1,K2,V>
  {
    Dictionary<K1,Dictionary<K2,V>> d = new Dictionary<K1,Dictionary<K2,V>>();
    public V this [ K1 k1 , K2 k2 ]
    {
      get
      {
        V v;
        if ( TryGetValue ( k1 , k2 , out v ) )
          return v;
        throw new KeyNotFoundException();
      }
      set
      {
        Dictionary<K2,V> subd;
        if ( !d . TryGetValue ( k1 , out subd ) )
          d[k1] = subd = new Dictionary<K2,V>();
        // Setting an existing key pair overwrites its value.
        subd[k2] = value;
      }
    }
    public bool TryGetValue ( K1 k1 , K2 k2 , out V val )
    {
      // The && stops at the first missing level, so val stays default(V) when k1 is absent.
      val = default(V);
      Dictionary<K2,V> subd;
      return d . TryGetValue ( k1 , out subd ) && subd . TryGetValue ( k2 , out val );
    }
  }

  class Dict3<K1,K2,K3,V>
  {
    Dictionary<K1,Dict2<K2,K3,V>> d = new Dictionary<K1,Dict2<K2,K3,V>>();
    public V this [ K1 k1 , K2 k2 , K3 k3 ]
    {
      get
      {
        V v;
        if ( TryGetValue ( k1 , k2 , k3 , out v ) )
          return v;
        throw new KeyNotFoundException();
      }
      set
      {
        Dict2<K2,K3,V> subd;
        if ( !d . TryGetValue ( k1 , out subd ) )
          d[k1] = subd = new Dict2<K2,K3,V> ();
        subd[k2,k3] = value;
      }
    }
    public bool TryGetValue ( K1 k1 , K2 k2 , K3 k3 , out V val )
    {
      val = default(V);
      Dict2<K2,K3,V> subd;
      return d . TryGetValue ( k1 , out subd ) && subd . TryGetValue ( k2 , k3 , out val );
    }
  }
}
