// Stands in for Unity (UnityEngine): RectTransform, a Transform with a rectangle (anchors, pivot, size) laid out against its parent's rectangle;
// RectTransformUtility's test of a screen point against that rectangle.
namespace UnityEngine
{
	public partial class RectTransform : Transform
	{
		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

		/// <summary>The size beyond the span between the anchors (the plain size when both anchors meet).</summary>
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

		/// <summary>The rectangle in local space: its size is sizeDelta plus the anchors' span of the parent rectangle, placed so that the pivot is at the origin.</summary>
		public Rect rect
		{
			get
			{
				Vector2 parentSize = ParentRect().size;
				float w = m_SizeDelta.x + (m_AnchorMax.x - m_AnchorMin.x) * parentSize.x;
				float h = m_SizeDelta.y + (m_AnchorMax.y - m_AnchorMin.y) * parentSize.y;
				return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
			}
		}

		/// <summary>The pivot's position relative to the anchors' reference point in the parent rectangle.</summary>
		public Vector2 anchoredPosition
		{
			get
			{
				Vector2 reference = AnchorReference();
				Vector3 p = localPosition;
				return new Vector2(p.x - reference.x, p.y - reference.y);
			}
			set
			{
				Vector2 reference = AnchorReference();
				Vector3 p = localPosition;
				localPosition = new Vector3(value.x + reference.x, value.y + reference.y, p.z);
			}
		}

		Rect ParentRect()
		{
			RectTransform parentRect = parent as RectTransform;
			return parentRect != null ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);
		}

		Vector2 AnchorReference()
		{
			Rect pr = ParentRect();
			float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
			float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
			return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
		}
	}

	public static class RectTransformUtility
	{
		/// <summary>Whether the screen point, seen through cam (an overlay canvas's screen itself when null), falls in the rectangle.</summary>
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			if (rect == null)
				return false;
			Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
			Vector3 normal = rect.rotation * Vector3.back;
			float along = Vector3.Dot(ray.direction, normal);
			if (Mathf.Abs(along) < 1e-6f)
				return false;
			float distance = Vector3.Dot(rect.position - ray.origin, normal) / along;
			Vector3 local = rect.InverseTransformPoint(ray.origin + ray.direction * distance);
			return rect.rect.Contains(new Vector2(local.x, local.y));
		}
	}
}
