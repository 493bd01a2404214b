// Stand-in for the Unity engine (no renderer, no editor): UnityEvent and the uGUI components the launcher uses.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);
        public void RemoveAllListeners() => _listeners.Clear();
        public void Invoke() => _listeners.ToList().ForEach(l => l());
    }

    public class UnityEvent<T0>
    {
        /// <summary>
        /// Unlike Unity, this one-argument event has no RemoveAllListeners.
        /// </summary>
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _listeners.Remove(call);
        public void Invoke(T0 arg0) => _listeners.ToList().ForEach(l => l(arg0));
    }

    // The wider events only appear in UniRx's signatures.
    public class UnityEvent<T0, T1>
    {
        /// <summary>
        /// Listeners are discarded and these events have no Invoke, whereas Unity's generic events
        /// keep and call them.
        /// </summary>
        public void AddListener(UnityAction<T0, T1> call) { }
        public void RemoveListener(UnityAction<T0, T1> call) { }
    }

    public class UnityEvent<T0, T1, T2>
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { }
    }

    public class UnityEvent<T0, T1, T2, T3>
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public virtual bool IsInteractable() => interactable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        /// <summary>A click reaches the listeners only when the button is active and interactable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
                onClick.Invoke();
        }
    }

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>
        /// The dirty callbacks are ignored and never called; Unity's Graphic keeps them and calls
        /// them when layout, material or vertices are marked dirty.
        /// </summary>
        public void RegisterDirtyLayoutCallback(UnityAction action) { }
        public void UnregisterDirtyLayoutCallback(UnityAction action) { }
        public void RegisterDirtyMaterialCallback(UnityAction action) { }
        public void UnregisterDirtyMaterialCallback(UnityAction action) { }
        public void RegisterDirtyVerticesCallback(UnityAction action) { }
        public void UnregisterDirtyVerticesCallback(UnityAction action) { }
    }

    public class Image : Graphic
    {
        public float fillAmount = 1;
    }

    public class Text : Graphic
    {
        public virtual string text { get; set; }

        /// <summary>Height of the text laid out in the rect's width: 30 units a line, 12 units a character.</summary>
        public float preferredHeight
        {
            get
            {
                var width = rectTransform.sizeDelta.x > 0 ? rectTransform.sizeDelta.x : float.MaxValue;
                var plain = Regex.Replace(text ?? "", "<[^>]*>", "");
                return plain.Split('\n').Sum(line => System.Math.Max(1, (int)System.Math.Ceiling(line.Length * 12 / width))) * 30;
            }
        }
    }

    /// <summary>Sizes the rect's height to its text's preferred height while enabled.</summary>
    public class ContentSizeFitter : UIBehaviour
    {
        private void OnEnable() => LateUpdate();

        /// <summary>
        /// Only the height is fitted, to a Text on the same object; Unity's ContentSizeFitter fits
        /// each axis by its fit mode.
        /// </summary>
        private void LateUpdate()
        {
            var text = GetComponent<Text>();
            if (text != null)
                text.rectTransform.sizeDelta = new Vector2(text.rectTransform.sizeDelta.x, text.preferredHeight);
        }
    }
}
