/*
 * On Awake, opens the Splash view, which starts the menu flow.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using FENMERO.UI;

namespace Unravel
{
    public class Boot : MonoBehaviour
    {
        void Awake()
        {
            View.Show<UI.Splash>();
        }
    }
}
