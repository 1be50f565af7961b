/*
 * Fixed-size pool of T indexed by slot. Ids of returned items go on a stack and are handed out
 * first. Otherwise a cursor walks the slots, creating each item lazily with its slot as id, and
 * wraps to slot 0 after maxItems.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RALNELIO {
	public class ArrayCache<T> where T : ArrayCacheItem, new() {
		private T[] pool = null;
		private int maxItems = 0;
		private int curId = 0;
		private Stack<int> freeIdList = null;

		public ArrayCache(int maxItems) {
			this.maxItems = maxItems;
			pool = new T[maxItems];
			for (int i = 0; i < maxItems; i++) {
				pool[i] = null;
			}
			freeIdList = new Stack<int>();
			curId = 0;
		}

		public T GetItem() {
			T item = null;
			if (freeIdList.Count > 0) {
				int id = freeIdList.Pop();
				return pool[id];
			}
			item = pool[curId];
			if (item == null) {
				item = new T();
				item.id = curId;
				pool[curId] = item;
			}
			// With maxItems 4 the cursor yields 0, 1, 2, 3 and then 0 again, returning whatever
			// item already sits there.
			curId = (curId + 1) % maxItems;
			return item;
		}

		public void ReturnItem(T item) {
			freeIdList.Push(item.id);
			item.Reset();
		}
	}
}
