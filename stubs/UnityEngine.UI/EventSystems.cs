// Stand-in for UnityEngine.EventSystems (uGUI): UIBehaviour, EventSystem, pointer event data and the handler interfaces. No raycasting: the pointer is over nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private static EventSystem made;

        /// <summary>The enabled event system. Every scene of a game has one; when none is enabled, one is made on an object kept across scene loads.</summary>
        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => s == null);
                if (systems.Count > 0)
                    return systems[0];
                if (made == null)
                {
                    GameObject holder = new GameObject("EventSystem");
                    DontDestroyOnLoad(holder);
                    made = holder.AddComponent<EventSystem>();
                }
                return made;
            }
        }

        /// <summary>Nothing is drawn, so the pointer is never over a UI object.</summary>
        public bool IsPointerOverGameObject() => false;

        protected virtual void OnEnable()
        {
            if (!systems.Contains(this))
                systems.Add(this);
        }

        protected virtual void OnDisable()
        {
            systems.Remove(this);
        }
    }

    /// <summary>Stand-in for the EventTrigger component; nothing of it is called.</summary>
    public class EventTrigger : MonoBehaviour
    {
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
        public Vector2 delta { get; set; }
    }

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

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData eventData);
    }
}
