/*
 * Stand-in for Unity's UI: Canvas, Animator (records triggers, plays nothing), ScrollRect (drags
 * scroll its content vertically), the event system's pointer data and handler interfaces, TextMesh
 * Pro's text, and the scene manager's namespace. Nothing is drawn.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        /// <summary>The triggers set so far, in order; no animation is played.</summary>
        public readonly List<string> Triggers = new List<string>();

        public void SetTrigger(string name) => Triggers.Add(name);
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
        public Vector2 delta;
        public bool eligibleForClick = true;
    }

    public interface IEventSystemHandler
    {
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

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class ScrollRect : Behaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content;

        public void OnBeginDrag(PointerEventData eventData)
        {
        }

        /// <summary>Moves the content vertically with the pointer.</summary>
        public void OnDrag(PointerEventData eventData)
            => content.localPosition += new Vector3(0, eventData.delta.y, 0);

        public void OnEndDrag(PointerEventData eventData)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }

    /// <summary>The scene an object lies in; objects of a loaded prefab lie in none.</summary>
    public struct Scene
    {
        internal bool valid;
        public bool IsValid() => valid;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
    }
}
