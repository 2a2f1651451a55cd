// Plain stand-in for Unity's UI (UnityEngine.Events, UnityEngine.UI, UnityEngine.EventSystems) and
// TextMesh Pro (TMPro): only the members that src/ calls, plus the click a pointer makes on a button.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void Invoke() { foreach (UnityAction c in calls.ToArray()) c(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>A click reaches the listeners only while the button is active and interactable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && enabled && gameObject.activeInHierarchy) onClick.Invoke();
        }
    }

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic { }

    /// <summary>What Slider and Scrollbar share: a value kept within 0 to 1, a change sent to the listeners.</summary>
    public abstract class ValueSelectable<TEvent> : Selectable where TEvent : UnityEvent<float>, new()
    {
        public TEvent onValueChanged = new TEvent();
        [SerializeField] float m_Value;

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    /// <summary>
    /// Unity's Slider clamps to its minValue and maxValue, 0 and 1 by default, and can round to
    /// whole numbers; this stub always clamps to 0 to 1.
    /// </summary>
    public class Slider : ValueSelectable<Slider.SliderEvent>
    {
        public class SliderEvent : UnityEvent<float> { }
    }

    public class Scrollbar : ValueSelectable<Scrollbar.ScrollEvent>
    {
        public class ScrollEvent : UnityEvent<float> { }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
    }

    public class TextMeshPro : TMP_Text
    {
        public UnityEngine.Renderer renderer
        {
            get
            {
                UnityEngine.Renderer r = GetComponent<UnityEngine.Renderer>();
                return r != null ? r : gameObject.AddComponent<UnityEngine.MeshRenderer>();
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public string text = "";
    }
}
