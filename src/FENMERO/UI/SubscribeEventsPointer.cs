/*
 * Passes the drags it receives on to whoever subscribes, so a screen can react to pointer drags
 * on an object below it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace FENMERO.UI
{
    public class SubscribeEventsPointer : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public event Action<PointerEventData> Event_OnDragBegin;
        public event Action<PointerEventData> Event_OnDrag;
        public event Action<PointerEventData> Event_OnDragEnd;

        public void OnBeginDrag(PointerEventData eventData)
        {
            Event_OnDragBegin?.Invoke(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            Event_OnDrag?.Invoke(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Event_OnDragEnd?.Invoke(eventData);
        }
    }
}
