namespace RALNELIO {
	public delegate void CollisionNotifyDelegate(CollisionInfo info);
	public delegate void CollisionEndNotifyDelegate(Body other);
	public delegate bool ShouldCollideDelegate(Body other);

	public delegate void AABBTreePairQueryDelegate<T>(T item0, T item1);
	public delegate void AABBTreeQueryDelegate<T>(T item);
	/// <summary>
	/// Returns the new ray fraction: 0 ends the cast, a positive value shortens it, a negative
	/// value leaves it unchanged.
	/// </summary>
	public delegate float AABBTreeRayCastDelegate<T>(T item);
}
