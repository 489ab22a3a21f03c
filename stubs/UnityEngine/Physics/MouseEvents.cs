// Stands in for Unity (UnityEngine): the engine's sending of OnMouseDown / OnMouseUp / OnMouseUpAsButton / OnMouseOver /
// OnMouseExit to the collider under the pointer (3D and 2D apart, each to its own object), as Unity does before Update; not Unity API.
namespace UnityEngine
{
	internal static class MouseEvents
	{
		// [0]: 3D collider's object, [1]: 2D collider's object.
		static readonly GameObject[] s_LastHit = new GameObject[2];
		static readonly GameObject[] s_DownHit = new GameObject[2];

		internal static void Reset()
		{
			s_LastHit[0] = s_LastHit[1] = null;
			s_DownHit[0] = s_DownHit[1] = null;
		}

		internal static void Send()
		{
			GameObject[] hits = new GameObject[2];
			Vector3 pointer = Input.mousePosition;
			if (pointer.x >= 0f && pointer.y >= 0f && pointer.x <= Screen.width && pointer.y <= Screen.height)
			{
				// each camera in turn, the one drawn last first: the first that has a collider under the pointer
				foreach (Camera camera in Camera.Live())
				{
					Ray ray = camera.ScreenPointToRay(pointer);
					float reach = camera.farClipPlane - camera.nearClipPlane;
					RaycastHit hit;
					if (hits[0] == null && Physics.Raycast(ray, out hit, reach))
						hits[0] = hit.collider.gameObject;
					Collider2D hit2D = hits[1] == null ? Physics2D.GetRayIntersection(ray, reach) : null;
					if (hit2D != null)
						hits[1] = hit2D.gameObject;
				}
			}
			for (int i = 0; i < 2; i++)
				Send(i, hits[i]);
		}

		static void Message(GameObject target, string name)
		{
			if (target != null)
				target.SendMessage(name, null, SendMessageOptions.DontRequireReceiver);
		}

		static void Send(int i, GameObject hit)
		{
			if (Input.GetMouseButtonDown(0))
			{
				if (hit != null)
				{
					s_DownHit[i] = hit;
					Message(hit, "OnMouseDown");
				}
			}
			else if (!Input.GetMouseButton(0) && s_DownHit[i] != null)
			{
				GameObject down = s_DownHit[i];
				s_DownHit[i] = null;
				if (hit == down)
					Message(down, "OnMouseUpAsButton");
				Message(down, "OnMouseUp");
			}
			else if (!Input.GetMouseButton(0))
				s_DownHit[i] = null;

			if (hit != null && hit == s_LastHit[i])
				Message(hit, "OnMouseOver");
			else
			{
				Message(s_LastHit[i], "OnMouseExit");
				Message(hit, "OnMouseOver");
			}
			s_LastHit[i] = hit;
		}
	}
}
