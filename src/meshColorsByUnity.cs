using UnityEngine;

public class meshColorsByUnity : MonoBehaviour {

	// Use this for initialization
	void Start () {
        Mesh mesh = GetComponent<MeshFilter>().mesh;
        Vector3[] vertices = mesh.vertices;

        // create a new color array based on the number of vertices
        Color[] colors = new Color[vertices.Length];

        // go through all vertices and color them by height
        for (int i = 0; i < vertices.Length; i++)
        {
            // Lerp clamps t, so y at or below 0 is red and y at or above 1 is green. Only
            // vertex-color shaders show the result.
            colors[i] = Color.Lerp(Color.red, Color.green, vertices[i].y);      // lerp from red (0) to green (1) using the vertex y
        }

        // assign the array of colors to the Mesh
        mesh.colors = colors;
    }
}
