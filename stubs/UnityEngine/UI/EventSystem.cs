// Stand-in for Unity's UnityEngine.EventSystems: pointer event data and the pointer-down handler, delivered by the
// host to the UI element it names (nothing is drawn, so there is no raycast to find the element under the mouse).
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
    }

    public static class EventSystem
    {
        // Presses a mouse button on target at the mouse position: the nearest object from target up its parents
        // with an enabled pointer-down handler gets the event in every such handler; returns that object or null.
        public static GameObject PointerDown(GameObject target, PointerEventData.InputButton button)
        {
            PointerEventData data = new PointerEventData { button = button, position = Input.mousePosition };
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                bool handled = false;
                foreach (IPointerDownHandler h in t.gameObject.GetComponents<IPointerDownHandler>())
                {
                    if (h is Behaviour b && !b.isActiveAndEnabled)
                        continue;
                    h.OnPointerDown(data);
                    handled = true;
                }
                if (handled)
                    return t.gameObject;
            }
            return null;
        }
    }
}
