/*
 * Exercises the OBDEZA containers and small helpers: SkipList with its pool, comparers and release
 * callbacks, Bidimap, SwapCont, SpawnData, the shared property block, CoreRNG and the layer
 * constants. The skip list tests check order, duplicate handling, and that Acquire hands back a
 * released instance emptied. The count of entries in errors checks whether a call logged a
 * complaint or stayed silent.
 */
using System;
using System.Collections.Generic;
using OBDEZA;
using OBDEZA.Constants;
using UnityEngine;
using Xunit;

public class ContainerTests : EngineTest
{
    // keeps the scores it is given sorted while it lives
    class Ranking : MonoBehaviour
    {
        public SkipList<int> scores;
        public readonly Queue<int> incoming = new Queue<int>();

        /// <summary>
        /// The list is taken from the pool in Start and given back in OnDestroy, so its lifetime
        /// follows the component.
        /// </summary>
        void Start() { scores = SkipList<int>.Acquire(); }
        /// <summary>
        /// One score is added per frame, so five frames drain the five queued scores, and the
        /// duplicate 5 is kept.
        /// </summary>
        void Update() { if (incoming.Count > 0) scores.Add(incoming.Dequeue()); }
        void OnDestroy() { scores.Release(); }
    }

    class Item
    {
        public int key;
        public string tag;
        public Item(int key, string tag) { this.key = key; this.tag = tag; }
    }

    class ByKey : IComparer<Item>
    {
        public int Compare(Item a, Item b) { return a.key - b.key; }
    }

    static List<string> Tags(SkipList<Item> list)
    {
        var tags = new List<string>();
        foreach (var it in list) tags.Add(it.key + it.tag);
        return tags;
    }

    [Fact]
    public void ScriptKeepsScoresSortedInAPooledSkipList()
    {
        var rank = new GameObject("Ranking").AddComponent<Ranking>();
        foreach (var v in new[] { 5, 1, 9, 5, 3 }) rank.incoming.Enqueue(v);
        Frames(5);
        var got = new List<int>();
        foreach (var v in rank.scores) got.Add(v);
        Assert.Equal(new[] { 1, 3, 5, 5, 9 }, got);

        var list = rank.scores;
        UnityEngine.Object.Destroy(rank.gameObject);
        Frames(1);
        var again = SkipList<int>.Acquire();
        // Once the destroy frame has run OnDestroy, the next Acquire returns the same pooled
        // instance, emptied by Release.
        Assert.Same(list, again);
        Assert.Equal(0, again.Count);
        Assert.False(again.Contains(5));
        again.Release();
    }

    [Fact]
    public void CheckedAddRefusesAnEqualElementAndForceAddReplacesIt()
    {
        var list = SkipList<Item>.Acquire(new ByKey());
        // Because 7 and 300 share no factor, (k × 7) % 300 visits each key from 0 to 299 once, in
        // scrambled order.
        for (int k = 0; k < 300; ++k) list.Add(new Item((k * 7) % 300, "a"));
        list.Add(new Item(4, "b"));    // equal elements go after the ones there
        // Every multiple of 3 is already present, so all 100 checked adds are refused with one
        // error each and change nothing.
        for (int k = 0; k < 300; k += 3) list.CheckedAdd(new Item(k, "c"));
        Assert.Equal(100, errors.Count);
        Assert.Contains("SkipList.CheckedAdd: there is already an element same as payload", errors[0]);
        list.CheckedAdd(new Item(300, "c"));
        // ForceAdd swaps the tag of each existing multiple of 3 to f, while key -1 goes in as a
        // new element.
        for (int k = 0; k < 300; k += 3) list.ForceAdd(new Item(k, "f"));
        list.ForceAdd(new Item(-1, "f"));

        var tags = Tags(list);
        // The 300 keys plus 4b, 300c and -1f make 303; only key 4 has two entries, a before b.
        Assert.Equal(303, tags.Count);
        Assert.Equal(new[] { "-1f", "0f", "1a", "2a", "3f", "4a", "4b" }, tags.GetRange(0, 7));
        Assert.Equal("300c", tags[302]);
        Assert.Equal("f", list.Find(new Item(150, "")).payload.tag);
        // Each of the 302 distinct keys is removed once; for 4 the earlier 4a goes, leaving 4b.
        // The unchanged error count shows that neither ForceAdd nor Remove logged anything.
        for (int k = -1; k <= 300; ++k) Assert.True(list.Remove(new Item(k, "")));
        Assert.Equal(new[] { "4b" }, Tags(list));
        Assert.Equal(100, errors.Count);
        list.Release();
    }

