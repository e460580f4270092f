// Stand-in for Unity's Renderer family (MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, LineRenderer,
// TrailRenderer) and LODGroup: nothing is drawn; each keeps its materials and the state the game sets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        // The per-renderer copies made by material/materials, so each is copied only once.
        [NonSerialized] readonly List<Material> own = new List<Material>();

        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && go.activeInHierarchy;

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set
            {
                if (mats.Length == 0)
                    mats = new Material[1];
                mats[0] = value;
            }
        }

        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }

        public Material material { get => mats.Length > 0 ? Own(0) : null; set => sharedMaterial = value; }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < mats.Length; i++)
                    Own(i);
                return (Material[])mats.Clone();
            }
            set => sharedMaterials = value;
        }

        Material Own(int i)
        {
            if (mats[i] != null && !own.Contains(mats[i]))
            {
                mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" };
                own.Add(mats[i]);
            }
            return mats[i];
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = { Vector3.zero, Vector3.forward };
        AnimationCurve width = new AnimationCurve(new Keyframe(0f, 1f));
        Gradient gradient = new Gradient();

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float widthMultiplier { get; set; } = 1f;

        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }

        public AnimationCurve widthCurve { get => new AnimationCurve(width.keys); set => width = new AnimationCurve(value.keys); }

        // Read and written by copy: changing the returned gradient changes nothing until it is assigned.
        public Gradient colorGradient { get => Copy(gradient); set => gradient = Copy(value); }

        static Gradient Copy(Gradient g)
        {
            Gradient c = new Gradient();
            c.SetKeys(g.colorKeys, g.alphaKeys);
            return c;
        }

        public Vector3 GetPosition(int index) => points[index];

        // Sets as many points as both the array and positionCount hold.
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
    }

    public class TrailRenderer : Renderer
    {
        // The trail is not kept, so there is nothing to remove.
        public void Clear() { }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];

        public LOD[] GetLODs() => (LOD[])lods.Clone();
        public void SetLODs(LOD[] value) => lods = (LOD[])value.Clone();
        // Nothing is culled, so the group's bounds are never used.
        public void RecalculateBounds() { }
    }
}
