// Stand-in for part of the Unity engine: Transform and RectTransform (the object hierarchy and its placement).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a parent link and an ordered child list, stores placement as local values and derives
    /// world values by walking the parent chain. SetParent can keep the world placement, moves the
    /// object to its new root's scene and reports any change in active state.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        private Vector3 localPos = Vector3.zero;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;

        protected Transform()
        {
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (!ReferenceEquals(t.parentTransform, null))
                {
                    t = t.parentTransform;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return children[index];
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTransform))
            {
                return;
            }
            for (Transform t = p; !ReferenceEquals(t, null); t = t.parentTransform)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("SetParent: cannot make an object a child of itself or of its descendants.");
                    return;
                }
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            bool before = gameObject.activeInHierarchy;
            GameObject oldRoot = root.gameObject;
            if (!ReferenceEquals(parentTransform, null))
            {
                parentTransform.children.Remove(this);
            }
            parentTransform = p;
            if (!ReferenceEquals(p, null))
            {
                p.children.Add(this);
                // The object now belongs to its new root's scene.
                gameObject.dontDestroyOnLoad = false;
                gameObject.sceneName = p.root.gameObject.sceneName;
            }
            else if (!ReferenceEquals(oldRoot, gameObject))
            {
                // A child taken out to the top stays in its old root's scene.
                gameObject.dontDestroyOnLoad = oldRoot.dontDestroyOnLoad;
                gameObject.sceneName = oldRoot.sceneName;
            }
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = ReferenceEquals(p, null) ? Vector3.one : p.lossyScale;
                localScl = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            bool after = gameObject.activeInHierarchy;
            if (before != after)
            {
                EngineLoop.OnHierarchyActiveChanged(gameObject, after);
            }
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        public int GetSiblingIndex()
        {
            // A root object gives 0 in this stub, unlike Unity, which gives its index among the
            // scene's root objects.
            return ReferenceEquals(parentTransform, null) ? 0 : parentTransform.children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            // On a root object this stub does nothing, unlike Unity, which reorders it among the
            // scene's root objects.
            if (ReferenceEquals(parentTransform, null))
            {
                return;
            }
            List<Transform> list = parentTransform.children;
            list.Remove(this);
            index = Math.Max(0, Math.Min(index, list.Count));
            list.Insert(index, this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public IEnumerator GetEnumerator()
        {
            return new List<Transform>(children).GetEnumerator();
        }

        // ---- placement ----

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRot.eulerAngles; }
            set { localRot = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get
            {
                return ReferenceEquals(parentTransform, null) ? localPos : parentTransform.TransformPoint(localPos);
            }
            set
            {
                localPos = ReferenceEquals(parentTransform, null) ? value : parentTransform.InverseTransformPoint(value);
            }
        }

        public Quaternion rotation
        {
            get
            {
                return ReferenceEquals(parentTransform, null) ? localRot : parentTransform.rotation * localRot;
            }
            set
            {
                localRot = ReferenceEquals(parentTransform, null) ? value : Quaternion.Inverse(parentTransform.rotation) * value;
            }
        }

        public Vector3 lossyScale
        {
            get
            {
                return ReferenceEquals(parentTransform, null) ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);
            }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localRot * Vector3.Scale(localScl, p) + localPos;
            return ReferenceEquals(parentTransform, null) ? local : parentTransform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = ReferenceEquals(parentTransform, null) ? p : parentTransform.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRot) * (inParent - localPos);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }
    }

    public sealed class RectTransform : Transform
    {
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f);

        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public RectTransform()
        {
        }

        // The anchored position is the local position's x and y here (no layout engine runs).
        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 p = localPosition;
                return new Vector2(p.x, p.y);
            }
            set
            {
                Vector3 p = localPosition;
                localPosition = new Vector3(value.x, value.y, p.z);
            }
        }

        public Vector2 sizeDelta
        {
            get { return sizeDeltaValue; }
            set { sizeDeltaValue = value; }
        }

        public Rect rect
        {
            get
            {
                // Size comes from sizeDelta alone here, unlike Unity, which adds the parent rect's
                // size times anchorMax minus anchorMin, so the two agree only when both anchors
                // are one point.
                return new Rect(-pivot.x * sizeDeltaValue.x, -pivot.y * sizeDeltaValue.y, sizeDeltaValue.x, sizeDeltaValue.y);
            }
        }
    }

    public static class RectTransformUtility
    {
        // Screen points are taken as world points here (an overlay canvas at scale 1).
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        /// <summary>
        /// cam is ignored in this stub, unlike Unity, which projects the point through it for a
        /// canvas that is not an overlay.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (Object.IsNull(rect))
            {
                return false;
            }
            Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            return rect.rect.Contains(new Vector2(local.x, local.y));
        }
    }
}
