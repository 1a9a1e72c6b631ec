// Stand-in for the Unity engine (UnityEngine.EventSystems): no UI covers the world, so RaycastAll finds nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        // The last enabled EventSystem (the scene needs one, as in Unity).
        public static EventSystem current { get; set; }

        public void RaycastAll(PointerEventData kData, List<RaycastResult> aResults) { aResults.Clear(); }

        /// <summary>
        /// The last enabled wins here; Unity keeps the first one current.
        /// </summary>
        internal override void EngineEnable() { current = this; }

        internal override void EngineDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem pEventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;

        public PointerEventData(EventSystem pEventSystem) : base(pEventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
