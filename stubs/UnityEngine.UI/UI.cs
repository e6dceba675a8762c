// Stand-in for uGUI (UnityEngine.UI): text, image, button and scroll view components that hold state (nothing is drawn), for running the game's scripts off the engine.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        private Color colorValue = Color.white;

        public virtual Color color { get { return colorValue; } set { colorValue = value; } }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        private string textValue = "";

        public virtual string text { get { return textValue; } set { textValue = value; } }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        private bool interactableValue = true;

        public bool interactable { get { return interactableValue; } set { interactableValue = value; } }

        public virtual bool IsInteractable() { return interactableValue; }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        // Host hook: a click. Invokes onClick only when interactable, active and enabled; returns whether it did.
        public bool Press()
        {
            if (!IsInteractable() || !isActiveAndEnabled)
            {
                return false;
            }
            if (m_OnClick != null)
            {
                m_OnClick.Invoke();
            }
            return true;
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public bool horizontal = true;
        public bool vertical = true;

        public float verticalNormalizedPosition { get; set; }
        public float horizontalNormalizedPosition { get; set; }
    }
}
