/*
 * Device haptics behind one switch: Enabled is kept in PlayerPrefs ("Haptics", on by default) so
 * the settings screen's choice survives a restart; HapticFeedback vibrates only while it is on.
 */
using UnityEngine;

namespace FENMERO.Device.Haptic
{
    public static class Vibration
    {
        public static bool Enabled
        {
            get => PlayerPrefs.GetInt("Haptics", 1) == 1;
            set => PlayerPrefs.SetInt("Haptics", value ? 1 : 0);
        }

        public static void HapticFeedback()
        {
            if (Enabled)
                Handheld.Vibrate();
        }
    }
}
