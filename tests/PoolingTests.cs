/*
 * Builds a PoolManager warmed with one Coin prefab whose Poolable asks for an initial pool of two,
 * then checks Take and Return. Taken objects are activated, placed and owned by the caller, and
 * returned ones are deactivated and handed out again. Objects beyond the warm pool are created
 * with the next number in their name. EngineHost.Reset before and after each test keeps engine
 * objects from one test out of the next.
 */
using System;
using UnityEngine;
using Xunit;

// Pooling: the level's items come from PoolManager and go back to it, so a stream of segments makes no new objects.
public class PoolingTests : IDisposable
{
    readonly PoolManager pool;
    readonly GameObject prefab;

    public PoolingTests()
    {
        EngineHost.Reset();
        // Only the prefab is built with CreatingAssets on; the flag is cleared before the pool and
        // its instances are made.
        EngineHost.CreatingAssets = true;
        prefab = new GameObject("Coin");
        prefab.AddComponent<Poolable>().initialPoolSize = 2;
        EngineHost.CreatingAssets = false;
        pool = new GameObject("PoolManager").AddComponent<PoolManager>();
        pool.WarmupPoolables(new[] { prefab });
    }

    public void Dispose()
    {
        EngineHost.Reset();
    }

    [Fact]
    public void TakenObjectsComeFromTheWarmedUpPoolAndGoBackToIt()
    {
        GameObject first = pool.Take(prefab, this, new Vector3(1f, 2f, 0f));
        GameObject second = pool.Take(prefab, this);
        Assert.Equal("Coin (0)", first.name);
        Assert.Equal("Coin (1)", second.name);
        Assert.True(first.activeSelf);
        Assert.Equal(new Vector3(1f, 2f, 0f), first.transform.position);
        Assert.True(first.GetComponent<Poolable>().IsOwner(this));

        pool.Return(first, this);
        Assert.False(first.activeSelf);
        // The returned object is reused, and its owner becomes the new caller.
        Assert.Same(first, pool.Take(prefab, "another owner"));
        Assert.True(first.GetComponent<Poolable>().IsOwner("another owner"));
        // Both warmed coins are now out, so the pool creates Coin (2).
        Assert.Equal("Coin (2)", pool.Take(prefab, this).name);
    }

    [Fact]
    public void AnObjectReturnedTwiceIsRefused()
    {
        GameObject taken = pool.Take(prefab, this);
        pool.Return(taken, this);
        // The second Return of the same object is ignored, so it sits in the pool once. The next
        // Takes give Coin (1), then the returned coin, then a new Coin (2).
        pool.Return(taken, this);
        Assert.Equal("Coin (1)", pool.Take(prefab, this).name);
        Assert.Same(taken, pool.Take(prefab, this));
        Assert.Equal("Coin (2)", pool.Take(prefab, this).name);
    }
}
