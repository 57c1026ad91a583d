using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh stand-in for each test, PlayerPrefs in a folder of the test's own.</summary>
public static class TestGame
{
    public static void Fresh()
    {
        UnityHost.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    }
}
