// Stand-in for the Unity engine: types that UniRx only names in signatures (event system, physics,
// animation and the uGUI controls it wraps). Nothing here runs.
using UnityEngine.Events;

namespace UnityEngine
{
    public class Collider : Component { }
    public class Collider2D : Behaviour { }
    public class Collision { }
    public class Collision2D { }
    public class Joint2D : Behaviour { }
    public class Animator : Behaviour { }
    public struct AnimatorStateInfo { }
    public class AnimationCurve { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public class PointerEventData : BaseEventData { }
    public class AxisEventData : BaseEventData { }
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        /// <summary>
        /// Plain fields here: assigning isOn or value raises nothing, whereas Unity's Toggle,
        /// Slider and Scrollbar invoke onValueChanged when the value changes.
        /// </summary>
        public bool isOn;
        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();
    }

    public class Scrollbar : Selectable
    {
        public float value;
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();
    }

    public class Slider : Selectable
    {
        public float value;
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();
    }

    public class ScrollRect : EventSystems.UIBehaviour
    {
        public Vector2 normalizedPosition;
        public UnityEvent<Vector2> onValueChanged { get; } = new UnityEvent<Vector2>();
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// text is a plain field, so setting it does not raise onValueChanged as Unity's InputField
        /// does.
        /// </summary>
        public string text;
        public UnityEvent<string> onEndEdit { get; } = new UnityEvent<string>();
        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();
    }
}

namespace UnityEngine
{
    public class WWW { }
    /// <summary>
    /// Empty here, with no isDone or progress; yielding one in a coroutine only waits one frame,
    /// while Unity waits until the operation is done.
    /// </summary>
    public class AsyncOperation : YieldInstruction { }
}
