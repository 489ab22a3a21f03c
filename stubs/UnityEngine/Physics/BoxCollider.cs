// Stands in for Unity (UnityEngine): BoxCollider, a box (center, size) in the object's space; rays test it as a box turned and scaled with the transform.
namespace UnityEngine
{
	public partial class BoxCollider : Collider
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

		// As in Unity: a box added to an object that has a mesh takes the mesh's bounds (a flat sprite's mesh: no depth)
		internal void FitToMesh()
		{
			if (MeshFilter.MeshBounds(this, out Bounds bounds))
			{
				center = bounds.center;
				size = bounds.size;
			}
		}

		internal override bool GetLocalBox(out Vector3 center, out Vector3 size)
		{
			center = this.center;
			size = this.size;
			return true;
		}
	}
}
