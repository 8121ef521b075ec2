using System;
using System.Collections.Generic;
using Xunit;

public class ContainerTests : EngineTest
{
    [Fact]
    public void SkipListGrowingLargeThrows()
    {
        // levels reach MAXLV, one past the node arrays; removing keeps the list small while it grows
        var list = SkipList<int>.Acquire();
        var rnd = new Random(7);
        var window = new Queue<int>();
        var e = Assert.Throws<IndexOutOfRangeException>(() =>
        {
            for (int i = 0; i < (1 << 22); ++i)
            {
                int v = rnd.Next(1000);
                list.Add(v);
                window.Enqueue(v);
                if (window.Count > 200) Assert.True(list.Remove(window.Dequeue()));
            }
        });
        Assert.Equal(16, list.Level);
        Assert.Contains("SkipList", e.StackTrace);
    }
}
