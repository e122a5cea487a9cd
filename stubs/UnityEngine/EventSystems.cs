// Stand-in for the Unity engine, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            currentInputModule = eventSystem;
        }

        internal EventSystem currentInputModule { get; private set; }    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right
        }

        public PointerEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
        }

        public InputButton button { get; set; }

        public Vector2 position { get; set; }

        public Vector2 scrollDelta { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }

        public float distance { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData eventData);
    }

    // Raycasts over the UI find the active raycast-target graphics under the pointer.
    public class EventSystem : UnityEngine.Behaviour
    {
        private static EventSystem s_current;

        public static EventSystem current
        {
            get { return Object.IsNull(s_current) ? null : s_current; }
            set { s_current = value; }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        private void OnEnable()
        {
            if (current == null)
            {
                current = this;
            }
        }

        /// <summary>
        /// Only stores the object, unlike Unity, which also sends deselect and select events to the
        /// previous and new objects.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }

        /// <summary>
        /// Every active raycast-target Graphic whose rect holds the pointer is returned, unsorted
        /// and with distance 0, unlike Unity, which queries each raycaster and sorts hits front to
        /// back.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (UnityEngine.UI.Graphic graphic in Object.FindObjectsByType<UnityEngine.UI.Graphic>(FindObjectsSortMode.None))
            {
                if (graphic.isActiveAndEnabled && graphic.raycastTarget && RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position, null))
                {
                    raycastResults.Add(new RaycastResult { gameObject = graphic.gameObject });
                }
            }
        }
    }

    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        Scroll = 7
    }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerEnter;
            public TriggerEvent callback = new TriggerEvent();
        }

        private List<Entry> m_delegates;

        public List<Entry> triggers
        {
            get
            {
                if (m_delegates == null)
                {
                    m_delegates = new List<Entry>();
                }
                return m_delegates;
            }
            set { m_delegates = value; }
        }
    }
}
