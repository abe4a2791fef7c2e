// Stand-in of Unity's events, UI controls (UnityEngine.UI), TextMesh Pro (TMPro) and the event
// system: values and events as Unity raises them; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            calls.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            calls.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class PointerEventData
    {
        /// <summary>
        /// The event system is dropped in this stub; Unity's constructor keeps it on the event
        /// data.
        /// </summary>
        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    public class UIBehaviour : MonoBehaviour
    {
        public bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public int pixelDragThreshold = 10;

        private void OnEnable()
        {
            current = this;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        public bool IsInteractable()
        {
            return interactable;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>
        /// eventData is ignored here, so any pointer button fires onClick; Unity's Button reacts
        /// only to the left button.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : Events.UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn != value)
                {
                    m_IsOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        /// <summary>
        /// The pointer button is not checked here either, while in Unity only a left click flips
        /// the toggle.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
    }

    public class Slider : Selectable
    {
        public class SliderEvent : Events.UnityEvent<float>
        {
        }

        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0;
        public float maxValue = 1;
        [SerializeField] private float m_Value;

        public float value
        {
            get { return m_Value; }
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (m_Value != clamped)
                {
                    m_Value = clamped;
                    onValueChanged.Invoke(clamped);
                }
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public float verticalNormalizedPosition;
    }

    public class LayoutGroup : UIBehaviour
    {
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
    }

    public class ContentSizeFitter : UIBehaviour
    {
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public class TMP_Text : Graphic
    {
        [SerializeField] private string m_text = "";
        public TMP_FontAsset font;
        public float fontSize = 36;
        public float lineSpacing;
        public float paragraphSpacing;
        public bool richText = true;

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEngine.Events.UnityEvent<string>
        {
        }

        public class SelectionEvent : UnityEngine.Events.UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEngine.Events.UnityEvent<string>
        {
        }

        public TMP_Text textComponent;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        [SerializeField] private string m_Text = "";
        [SerializeField] private bool m_RichText = true;
        private int anchor;
        private int focus;

        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? "";
                if (m_Text != newText)
                {
                    m_Text = newText;
                    anchor = Math.Min(anchor, m_Text.Length);
                    focus = Math.Min(focus, m_Text.Length);
                    if (textComponent != null)
                    {
                        textComponent.text = m_Text;
                    }
                    onValueChanged.Invoke(m_Text);
                }
            }
        }

        public bool richText
        {
            get { return m_RichText; }
            set
            {
                m_RichText = value;
                if (textComponent != null)
                {
                    textComponent.richText = value;
                }
            }
        }

        /// <summary>The selection's caret positions count the shown characters; the string
        /// positions index the text, tags included.</summary>
        public int selectionAnchorPosition
        {
            get { return ToCaret(anchor); }
            set { anchor = ToStringPosition(value); }
        }

        public int selectionFocusPosition
        {
            get { return ToCaret(focus); }
            set { focus = ToStringPosition(value); }
        }

        public int selectionStringAnchorPosition
        {
            get { return anchor; }
        }

        public int selectionStringFocusPosition
        {
            get { return focus; }
        }

        /// <summary>The string index of each shown character: with rich text on, a tag such as
        /// &lt;b&gt; is not shown.</summary>
        private List<int> Shown()
        {
            List<int> shown = new List<int>();
            for (int i = 0; i < m_Text.Length; i++)
            {
                int close = m_RichText && m_Text[i] == '<' ? m_Text.IndexOf('>', i) : -1;
                if (close > i + 1 && m_Text.IndexOf('<', i + 1, close - i - 1) < 0)
                {
                    i = close;
                }
                else
                {
                    shown.Add(i);
                }
            }
            return shown;
        }

        private int ToCaret(int stringPosition)
        {
            return Shown().FindAll(i => i < stringPosition).Count;
        }

        private int ToStringPosition(int caret)
        {
            List<int> shown = Shown();
            return caret < shown.Count ? shown[Math.Max(0, caret)] : m_Text.Length;
        }

        /// <summary>
        /// Raises onSelect at once and leaves EventSystem.current alone; in TMP, Select goes
        /// through the event system's selection, which then raises onSelect.
        /// </summary>
        public void Select()
        {
            onSelect.Invoke(m_Text);
        }

        /// <summary>
        /// Empty in this stub; TMP's version marks the field to take focus for typing on the next
        /// update.
        /// </summary>
        public void ActivateInputField()
        {
        }

        public void ForceLabelUpdate()
        {
            if (textComponent != null)
            {
                textComponent.text = m_Text;
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class DropdownEvent : UnityEngine.Events.UnityEvent<int>
        {
        }

        public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] private int m_Value;

        public int value
        {
            get { return m_Value; }
            // Nothing clamps the value to an option list here; TMP keeps it between 0 and the last
            // option and refreshes the shown caption.
            set
            {
                if (m_Value != value)
                {
                    m_Value = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}
