using System;
using System.Collections.Generic;
using Xunit;

public class ContainerTests : EngineTest
{
    [Fact]
    public void SkipListGrowsToItsTopLevelAndStaysSorted()
    {
        // levels reach MAXLV; removing keeps the list small while it grows
        var list = SkipList<int>.Acquire();
        var rnd = new Random(7);
        var window = new Queue<int>();
        for (int i = 0; i < 400000 && list.Level < 16; ++i)
        {
            int v = rnd.Next(1000);
            list.Add(v);
            window.Enqueue(v);
            if (window.Count > 200) Assert.True(list.Remove(window.Dequeue()));
        }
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
