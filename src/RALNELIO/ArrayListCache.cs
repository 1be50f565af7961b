/*
 * A grow-only pool of ArrayCacheItem objects. AddLast hands out the next slot, reusing an object
 * kept from before the last Clear when there is one. Clear resets the active items and zeroes the
 * count but keeps every object.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RALNELIO
{
	public class ArrayCacheItem
	{
		public int id;
		
		public ArrayCacheItem( ) 
		{
		}
		
		/// <summary>
		/// Does nothing here; subclasses override it to clear their state before reuse.
		/// </summary>
		public virtual void Reset( ) 
		{
		}
	}
	
	public class ArrayListCache<T> where T : ArrayCacheItem, new() 
	{	
		private int curId;
		private List<T> items;
		private int numItems;
		private int numCacheItems;
		
		public ArrayListCache()
		{
			items = new List<T>( );
			curId = 0;
			numItems = 0;
			numCacheItems = 0;
		}
		
		public T AddLast( ) 
		{
			if ( numItems < numCacheItems ) 
			{
				return items[ numItems++ ];
			}
			T v = new T( );
			ArrayCacheItem acv = v;
			// curId grows together with the list, so each id equals the item's list index.
			acv.id = curId++;
			items.Add( v );
			numItems++;
			numCacheItems++;
			return v;
		}
		
		public int GetNumItems( ) 
		{
			return numItems;
		}
		
		public T GetItemAt( int id ) 
		{
			// Indexes the whole backing list, not only the first GetNumItems items.
			return items[ id ];
		}
		
		public void Clear( ) 
		{
			for ( int i = 0; i < numItems; ++i ) 
			{
				items[ i ].Reset( );
			}
			numItems = 0;
		}
	}
}
