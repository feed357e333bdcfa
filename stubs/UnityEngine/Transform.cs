// Stand-in for UnityEngine.Transform and RectTransform: a parent/child tree with position, rotation and scale.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal List<Transform> m_Children = new List<Transform>();

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent { get { return m_Parent; } set { SetParent(value); } }
		public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }
		public IEnumerator GetEnumerator() { return m_Children.ToList().GetEnumerator(); }
		/// <summary>
		/// Only a direct child with that exact name matches here; Unity also accepts
		/// slash-separated paths to deeper descendants.
		/// </summary>
		public Transform Find(string n) { return m_Children.FirstOrDefault(c => c.name == n); }
		public int GetSiblingIndex() { return m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this); }
		public void SetAsLastSibling() { if (m_Parent != null) { m_Parent.m_Children.Remove(this); m_Parent.m_Children.Add(this); } }
		public void SetAsFirstSibling() { if (m_Parent != null) { m_Parent.m_Children.Remove(this); m_Parent.m_Children.Insert(0, this); } }

		public Quaternion rotation
		{
			get { return m_Parent == null ? localRotation : m_Parent.rotation * localRotation; }
			set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}
		public Vector3 lossyScale { get { return m_Parent == null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale); } }
		public Vector3 position
		{
			get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
			set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale, d = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
		}
		/// <summary>
		/// Adds v to localPosition without rotating it, while Unity's default moves along the
		/// transform's own axes in world space.
		/// </summary>
		public void Translate(Vector3 v) { localPosition += v; }
		public void Translate(float x, float y, float z) { localPosition += new Vector3(x, y, z); }
		public void Rotate(Vector3 euler) { localRotation = localRotation * Quaternion.Euler(euler); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (m_Parent == p) return;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			bool before = gameObject.activeInHierarchy;
			m_Parent?.m_Children.Remove(this);
			m_Parent = p;
			p?.m_Children.Add(this);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
			}
			if (before != gameObject.activeInHierarchy) Engine.HierarchyActiveChanged(gameObject);
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		public Vector2 anchorMin, anchorMax, pivot = new Vector2(0.5f, 0.5f);
		/// <summary>
		/// Built only from sizeDelta and pivot; in Unity, stretched anchors also make the size
		/// depend on the parent rect.
		/// </summary>
		public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
	}
}
