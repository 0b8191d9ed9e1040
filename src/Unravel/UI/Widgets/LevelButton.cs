/*
 * Menu level button that opens its level on click and passes drags to the parent ScrollRect, so
 * swiping across buttons still scrolls the list; UIView_Main sets rect and MainMenu when it
 * creates the button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using FENMERO.UI;

namespace Unravel.UI.Widgets
{
    public class LevelButton : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerClickHandler
    {
        public RectTransform RectTransform;
        public TextMeshProUGUI Text;
        [HideInInspector] public ScrollRect rect;
        [HideInInspector] public UIView_Main MainMenu;

        public GameObject Preview;

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Clearing eligibleForClick stops a drag from also counting as a click that would open
            // the level.
            eventData.eligibleForClick = false;
            rect.OnBeginDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            rect.OnDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            rect.OnEndDrag(eventData);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            MainMenu.OpenGame(this.name);
        }
    }
}
