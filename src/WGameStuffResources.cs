/*
 * A serializable holder for two prefab names stored as strings.
 */
using System;
using UnityEngine;

[Serializable]
public class WGameStuffResources {
    public string systemPrefab;
    public string mpPrefab;
}
