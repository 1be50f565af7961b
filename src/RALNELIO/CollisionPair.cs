/*
 * Keeps shape pairs that stay in contact across frames. StartCheck advances the frame id,
 * SetCollisionPair inserts or refreshes a pair stamped with that id, and EndCheck ends pairs that
 * were not refreshed and reports the rest. Each pair sits in four intrusive doubly linked lists:
 * the active list, one hash bucket and the contact list of each shape. Nodes and pairs are pooled
 * and reused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace RALNELIO {
	public class CollisionPair {
		public Shape shapeA;
		public Shape shapeB;
		public float existingTime;
		public Vector2 normal;
		public Vector2 hitOffsetA;
		public Vector2 hitOffsetB;

		/// <summary>
		/// Built by GetKey from the two ids after SetCollisionPair orders them so shapeA has the
		/// lower id; frameId is the last frame the pair was seen.
		/// </summary>
		public int key;
		public int frameId;
		/// <summary>
		/// The node holding this pair in each list, kept so RemoveContact can unlink it without
		/// searching.
		/// </summary>
		public CollisionPairNode activeRef;
		public CollisionPairNode activeHashRef;
		public CollisionPairNode shapeARef;
		public CollisionPairNode shapeBRef;

		public CollisionPair() {
			Reset();
		}

		/// <summary>
		/// Leaves key, frameId and existingTime as they were; SetCollisionPair writes all three
		/// when it reuses a pair.
		/// </summary>
		public void Reset() {
			shapeA = null;
			shapeB = null;
			activeRef = null;
			activeHashRef = null;
			shapeARef = null;
			shapeBRef = null;
		}
	}

	public class CollisionPairNode {
		public CollisionPair value;
		public CollisionPairNode next;
		public CollisionPairNode prev;

		public CollisionPairNode() {
			Reset();
		}

		public void Reset() {
			value = null;
			next = null;
			prev = null;
		}
	}

	public class CollisionPairMap {
		/// <summary>
		/// Number of hash buckets; each bucket is a linked list of pair nodes.
		/// </summary>
		private const int TABLE_SIZE = 1024;
		private CollisionPairNode[] table;
		private CollisionPairNode activeRoot;
		private Stack<CollisionPairNode> freeNodes;
		private Stack<CollisionPair> freePairs;
		/// <summary>
		/// Starts at 0 and rises once per StartCheck; pairs stamped with an older value are treated
		/// as ended in EndCheck.
		/// </summary>
		private int frameId;

		public CollisionPairMap() {
			freeNodes = new Stack<CollisionPairNode>();
			freePairs = new Stack<CollisionPair>();
			table = new CollisionPairNode[TABLE_SIZE];
			for (int i = 0; i < TABLE_SIZE; i++) {
				table[i] = null;
			}
			activeRoot = null;
		}

		private CollisionPairNode GetNode() {
			if (freeNodes.Count > 0) {
				return freeNodes.Pop();
			}
			return new CollisionPairNode();
		}

		private void ReturnNode(CollisionPairNode node) {
			node.Reset();
			freeNodes.Push(node);
		}

		private CollisionPair GetPair() {
			if (freePairs.Count > 0) {
				return freePairs.Pop();
			}
			return new CollisionPair();
		}

		private void ReturnPair(CollisionPair pair) {
			pair.Reset();
			freePairs.Push(pair);
		}

		private int GetKey(Shape shapeA, Shape shapeB) {
			// Ids 3 and 7 give 3 * 1024 + 7 = 3079; keys are distinct while both ids stay below
			// MAX_INDEX_VALUE.
			return shapeA.id * Constants.MAX_INDEX_VALUE + shapeB.id;
		}

		private int GetHash(int key) {
			// 3079 % 1024 = 7. With both sizes at 1024 the bucket is just shapeB's id modulo 1024.
			return key % TABLE_SIZE;
		}

		public void StartCheck() {
			frameId++;
		}

		/// <summary>
		/// Body B is told the stored normal and body A its negation, so each side gets its own
		/// direction. Nothing is reported when either shape has no body.
		/// </summary>
		private void ReportPair(CollisionPair pair) {
			Body bodyA = pair.shapeA.GetBody();
			Body bodyB = pair.shapeB.GetBody();
			if (bodyA != null && bodyB != null) {
				bodyB.ReportCollision(bodyA, pair.shapeB, pair.normal, pair.hitOffsetB, pair.existingTime);
				bodyA.ReportCollision(bodyB, pair.shapeA, -pair.normal, pair.hitOffsetA, pair.existingTime);
			}
		}

		private void ReportEndPair(CollisionPair pair) {
			Body bodyA = pair.shapeA.GetBody();
			Body bodyB = pair.shapeB.GetBody();
			if (bodyA != null && bodyB != null) {
				bodyB.ReportCollisionEnd(bodyA);
				bodyA.ReportCollisionEnd(bodyB);
			}
		}

		private CollisionPair FindPair(int key) {
			int hash = GetHash(key);
			for (CollisionPairNode node = table[hash]; node != null; node = node.next) {
				CollisionPair pair = node.value;
				if (pair.key == key) {
					return pair;
				}
			}
			return null;
		}

		/// <summary>
		/// The next node is saved before any removal because RemoveContact resets the node's links.
		/// Pairs missed this frame get end reports and go back to the pool; the rest are reported
		/// and age by timeStep. A pair new this frame is reported here with existingTime 0.
		/// </summary>
		public void EndCheck(float timeStep) {
			CollisionPairNode node = activeRoot;
			while (node != null) {
				CollisionPairNode next = node.next;
				CollisionPair pair = node.value;
				if (pair.frameId < frameId) {
					ReportEndPair(pair);
					RemoveContact(pair);
					ReturnPair(pair);
				} else {
					ReportPair(pair);
					pair.existingTime += timeStep;
				}
				node = next;
			}
		}

		/// <summary>
		/// Child shapes are replaced by their parents so contacts are tracked per parent shape.
		/// Ordering by id, with the normal and offsets swapped to match, makes (A, B) and (B, A)
		/// one pair with one orientation.
		/// </summary>
		public void SetCollisionPair(Shape shapeA, Shape shapeB, Vector2 normal, Vector2 hitOffsetA, Vector2 hitOffsetB) {
			Shape tmpShape = shapeA.GetParent();
			if (tmpShape != null) {
				shapeA = tmpShape;
			}
			tmpShape = shapeB.GetParent();
			if (tmpShape != null) {
				shapeB = tmpShape;
			}
			if (shapeA.id > shapeB.id) {
				tmpShape = shapeA;
				shapeA = shapeB;
				shapeB = tmpShape;
				normal = -normal;
				Vector2 tmpOffset = hitOffsetA;
				hitOffsetA = hitOffsetB;
				hitOffsetB = tmpOffset;
			}
			int key = GetKey(shapeA, shapeB);
			CollisionPair pair = FindPair(key);
			// existingTime starts at 0 only for a new pair; a pair that is found again keeps its
			// accumulated time.
			if (pair == null) {
				// new pair found
				pair = GetPair();
				pair.key = key;
				pair.shapeA = shapeA;
				pair.shapeB = shapeB;
				pair.existingTime = 0f;
				AddContact(pair);
			}
			pair.normal = normal;
			pair.hitOffsetA = hitOffsetA;
			pair.hitOffsetB = hitOffsetB;
			pair.frameId = frameId;
		}

		/// <summary>
		/// Pushes at the head. root is passed by ref so the active root, a table slot or a shape's
		/// ContactListRoot is updated in place.
		/// </summary>
		private CollisionPairNode AddNode(CollisionPair pair, ref CollisionPairNode root) {
			CollisionPairNode node = GetNode();
			node.value = pair;
			if (root != null) {
				root.prev = node;
				node.next = root;
			}
			root = node;
			return node;
		}

		/// <summary>
		/// A node with no prev is the head, so the root moves to the next node. The node goes back
		/// to the pool only after it has been unlinked.
		/// </summary>
		private void RemoveNode(CollisionPairNode node, ref CollisionPairNode root) {
			if (node.prev != null) {
				node.prev.next = node.next;
			} else {
				root = node.next;
			}
			if (node.next != null) {
				node.next.prev = node.prev;
			}
			ReturnNode(node);
		}

		private void AddContact(CollisionPair pair) {
			pair.activeRef = AddNode(pair, ref activeRoot);
			pair.activeHashRef = AddNode(pair, ref table[GetHash(pair.key)]);
			pair.shapeARef = AddNode(pair, ref pair.shapeA.ContactListRoot);
			pair.shapeBRef = AddNode(pair, ref pair.shapeB.ContactListRoot);
		}

		private void RemoveContact(CollisionPair pair) {
			RemoveNode(pair.activeRef, ref activeRoot);
			RemoveNode(pair.activeHashRef, ref table[GetHash(pair.key)]);
			RemoveNode(pair.shapeARef, ref pair.shapeA.ContactListRoot);
			RemoveNode(pair.shapeBRef, ref pair.shapeB.ContactListRoot);
		}

		/// <summary>
		/// Ends every contact of one shape, reporting each end first. next is read before
		/// RemoveContact resets the node.
		/// </summary>
		public void RemoveAllShapeContacts(Shape shape) {
			CollisionPairNode node = shape.ContactListRoot, next;
			while (node != null) {
				next = node.next;
				CollisionPair pair = node.value;
				ReportEndPair(pair);
				RemoveContact(pair);
				ReturnPair(pair);
				node = next;
			}
		}
	}
}
