using UnityEngine;

/// <summary>
/// Moves the floor mesh's vertex heights as waves while enabled; Reset puts the flat floor back.
/// </summary>
public class WaveGen : MonoBehaviour {
    public float waveHeight = 0.2f;
    public float waveSpeed = 1f;
    public float waveLength = 2f;

    MeshFilter meshFilter;
    Vector3[] flatVertices;

    void Awake() {
        meshFilter = GetComponent<MeshFilter>();
        flatVertices = (Vector3[])meshFilter.mesh.vertices.Clone();
    }

    void Update() {
        var tmpVertices = (Vector3[])flatVertices.Clone();
        for (int i = 0; i < tmpVertices.Length; i++) {
            tmpVertices[i].y += Mathf.Sin(Time.time * waveSpeed + (tmpVertices[i].x + tmpVertices[i].z) / waveLength) * waveHeight;
        }
        meshFilter.mesh.vertices = tmpVertices;
    }

    public void Reset() {
        meshFilter.mesh.vertices = (Vector3[])flatVertices.Clone();
        enabled = false;
    }
}
