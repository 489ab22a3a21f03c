// Stands in for Unity (UnityEngine IMGUI): Event, the event the immediate mode GUI is handling; every OnGUI pass is a repaint here.
namespace UnityEngine
{
	public enum EventType
	{
		Repaint = 7,
	}

	public partial class Event
	{
		static readonly Event repaint = new Event { type = EventType.Repaint };

		public EventType type { get; set; }

		public static Event current { get { return repaint; } }
	}
}
