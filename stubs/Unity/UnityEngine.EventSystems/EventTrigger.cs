// Stand-in for the engine's EventTrigger: pointer and drag entries set up in the scene, called by the
// host when it presses, drags or releases a widget.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    /// <summary>
    /// Only seven of the engine's event kinds. No method here raises PointerClick, which the
    /// engine's EventTrigger does through OnPointerClick.
    /// </summary>
    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, BeginDrag, EndDrag }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var entry in triggers.ToArray())
                if (entry.eventID == id) entry.callback.Invoke(eventData);
        }

        public void OnPointerDown(BaseEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public void OnPointerUp(BaseEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public void OnBeginDrag(BaseEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
        public void OnEndDrag(BaseEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
        public void OnPointerEnter(BaseEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public void OnPointerExit(BaseEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
    }
}
