// Stand-in for uGUI (UnityEngine.UI): text, image, button and scroll view components that hold state (nothing is drawn), for running the game's scripts off the engine.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        private Color colorValue = Color.white;

        public virtual Color color { get { return colorValue; } set { colorValue = value; } }
    }

    public class Text : Graphic
    {
        private string textValue = "";

        public virtual string text { get { return textValue; } set { textValue = value; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Button : MonoBehaviour
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private bool interactableValue = true;
        private readonly ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public bool interactable { get { return interactableValue; } set { interactableValue = value; } }

        public ButtonClickedEvent onClick { get { return m_OnClick; } }

        // Host hook: a click. Invokes onClick only when interactable, active and enabled; returns whether it did.
        public bool Press()
        {
            if (!interactableValue || !isActiveAndEnabled)
            {
                return false;
            }
            m_OnClick.Invoke();
            return true;
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition { get; set; }
    }
}
