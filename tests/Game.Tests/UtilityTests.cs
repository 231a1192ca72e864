/*
 * Checks natural string ordering, a keyed map's add, overwrite, remove and JSON round trip, and a
 * binary heap that is re-sifted after an item's cost changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

public class UtilityTests
{
	[Fact]
	public void NaturalSortOrdersNumbersByValue()
	{
		var names = new List<string> { "item10", "Item2", null, "item1,000", "item9" };
		names.Sort(Utils.SortLikeXP);
		// Null sorts first, and "Item2" sits among the lowercase names, so case doesn't affect the
		// order.
		Assert.Equal(new[] { null, "Item2", "item9", "item10", "item1,000" }, names);
		Assert.Equal(0, Utils.SortLikeXP("A2", "a2"));
		// 99999999999 overflows an int, yet it still compares as larger than 1.
		Assert.Equal(1, Utils.SortLikeXP("x99999999999", "x1"));
	}

	class IntNames : SerializedMap<int, string> { }

	[Fact]
	public void SerializedMapKeepsItsListsInStepThroughJson()
	{
		var map = new IntNames();
		map.Add(1, "one");
		map.Add(2, "two");
		map[1] = "uno";
		Assert.True(map.Remove(2));
		Assert.False(map.Remove(2));
		Assert.Throws<ArgumentException>(() => map.Add(1, "again"));
		Assert.Equal(1, map.Count);

		var copy = JsonConvert.DeserializeObject<IntNames>(JsonConvert.SerializeObject(map));
		Assert.Equal("uno", copy[1]);
		Assert.Throws<KeyNotFoundException>(() => copy[2]);
	}

	class Node : IComparable<Node>
	{
		public int cost;
		public int CompareTo(Node other) { return cost.CompareTo(other.cost); }
	}

	[Fact]
	public void HeapPopsCheapestFirstAndResiftsAfterACostDrops()
	{
		var heap = new BinaryHeap<Node>();
		var nodes = new[] { 5, 3, 8, 1, 9 }.Select(c => new Node { cost = c }).ToArray();
		foreach (Node n in nodes) heap.Add(n);
		// The cost drops after insertion, so the heap's order is stale until HeapUp moves the node
		// toward the root; without it, 0 need not pop first.
		nodes[4].cost = 0;
		heap.HeapUp(nodes[4]);
		Assert.Equal(new[] { 0, 1, 3, 5, 8 }, Enumerable.Range(0, 5).Select(_ => heap.Pop().cost));
		Assert.Throws<InvalidOperationException>(() => heap.Pop());
		// A node never added to the heap is rejected.
		Assert.Throws<Exception>(() => heap.HeapUp(new Node()));
	}
}
