// Stand-in for Unity's Camera: nothing is rendered; it keeps its settings, finds the main and live cameras and
// projects world points to the viewport.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }

    public class Camera : Behaviour
    {
        // Cameras on scene objects, in the order they were made.
        static readonly List<Camera> live = new List<Camera>();

        public float fieldOfView { get; set; } = 60f;
        public float orthographicSize { get; set; } = 5f;
        public DepthTextureMode depthTextureMode { get; set; }

        internal override void OnAdded()
        {
            if (!go.isAsset)
                live.Add(this);
        }

        internal override void OnRemoved() => live.Remove(this);

        public static Camera[] allCameras => live.Where(c => c.isActiveAndEnabled).ToArray();

        public static Camera main => live.FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        // Perspective projection: x and y 0..1 across the view (fieldOfView vertical, the screen's aspect),
        // z the distance along the camera's forward axis.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * p.z;
            float w = h * Screen.width / Screen.height;
            return new Vector3(0.5f + 0.5f * p.x / w, 0.5f + 0.5f * p.y / h, p.z);
        }
    }
}
