/*
 * A dynamic bounding-volume tree over 2D boxes. Each stored object is a leaf holding its userData
 * and a fat box, enlarged by Constants.FAT_AABB_EXTENSION. Each internal node holds the union of
 * its two children and a height. CreateNode, MoveNode and DestroyNode go through InsertLeaf and
 * RemoveLeaf, which refit boxes and rebalance by rotation on the way up. Node objects are pooled
 * in one list, and Query, RayCast and QueryAllPairs walk the tree with a shared stack, reporting
 * leaves through callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALNELIO
{	
	public class AABBTreeNode<T> where T : class
	{
		public AABB aabb;
		public AABBTreeNode <T> parent;
		public AABBTreeNode <T> left;
		public AABBTreeNode <T> right;
		/// <summary>
		/// Slot of this node in the tree's pool; it changes when another node is freed, so it is no
		/// stable handle.
		/// </summary>
		public int id;
		/// <summary>
		/// 0 for a leaf, and 1 plus the taller child's height for an internal node; FreeNode sets
		/// it to -1.
		/// </summary>
		public int height;
		public T userData;
		
		public AABBTreeNode( ) 
		{
			aabb = new AABB( );
		}
		
		/// <summary>
		/// Internal nodes always receive both children together, so checking left alone is enough.
		/// </summary>
		public bool IsLeaf( )
		{
			return left == null;
		}
	}
	
	public class AABBTree<T> where T : class
	{
		/// <summary>
		/// Entries below numNodes are in use, and entries from numNodes on are freed objects kept
		/// for reuse.
		/// </summary>
		private List<AABBTreeNode<T>> nodes;
		private AABBTreeNode<T> root;
		private int numNodes;
		/// <summary>
		/// Counts stored objects only, while numNodes also counts internal nodes.
		/// </summary>
		private int numLeafNodes;
		private AABB tmpAABB;
		/// <summary>
		/// Shared scratch state. A callback must not start another query on this tree, because that
		/// query's Clear would discard the running query's pending stack.
		/// </summary>
		private Stack<AABBTreeNode<T>> tmpNodeStack;
		
		public AABBTree( )
		{
			nodes = new List<AABBTreeNode<T>>( );
			root = null;
			numNodes = 0;
			numLeafNodes = 0;
			tmpAABB = new AABB( );
			tmpNodeStack = new Stack<AABBTreeNode<T>>( );
		}
		
		/// <summary>
		/// An empty tree and a single leaf both give 0.
		/// </summary>
		public int GetHeight( )
		{
			if ( root == null ) 
			{
				return 0;
			}
			return root.height;
		}
		
		public int GetCount( )
		{
			return numLeafNodes;
		}
		
		/// <summary>
		/// Takes the freed object at slot numNodes when there is one. Links, data and height are
		/// reset, but the box keeps its old values and must be set by the caller.
		/// </summary>
		public AABBTreeNode<T> AllocateNode( ) 
		{
			AABBTreeNode<T> node = null;
			if ( nodes.Count > numNodes ) 
			{
				node = nodes[ numNodes ];
			}
			else
			{
				node = new AABBTreeNode<T>( );
				nodes.Add ( node );
			}
			node.id = numNodes++;
			node.parent = node.left = node.right = null;
			node.userData = null;
			node.height = 0;
			return node;
		}
		
		private void FreeNode( AABBTreeNode<T> node )
		{
			// Swap-remove: the last active node moves into the freed slot and takes its id. For
			// example, with 5 nodes, freeing id 1 moves node 4 into slot 1 with id 1.
			if ( node.id >= 0 && node.id < numNodes -1 ) 
			{
				nodes[ node.id ] = nodes[ numNodes - 1 ];
				nodes[ node.id ].id = node.id;
				nodes[ numNodes - 1 ] = node;
			}
			node.parent = node.left = node.right = null;
			node.userData = null;
			node.height = -1;
			numNodes--;
		}
		
		/// <summary>
		/// The stored box is the given box grown on every side, so small later moves can skip
		/// reinsertion in MoveNode. The returned leaf is what callers pass to MoveNode and
		/// DestroyNode.
		/// </summary>
		public AABBTreeNode<T> CreateNode( AABB aabb, T userData )
		{
			AABBTreeNode<T> node = AllocateNode( );
			AABB bound = node.aabb;
			bound.Set( aabb );
			bound.ExpandBound( Constants.FAT_AABB_EXTENSION );
			node.userData = userData;
			node.height = 0;
			InsertLeaf( node );
			return node;
		}
		
		/// <summary>
		/// The node object returns to the pool and can come back from a later CreateNode, so the
		/// caller must drop its reference.
		/// </summary>
		public void DestroyNode( AABBTreeNode<T> node )
		{
			RemoveLeaf( node );
			FreeNode( node );
		}
		
		/// <summary>
		/// Returns false and changes nothing while the fat box still contains the new box.
		/// Otherwise the leaf is reinserted with a box that is fattened and also stretched along
		/// displacement times FAT_AABB_DISPLACEMENT_MULTIPLIER, so further motion that way stays
		/// inside it longer.
		/// </summary>
		public bool MoveNode( AABBTreeNode<T> node, AABB aabb, Vector2 displacement )
		{
			if ( node.aabb.Contain( aabb ) ) 
			{
				return false;
			}
			RemoveLeaf( node );
			AABB bound = node.aabb;
			bound.Set( aabb );
			bound.ExpandBound( Constants.FAT_AABB_EXTENSION );
			Vector2 d = Constants.FAT_AABB_DISPLACEMENT_MULTIPLIER * displacement;
			bound.ExpandDirection( d );
			InsertLeaf( node );
			return true;
		}
		
		private void InsertLeaf( AABBTreeNode<T> leaf ) 
		{
			numLeafNodes++;
			if ( root == null ) 
			{
				root = leaf;
				root.parent = null;
				return;
			}
			AABB leafAABB = leaf.aabb;
			AABBTreeNode<T> index = root;
			// Descends by a cost heuristic that uses perimeter as the area measure. cost0 is
			// making a new parent here; cost1 and cost2 are descending left or right, each plus
			// inheritanceCost, the growth this node's box would need. A leaf child costs its full
			// combined perimeter, and an internal child only its increase. The walk stops when
			// cost0 is strictly below both, and on a tie between children it goes right.
			while (!index.IsLeaf( ) ) 
			{
				AABBTreeNode<T> left = index.left;
				AABBTreeNode<T> right = index.right;
				float area = index.aabb.GetPerimeter( );
				tmpAABB.Combine( index.aabb, leafAABB );
				float combinedArea = tmpAABB.GetPerimeter( );
				float cost0 = 2.0f * combinedArea;
				float inheritanceCost = 2.0f * ( combinedArea - area );
				float cost1;
				if ( left.IsLeaf( ) ) 
				{
					tmpAABB.Combine( leafAABB, left.aabb );
					cost1 = tmpAABB.GetPerimeter( ) + inheritanceCost;
				}
				else 
				{
					tmpAABB.Combine( leafAABB, left.aabb );
					float oldArea = left.aabb.GetPerimeter( );
					float newArea = tmpAABB.GetPerimeter( );
					cost1 = ( newArea - oldArea ) + inheritanceCost;
				}
				float cost2;
				if ( right.IsLeaf( ) ) 
				{
					tmpAABB.Combine( leafAABB, right.aabb );
					cost2 = tmpAABB.GetPerimeter( ) + inheritanceCost;
				}
				else 
				{
					tmpAABB.Combine( leafAABB, right.aabb );
					float oldArea = right.aabb.GetPerimeter( );
					float newArea = tmpAABB.GetPerimeter( );
					cost2 = newArea - oldArea + inheritanceCost;
				}
				if(cost0 < cost1 && cost0 < cost2){
					break;
				}
				if ( cost1 < cost2 ) 
				{
					index = left;
				}
				else 
				{
					index = right;
				}				
			}
			// The chosen node becomes the sibling: a new parent takes its place, with the sibling
			// as left child and the leaf as right child.
			AABBTreeNode<T> sibling = index;
			AABBTreeNode<T> oldParent = sibling.parent;
			AABBTreeNode<T> newParent = AllocateNode ( );
			newParent.parent = oldParent;
			newParent.userData = null;
			newParent.aabb.Combine( leafAABB, sibling.aabb );
			newParent.height = sibling.height + 1;
			if ( oldParent != null ) 
			{
				if ( oldParent.left == sibling ) 
				{
					oldParent.left = newParent;
				}
				else 
				{
					oldParent.right = newParent;
				}
				newParent.left = sibling;
				newParent.right = leaf;
				sibling.parent = newParent;
				leaf.parent = newParent;
			}
			else 
			{
				newParent.left = sibling;
				newParent.right = leaf;
				sibling.parent = newParent;
				leaf.parent = newParent;
				root = newParent;
			}
			// Walks up to the root. Each ancestor is rebalanced first, then its height and box are
			// refit from its children, which were already updated.
			index = leaf.parent;
			while ( index != null ) 
			{
				index = Balance( index );
				AABBTreeNode<T> left = index.left;
				AABBTreeNode<T> right = index.right;
				index.height = 1 + Mathf.Max( left.height, right.height );
				index.aabb.Combine( left.aabb, right.aabb );
				index = index.parent;
			}
		}
		
		/// <summary>
		/// The leaf's parent is freed and the sibling takes its place; when the leaf is the root,
		/// the tree simply becomes empty. leaf.parent is left as it was, and InsertLeaf or FreeNode
		/// later overwrites it.
		/// </summary>
		private void RemoveLeaf( AABBTreeNode<T> leaf ) 
		{
			numLeafNodes--;
			if ( leaf == root ) 
			{
				root = null;
				return;
			}
			AABBTreeNode<T> parent = leaf.parent;
			AABBTreeNode<T> grandParent = parent.parent;
			AABBTreeNode<T> sibling = parent.left == leaf ? parent.right : parent.left;
			if ( grandParent != null ) 
			{
				if ( grandParent.left == parent ) 
				{
					grandParent.left = sibling;
				}
				else 
				{
					grandParent.right = sibling;
				}
				sibling.parent = grandParent;
				FreeNode ( parent );				
				AABBTreeNode<T> index = grandParent;
				while ( index != null ) 
				{
					index = Balance( index );
					AABBTreeNode<T> left = index.left;
					AABBTreeNode<T> right = index.right;				
					index.aabb.Combine( left.aabb, right.aabb );
					index.height = 1 + Mathf.Max( left.height, right.height);
					index = index.parent;
				}
			}
			else 
			{
				root = sibling;
				sibling.parent = null;
				FreeNode( parent );
			}
		}
		
		/// <summary>
		/// AVL-style rotation when the children's heights differ by more than 1. The taller child
		/// is lifted into node's place and node becomes its left child; of the lifted child's two
		/// children, the taller stays with it and the shorter moves to node. For example, with left
		/// height 0 and right height 2, right becomes the parent. Returns the subtree's new root so
		/// callers continue from there.
		/// </summary>
		private AABBTreeNode<T> Balance( AABBTreeNode<T> node )
		{
			if ( node.IsLeaf( ) || node.height < 2 ) 
			{
				return node;
			}
			AABBTreeNode<T> left = node.left;
			AABBTreeNode<T> right = node.right;
			int currentBalance = right.height - left.height;
			if ( currentBalance > 1 ) 
			{
				AABBTreeNode<T> rightLeft = right.left;
				AABBTreeNode<T> rightRight = right.right;
				right.left = node;
				right.parent = node.parent;
				node.parent = right;
				if ( right.parent != null ) 
				{
					if ( right.parent.left == node ) 
					{
						right.parent.left = right;
					}
					else 
					{
						right.parent.right = right;
					}
				}
				else 
				{
					root = right;
				}
				if ( rightLeft.height > rightRight.height ) 
				{
					right.right = rightLeft;
					node.right = rightRight;
					rightRight.parent = node;
					node.aabb.Combine( left.aabb, rightRight.aabb );
					right.aabb.Combine( node.aabb, rightLeft.aabb );
					node.height = 1 + Mathf.Max( left.height, rightRight.height );
					right.height = 1 + Mathf.Max( node.height, rightLeft.height );
				}
				else 
				{
					right.right = rightRight;
					node.right = rightLeft;
					rightLeft.parent = node;
					node.aabb.Combine( left.aabb, rightLeft.aabb );
					right.aabb.Combine( node.aabb, rightRight.aabb );
					node.height = 1 + Mathf.Max( left.height, rightLeft.height );
					right.height = 1 + Mathf.Max( node.height, rightRight.height );
				}
				return right;
			}
			if ( currentBalance < -1 ) 
			{
				AABBTreeNode<T> leftLeft = left.left;
				AABBTreeNode<T> leftRight = left.right;
				left.left = node;
				left.parent = node.parent;
				node.parent = left;
				if ( left.parent != null ) 
				{
					if ( left.parent.left == node ) 
					{
						left.parent.left = left;
					}
					else 
					{
						left.parent.right = left;
					}
				}
				else 
				{
					root = left;
				}
				if ( leftLeft.height > leftRight.height ) 
				{
					left.right = leftLeft;
					node.left = leftRight;
					leftRight.parent = node;
					node.aabb.Combine( right.aabb, leftRight.aabb );
					left.aabb.Combine( node.aabb, leftLeft.aabb );
					node.height = 1 + Mathf.Max( right.height, leftRight.height );
					left.height = 1 + Mathf.Max( node.height, leftLeft.height );
				}
				else 
				{
					left.right = leftRight;
					node.left = leftLeft;
					leftLeft.parent = node;
					node.aabb.Combine( right.aabb, leftLeft.aabb );
					left.aabb.Combine( node.aabb, leftRight.aabb );
					node.height = 1 + Mathf.Max( right.height, leftLeft.height );
					left.height = 1 + Mathf.Max( node.height, leftRight.height );
				}
				return left;
			}
			return node;
		}
		
		/// <summary>
		/// Reports every pair of distinct leaves whose fat boxes overlap, each pair once; a leaf is
		/// never paired with itself.
		/// </summary>
		public void QueryAllPairs( AABBTreePairQueryDelegate<T> callback )
		{
			if ( root != null ) 
			{
				QueryAllPairsInternal( root, root, callback );
			}
		}
		
		public void QueryAllPairsWithOther( AABBTree<T> other, AABBTreePairQueryDelegate<T> callback )
		{
			if ( root != null && other.root != null ) 
			{
				QueryAllPairsInternal( root, other.root, callback );
			}
		}
		
		private void QueryAllPairsInternal( AABBTreeNode<T> node0, AABBTreeNode<T> node1, AABBTreePairQueryDelegate<T> callback )
		{
			// The stack holds pairs, pushed as node0 then node1 and popped in reverse order.
			tmpNodeStack.Clear();
			tmpNodeStack.Push(node0);
			tmpNodeStack.Push(node1);
			while ( tmpNodeStack.Count > 0 ) {
				node1 = tmpNodeStack.Pop();
				node0 = tmpNodeStack.Pop();
				// A subtree paired with itself splits into each child paired with itself plus the
				// left-right cross pair, which avoids both duplicate pairs and self pairs.
				if( node0 == node1 ) {
					if( !node0.IsLeaf() ) {
						tmpNodeStack.Push(node0.right);
						tmpNodeStack.Push(node0.right);
						tmpNodeStack.Push(node0.left);
						tmpNodeStack.Push(node0.left);
						tmpNodeStack.Push(node0.left);
						tmpNodeStack.Push(node0.right);
					}
				}
				else if ( node0.aabb.Intersect( node1.aabb ) ) {
					// When only one side is a leaf, the internal side is split; when both are
					// internal, all four child pairings are queued.
					if ( node0.IsLeaf( ) ) {
						if ( node1.IsLeaf( ) ) {
							callback( node0.userData, node1.userData );
						}
						else {
							tmpNodeStack.Push(node0);
							tmpNodeStack.Push(node1.right);
							tmpNodeStack.Push(node0);
							tmpNodeStack.Push(node1.left);
						}
					}
					else if ( node1.IsLeaf( ) ) {
						tmpNodeStack.Push(node0.right);
						tmpNodeStack.Push(node1);
						tmpNodeStack.Push(node0.left);
						tmpNodeStack.Push(node1);
					}
					else {
						tmpNodeStack.Push(node0.right);
						tmpNodeStack.Push(node1.right);
						tmpNodeStack.Push(node0.right);
						tmpNodeStack.Push(node1.left);
						tmpNodeStack.Push(node0.left);
						tmpNodeStack.Push(node1.right);
						tmpNodeStack.Push(node0.left);
						tmpNodeStack.Push(node1.left);
					}
				}
			}
		}
		
		/// <summary>
		/// Recursive form of the same self-pairing: tests each internal node's two children against
		/// each other, then recurses into both.
		/// </summary>
		private void QueryAllPairs( AABBTreeNode<T> node, AABBTreePairQueryDelegate<T> callback ) {
			if( !node.IsLeaf() ) {
				QueryBranches(node.left, node.right, callback);
				QueryAllPairs(node.left, callback);
				QueryAllPairs(node.right, callback);
			}	
		}
		
		private void QueryBranches( AABBTreeNode<T> node0, AABBTreeNode<T> node1, AABBTreePairQueryDelegate<T> callback ){
			if ( node0.aabb.Intersect( node1.aabb ) ) {
				if ( node0.IsLeaf( ) ) {
					if ( node1.IsLeaf( ) ) {
						callback( node0.userData, node1.userData );
					}
					else {
						QueryBranches(node0, node1.left, callback);
						QueryBranches(node0, node1.right, callback);
					}
				}
				else if ( node1.IsLeaf( ) ) {
					QueryBranches(node0.left, node1, callback);
					QueryBranches(node0.right, node1, callback);
				}
				else {
					QueryBranches(node0.left, node1.left, callback);
					QueryBranches(node0.left, node1.right, callback);
					QueryBranches(node0.right, node1.left, callback);
					QueryBranches(node0.right, node1.right, callback);
				}
			}
		}
		
		// Query all objects intersect AABB
		public void Query(AABB aabb, AABBTreeQueryDelegate<T> callback) {
			// Matches are tested against the fat stored boxes, so a reported object may not
			// overlap aabb exactly.
			if( root == null ) {
				return;
			}
			tmpNodeStack.Clear();
			tmpNodeStack.Push(root);
			while( tmpNodeStack.Count > 0 ) {
				AABBTreeNode<T> node = tmpNodeStack.Pop();
				if( node.aabb.Intersect(aabb) ) {
					if( node.IsLeaf() ) {
						callback(node.userData);
					}
					else {
						tmpNodeStack.Push(node.left);
						tmpNodeStack.Push(node.right);
					}						
				}
			}
		}
		
		public void RayCast( Vector2 p0, Vector2 p1, float fraction, AABBTreeRayCastDelegate<T> callback ) {
			if( root == null ) {
				return;
			}
			// A zero-length segment gives dir (0,0), which makes the separation below 0 and leaves
			// only the box test to filter nodes.
			Vector2 dir = (p1 - p0).normalized;
			// These are the absolute components of axis, the segment's normal, so rhs is the box's
			// half-size projected on that normal.
			Vector2 absdir = new Vector2( Mathf.Abs( dir.y ), Mathf.Abs( dir.x ) );
			Vector2 axis = new Vector2( -dir.y, dir.x );
			tmpAABB.Set(p0);
			tmpAABB.Union(p0 + (p1 - p0) * fraction);

			tmpNodeStack.Clear();
			tmpNodeStack.Push(root);
			while( tmpNodeStack.Count > 0 ) {
				AABBTreeNode<T> node = tmpNodeStack.Pop();
				// Skips nodes outside the bounds of the segment from p0 to p0+(p1-p0)*fraction.
				if( !node.aabb.Intersect(tmpAABB) ) {
					continue;
				}
				Vector2 center = node.aabb.GetCenter( );
				Vector2 extents = node.aabb.GetExtents( );
				// Separating-axis test on the normal. For a horizontal ray, lhs is |p0.y -
				// center.y| and rhs is extents.y, so boxes wholly above or below the line are
				// skipped.
				float lhs = Mathf.Abs( Vector2.Dot( axis, (p0 - center) ) );
				float rhs = Vector2.Dot( absdir, extents );
				float separation = lhs - rhs;
				if( separation > 0 ) {
					continue;
				}

				if( node.IsLeaf() ) {
					float newFraction = callback( node.userData );
					// A callback result of 0 ends the cast. A positive result becomes the new
					// fraction and shrinks the search box, and a negative result leaves the
					// fraction unchanged.
					if (newFraction == 0.0f ) {
						return;
					}
					if (newFraction > 0.0f ) {
						fraction = newFraction;
						tmpAABB.Set(p0);
						tmpAABB.Union(p0 + (p1 - p0) * fraction);
					}
				}
				else {
					tmpNodeStack.Push(node.left);
					tmpNodeStack.Push(node.right);
				} 
			}
		}
		
		/// <summary>
		/// Draws each active node, inflated by 0.1 per height level so that a parent stays visible
		/// around its children.
		/// </summary>
		public void DrawDebug( ) 
		{
			for ( int i = 0; i < numNodes; ++i ) 
			{
				AABB aabb = nodes[ i ].aabb;
				int level = nodes[ i ].height;
				Vector2 min = aabb.min - Vector2.one * (float)level * 0.1f;
				Vector2 max = aabb.max + Vector2.one * (float)level * 0.1f;
				Debug.DrawLine( new Vector2( min.x, min.y ), new Vector2( max.x, min.y), Color.green );
				Debug.DrawLine( new Vector2( max.x, min.y ), new Vector2( max.x, max.y), Color.green );
				Debug.DrawLine( new Vector2( max.x, max.y ), new Vector2( min.x, max.y), Color.green );
				Debug.DrawLine( new Vector2( min.x, max.y ), new Vector2( min.x, min.y), Color.green );
			}
		}
	}
}
