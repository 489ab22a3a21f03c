// Stands in for Unity (UnityEngine): MeshCollider, tested as the box of its mesh's bounds (the mesh of the object's MeshFilter when none is set); the hit's texture coordinate is read across that box (right for quads).
namespace UnityEngine
{
	public partial class MeshCollider : Collider
	{
		Mesh m_SharedMesh;

		public Mesh sharedMesh
		{
			get
			{
				if (m_SharedMesh == null)
				{
					MeshFilter filter = GetComponent<MeshFilter>();
					if (filter != null)
						m_SharedMesh = filter.sharedMesh;
				}
				return m_SharedMesh;
			}
			set { m_SharedMesh = value; }
		}

		internal override bool GetLocalBox(out Vector3 center, out Vector3 size)
		{
			Mesh mesh = sharedMesh;
			if (mesh == null)
			{
				center = Vector3.zero;
				size = Vector3.zero;
				return false;
			}
			Bounds b = mesh.bounds;
			center = b.center;
			size = b.size;
			return true;
		}

		internal override Vector2 TextureCoordAt(Vector3 worldPoint)
		{
			Vector3 center, size;
			if (!GetLocalBox(out center, out size) || ColliderMath.HasZeroScale(transform))
				return Vector2.zero;
			Vector3 local = transform.InverseTransformPoint(worldPoint);
			float u = size.x != 0f ? (local.x - (center.x - size.x * 0.5f)) / size.x : 0f;
			float v = size.y != 0f ? (local.y - (center.y - size.y * 0.5f)) / size.y : 0f;
			return new Vector2(u, v);
		}
	}
}
