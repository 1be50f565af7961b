/*
 * Runs a 2D rigid-body simulation one step at a time and answers area, swept-area and ray queries
 * over the bodies it holds. Each added body sits in one of two AABB trees and a matching linked
 * list, static or dynamic, and keeps its own tree node and list node as handles. Run applies
 * gravity and forces, refits dynamic tree nodes, and asks the trees for candidate pairs. For each
 * pair that passes the filters, ProcessContact finds a contact from the Minkowski difference,
 * records it in collisionPairMap and, unless a sensor is involved, appends velocity and position
 * constraints, which are then iterated and cleared. Queries and ray casts pass results through
 * tree callbacks that write into shared fields. This makes these calls non-reentrant, and CCD can
 * shorten the step that Run returns.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALNELIO {
    /// <summary>
    /// Each added body goes into one tree and its matching list, chosen by IsStatic. Run never
    /// moves static bodies, and they are only paired against dynamic ones.
    /// </summary>
    public class World {
        /// <summary>
        /// Callback type for QueryRect and QueryCircle, invoked for each enabled body whose shapes
        /// pass the exact overlap test.
        /// </summary>
        public delegate void QueryDelegate(Body query);
        /// <summary>
        /// Callback type for QueryMovingRect; t is the non-negative value Body.CollideMovingRect
        /// returned for that body.
        /// </summary>
        public delegate void QueryTimeDelegate(Body query, float t);
        //
        private List<Body> queryBodyList;
        /// <summary>
        /// Together with queryBodyList above, this is scratch state: the queried box is written
        /// here and candidates are collected into the list, so no AABB or list is allocated per
        /// query.
        /// </summary>
        private AABB queryAABB;
        //
        // ----- raycast BEGIN -----
        private AABBTreePairQueryDelegate<Body> generatePairsDelegate;
        /// <summary>
        /// These delegates are built once in the constructor, so each tree traversal passes an
        /// existing delegate instead of converting a method group anew on every call.
        /// </summary>
        private AABBTreeRayCastDelegate<Body> raycastDelegate;
        private AABBTreeQueryDelegate<Body> queryDelegate;
        /// <summary>
        /// Working copy of the caller's RayCastInfo. The tree callback only receives a Body, so
        /// RayCastTree copies the caller's info in here, RayCastTreeCallback narrows it hit by hit,
        /// and RayCastTree copies the result back.
        /// </summary>
        private RayCastInfo rayCastTreeInfo;
        private RayCastTreeCache rayCastTreeCache;
        /// <summary>
        /// Ray parameters and a hit flag that RayCastTree hands to RayCastTreeCallback through this
        /// field, since the callback has no parameter for them.
        /// </summary>
        private struct RayCastTreeCache {
            public Vector2  p0, p1;
            /// <summary>
            /// A body is tested only if its category shares at least one bit with this mask; a mask
            /// of zero tests nothing.
            /// </summary>
            public int      mask;
            public bool     hit;
        }
        // ----- raycast END -----
        //
        // ----- constraints BEGIN -----
        private ArrayListCache<PositionConstraint> positionConstraintList;
        /// <summary>
        /// ProcessContact appends to both lists during pair generation, and Run iterates them and
        /// clears them at its end, so they only ever hold the current step's contacts.
        /// </summary>
        private ArrayListCache<VelocityConstraint> velocityConstraintList;
        // ----- constraints END -----
        //
        // Simulation properties
        public float timeStep;
        /// <summary>
        /// timeStep above is reset to Constants.TIME_STEP by Run and lowered by ProcessContact when
        /// CCD finds an impact. runTime is the sum of the steps Run has returned, so it is not
        /// simply the number of calls times TIME_STEP.
        /// </summary>
        public float runTime;
        /// <summary>
        /// Gravity magnitude; Run applies it along Vector2.down, so a positive value pulls toward
        /// negative y.
        /// </summary>
        private float gravity;
        //
        // AABBTree containing all static world bodies
        private AABBTree<Body> staticBodyTree;
        // AABBTree containing all dynamic world bodies
        private AABBTree<Body> dynamicBodyTree;
        // CollisionPairMap stores all encountered body contact data
        private CollisionPairMap collisionPairMap;
        //
        // Cached resource pools for bodies and shapes
        private ArrayCache<Body> bodyCache;
        /// <summary>
        /// Pools for bodies and shapes, each created with capacity Constants.MAX_INDEX_VALUE;
        /// RemoveBody hands a body and all its shapes back here.
        /// </summary>
        private ArrayCache<Shape> shapeCache;
        //
        // Linked list containing all static world bodies
        private LinkedListCache<Body> staticBodyList;
        // Linked list containing all dynamic world bodies
        private LinkedListCache<Body> dynamicBodyList;
        //
        public World()
        {
            queryAABB = new AABB();
            queryBodyList = new List<Body>();
            //
            rayCastTreeInfo = new RayCastInfo();
            rayCastTreeCache = new RayCastTreeCache();
            //
            positionConstraintList = new ArrayListCache<PositionConstraint>();
            velocityConstraintList = new ArrayListCache<VelocityConstraint>();
            //
            staticBodyList = new LinkedListCache<Body>();
            dynamicBodyList = new LinkedListCache<Body>();
            //
            gravity = Constants.GRAVITY;
            timeStep = Constants.TIME_STEP;
            runTime = 0.0f;
            //
            staticBodyTree = new AABBTree<Body>();
            dynamicBodyTree = new AABBTree<Body>();
            collisionPairMap = new CollisionPairMap();
            //
            shapeCache = new ArrayCache<Shape>(Constants.MAX_INDEX_VALUE);
            bodyCache = new ArrayCache<Body>(Constants.MAX_INDEX_VALUE);
            //
            generatePairsDelegate = new AABBTreePairQueryDelegate<Body>(GeneratePairsCallback);
            raycastDelegate = new AABBTreeRayCastDelegate<Body>(RayCastTreeCallback);
            queryDelegate = new AABBTreeQueryDelegate<Body>(QueryCallback);
            //
        }
        /// <summary>
        /// A change takes effect at the next Run and at once in GetJumpSpeed, which computes sqrt(2
        /// * height * gravity * gravityScale). With gravity 10, scale 1 and height 2 that is
        /// sqrt(40), about 6.32.
        /// </summary>
        public void SetGravity(float gravity) { this.gravity = gravity; }
        public float GetGravity() { return gravity; }
        //
        public Shape GetShape() { return shapeCache.GetItem(); }
        public void ReturnShape(Shape shape) { shapeCache.ReturnItem(shape); }
        //
        public Body GetBody() { return bodyCache.GetItem(); }
        public void ReturnBody(Body body) { bodyCache.ReturnItem(body); }
        //
        // Switch a body from static to dynamic and vice versa
        // Does nothing if body is null
        public void SwitchBodyTree(Body body)
        {
            // Null is ignored. The body is then refreshed before anything else, so the AABB used
            // for its new tree node matches its current shape and transform.
            if (body == null) {
                return;
            }
            //
            body.Refresh();
            //
            if (body.IsStatic()) {
                // Static to dynamic: the flag is flipped, and the old tree node and list node are
                // removed through the handles stored on the body. New handles from the dynamic
                // tree and list then replace them.
                body.SetStatic(false);
                staticBodyTree.DestroyNode(body.GetTreeNode());
                staticBodyList.Remove(body.GetWorldListNode());
                //
                body.SetTreeNode(dynamicBodyTree.CreateNode(body.GetAABB(), body));
                // The new list node is appended, so after a switch the body's position in the
                // iteration order of Run and DrawDebug changes.
                body.SetWorldListNode(dynamicBodyList.AddLast(body));
            }
            else {
                // Dynamic to static mirrors the branch above. From then on, Run no longer applies
                // forces to this body or integrates it.
                body.SetStatic(true);
                dynamicBodyTree.DestroyNode(body.GetTreeNode());
                dynamicBodyList.Remove(body.GetWorldListNode());
                //
                body.SetTreeNode(staticBodyTree.CreateNode(body.GetAABB(), body));
                body.SetWorldListNode(staticBodyList.AddLast(body));
            }
        }
        //
        // Makes our world aware of any changes in body shape, transform or velocity
        // Call this after you make changes to an added body
        public void RefreshBody(Body body)
        {
            // Refresh recomputes the AABB that MoveNode reads. The body must already be added,
            // since its stored tree node is used without a check.
            body.Refresh();
            //
            if (body.IsStatic()) {
                // Static nodes are moved with a zero displacement. Dynamic nodes get velocity
                // times the fixed Constants.TIME_STEP, the same value Run passes after applying
                // forces.
                staticBodyTree.MoveNode(body.GetTreeNode(), body.GetAABB(), Vector2.zero);
            }
            else {
                dynamicBodyTree.MoveNode(body.GetTreeNode(), body.GetAABB(), body.GetVelocity() * Constants.TIME_STEP);
            }
        }
        //
        // NOTE: Does not check whether the body already exists or not
        // Adding the same body multiple times may cause unexpected behavior
        // Does nothing if body is null
        public void AddBody(Body body)
        {
            if (body == null) {
                return;
            }
            //
            body.Refresh();
            //
            if (body.IsStatic()) {
                // The Refresh just above gives the node a current AABB. The returned tree node and
                // list node are stored on the body, which is how RefreshBody, SwitchBodyTree and
                // RemoveBody find them later without searching.
                body.SetTreeNode(staticBodyTree.CreateNode(body.GetAABB(), body));
                body.SetWorldListNode(staticBodyList.AddLast(body));
            }
            else {
                body.SetTreeNode(dynamicBodyTree.CreateNode(body.GetAABB(), body));
                body.SetWorldListNode(dynamicBodyList.AddLast(body));
            }
        }
        //
        // Does nothing if body is null
        public void RemoveBody(Body body)
        {
            // Null is ignored. The steps run in a fixed order: each shape's contacts are dropped,
            // then that shape is pooled, then the body leaves its tree and list, and only then is
            // the body itself pooled.
            if (body == null) {
                return;
            }
            //
            List<Shape> bodyShapes = body.GetShapes();
            // The count comes from GetNumShapes, while the shapes are read from the list that
            // GetShapes returns.
            for (int i = 0, n = body.GetNumShapes(); i < n; i++) {
                Shape s = bodyShapes[i];
                // The shape's contacts are removed before the shape goes back to the pool, so
                // collisionPairMap holds no pair naming a pooled shape.
                collisionPairMap.RemoveAllShapeContacts(s);
                ReturnShape(s);
            }
            //
            if (body.IsStatic()) {
                // IsStatic selects the tree and list that the stored handles belong to.
                staticBodyTree.DestroyNode(body.GetTreeNode());
                staticBodyList.Remove(body.GetWorldListNode());
            }
            else {
                dynamicBodyTree.DestroyNode(body.GetTreeNode());
                dynamicBodyList.Remove(body.GetWorldListNode());
            }
            ReturnBody(body);
        }
        //
        // Get the velocity required in order for a body to jump a specific height
        // Does not check whether the body has any / infinite jumps left
        public float GetJumpSpeed(Body body, float maxHeight) { return Mathf.Sqrt(maxHeight * 2.0f * gravity * body.GetGravityScale()); }
        //
        // Returns whether this body is colloding with the specified rectangle
        public bool CollideRect(Body body, Vector2 min, Vector2 max) { return body.CollideRect(min, max); }
        //
        // Returns whether this body is colloding with the specified circle
        public bool CollideCircle(Body body, Vector2 center, float radius) { return body.CollideCircle(center, radius); }
        //
        // Query all bodies contained in the world within the specified rectangle
        public void QueryRect(Vector2 min, Vector2 max, QueryDelegate queryCallback)
        {
            // Broad phase: each tree reports every body whose node overlaps the box into
            // queryBodyList through QueryCallback. The loop below then runs the exact test against
            // the body's own shapes.
            queryAABB.Set(min, max);
            staticBodyTree.Query(queryAABB, queryDelegate);
            dynamicBodyTree.Query(queryAABB, queryDelegate);
            //
            for (int i = 0, n = queryBodyList.Count; i < n; i++) {
                Body body = queryBodyList[i];
                // The trees still collect disabled bodies; they are skipped only at this point.
                if (!body.IsEnabled()) {
                    continue;
                }
                //
                bool done = body.CollideRect(min, max);
                if (done) {
                    // queryBodyList is shared and is cleared after the loop. A query started from
                    // inside queryCallback would therefore add to and clear the same list while
                    // this loop is still reading it.
                    queryCallback(body);
                }
            }
            //
            queryBodyList.Clear();
        }
        //
        // Query all bodies contained in the world within the specified rectangle
        public void QueryMovingRect(Vector2 min, Vector2 max, Vector2 velocity, float t, QueryTimeDelegate queryCallback)
        {
            queryAABB.Set(min, max);
            // ExpandDirection stretches the box by velocity * t, so the broad phase covers the
            // whole swept area rather than only the starting rectangle.
            queryAABB.ExpandDirection(velocity * t);
            staticBodyTree.Query(queryAABB, queryDelegate);
            dynamicBodyTree.Query(queryAABB, queryDelegate);
            //
            for (int i = 0, n = queryBodyList.Count; i < n; i++) {
                Body body = queryBodyList[i];
                if (!body.IsEnabled()) {
                    continue;
                }
                //
                float t0 = body.CollideMovingRect(min, max, velocity, t);
                // The callback receives CollideMovingRect's result only when it is zero or more; a
                // negative value counts as no contact.
                if (t0 >= 0f) {
                    queryCallback(body, t0);
                }
            }
            //
            queryBodyList.Clear();
        }
        //
        // Query all bodies contained in the world within the specified circle
        public void QueryCircle(Vector2 center, float radius, QueryDelegate queryCallback)
        {
            // The circle is bounded by a square of side 2 * radius around its center. For example,
            // center (3, 1) and radius 2 give the box (1, -1) to (5, 3), and CollideCircle then
            // does the exact test.
            queryAABB.Set(center - radius * Vector2.one, center + radius * Vector2.one);
            staticBodyTree.Query(queryAABB, queryDelegate);
            dynamicBodyTree.Query(queryAABB, queryDelegate);
            //
            for (int i = 0, n = queryBodyList.Count; i < n; i++) {
                Body body = queryBodyList[i];
                if (!body.IsEnabled()) {
                    continue;
                }
                //
                bool done = body.CollideCircle(center, radius);
                if (done) {
                    queryCallback(body);
                }
            }
            //
            queryBodyList.Clear();
        }
        //
        private void QueryCallback(Body body)
        {
            // Nulls are dropped and every other body is collected for the caller's exact test;
            // enabled state and masks are not checked here.
            if (body != null) {
                queryBodyList.Add(body);
            }
        }
        //
        // Returns true if p0 to p1 intersect with any body in this world.
        // The ray cast info for that intersection will be copied to rayCastInfo parameter.
        public bool RayCast(Vector2 p0, Vector2 p1, int mask, ref RayCastInfo rayCastInfo)
        {
            // The static tree is cast first. rayCastInfo is passed by ref and its fraction shrinks
            // on every hit, so the dynamic cast starts from the closest static hit. The info
            // therefore ends up describing the nearest hit over both trees. The caller sets the
            // starting fraction; 1 covers the whole segment.
            bool result = RayCastTree(staticBodyTree, p0, p1, mask, ref rayCastInfo);
            // The compound |= always evaluates its right side, so the dynamic tree is cast even
            // after a static hit.
            result |= RayCastTree(dynamicBodyTree, p0, p1, mask, ref rayCastInfo);
            return result;
        }
        //
        // Returns true if p0 to p1 intersect with any body in the specified tree.
        // The ray cast info for that intersection will be copied to rayCastInfo parameter.
        private bool RayCastTree(AABBTree<Body> tree, Vector2 p0, Vector2 p1, int mask, ref RayCastInfo rayCastInfo)
        {
            // Need to check this since we override it in our callback later
            if (rayCastInfo.fraction == 0f) {
                // A fraction of zero leaves nothing closer to find, including when an earlier cast
                // hit exactly at p0. In that case the tree is not walked and false is returned.
                return false;
            }
            //
            // Share info between static and dynamic ray cast calls
            rayCastTreeCache.p0     = p0;
            rayCastTreeCache.p1     = p1;
            rayCastTreeCache.mask   = mask;
            // hit is reset for each tree, so each call reports only its own hits, and RayCast
            // combines the two results.
            rayCastTreeCache.hit    = false;
            //
            // Make local copy for returning hit info to the user
            rayCastTreeInfo.Copy(rayCastInfo);
            //
            tree.RayCast(p0, p1, rayCastInfo.fraction, raycastDelegate);
            //
            rayCastInfo.Copy(rayCastTreeInfo);
            // The callback only changes rayCastTreeInfo on a hit, so the copy back leaves the
            // caller's info unchanged when this tree had none.
            return rayCastTreeCache.hit;
        }
        //
        private float RayCastTreeCallback(Body body)
        {
            // Null bodies, and bodies whose category shares no bit with the mask, return -1 and
            // are not tested. For example, mask 0b0101 tests category 0b0100 but skips category
            // 0b0010.
            if (body == null) {
                return -1f;
            }
            if ((body.GetCategory() & rayCastTreeCache.mask) == 0) {
                return -1f;
            }
            //
            bool done = RayCast(rayCastTreeCache.p0, rayCastTreeCache.p1, body, ref rayCastTreeInfo);
            // The body test starts from rayCastTreeInfo's current fraction, so a body only counts
            // as a hit if it is closer than every earlier one. On a hit, the narrowed fraction is
            // returned to the tree.
            if (done) {
                rayCastTreeCache.hit = true;
                return rayCastTreeInfo.fraction;
            }
            return -1f;
        }
        //
        // Returns true if p0 to p1 intersect with the specified body
        // Ray cast info for that intersection will be copied to rayCastInfo parameter
        public bool RayCast(Vector2 p0, Vector2 p1, Body body, ref RayCastInfo rayCastInfo)
        {
            // Every shape is tested, not just those up to the first hit. Each hit shortens
            // rayCastInfo.fraction, so the result describes the closest shape of this body.
            bool result = false;
            //
            for (int i = 0, n = body.GetNumShapes(); i < n; i++) {
                result |= RayCast(p0, p1, body.GetShape(i), ref rayCastInfo);
            }
            //
            return result;
        }
        //
        // Returns true if p0 to p1 intersect with the specified shape
        // Ray cast info for that intersection will be copied to rayCastInfo parameter
        private bool RayCast(Vector2 p0, Vector2 p1, Shape shape, ref RayCastInfo rayCastInfo)
        {
            Body shapeBody = shape.GetBody();
            int shapeNumPoints = shape.GetNumPoints();
            Vector2[] shapePoints = shape.GetTransformPoints(); // Includes position and rotation
            float fraction = rayCastInfo.fraction;
            float u;
            Vector2 normal;
            // The tested segment is cut to the current fraction, so u is measured along that
            // shorter segment and must be rescaled. With fraction 0.5 and u 0.4, the new fraction
            // is 0.2, a fifth of the way from p0 to p1.
            if (Utility.RayCastPolygon(shapePoints, shapeNumPoints, shape.GetRadius(), p0, p0 + (p1 - p0) * fraction, out u, out normal)) {
                fraction *= u;
                //
                // Only update max fraction if there is a hit
                rayCastInfo.body = shapeBody;
                rayCastInfo.shape = shape;
                rayCastInfo.fraction = fraction;
                // The point is placed on the full segment using the rescaled fraction. The info is
                // written only on a hit, so a miss leaves an earlier hit intact.
                rayCastInfo.point = p0 + (p1 - p0) * fraction;
                rayCastInfo.normal = normal;
                //
                return true;
            }
            //
            return false;
        }
        //
        private void ProcessContact(Body bodyA, Body bodyB)
        {
            // Every enabled shape of A is tested against every enabled shape of B, so m and k
            // enabled shapes give m * k shape tests.
            int numShapeA = bodyA.GetNumShapes();
            int numShapeB = bodyB.GetNumShapes();
            //
            for (int iA = 0; iA < numShapeA; iA++) {
                Shape shapeA = bodyA.GetShape(iA);
                if (!shapeA.IsEnabled()) {
                    continue;
                }
                //
                for (int iB = 0; iB < numShapeB; iB++) {
                    Shape shapeB = bodyB.GetShape(iB);
                    if (!shapeB.IsEnabled()) {
                        continue;
                    }
                    ProcessContact(shapeA, shapeB);
                }
            }
        }
        //
        // GJK algorithm for 2D convex shapes. (DISTANCE)
        // https://www.codeproject.com/Articles/17425/A-Tutorial-on-Language-Agnostic-Collision-Detecti
        // https://dyn4j.org/2010/04/gjk-distance-closest-points/
        private void ProcessContact(Shape shapeA, Shape shapeB)
        {
            // GetMinkowskiDifference overwrites polyMD on every call, so its contents are only
            // valid within this call.
            Vector2[] md = Utility.polyMD;
            //
            Body bodyA = shapeA.GetBody();
            Body bodyB = shapeB.GetBody();
            // Shapes that belong to no body produce no contact.
            if (bodyA == null || bodyB == null) {
                return;
            }
            //
            int shapeANumPoints = shapeA.GetNumPoints();
            Vector2[] shapeAPoints = shapeA.GetTransformPoints(); // Includes position and rotation
            int shapeBNumPoints = shapeB.GetNumPoints();
            Vector2[] shapeBPoints = shapeB.GetTransformPoints(); // Includes position and rotation
            //
            float shapeARadius = shapeA.GetRadius();
            float shapeBRadius = shapeB.GetRadius();
            float totalRadius = shapeARadius + shapeBRadius;
            //
            // One-way check
            bool aIs1Way = shapeA.IsOneWay();
            // A one-way shape uses edge 0. oneWayNormal is the negated edge-0 normal, and
            // offsetMin is that edge line's offset along it. offsetMax is the other shape's
            // farthest reach along it, less its radius. The pair is dropped when the reach falls
            // short of the line by more than ONE_WAY_PENETRATION_LIMIT. With offsetMin 5 and a
            // limit of 0.1, a reach of 4.95 keeps the pair and a reach of 4.8 drops it.
            if (aIs1Way) {
                Vector2 oneWayNormal = -Utility.GetPolygonEdgeNormal(shapeAPoints, shapeANumPoints, 0);
                int bIndex1, bIndex2;
                float offsetMin = Vector2.Dot(shapeAPoints[0], oneWayNormal);
                float offsetMax = Utility.GetSupportingPointIndex(shapeBPoints, shapeBNumPoints, oneWayNormal, out bIndex1, out bIndex2);
                if (offsetMax - shapeBRadius < offsetMin - Constants.ONE_WAY_PENETRATION_LIMIT) {
                    return;
                }
            }
            //
            // One-way check
            bool bIs1Way = shapeB.IsOneWay();
            // The same test with the roles swapped when B is one-way; if both shapes are one-way,
            // both tests apply.
            if (bIs1Way) {
                Vector2 oneWayNormal = -Utility.GetPolygonEdgeNormal(shapeBPoints, shapeBNumPoints, 0);
                int aIndex1, aIndex2;
                float offsetMin = Vector2.Dot(shapeBPoints[0], oneWayNormal);
                float offsetMax = Utility.GetSupportingPointIndex(shapeAPoints, shapeANumPoints, oneWayNormal, out aIndex1, out aIndex2);
                if (offsetMax - shapeARadius < offsetMin - Constants.ONE_WAY_PENETRATION_LIMIT) {
                    return;
                }
            }
            //
            // Create Minkowski hull(MD)
            int n = Utility.GetMinkowskiDifference(shapeAPoints, shapeANumPoints, shapeBPoints, shapeBNumPoints, md);
            //
            // Find distance between hull(MD) and origin
            bool isOriginInside = true;
            // max ends up as the origin's distance to the hull when outside, or the smallest edge
            // distance when inside. It starts at -1 so that the first positive edge distance is
            // always taken.
            float max = -1;
            Vector2 p = Vector2.zero;
            //
            int aIndex = 0, bIndex = 0;
            // With a single-point difference, that point is the closest one and the origin cannot
            // be inside. aIndex and bIndex stay 0, which the normal step treats as a vertex.
            if (n == 1) {
                isOriginInside = false;
                p = md[0];
                max = p.magnitude;
            }
            else if (n == 2) {
                // With two points the hull is a segment. uu is the length of the origin's
                // projection along it from p1, snapped to an endpoint within EPSILON. For example,
                // p1 (-1, 1) and p2 (1, 1) give edge (2, 0), d 2 and uu 1, an interior point, so p
                // = (0, 1) and max = 1.
                isOriginInside = false;
                Vector2 p1 = md[0];
                Vector2 p2 = md[1];
                Vector2 edge = p2 - p1;
                float d = edge.magnitude;
                float cross = Vector2.Dot(-p1, edge);
                float uu = cross / d;
                if (uu < Constants.EPSILON) {
                    aIndex = bIndex = 0;
                    p = p1;
                }
                else if (uu > d - Constants.EPSILON) {
                    aIndex = bIndex = 1;
                    p = p2;
                }
                else {
                    // The index order depends on which side of the segment the origin lies, so the
                    // edge normal taken at aIndex later faces a consistent way. In the example, 2
                    // * 1 - 0 * -1 = 2 is positive, giving aIndex 0 and bIndex 1.
                    if (edge.x * p1.y - edge.y * p1.x > 0f) {
                        aIndex = 0;
                        bIndex = 1;
                    }
                    else {
                        aIndex = 1;
                        bIndex = 0;
                    }
                    p = p1 + ((uu / d) * edge);
                }
                max = p.magnitude;
            }
            else {
                // Hull of three or more points. The loop reads md[i + 1] for i up to n - 1, so md
                // must hold an entry at index n.
                Vector2 p1 = Vector2.zero;
                Vector2 p2 = Vector2.zero;
                float d = 0;
                int i;
                // Positive signed distance from every edge means the origin is inside the hull, so
                // the shapes overlap; the smallest such distance and its edge are kept, and the
                // first non-positive edge means the origin is outside.
                for (i = 0; i < n; i++) {
                    p1 = md[i];
                    p2 = md[i + 1];
                    d = Vector2.Distance(p1, p2);
                    //
                    float temp = (p1.x * p2.y - p1.y * p2.x) / d;
                    if (temp > 0) {
                        // Only the first non-positive edge stops the loop, so on the outside path
                        // bIndex names that edge, which need not be the closest one.
                        if (max < 0 || temp < max) {
                            max = temp;
                            bIndex = i;
                        }
                    }
                    else {
                        isOriginInside = false;
                        bIndex = i;
                        break;
                    }
                }
                //
                if (isOriginInside) {
                    // Inside: the edge with the smallest distance gives the shortest way out, and
                    // p is the origin projected onto it. Here distance is a 0 to 1 parameter
                    // (divided by the squared length); the outside branch instead divides by the
                    // length.
                    aIndex = bIndex;
                    bIndex = bIndex + 1;
                    p1 = md[aIndex];
                    p2 = md[bIndex];
                    //
                    Vector2 edge = (p2 - p1);
                    float cross = Vector2.Dot(-p1, edge);
                    float distance = cross / Vector2.Dot(edge, edge);
                    p = p1 + distance * edge;
                }
                else {
                    //
                    // Modification of the original algorithm that constraints
                    // the penetration distance within the penetration vector direction
                    Vector2 edge = p2 - p1;
                    // Outside: the search starts from the first edge that faces away from the
                    // origin. distance is the projection length from p1 along that edge. Below 0
                    // or above d, the closest point lies beyond this edge and the walk below is
                    // needed. Within EPSILON of either end, that vertex is taken.
                    float cross = Vector2.Dot(-p1, edge);
                    float distance = cross / d;
                    //
                    int edgeDir = 0;
                    if (distance < 0) {
                        edgeDir = -1;
                    }
                    else if (distance > d) {
                        edgeDir = 1;
                    }
                    else if (distance < Constants.EPSILON) {
                        aIndex = bIndex = i;
                        p = p1;
                    }
                    else if (distance > d - Constants.EPSILON) {
                        // Vertex indices wrap around: the end of the last edge is vertex 0.
                        if (i == n - 1) {
                            aIndex = bIndex = 0;
                        }
                        else {
                            aIndex = bIndex = i + 1;
                        }
                        p = p2;
                    }
                    else {
                        aIndex = i;
                        bIndex = i + 1;
                        // For example, p1 (2, -1) and p2 (2, 1) give d 2 and distance 1, so p =
                        // (2, 0).
                        p = p1 + (distance / d * edge);
                    }
                    //
                    if (edgeDir != 0) {
                        // Walks edge by edge in the edgeDir direction, wrapping at both ends,
                        // until the origin's projection lands on a vertex or inside an edge.
                        // Moving backward, a projection past the new edge's end makes vertex i + 1
                        // closest. Moving forward, a projection before its start makes vertex i
                        // closest. An overshoot the other way keeps walking.
                        while (true) {
                            if (edgeDir == -1) {
                                if (i == 0) {
                                    i = n - 1;
                                }
                                else {
                                    i--;
                                }
                            }
                            else {
                                if (i == n - 1) {
                                    i = 0;
                                }
                                else {
                                    i++;
                                }
                            }
                            p1 = md[i];
                            p2 = md[i + 1];
                            d = Vector2.Distance(p1, p2);
                            edge = (p2 - p1);
                            cross = Vector2.Dot(-p1, edge);
                            distance = cross / d;
                            //
                            if (distance < 0) {
                                if (edgeDir == 1) {
                                    aIndex = bIndex = i;
                                    p = p1;
                                    break;
                                }
                            }
                            else if (distance > d) {
                                if (edgeDir == -1) {
                                    if (i == n - 1) {
                                        aIndex = bIndex = 0;
                                    }
                                    else {
                                        aIndex = bIndex = i + 1;
                                    }
                                    p = p2;
                                    break;
                                }
                            }
                            else if (distance < Constants.EPSILON) {
                                aIndex = bIndex = i;
                                p = p1;
                                break;
                            }
                            else if (distance > d - Constants.EPSILON) {
                                if (i == n - 1) {
                                    aIndex = bIndex = 0;
                                }
                                else {
                                    aIndex = bIndex = i + 1;
                                }
                                p = p2;
                                break;
                            }
                            else {
                                aIndex = i;
                                bIndex = i + 1;
                                p = p1 + (distance / d * edge);
                                break;
                            }
                        }
                    }
                    max = p.magnitude;
                }
            }
            //
            int collisionOrder;
            //
            if (Mathf.Abs(max - totalRadius) < Constants.EPSILON) {
                // Collide when touching
                collisionOrder = 2;
            }
            else if (isOriginInside) {
                // Inside the hull, the shapes overlap whatever max is. In the other cases, with
                // radii 0.5 and 0.5 (total 1), max 1.0 gives 2, max 0.8 gives 1 and max 1.3 gives
                // 0. Only zero is tested later, so 1 and 2 both go on to contact generation.
                collisionOrder = 1;
            }
            else if (max < totalRadius) {
                // Collide when overlapping
                collisionOrder = 1;
            }
            else {
                // No collision
                collisionOrder = 0;
            }
            //
            Vector2 normal = Vector2.zero;
            // Equal indices mean a vertex is closest; its direction from the origin is the normal,
            // flipped when the shapes are apart, and at near-zero distance the hull's vertex normal
            // is used because the direction is not defined.
            if (aIndex == bIndex) {
                if (max > Constants.EPSILON) {
                    if (isOriginInside) {
                        normal = md[aIndex].normalized;
                    }
                    else {
                        normal = -md[aIndex].normalized;
                    }
                }
                else {
                    normal = Utility.GetPolygonVertexNormal(md, n, aIndex);
                }
            }
            else {
                // Different indices mean a hull edge is closest, and the edge normal at aIndex is
                // used.
                normal = Utility.GetPolygonEdgeNormal(md, n, aIndex);
            }
            //
            Vector2 relativeVelocity = bodyB.GetVelocity() - bodyA.GetVelocity();
            //
            // Just discard the contraint and try again on our smaller timestep
            if (collisionOrder == 0) {
                // A separated pair only matters for CCD: at least one body must use it, and the
                // relative motion over the current step must be longer than EPSILON.
                if (!bodyA.UseCCD() && !bodyB.UseCCD()) {
                    return;
                }
                // This is B's motion relative to A over the current timeStep, which an earlier
                // pair may already have shortened during this step.
                Vector2 castDisplacement = relativeVelocity * timeStep;
                if (castDisplacement.magnitude < Constants.EPSILON) {
                    return;
                }
                float minimumTimeOfImpact;
                // Make sure we cast against radius only, otherwise this would generate no results sometimes!
                if (Utility.RayCastPolygon(md, n, totalRadius, Vector2.zero, castDisplacement, out minimumTimeOfImpact, out normal)) {
                    // A ray from the origin along the displacement is cast against the hull grown
                    // by totalRadius. A hit at fraction u shrinks the shared step to timeStep * u,
                    // but never below MIN_TIME_STEP; for example 0.02 with u 0.25 gives 0.005
                    // unless MIN_TIME_STEP is larger. No contact is recorded, and Run integrates
                    // with the shortened step.
                    timeStep = Mathf.Max(timeStep * minimumTimeOfImpact, Constants.MIN_TIME_STEP);
                }
                return;
            }
            // GetSupportingPointIndex returns an index pair for each shape. Equal indices mean a
            // single supporting vertex; different indices mean an edge from the first index to the
            // second. A is searched along -normal and B along normal.
            int iA1, iA2;
            //
            // Find simplex vertex on shape A
            Utility.GetSupportingPointIndex(shapeAPoints, shapeANumPoints, -normal, out iA1, out iA2);
            // For one-way use the endpoint instead
            if (aIs1Way) {
                // A one-way shape whose support is a single vertex yields no contact. Otherwise
                // its feature is forced to edge 0 traversed from vertex 1 to vertex 0, so one-way
                // contacts are always made against that edge.
                if (iA1 == iA2) {
                    // It is an edge
                    return;
                }
                iA1 = 1;
                iA2 = 0;
            }
            //
            int iB1, iB2;
            //
            // Find simplex vertex on shape B
            Utility.GetSupportingPointIndex(shapeBPoints, shapeBNumPoints, normal, out iB1, out iB2);
            // For one-way use the endpoint instead
            if (bIs1Way) {
                if (iB1 == iB2) {
                    // It is an edge
                    return;
                }
                iB1 = 1;
                iB2 = 0;
            }
            //
            if (!bodyA.ShouldCollide(bodyB) || !bodyB.ShouldCollide(bodyA)) {
                // Both bodies are asked, and a refusal from either drops the pair. This check
                // comes after the geometry but before anything is recorded.
                return;
            }
            //
            Vector2 normalOriginal = normal;
            //
            Vector2 sharedPoint, offsetPoint;
            //
            // For all cases, the shared point on shapes is easy to calculate,
            // It is the vertex or endpoint of an edge that has the shortest distance between the other edge.
            // The normal is calculated in different ways depending on the case.
            // The offset points simply subtract the penetration vector by their radius so we keep the point of contact.
            //
            if (iA1 == iA2 && iB1 != iB2) {
                //
                // Vertex-edge 
                //
                normal = -Utility.GetPolygonEdgeNormal(shapeBPoints, shapeBNumPoints, iB1);
                // p is the closest hull point, so subtracting it from A's vertex gives the
                // matching point on B's side.
                sharedPoint = shapeAPoints[iA1];
                offsetPoint = shapeAPoints[iA1] - p;
            }
            else if (iA1 != iA2 && iB1 == iB2) {
                //
                // Edge-vertex
                //
                normal = Utility.GetPolygonEdgeNormal(shapeAPoints, shapeANumPoints, iA1);
                // The mirror of the vertex-edge case: adding p to B's vertex gives the point on
                // A's side.
                sharedPoint = shapeBPoints[iB1] + p;
                offsetPoint = shapeBPoints[iB1];
            }
            else if (iA1 != iA2 && iB1 != iB2) {
                //
                // Edge-edge
                //
                if (bIs1Way) {
                    // If B is one-way, its edge sets the normal and carries the contact; otherwise
                    // A's edge does. The other edge's endpoints are projected to parameters along
                    // this edge, sorted and clamped to 0..1, and the midpoint of the overlap is
                    // used. For example, an edge from (0, 0) to (4, 0) with endpoints projecting
                    // to 0.25 and 1.5 clamps to 0.25 and 1, giving the midpoint 0.625, at (2.5,
                    // 0).
                    normal = -Utility.GetPolygonEdgeNormal(shapeBPoints, shapeBNumPoints, iB1);
                    Vector2 edge = shapeBPoints[iB2] - shapeBPoints[iB1];
                    float d = Vector2.Dot(edge, edge);
                    float uMin = Vector2.Dot(edge, shapeAPoints[iA1] - shapeBPoints[iB1]) / d;
                    float uMax = Vector2.Dot(edge, shapeAPoints[iA2] - shapeBPoints[iB1]) / d;
                    if (uMin > uMax) {
                        float temp = uMin;
                        uMin = uMax;
                        uMax = temp;
                    }
                    uMin = Mathf.Max(uMin, 0f);
                    uMax = Mathf.Min(uMax, 1f);
                    offsetPoint = shapeBPoints[iB1] + edge * ((uMin + uMax) * 0.5f);
                    // Here the point lies on B, so p is added to reach A's side; the branch below
                    // subtracts p to go from A's side to B's.
                    sharedPoint = offsetPoint + p;
                }
                else {
                    normal = Utility.GetPolygonEdgeNormal(shapeAPoints, shapeANumPoints, iA1);
                    Vector2 edge = shapeAPoints[iA2] - shapeAPoints[iA1];
                    float d = Vector2.Dot(edge, edge);
                    float uMin = Vector2.Dot(edge, shapeBPoints[iB1] - shapeAPoints[iA1]) / d;
                    float uMax = Vector2.Dot(edge, shapeBPoints[iB2] - shapeAPoints[iA1]) / d;
                    if (uMin > uMax) {
                        float temp = uMin;
                        uMin = uMax;
                        uMax = temp;
                    }
                    uMin = Mathf.Max(uMin, 0f);
                    uMax = Mathf.Min(uMax, 1f);
                    sharedPoint = shapeAPoints[iA1] + edge * ((uMin + uMax) * 0.5f);
                    offsetPoint = sharedPoint - p;
                }
            }
            else {
                //
                // Vertex-vertex
                //
                bool isCorner = true;
                // With rounded shapes and distinct closest vertices, the normal points from A's
                // vertex toward B's. Otherwise the vertices coincide and isCorner stays true, so
                // the normal must come from edge directions.
                if (totalRadius > Constants.EPSILON) {
                    // Get the normal from the closest points
                    Vector2 mdp = shapeBPoints[iB1] - shapeAPoints[iA1];
                    float mdpMag = mdp.magnitude;
                    if (mdpMag > Constants.EPSILON) {
                        normal = mdp / mdpMag;
                        isCorner = false;
                    }
                }
                Vector2 backward, forward;
                if (isCorner) {
                    // The shape corners have equal distances, time to approximate the normal properly!
                    if (shapeANumPoints > 1) {
                        // backward and forward are the directions of the two edges at A's vertex,
                        // swapped if needed so their cross product is not positive; they bound the
                        // corner.
                        backward    = -Utility.GetPolygonEdgeDirection(shapeAPoints, shapeANumPoints, iA1 > 0 ? iA1 - 1 : shapeANumPoints - 1);
                        forward     = Utility.GetPolygonEdgeDirection(shapeAPoints, shapeANumPoints, iA1);
                        //
                        if (backward.x * forward.y - backward.y * forward.x > 0.0f) {
                            Vector2 temp = backward;
                            backward = forward;
                            forward = temp;
                        }
                        //
                        if (shapeBNumPoints > 1) {
                            // B's two edges at its vertex can narrow these bounds: an edge
                            // direction lying past backward or forward on the tested side replaces
                            // that bound.
                            Vector2 indexDir = Utility.GetPolygonEdgeDirection(shapeBPoints, shapeBNumPoints, iB1 > 0 ? iB1 - 1 : shapeBNumPoints - 1);
                            if ((backward.x * indexDir.y - backward.y * indexDir.x) > 0.0f) {
                                backward = indexDir;
                            }
                            else if (forward.x * indexDir.y - forward.y * indexDir.x < 0.0f) {
                                forward = indexDir;
                            }
                            indexDir = -Utility.GetPolygonEdgeDirection(shapeBPoints, shapeBNumPoints, iB1);
                            if ((backward.x * indexDir.y - backward.y * indexDir.x) > 0.0f) {
                                backward = indexDir;
                            }
                            else if ((forward.x * indexDir.y - forward.y * indexDir.x) < 0.0f) {
                                forward = indexDir;
                            }
                        }
                    }
                    else if (shapeBNumPoints > 1) {
                        // When A has a single point, B's corner alone is used, with the signs
                        // opposite to those in A's case.
                        backward    = Utility.GetPolygonEdgeDirection(shapeBPoints, shapeBNumPoints, iB1 > 0 ? iB1 - 1 : shapeBNumPoints - 1);
                        forward     = -Utility.GetPolygonEdgeDirection(shapeBPoints, shapeBNumPoints, iB1);
                        //
                        if (backward.x * forward.y - backward.y * forward.x > 0.0f) {
                            Vector2 temp = backward;
                            backward = forward;
                            forward = temp;
                        }
                    }
                    else {
                        // Two single points have no edges from which to build a normal, so no
                        // contact is produced.
                        return;
                    }
                    //
                    // Pick the corner normal closest to relative velocity direction
                    Vector2 sum = (backward + forward).normalized;
                    // The side of the corner bisector on which the relative velocity lies picks
                    // the perpendicular: (-y, x) of backward when the velocity is counterclockwise
                    // of the bisector, otherwise (y, -x) of forward.
                    if (sum.x * relativeVelocity.y - sum.y * relativeVelocity.x > 0.0f) {
                        normal = new Vector2(-backward.y, backward.x);
                    }
                    else {
                        normal = new Vector2(forward.y, -forward.x);
                    }
                }
                else if (shapeARadius < Constants.EPSILON) {
                    // It is a pointed vertex, fix the normal so is interpolated correctly
                    if (shapeANumPoints > 1) {
                        // A's vertex is sharp while the total radius is not. The normal from the
                        // closest points is replaced by an edge perpendicular, chosen by relative
                        // velocity as above, whenever the two cross-product tests place it between
                        // backward and forward.
                        backward    = -Utility.GetPolygonEdgeDirection(shapeAPoints, shapeANumPoints, iA1 > 0 ? iA1 - 1 : shapeANumPoints - 1);
                        forward     = Utility.GetPolygonEdgeDirection(shapeAPoints, shapeANumPoints, iA1);
                        //
                        if (backward.x * forward.y - backward.y * forward.x > 0.0f) {
                            Vector2 temp = backward;
                            backward = forward;
                            forward = temp;
                        }
                        //
                        // If normal is interpolated already skip fixing it.
                        if (normal.x * backward.y - normal.y * backward.x >= 0.0f
                        && normal.x * forward.y - normal.y * forward.x <= 0.0f) {
                            // Pick the corner normal closest to relative velocity direction
                            Vector2 sum = (backward + forward).normalized;
                            if (sum.x * relativeVelocity.y - sum.y * relativeVelocity.x > 0.0f) {
                                normal = new Vector2(-backward.y, backward.x);
                            }
                            else {
                                normal = new Vector2(forward.y, -forward.x);
                            }
                        }
                    }
                }
                else if (shapeBRadius < Constants.EPSILON) {
                    // It is a pointed vertex, fix the normal so is interpolated correctly
                    if (shapeBNumPoints > 1) {
                        // The same handling when B's vertex is sharp, using B's edges with the
                        // opposite signs.
                        backward    = Utility.GetPolygonEdgeDirection(shapeBPoints, shapeBNumPoints, iB1 > 0 ? iB1 - 1 : shapeBNumPoints - 1);
                        forward     = -Utility.GetPolygonEdgeDirection(shapeBPoints, shapeBNumPoints, iB1);
                        //
                        if ((backward.x * forward.y - backward.y * forward.x) > 0.0f) {
                            Vector2 temp = backward;
                            backward = forward;
                            forward = temp;
                        }
                        //
                        // If normal is interpolated already skip fixing it.
                        if (normal.x * backward.y - normal.y * backward.x >= 0.0f
                        && normal.x * forward.y - normal.y * forward.x <= 0.0f) {
                            // Pick the corner normal closest to relative velocity direction
                            Vector2 sum = (backward + forward).normalized;
                            if (sum.x * relativeVelocity.y - sum.y * relativeVelocity.x > 0.0f) {
                                normal = new Vector2(-backward.y, backward.x);
                            }
                            else {
                                normal = new Vector2(forward.y, -forward.x);
                            }
                        }
                    }
                }
                //
                sharedPoint = shapeAPoints[iA1];
                // Both contact points start on the closest vertices; the radii are added along the
                // normal afterwards.
                offsetPoint = shapeBPoints[iB1];
            }
            //
            // Ensure that the normal points outwards
            if (!aIs1Way && !bIs1Way && Vector2.Dot(normalOriginal, normal) < 0.0f) {
                // The recomputed normal is flipped if it points against the hull normal from the
                // distance step. One-way pairs skip this, so their edge-based normal keeps its
                // direction.
                normal = -normal;
            }
            //
            Vector2 offsetA = sharedPoint + normal * shapeA.GetRadius() - bodyA.GetPosition();
            // Both offsets are measured from each body's position. A's point is pushed out by A's
            // radius along the normal and B's point back by B's radius, so radii of 0.5 each move
            // them 0.5 along +normal and -normal respectively.
            Vector2 offsetB = offsetPoint - normal * shapeB.GetRadius() - bodyB.GetPosition();
            //
            collisionPairMap.SetCollisionPair(shapeA, shapeB, normal, offsetA, offsetB);
            //
            if (shapeA.IsSensor() || shapeB.IsSensor()) {
                // A trigger shape requires no physical resolution, we skip it
                return;
            }
            // The contact is recorded before these checks, so sensors still appear in
            // collisionPairMap and only the constraints are skipped. The sensor mask is tested in
            // both directions: one body's category bit in the other's sensor mask is enough.
            if (bodyA.IsSensor() || bodyB.IsSensor()) {
                // A trigger body requires no physical resolution, we skip it
                return;
            }
            if ((bodyA.GetCategory() & bodyB.GetSensorMask()) != 0) {
                // A trigger collision requires no physical resolution, we skip it
                return;
            }
            if ((bodyB.GetCategory() & bodyA.GetSensorMask()) != 0) {
                // A trigger collision requires no physical resolution, we skip it
                return;
            }
            // 
            PositionConstraint positionConstraint = positionConstraintList.AddLast();
            // Both constraints carry the same normal and bodies; only the position constraint also
            // takes the contact offsets.
            positionConstraint.normal = normal;
            positionConstraint.offsetA = offsetA;
            positionConstraint.offsetB = offsetB;
            positionConstraint.bodyA = bodyA;
            positionConstraint.bodyB = bodyB;
            //
            VelocityConstraint velocityConstraint = velocityConstraintList.AddLast();
            velocityConstraint.normal = normal;
            velocityConstraint.bodyA = bodyA;
            velocityConstraint.bodyB = bodyB;
        }
        //
        private void GeneratePairsCallback(Body bodyA, Body bodyB)
        {
            // Called by the trees for each candidate pair. Pairs with a null or disabled body are
            // dropped, and both category/mask tests must pass. For example, category 0b01 against
            // a mask of 0b10 on the other body skips the pair.
            if (bodyA != null && bodyB != null) {
                if (!bodyA.IsEnabled() || !bodyB.IsEnabled()) {
                    return;
                }
                if ((bodyA.GetCategory() & bodyB.GetMask()) == 0) {
                    // Bodies are set to not collide, skipping
                    return;
                }
                if ((bodyB.GetCategory() & bodyA.GetMask()) == 0) {
                    // Bodies are set to not collide, skipping
                    return;
                }
                ProcessContact(bodyA, bodyB);
            }
        }
        //
        private void ClearConstraints()
        {
            // Clearing at the end of each Run means the next step's pairs start from empty lists.
            positionConstraintList.Clear();
            velocityConstraintList.Clear();
        }
        //
        private void ResolveVelocityConstraints()
        {
            // Each pass resolves every velocity constraint once, in insertion order; Run repeats
            // the pass Constants.VELOCITY_ITERATIONS times.
            for (int i = 0, positionConstraintCount = velocityConstraintList.GetNumItems(); i < positionConstraintCount; i++) {
                VelocityConstraint velocityConstraint = velocityConstraintList.GetItemAt(i);
                velocityConstraint.Resolve();
            }
        }
        //
        private void ResolvePositionConstraints()
        {
            // The same pattern for position constraints, repeated Constants.POSITION_ITERATIONS
            // times after velocities have been integrated.
            for (int i = 0, positionConstraintCount = positionConstraintList.GetNumItems(); i < positionConstraintCount; i++) {
                PositionConstraint positionConstraint = positionConstraintList.GetItemAt(i);
                positionConstraint.Resolve();
            }
        }
        //
        public float Run()
        {
            //
            // Apply forces and trigger bodies to conform to their new aabb's
            LinkedListCacheNode<Body> itNode = dynamicBodyList.GetFirst();
            // Gravity is added as a force scaled by mass, so the acceleration it causes is
            // gravityScale * gravity whatever the mass. For example, mass 2, scale 1 and gravity
            // 10 add a downward force of 20.
            while (itNode != null) {
                Body body = itNode.item;
                float gravityScale = body.GetGravityScale();
                if (gravityScale != 0f) {
                    body.AddForce(gravityScale * gravity * Vector2.down * body.GetMass());
                }
                // ApplyForce receives the timeStep left by the previous Run, which CCD may have
                // shortened; the reset to Constants.TIME_STEP comes after this loop. Refresh and
                // MoveNode then refit the tree before pairs are generated.
                body.ApplyForce(timeStep);
                body.Refresh();
                //
                dynamicBodyTree.MoveNode(body.GetTreeNode(), body.GetAABB(), body.GetVelocity() * Constants.TIME_STEP);
                //
                itNode = itNode.next;
            }
            //
            timeStep = Constants.TIME_STEP;
            //
            collisionPairMap.StartCheck();
            //
            // Generate collision constraints
            staticBodyTree.QueryAllPairsWithOther(dynamicBodyTree, generatePairsDelegate);
            // Pairs are generated static-versus-dynamic first, then dynamic-versus-dynamic; static
            // pairs are never generated. ProcessContact may lower timeStep during these calls, and
            // StartCheck before them and EndCheck at the end of Run bracket the contact
            // bookkeeping.
            dynamicBodyTree.QueryAllPairs(generatePairsDelegate);
            //
            for (int i = 0; i < Constants.VELOCITY_ITERATIONS; i++) {
                // Velocity constraints are solved before integration, so positions advance with
                // the corrected velocities.
                ResolveVelocityConstraints();
            }
            //
            // Integrate velocities of all dynamic bodies
            itNode = dynamicBodyList.GetFirst();
            while (itNode != null) {
                Body body = itNode.item;
                // Integration uses the possibly shortened timeStep, and forces are then cleared
                // before the next Run accumulates new ones.
                body.ApplyVelocity(timeStep);
                body.ClearForce();
                //
                itNode = itNode.next;
            }
            //
            // Resolve the position constraints
            for (int i = 0; i < Constants.POSITION_ITERATIONS; i++) {
                // Position correction runs on the integrated positions. Afterwards the constraints
                // are cleared, EndCheck receives the step length, and runTime advances by it.
                ResolvePositionConstraints();
            }
            //
            ClearConstraints();
            //
            collisionPairMap.EndCheck(timeStep);
            //
            runTime += timeStep;
            // Returns the step actually simulated. With TIME_STEP 0.02 and one CCD impact at
            // fraction 0.5, it returns 0.01 unless MIN_TIME_STEP is larger, so a caller tracking
            // elapsed time should add up these values.
            return timeStep;
        }
        //
        public void DrawDebug()
        {
            // Static bodies are drawn first, then dynamic ones, each in list order.
            LinkedListCacheNode<Body> itNode = staticBodyList.GetFirst();
            while (itNode != null) {
                Body body = itNode.item;
                body.DrawDebug();
                //
                itNode = itNode.next;
            };
            //
            itNode = dynamicBodyList.GetFirst();
            while (itNode != null) {
                Body body = itNode.item;
                body.DrawDebug();
                //
                itNode = itNode.next;
            }
        }
    }
}
