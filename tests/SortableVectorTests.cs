/*
 * Checks that SortableVector keeps items in ascending key order as they are inserted, that
 * BinarySearch returns either an index or the complement of an insertion point, and how each
 * CollisionAction handles an existing key. Every vector is built by the Vector helper, which
 * inserts the keys in the order given.
 */
using System;
using System.Collections.Generic;
using Helpers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class SortableVectorTests
    {
        private class Item
        {
            public Item(int key, string tag) { Key = key; Tag = tag; }
            public int Key { get; }
            public string Tag { get; }
        }

        /// <summary>
        /// Every item starts with tag "old", so an item tagged "new" afterwards shows which item a
        /// collision kept.
        /// </summary>
        private static SortableVector<Item, int> Vector(CollisionAction ca, params int[] keys)
        {
            var v = new SortableVector<Item, int>(new StdExtractor<Item, int>("Key"), ca);
            foreach (var k in keys)
                v.Insert(new Item(k, "old"));
            return v;
        }

        [Fact]
        public void InsertKeepsOrderAndBinarySearchFindsOrComplements()
        {
            var v = Vector(CollisionAction.Exception, 5, 1, 9, 3);
            Assert.Equal(new[] { 1, 3, 5, 9 }, v.ConvertAll(i => i.Key));
            Assert.Equal(2, v.BinarySearch(5));
            // Key 4 falls between 3 at index 1 and 5 at index 2, so the result is the complement
            // of insertion point 2.
            Assert.Equal(~2, v.BinarySearch(4));
            // Key 10 is above every key, so its insertion point is the count, 4.
            Assert.Equal(~4, v.BinarySearch(10));
        }

        [Fact]
        public void CollisionActionsDecideWhatAnExistingKeyDoes()
        {
            var dup = Vector(CollisionAction.Duplicate, 1, 2, 3);
            dup.Insert(new Item(2, "new"));
            Assert.Equal(new[] { 1, 2, 2, 3 }, dup.ConvertAll(i => i.Key));

            var replace = Vector(CollisionAction.ReplaceOld, 1, 2);
            replace.Insert(new Item(2, "new"));
            // The item with key 2 is now the new one, while key 1 keeps its old item.
            Assert.Equal(new[] { "old", "new" }, replace.ConvertAll(i => i.Tag));

            var discard = Vector(CollisionAction.DiscardNew, 1, 2);
            discard.Insert(new Item(2, "new"));
            Assert.Equal(new[] { "old", "old" }, discard.ConvertAll(i => i.Tag));

            Assert.Throws<InvalidOperationException>(() => Vector(CollisionAction.Exception, 1, 2).Insert(new Item(1, "new")));
        }

        [Fact]
        public void AddIsRefusedSoOrderCannotBreak()
        {
            var v = Vector(CollisionAction.Exception);
            Assert.Throws<NotSupportedException>(() => v.Add(new Item(1, "x")));
            Assert.Throws<NotSupportedException>(() => v.AddRange(new List<Item>()));
        }
    }
}
