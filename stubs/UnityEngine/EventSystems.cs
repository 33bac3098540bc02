// Stand-in for UnityEngine.EventSystems (Unity engine): no pointer device, so the pointer is never over an object; the handler interfaces and event data types.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        private static EventSystem shared;

        // One shared instance unless a test sets another.
        public static EventSystem current
        {
            get { return shared ?? (shared = new EventSystem()); }
            set { shared = value; }
        }

        // Nothing is selected without a pointer.
        public GameObject currentSelectedGameObject
        {
            get { return null; }
        }

        public bool IsPointerOverGameObject()
        {
            return false;
        }
    }

    public struct RaycastResult
    {
        public Vector3 worldPosition;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public RaycastResult pointerPressRaycast { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}
