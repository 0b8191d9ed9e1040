/*
 * Launch view that fills SaveData.LevelProgression with LevelButton prefab names in load order and
 * seeds the saved next level if empty. It then opens the tutorial on first run or the level menu
 * otherwise.
 */
using UnityEngine.SceneManagement;
using Unravel.LevelGeneration;
using FENMERO.UI;

namespace Unravel.UI
{
    public class Splash : View
    {
        public override void ShowView()
        {
            base.ShowView();
            var buttons = UnityEngine.Resources.LoadAll<Widgets.LevelButton>("LevelButtons");
            for (int i = 0; i < buttons.Length; i++)
            {
                SaveData.LevelProgression.Add(buttons[i].name);
            }

            if (SaveData.NextLevel() == "")
                SaveData.SetNextLevel(buttons[0].name);
            if (SaveData.DoMainTutorial())
            {
                // The tutorial is marked done before it is played, so leaving it midway still
                // skips it on the next launch.
                SaveData.MarkMainTutComplete();
                HideView();
                GameScreen.LevelName = "Tutorial";
                Show<GameScreen>();
            }
            else
            {
                HideView();
                Show<UIView_Main>();
            }
        }
    }
}
