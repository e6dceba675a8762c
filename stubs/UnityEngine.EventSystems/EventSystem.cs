// Stand-in for uGUI (UnityEngine.EventSystems): event system, selection and pointer event data, for running the game's scripts off the engine.
using System;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    // Keeps the selected object; current is the first live one found, kept while it lives.
    public class EventSystem : MonoBehaviour
    {
        private static EventSystem currentValue;
        private GameObject selected;

        public static EventSystem current
        {
            get
            {
                if (currentValue == null)
                {
                    currentValue = FindObjectOfType<EventSystem>();
                }
                return currentValue;
            }
        }

        public GameObject currentSelectedGameObject { get { return selected; } }

        public void SetSelectedGameObject(GameObject selected)
        {
            this.selected = selected;
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }

        // Nothing reads whether an event was used.
        public void Use() { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
    }
}
