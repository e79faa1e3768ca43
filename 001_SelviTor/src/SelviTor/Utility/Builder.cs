/*
 * Pools builder objects per thread. Create reuses a pooled instance or makes a new one, then calls
 * Init; Dispose returns the instance while the pool holds fewer than 100. An object must not be
 * used after Dispose, since a later Create may hand it out again.
 */
using System.Collections.Generic;

namespace SelviTor.Utility
{
	public abstract class Builder<This, O> : System.IDisposable, IBuilder<O> where This : Builder<This, O>, new()
	{
		[System.ThreadStatic]
		public static Stack<This> pool;
		public static This Create()
		{
			// Created lazily because a ThreadStatic field initializer would run only for the first
			// thread.
			if (pool == null) pool = new Stack<This>();
			
			var packet = pool.Count == 0 ? new This() : pool.Pop();
			packet.Init();
			return packet;
		}
		
		public abstract int ContentHashCode();
		public abstract bool ContentEquals(O i);
		
		#region IDisposable
		public void Dispose()
		{
			if(pool.Count < 100)
			{
				pool.Push(this as This);
			}
		}
		#endregion
		
		protected abstract void Init();
	}
}
