/*
 * An axis-aligned 2D box stored as public min and max corners, which every method changes in
 * place. Set replaces the box, Union and the Expand methods only grow it, and Combine overwrites
 * it with the union of two other boxes. Contain and Intersect allow a Constants.EPSILON tolerance,
 * so touching or nearly touching shapes pass.
 */
using UnityEngine;

namespace RALNELIO
{
	public class AABB
	{
		public Vector2 min;
		public Vector2 max;
		
		public AABB()
		{
			min = max = Vector2.zero;
		}
		
		public AABB( Vector2 min, Vector2 max )
		{
			Set( min, max );
		}
		
		public AABB( AABB other )
		{
			Set( other );
		}
		
		public AABB( Vector2 point )
		{
			Set( point );
		}
		
		/// <summary>
		/// Needs numPoints of at least 1, because points[0] is always read to seed the box; entries
		/// past numPoints are ignored.
		/// </summary>
		public void Set( Vector2[] points, int numPoints )
		{
			min = max = points[ 0 ];
			for ( int i = 1; i < numPoints; ++i )
			{
				Union( points[ i ]);
			}
		}
		
		/// <summary>
		/// Each point counts as a square of half-width radius. For example, point (1,1) with radius
		/// 0.5 gives min (0.5,0.5) and max (1.5,1.5).
		/// </summary>
		public void Set( Vector2[] points, int numPoints, float radius )
		{
			min = points[ 0 ] - radius * Vector2.one;
			max = points[ 0 ] + radius * Vector2.one;
			for ( int i = 1; i < numPoints; ++i )
			{
				Union( points[ i ], radius );
			}
		}
		
		public void Set( Vector2 minPos, Vector2 maxPos )
		{
			min = minPos;
			max = maxPos;
		}
		
		public void Set( AABB other )
		{
			min = other.min;
			max = other.max;
		}
		
		public void Set( Vector2 point )
		{
			min = point;
			max = point;
		}
		
		public void Translate( Vector2 translation )
		{
			min += translation;
			max += translation;
		}
		
		/// <summary>
		/// Grows only the side the direction points toward. For example, dir (-2,3) lowers min.x by
		/// 2 and raises max.y by 3, leaving max.x and min.y unchanged.
		/// </summary>
		public void ExpandDirection( Vector2 dir )
		{
			if ( dir.x < 0.0f ) 
			{
				min.x += dir.x;
			} 
			else 
			{
				max.x += dir.x;
			}
			if ( dir.y < 0.0f ) 
			{
				min.y += dir.y;
			} 
			else 
			{
				max.y += dir.y;
			}
		}
		
		public void ExpandBound( float value )
		{
			min.x -= value;
			max.x += value;
			min.y -= value;
			max.y += value;
		}
		
		public Vector2 GetCenter()
		{
			return 0.5f * ( min + max );
		}
		
		public Vector2 GetExtents()
		{
			return 0.5f * ( max - min );
		}
		
		/// <summary>
		/// In 2D this is the area; a box made from a single point gives 0.
		/// </summary>
		public float GetVolume()
		{
			return ( max.x - min.x ) * ( max.y - min.y );
		}
		
		public float GetPerimeter()
		{
			return 2.0f * ( ( max.x - min.x ) + ( max.y - min.y ) );
		}
		
		/// <summary>
		/// Area of the box that would cover both boxes, computed without changing this one.
		/// </summary>
		public float UnionVolume( AABB other )
		{
			return
				( Mathf.Max( max.x, other.max.x ) - Mathf.Min( min.x, other.min.x ) ) *
					( Mathf.Max( max.y, other.max.y ) - Mathf.Min( min.y, other.min.y ) );
		}
		
		public void Union( AABB other )
		{
			max.x = Mathf.Max( max.x, other.max.x );
			max.y = Mathf.Max( max.y, other.max.y );
			min.x = Mathf.Min( min.x, other.min.x );
			min.y = Mathf.Min( min.y, other.min.y );
		}
		
		public void Union( Vector2 point )
		{
			max.x = Mathf.Max( max.x, point.x );
			max.y = Mathf.Max( max.y, point.y );
			min.x = Mathf.Min( min.x, point.x );
			min.y = Mathf.Min( min.y, point.y );
		}
		
		public void Union( Vector2 point, float radius )
		{
			max.x = Mathf.Max( max.x, point.x + radius );
			max.y = Mathf.Max( max.y, point.y + radius );
			min.x = Mathf.Min( min.x, point.x - radius );
			min.y = Mathf.Min( min.y, point.y - radius );
		}
		
		public void Union( Vector2[] points, int numPoints )
		{
			for ( int i = 0; i < numPoints; ++i )
			{
				Union( points[ i ] );
			}
		}
		
		public void Union( Vector2[] points, int numPoints, float radius )
		{
			for ( int i = 0; i < numPoints; ++i )
			{
				Union( points[ i ], radius );
			}
		}

		/// <summary>
		/// Either argument may be this box itself, because each component is read only within its
		/// own assignment.
		/// </summary>
		public void Combine( AABB other1, AABB other2 )
		{
			max.x = Mathf.Max( other1.max.x, other2.max.x );
			max.y = Mathf.Max( other1.max.y, other2.max.y );
			min.x = Mathf.Min( other1.min.x, other2.min.x );
			min.y = Mathf.Min( other1.min.y, other2.min.y );
		}
		
		/// <summary>
		/// True when other lies inside this box grown by EPSILON on each side, so a box always
		/// contains itself.
		/// </summary>
		public bool Contain( AABB other )
		{
			if ( min.x - Constants.EPSILON > other.min.x ) 
			{
				return false;
			}
			if ( max.x + Constants.EPSILON < other.max.x ) 
			{
				return false;
			}
			if ( min.y - Constants.EPSILON > other.min.y ) 
			{
				return false;
			}
			if ( max.y + Constants.EPSILON < other.max.y ) 
			{
				return false;
			}
			return true;		
		}
		
		public bool Contain( Vector2 point )
		{
			if ( min.x - Constants.EPSILON > point.x ) 
			{
				return false;
			}
			if ( max.x + Constants.EPSILON < point.x ) 
			{
				return false;
			}
			if ( min.y - Constants.EPSILON > point.y ) 
			{
				return false;
			}
			if ( max.y + Constants.EPSILON < point.y ) 
			{
				return false;
			}
			return true;		
		}
		
		/// <summary>
		/// Requires overlap on both axes, but a gap of up to EPSILON still counts, and boxes
		/// sharing an edge intersect.
		/// </summary>
		public bool Intersect( AABB other )
		{
			if ( min.x - Constants.EPSILON > other.max.x ) 
			{
				return false;
			}
			if ( max.x + Constants.EPSILON < other.min.x ) 
			{
				return false;
			}
			if ( min.y - Constants.EPSILON > other.max.y ) 
			{
				return false;
			}
			if ( max.y + Constants.EPSILON < other.min.y ) 
			{
				return false;
			}
			return true;		
		}

		/// <summary>
		/// Same test as Intersect(AABB), against a box given by its two corners.
		/// </summary>
		public bool Intersect( Vector2 minPos, Vector2 maxPos )
		{
			if ( min.x - Constants.EPSILON > maxPos.x ) 
			{
				return false;
			}
			if ( max.x + Constants.EPSILON < minPos.x ) 
			{
				return false;
			}
			if ( min.y - Constants.EPSILON > maxPos.y ) 
			{
				return false;
			}
			if ( max.y + Constants.EPSILON < minPos.y ) 
			{
				return false;
			}
			return true;		
		}
	}
}
