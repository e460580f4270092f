// Stand-in for Unity's UnityEngine.EventSystems: pointer event data and the pointer-down handler, delivered by the
// host to the UI element it names (nothing is drawn, so there is no raycast to find the element under the mouse).
namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }

        public InputButton button { get; set; }
    }

    public static class EventSystem
    {
        // Presses a mouse button on target: the nearest object from target up its parents with an enabled pointer-down
        // handler gets the event in every such handler; returns that object or null.
        public static GameObject PointerDown(GameObject target, PointerEventData.InputButton button)
        {
            PointerEventData data = new PointerEventData { button = button };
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
