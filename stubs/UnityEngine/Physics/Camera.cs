// Stands in for Unity (UnityEngine): Camera, its settings and the screen/viewport/world conversions of an orthographic
// or perspective camera placed by its transform (looks along its +Z, screen origin at the bottom left, the whole screen).
using System;
using System.Collections.Generic;
using System.Linq;
namespace UnityEngine
{
	public partial class Camera : Behaviour
	{
		public bool orthographic { get; set; }

		public float orthographicSize { get; set; } = 5f;

		public float fieldOfView { get; set; } = 60f;

		public float nearClipPlane { get; set; } = 0.3f;

		public float farClipPlane { get; set; } = 1000f;

		public Color backgroundColor { get; set; } = new Color(49f / 255f, 77f / 255f, 121f / 255f, 5f / 255f);

		// The order the camera is drawn in: a camera of greater depth is drawn over, and so is the first to take the pointer.
		public float depth { get; set; }

		// The enabled cameras on active objects, the one drawn last (greatest depth) first: the order in which Unity
		// looks for the object under the pointer.
		internal static Camera[] Live()
		{
			List<Camera> live = new List<Camera>();
			foreach (Camera c in Object.FindObjectsOfType<Camera>())
			{
				if (c != null && c.enabled && c.gameObject.activeInHierarchy)
					live.Add(c);
			}
			return live.OrderByDescending(c => c.depth).ToArray();
		}

		// The enabled camera on an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera c in Object.FindObjectsOfType<Camera>())
				{
					if (c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.CompareTag("MainCamera"))
						return c;
				}
				return null;
			}
		}

		// Width over height of the screen the camera fills.
		public float aspect
		{
			// This stub's aspect is read-only and always follows the screen, unlike Unity, where
			// setting it overrides the screen's ratio.
			get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; }
		}

		// Half the height of the view at a distance along the camera's forward axis.
		float HalfHeightAt(float depth)
		{
			if (orthographic)
				return orthographicSize;
			return depth * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
		}

		// Viewport point (0..1 across the view, z = distance along forward) to world.
		Vector3 ViewportToWorld(Vector3 v)
		{
			float halfH = HalfHeightAt(v.z);
			float halfW = halfH * aspect;
			Vector3 local = new Vector3((v.x * 2f - 1f) * halfW, (v.y * 2f - 1f) * halfH, v.z);
			return transform.position + transform.rotation * local;
		}

		Vector3 WorldToViewport(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfH = HalfHeightAt(local.z);
			float halfW = halfH * aspect;
			if (halfH == 0f || halfW == 0f)
				return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3((local.x / halfW + 1f) * 0.5f, (local.y / halfH + 1f) * 0.5f, local.z);
		}

		Vector3 ScreenToViewport(Vector3 p)
		{
			return new Vector3(Screen.width > 0 ? p.x / Screen.width : 0f, Screen.height > 0 ? p.y / Screen.height : 0f, p.z);
		}

		// z of the result: distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewport(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		// z of the point: distance in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorld(ScreenToViewport(position));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return ScreenToViewport(position);
		}

		// From the near plane: straight ahead for an orthographic camera, away from the camera's position for a perspective one.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 v = ScreenToViewport(position);
			Vector3 near = ViewportToWorld(new Vector3(v.x, v.y, nearClipPlane));
			if (orthographic)
				return new Ray(near, transform.rotation * Vector3.forward);
			Vector3 far = ViewportToWorld(new Vector3(v.x, v.y, farClipPlane));
			return new Ray(near, far - near);
		}
	}
}
