// Stand-in for UnityEngine's EventSystems (engine not available here): nothing is drawn, so a UI raycast hits nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        static EventSystem _current;
        // The scene's event system; one is made on first use when the scene has none.
        public static EventSystem current
        {
            get => _current ? _current : (_current = new GameObject("EventSystem").AddComponent<EventSystem>());
            set => _current = value;
        }
        void Awake() { if (!_current) _current = this; }
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();
    }

    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult { }
}
