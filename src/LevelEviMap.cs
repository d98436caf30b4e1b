/*
 * Serializable data pairing a map prefab and block material with a selection weight.
 */
using System;
using UnityEngine;
using Honeti;

[Serializable]
public class LevelEviMap {
    public GameObject mapPrefab;
    public Material blockMaterial;
    public int randomWeight = 1;
}
