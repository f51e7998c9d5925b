/*
 * Builds a flat, vertex-colored gradient panel at Start by adding a MeshRenderer and MeshFilter to
 * its own object. The grid has (HoriztonalSlices + 1) by (VerticalSlices + 1) vertices spanning
 * Width by Height. Each vertex color is a two-step blend of the four entries in Colors, and each
 * grid cell becomes two triangles, so Colors needs at least four entries.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EventInfo = System.Tuple<System.Collections.Generic.Dictionary<string, object>, System.Array>;

public class SkyMesh : MonoBehaviour
{
    #region Unity Fields
    public Material SkyMaterial;
    public Color[] Colors;
    public int HoriztonalSlices = 2;
    public int VerticalSlices = 2;
    public float Height = 100;
    public float Width = 200;
    #endregion

    #region Unity Methods
    public void Start()
    {
        MeshRenderer skyRenderer = gameObject.AddComponent<MeshRenderer>();
        skyRenderer.sharedMaterial = SkyMaterial;
        
        MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
        List<Vector3> verts = new List<Vector3>();
        for (int h = 0; h <= HoriztonalSlices; h++)
        {
            for (int v = 0; v <= VerticalSlices; v++)
            {
                // Vertices are stored column by column, index h * (VerticalSlices + 1) + v. With
                // both slice counts at 2, Width 200 and Height 100, vertex (1, 2) sits at (100,
                // 100), using the transform's world z as the local z.
                verts.Add(new Vector3(h * (Width / HoriztonalSlices), v * (Height / VerticalSlices), transform.position.z));
            }
        }
        List<Color> colors = new List<Color>();
        for (int h = 0; h <= HoriztonalSlices; h++)
        {
            // Colors[0] to Colors[1] blend across the row at v = 0 and Colors[2] to Colors[3]
            // across the row at the far v edge; h = 1 of 2 takes the halfway mix of each.
            Color topColor = Color.Lerp(this.Colors[0], this.Colors[1], (float)h / HoriztonalSlices);
            Color bottomColor = Color.Lerp(this.Colors[2], this.Colors[3], (float)h / HoriztonalSlices);
            for (int v = 0; v <= VerticalSlices; v++)
            {
                colors.Add(Color.Lerp(topColor, bottomColor, (float)v / VerticalSlices));
            }
        }
        List<int> tris = new List<int>();
        for (int h = 0; h < HoriztonalSlices; h++)
        {
            // Example with VerticalSlices 2, column 0, row 0: topLeft 0, topRight 1, bottomLeft 3,
            // bottomRight 4, where 3 and 4 are the same rows in the next column.
            int top = h * (VerticalSlices + 1);
            for (int v = 0; v < VerticalSlices; v++)
            {
                int topLeft = top + v;
                int topRight = topLeft + 1;
                int bottomLeft = topRight + VerticalSlices;
                int bottomRight = bottomLeft + 1;
                tris.Add(topLeft);
                tris.Add(topRight);
                tris.Add(bottomLeft);
                tris.Add(bottomLeft);
                tris.Add(topRight);
                tris.Add(bottomRight);
            }
        }
        Mesh skyboxMesh = new Mesh();
        skyboxMesh.vertices = verts.ToArray();
        skyboxMesh.colors = colors.ToArray();
        skyboxMesh.triangles = tris.ToArray();
        // Normals are rebuilt from the new triangles.
        skyboxMesh.RecalculateNormals();
        meshFilter.mesh = skyboxMesh;
    }
    #endregion
}
