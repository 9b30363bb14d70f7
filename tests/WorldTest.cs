using System;
using System.IO;
using UnityEngine.StandIn;
using Xunit;

// The stand-in engine is one world per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A clean world for each test: fresh data folders, no objects, a seeded Random.</summary>
public abstract class WorldTest : IDisposable
{
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "world-" + Guid.NewGuid().ToString("N"));

    protected WorldTest()
    {
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(Folder, "Data"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Folder, "Persistent"));
        Player.Reset();
        UnityEngine.Random.InitState(12345);
    }

    public virtual void Dispose()
    {
        Player.Reset();
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", null);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
        if (Directory.Exists(Folder))
        {
            Directory.Delete(Folder, true);
        }
    }
}
