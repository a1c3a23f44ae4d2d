/*
 * Reshapes the attached mesh at start into gentle Perlin-noise terrain and then raises a few
 * random spots. Each vertex height becomes noise sampled at x/3 and z/3, scaled by 3, so heights
 * lie roughly between 0 and 3. Five times a random vertex index is drawn; indices below r1 + 2 are
 * skipped. Otherwise that vertex, the one before it, and the two at r1 + 1 and r1 + 2 further back
 * all get one raised height, e.g. index 100 with r1 30 changes 100, 99, 69 and 68.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainTest : MonoBehaviour
{
    void Start()
    {
        int r1 = 30;

        Vector3[] verts = GetComponent<MeshFilter>().mesh.vertices;

        for (int i = 0; i < verts.Length; i++)
        {
            verts[i] = new Vector3(verts[i].x, Mathf.PerlinNoise(verts[i].x / 3, verts[i].z / 3) * 3, verts[i].z);
        }

        const int seedChange = 5;
        float newY;
        List<int> positionsChanged = new List<int>();

        for (int i = 0; i < seedChange; i++)
        {
            // get random position
            int pos = Random.Range(0, verts.Length);

            // make sure it is not too close to the edge
            if ((pos - (r1 + 2)) < 0)
                continue;


            // The raised height is triple the noise height, e.g. 1.2 becomes 3.6. An index already
            // in positionsChanged keeps its current height, so a spot hit twice is not tripled
            // again.
            newY = verts[pos].y * 3;
            // check if position was changed before
            for (int p = 0; p < positionsChanged.Count; p++)
            {
                if (pos == positionsChanged[p])
                {
                    newY = verts[positionsChanged[p]].y;
                    break;
                }
            }

            // Round A (set initial vertices)
            positionsChanged.Add(pos);
            verts[pos] = new Vector3(verts[pos].x, newY, verts[pos].z);

            pos -= 1;
            positionsChanged.Add(pos);
            verts[pos] = new Vector3(verts[pos].x, newY, verts[pos].z);

            // Round B (set second row)
            pos -= r1;
            positionsChanged.Add(pos);
            verts[pos] = new Vector3(verts[pos].x, newY, verts[pos].z);

            pos -= 1;
            positionsChanged.Add(pos);
            verts[pos] = new Vector3(verts[pos].x, newY, verts[pos].z);
        }

        GetComponent<MeshFilter>().mesh.vertices = verts;
    }
}