    [Fact]
    public void RemoveAndReleaseHandPayloadsToTheReleaseFunction()
    {
        var released = new List<string>();
        var list = SkipList<Item>.Acquire(new ByKey(), it => released.Add(it.tag));
        list.Add(new Item(2, "x"));
        list.Add(new Item(1, "y"));
        list.Add(new Item(3, "z"));
        Assert.False(list.Remove(new Item(7, "")));
        Assert.Null(list.Find(new Item(0, "")));
        Assert.True(list.Remove(new Item(2, "")));
        Assert.Equal(new[] { "x" }, released);
        list.Release();
        // Release hands the remaining payloads over in list order, y (key 1) then z (key 3), and
        // empties the list.
        Assert.Equal(new[] { "x", "y", "z" }, released);
        Assert.Equal(0, list.Count);
    }

    [Fact]
    public void BidimapKeepsBothSidesInStep()
    {
        var map = new Bidimap<string, int>();
        map.Add("one", 1);
        map.Add("two", 2);
        Assert.Equal(2, map.GetByKey("two"));
        Assert.Equal("one", map.GetByVal(1));

        Assert.True(map.RemoveByVal(2));
        Assert.False(map.ContainsKey("two"));
        Assert.False(map.RemoveByKey("two"));
        Assert.True(map.RemoveByKey("one"));
        Assert.False(map.ContainsVal(1));
        // Missing lookups log an error and return the default: 0 for the int side, null for the
        // string side.
        Assert.Equal(0, map.GetByKey("one"));
        Assert.Null(map.GetByVal(1));
        Assert.Equal(new[] { "Bidimap.GetByKey: failed to find key: one", "Bidimap.GetByVal: failed to find val: 1" }, errors);

        map.Add("three", 3);
        var keys = map.GetKeyEnumerator();
        var vals = map.GetValEnumerator();
        var pairs = map.GetEnumerator();
        Assert.True(keys.MoveNext() && vals.MoveNext() && pairs.MoveNext());
        Assert.Equal("three", keys.Current);
        Assert.Equal(3, vals.Current);
        Assert.Equal(3, pairs.Current.Value);
        Assert.False(keys.MoveNext() || vals.MoveNext() || pairs.MoveNext());

        // Reusing value 3 under a new key fails an assertion, which is logged as the third error.
        map.Add("drei", 3);
        Assert.Equal("Assert failed: Bidimap.Add: val already in use: 3", errors[2]);
    }

    [Fact]
    public void HelpersSwapSpawnFlagsBlockRandomAndLayers()
    {
        string a = "a", b = "b";
        var sc = new SwapCont<string>(a, b);
        sc.Swap();
        Assert.Same(b, sc.main);
        Assert.Same(a, sc.sub);

        Assert.True(SpawnData.Create(Vector3.one).HasPos() && !SpawnData.Create(Vector3.one).HasRot());
        Assert.True(!SpawnData.Create(Quaternion.identity).HasPos() && SpawnData.Create(Quaternion.identity).HasRot());
        Assert.True(SpawnData.Create(Vector3.one, Quaternion.identity).HasPos() && SpawnData.Create(Vector3.one, Quaternion.identity).HasRot());
        Assert.False(new SpawnData().HasPos() || new SpawnData().HasRot());

        MPB_Base.propBlock.SetFloat("_Glow", 1f);
        Assert.True(MPB_Base.propBlock.isEmpty);

        var seen = new HashSet<uint>();
        for (int i = 0; i < 1000; ++i) seen.Add(CoreRNG.Instance.GetUint());
        Assert.Equal(1000, seen.Count);
        Assert.DoesNotContain(0u, seen);

        // Names are assigned from layer 8 upward: Player 8, Friend 9, Obj 10, Shield 11 and Weapon
        // 12; Ignore Raycast is Unity's built-in layer 2.
        EngineLoop.NameLayers("Player", "Friend", "Obj", "Shield", "Weapon");
        Assert.Equal(new[] { 8, 10, 11, 12 }, new[] { Layers.layer_Player, Layers.layer_Obj, Layers.layer_Shield, Layers.layer_Weapon });
        Assert.Equal(2, LayerMask.NameToLayer(Layers.IgnoreRaycast));
    }
    [Fact]
    public void SkipListGrowsToItsTopLevelAndStaysSorted()
    {
        // levels reach MAXLV; removing keeps the list small while it grows
        var list = SkipList<int>.Acquire();
        var rnd = new System.Random(7);
        var window = new Queue<int>();
        for (int i = 0; i < 2000000 && list.Level < 16; ++i)
        {
            int v = rnd.Next(1000);
            list.Add(v);
            window.Enqueue(v);
            // Removing the oldest value once there are more than 200 keeps the list at 200 entries
            // however long the loop takes to reach level 16.
            if (window.Count > 200) Assert.True(list.Remove(window.Dequeue()));
        }
        // The 300 extra values bring the count to 200 + 300 = 500.
        for (int i = 0; i < 300; ++i) list.Add(rnd.Next(1000));
        Assert.Equal(16, list.Level);

        var got = new List<int>();
        foreach (var v in list) got.Add(v);
        var sorted = new List<int>(got);
        sorted.Sort();
        Assert.Equal(sorted, got);
        Assert.Equal(500, list.Count);
        list.Release();
    }
}
