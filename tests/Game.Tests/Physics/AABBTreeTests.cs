using System.Collections.Generic;
using System.Linq;
using RALNELIO;
using UnityEngine;
using Xunit;

namespace Game.Tests.Physics
{
    public class AABBTreeTests
    {
        class Item { public int n; public AABBTreeNode<Item> node; }

        static List<Item> Fill(AABBTree<Item> tree, int count, int seed, float offset = 0f)
        {
            var random = new System.Random(seed);
            var items = new List<Item>();
            for (int i = 0; i < count; i++) {
                var min = new Vector2((float)random.NextDouble() * 40f + offset, (float)random.NextDouble() * 20f);
                var size = new Vector2((float)random.NextDouble() * 3f, (float)random.NextDouble() * 3f);
                var item = new Item { n = i };
                item.node = tree.CreateNode(new AABB(min, min + size), item);
                items.Add(item);
            }
            return items;
        }

        static HashSet<(Item, Item)> Pairs(System.Action<AABBTreePairQueryDelegate<Item>> query)
        {
            var pairs = new HashSet<(Item, Item)>();
            query((a, b) => {
                Assert.NotSame(a, b);
                Assert.True(pairs.Add(a.n < b.n ? (a, b) : (b, a)), "pair reported twice");
            });
            return pairs;
        }

        static HashSet<(Item, Item)> BruteForce(List<Item> items)
        {
            var pairs = new HashSet<(Item, Item)>();
            foreach (Item a in items) {
                foreach (Item b in items) {
                    if (a.n < b.n && a.node.aabb.Intersect(b.node.aabb)) {
                        pairs.Add((a, b));
                    }
                }
            }
            return pairs;
        }

        [Fact]
        public void PairsMatchBruteForceAfterInsertMoveAndDestroy()
        {
            var tree = new AABBTree<Item>();
            List<Item> items = Fill(tree, 120, 7);
            Assert.Equal(120, tree.GetCount());
            Assert.True(tree.GetHeight() < 16);
            Assert.Equal(BruteForce(items), Pairs(tree.QueryAllPairs));

            for (int i = 0; i < 40; i++) {
                AABB moved = new AABB(items[i].node.aabb);
                moved.Translate(new Vector2(i % 2 == 0 ? 5f : 0.01f, -3f));
                tree.MoveNode(items[i].node, moved, new Vector2(1f, 0f));
            }
            for (int i = 119; i >= 80; i--) {
                tree.DestroyNode(items[i].node);
                items.RemoveAt(i);
            }
            Assert.Equal(80, tree.GetCount());
            Assert.Equal(BruteForce(items), Pairs(tree.QueryAllPairs));
        }

        [Fact]
        public void PairsWithOtherTreeReportOnlyCrossPairs()
        {
            var staticTree = new AABBTree<Item>();
            var dynamicTree = new AABBTree<Item>();
            List<Item> a = Fill(staticTree, 50, 1);
            List<Item> b = Fill(dynamicTree, 50, 2, 0.5f);
            foreach (Item item in b) {
                item.n += 1000;
            }

            var expected = new HashSet<(Item, Item)>(BruteForce(a.Concat(b).ToList()).Where(p => p.Item1.n < 1000 && p.Item2.n >= 1000));
            Assert.NotEmpty(expected);
            Assert.Equal(expected, Pairs(cb => staticTree.QueryAllPairsWithOther(dynamicTree, cb)));
        }

        [Fact]
        public void QueryFindsEveryOverlappingLeaf()
        {
            var tree = new AABBTree<Item>();
            List<Item> items = Fill(tree, 100, 3);
            var box = new AABB(new Vector2(10f, 5f), new Vector2(18f, 9f));

            var found = new List<Item>();
            tree.Query(box, found.Add);
            Assert.Equal(items.Where(i => i.node.aabb.Intersect(box)).OrderBy(i => i.n), found.OrderBy(i => i.n));
            Assert.NotEmpty(found);
        }

        [Fact]
        public void RayCastVisitsLeavesOnTheRayAndStopsOrShortens()
        {
            var tree = new AABBTree<Item>();
            var items = new List<Item>();
            for (int i = 0; i < 10; i++) {
                var item = new Item { n = i };
                // Boxes at x = 2, 4, ... 20 on the ray y = 0, plus one off it.
                item.node = tree.CreateNode(new AABB(new Vector2(2f * i + 1.5f, -0.5f), new Vector2(2f * i + 2.5f, 0.5f)), item);
                items.Add(item);
            }
            var off = new Item { n = 99 };
            tree.CreateNode(new AABB(new Vector2(5f, 5f), new Vector2(6f, 6f)), off);

            var visited = new List<int>();
            tree.RayCast(new Vector2(0f, 0f), new Vector2(30f, 0f), 1f, item => { visited.Add(item.n); return -1f; });
            Assert.Equal(Enumerable.Range(0, 10), visited.OrderBy(n => n));

            // Each hit shortens the ray to its near face, so every later leaf is a nearer one.
            visited.Clear();
            tree.RayCast(new Vector2(0f, 0f), new Vector2(30f, 0f), 1f, item => { visited.Add(item.n); return (2f * item.n + 1.5f) / 30f; });
            Assert.Equal(visited.OrderByDescending(n => n).Distinct(), visited);
            Assert.Equal(0, visited[visited.Count - 1]);

            visited.Clear();
            tree.RayCast(new Vector2(0f, 0f), new Vector2(30f, 0f), 1f, item => { visited.Add(item.n); return 0f; });
            Assert.Single(visited);
        }
    }
}
