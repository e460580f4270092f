// Stand-in for Unity's Transform: hierarchy with ordered children, local and world pose, point and direction transforms.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTr;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        Vector3 lPos;
        Quaternion lRot = Quaternion.identity;
        Vector3 lScale = Vector3.one;

        public Vector3 localPosition { get { return lPos; } set { lPos = value; } }
        public Quaternion localRotation { get { return lRot; } set { lRot = value; } }
        public Vector3 localScale { get { return lScale; } set { lScale = value; } }
        public Vector3 localEulerAngles { get { return lRot.eulerAngles; } set { lRot = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return parentTr == null ? lPos : parentTr.TransformPoint(lPos); }
            set { lPos = parentTr == null ? value : parentTr.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTr == null ? lRot : parentTr.rotation * lRot; }
            set { lRot = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale
        {
            get { return parentTr == null ? lScale : Vector3.Scale(parentTr.lossyScale, lScale); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }

        public Transform parent { get { return parentTr; } set { SetParent(value, true); } }
        public Transform root { get { return parentTr == null ? this : parentTr.root; } }
        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        /// <summary>
        /// Matches only direct children by exact name; Unity's Find also takes a path such as a/b
        /// to search deeper.
        /// </summary>
        public Transform Find(string n)
        {
            return children.Find(c => c.name == n);
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTr)
                return;
            bool was = go.activeInHierarchy;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            if (parentTr != null)
                parentTr.children.Remove(this);
            parentTr = p;
            if (p != null)
                p.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                lScale = p == null ? scale : Vector3.Scale(scale, Inverse(p.lossyScale));
            }
            Host.ActiveChanged(go, was);
        }

        static Vector3 Inverse(Vector3 s)
        {
            return new Vector3(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        /// <summary>
        /// Root transforms report 0 here and SetSiblingIndex ignores them; in Unity both work on
        /// the order of root objects in the scene.
        /// </summary>
        public int GetSiblingIndex() { return parentTr == null ? 0 : parentTr.children.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            if (parentTr == null)
                return;
            parentTr.children.Remove(this);
            parentTr.children.Insert(Math.Min(Math.Max(index, 0), parentTr.children.Count), this);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = lPos + lRot * Vector3.Scale(lScale, p);
            return parentTr == null ? local : parentTr.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = parentTr == null ? p : parentTr.InverseTransformPoint(p);
            return Vector3.Scale(Inverse(lScale), Quaternion.Inverse(lRot) * (local - lPos));
        }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
        public void Rotate(float x, float y, float z, Space space) { Rotate(new Vector3(x, y, z), space); }

        public void Rotate(Vector3 eulers, Space space)
        {
            if (space == Space.Self)
                lRot = lRot * Quaternion.Euler(eulers);
            else
                rotation = Quaternion.Euler(eulers) * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

        public void Translate(Vector3 translation, Space space)
        {
            position += space == Space.Self ? TransformDirection(translation) : translation;
        }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero)
                rotation = Quaternion.LookRotation(d, worldUp);
        }

        internal void CopyPose(Transform from)
        {
            lPos = from.lPos;
            lRot = from.lRot;
            lScale = from.lScale;
        }

        // Hands this transform's place in the hierarchy to its replacement (a RectTransform).
        internal void Replace(Transform by)
        {
            by.parentTr = parentTr;
            if (parentTr != null)
                parentTr.children[parentTr.children.IndexOf(this)] = by;
            foreach (Transform c in children)
            {
                c.parentTr = by;
                by.children.Add(c);
            }
        }
    }
}
