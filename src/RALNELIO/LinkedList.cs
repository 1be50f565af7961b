/*
 * Doubly linked list that recycles its nodes. AddLast and AddFirst return the node so a caller can
 * keep it as a handle (as Body keeps its world list node) and unlink it later in constant time.
 * Every removal pushes the node onto a pool for the next add, so a node returned by RemoveFirst or
 * RemoveLast is already pooled; read its item before adding again.
 */
using System.Collections;
using System.Collections.Generic;

namespace RALNELIO {
	/// <summary>
	/// List node carrying an item and its neighbours; callers keep it as a handle for Remove.
	/// </summary>
	public class LinkedListCacheNode<T> {
		public T item;
		public LinkedListCacheNode<T> prev;
		public LinkedListCacheNode<T> next;

		public LinkedListCacheNode() {
			prev = null;
			next = null;
		}
	}

	public class LinkedListCache<T> {
		private Stack<LinkedListCacheNode<T>> nodePool;
		private LinkedListCacheNode<T> first;
		private LinkedListCacheNode<T> last;
		private int count;

		public LinkedListCache() {
			nodePool = new Stack<LinkedListCacheNode<T>>();
			first = null;
			last = null;
			count = 0;
		}

		/// <summary>
		/// Pooled nodes come back with both links null, because each removal path clears them, so
		/// only the links toward the current tail need setting.
		/// </summary>
		public LinkedListCacheNode<T> AddLast(T item) {
			LinkedListCacheNode<T> node = null;
			if (nodePool.Count > 0) {
				node = nodePool.Pop();
			} else {
				node = new LinkedListCacheNode<T>();
			}
			node.item = item;
			if (last == null) {
				first = last = node;
			} else {
				last.next = node;
				node.prev = last;
				last = node;
			}
			count++;
			return node;
		}

		public LinkedListCacheNode<T> AddFirst(T item) {
			LinkedListCacheNode<T> node = null;
			if (nodePool.Count > 0) {
				node = nodePool.Pop();
			} else {
				node = new LinkedListCacheNode<T>();
			}
			node.item = item;
			if (first == null) {
				first = last = node;
			} else {
				first.prev = node;
				node.next = first;
				first = node;
			}
			count++;
			return node;
		}

		/// <summary>
		/// Returns null on an empty list. The item is left on the node, and the node is already in
		/// the pool.
		/// </summary>
		public LinkedListCacheNode<T> RemoveFirst() {
			LinkedListCacheNode<T> node = first;
			if (node != null) {
				first = first.next;
				if (first == null) {
					last = null;
				} else {
					first.prev = null;
				}
				node.next = null;
				nodePool.Push(node);
				count--;
			}
			return node;
		}

		public LinkedListCacheNode<T> RemoveLast() {
			LinkedListCacheNode<T> node = last;
			if (node != null) {
				last = last.prev;
				if (last == null) {
					first = null;
				} else {
					last.next = null;
				}
				node.prev = null;
				nodePool.Push(node);
				count--;
			}
			return node;
		}

		/// <summary>
		/// The node must currently be in this list; count drops and the node is pooled on every
		/// call. The head and tail are fixed on whichever side has no neighbour.
		/// </summary>
		public void Remove(LinkedListCacheNode<T> node) {
			if (node.prev != null) {
				node.prev.next = node.next;
			} else {
				first = node.next;
				if (first == null) {
					last = null;
				}
			}
			if (node.next != null) {
				node.next.prev = node.prev;
			} else {
				last = node.prev;
				if (last == null) {
					first = null;
				}
			}
			// Links are cleared so the next add of this pooled node starts unlinked.
			node.next = null;
			node.prev = null;
			count--;
			nodePool.Push(node);
		}

		public LinkedListCacheNode<T> GetFirst() {
			return first;
		}

		public LinkedListCacheNode<T> GetLast() {
			return last;
		}

		public int GetCount() {
			return count;
		}
	}
}
