/*
 * Settings screen whose working control flips the haptics flag held by Vibration and shows it as
 * "Haptics On" or "Haptics Off"; Escape or the back action returns to the main menu.
 */
using TMPro;
using UnityEngine;
using FENMERO.Device.Haptic;

namespace FENMERO.UI
{
    public class UIView_Settings : View
    {
        public TextMeshProUGUI ToggleText;

        public void OpenMainMenu()
        {
            Show<UIView_Main>();
            HideView();
        }

        protected override void OnEnable()
        {
            // The label is refreshed on every enable so it matches the flag's current value.
            ToggleText.text = "Haptics " + (Vibration.Enabled ? "On" : "Off");
        }

        public void HapticsToggle()
        {
            Vibration.Enabled = !Vibration.Enabled;
            ToggleText.text = "Haptics " + (Vibration.Enabled ? "On" : "Off");
        }
        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OpenMainMenu();
            }
        }

        public void Rate()
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=" + Application.identifier);
        }
    }
}
