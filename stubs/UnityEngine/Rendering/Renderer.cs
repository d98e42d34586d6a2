// Stand-in for Unity's renderers, meshes and lights: each keeps its materials, colours and settings;
// asking a renderer for .material(s) gives it its own copies, as Unity does. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        Material[] list;
        [NonSerialized] bool ownMaterials;

        Material[] List()
        {
            // An unset or empty list is filled with one placeholder material, so sharedMaterial is
            // never missing here. Unity gives null and an empty array.
            if (list == null || list.Length == 0) list = new[] { (Material)ViewsTable.Placeholder(typeof(Material), "Default-Material", null) };
            return list;
        }

        public Material[] sharedMaterials
        {
            get { return List().ToArray(); }
            set { list = value.ToArray(); }
        }

        public Material sharedMaterial
        {
            get { return List()[0]; }
            set { List()[0] = value; }
        }

        public Material[] materials
        {
            get
            {
                if (!ownMaterials)
                {
                    list = List().Select(m => m == null ? null : new Material(m)).ToArray();
                    ownMaterials = true;
                }
                return list.ToArray();
            }
            set { list = value.ToArray(); ownMaterials = true; }
        }

        public Material material
        {
            get { return materials[0]; }
            set { List()[0] = value; ownMaterials = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class LineRenderer : Renderer
    {
        List<Vector3> points = new List<Vector3>();
        public float startWidth = 1f;
        public float endWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        public int positionCount
        {
            get { return points.Count; }
            set
            {
                while (points.Count < value) points.Add(Vector3.zero);
                if (points.Count > value) points.RemoveRange(value, points.Count - value);
            }
        }

        public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public int vertexCount { get { return vertices.Length; } }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh
        {
            // This gives the shared mesh itself, creating one if there is none, so edits reach
            // every filter that shares it. Unity hands back this filter's own copy on first use.
            get { return sharedMesh ?? (sharedMesh = new Mesh()); }
            set { sharedMesh = value; }
        }
    }

    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Light : Behaviour
    {
        public LightShadows shadows = LightShadows.None;
        public Color color = Color.white;
        public float intensity = 1f;
        public int cullingMask = -1;
    }

    public class Cloth : Component
    {
        public bool enabled = true;
        public void ClearTransformMotion() { }
    }
}
