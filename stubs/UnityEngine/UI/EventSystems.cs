// The engine stand-in: UnityEngine.EventSystems. No input is routed; the host or a test calls the
// handler interfaces on the live components with a PointerEventData it builds.
namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
	}

	public class EventSystem : UIBehaviour
	{
		static EventSystem s_Current;

		public int pixelDragThreshold = 5;

		/// <summary>The last enabled event system.</summary>
		public static EventSystem current
		{
			get { return s_Current != null ? s_Current : null; }
		}

		void OnEnable()
		{
			s_Current = this;
		}

		void OnDisable()
		{
			if (s_Current == this)
				s_Current = null;
		}
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public bool dragging { get; set; }
	}

	public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}
