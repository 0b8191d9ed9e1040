/*
 * Base class of every screen. Show finds the scene's view of a type, even an inactive one, and
 * shows it every time it is called; ShowView and HideView turn the view's object on and off.
 */
using System.Linq;
using UnityEngine;

namespace FENMERO.UI
{
    public class View : MonoBehaviour
    {
        public static T Find<T>() where T : View
        {
            return Resources.FindObjectsOfTypeAll<T>().FirstOrDefault(v => v.gameObject.scene.IsValid());
        }

        public static T Show<T>() where T : View
        {
            var view = Find<T>();
            view.ShowView();
            return view;
        }

        public virtual void ShowView()
        {
            gameObject.SetActive(true);
        }

        public virtual void HideView()
        {
            gameObject.SetActive(false);
        }

        protected virtual void OnEnable()
        {
        }
    }
}
