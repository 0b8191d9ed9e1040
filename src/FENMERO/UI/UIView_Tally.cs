/*
 * Win screen shown after a level. On show, it records the current level as complete and moves the
 * saved next level forward past any levels already done. It hides the next button once the end of
 * LevelProgression is reached. Its buttons fade in for half a second and dispose the running level
 * through GameScreen.Clean, then open either the menu or the saved next level.
 */
using System.Collections;
using Unravel;
using Unravel.UI;
using UnityEngine;

namespace FENMERO.UI
{
    public class UIView_Tally : View
    {
        public RectTransform nextButton;
        public GameObject FadeIn;

        public override void ShowView()
        {
            FadeIn.SetActive(false);
            SaveData.SetLevelComplete(GameScreen.LevelName, true);
            nextButton.gameObject.SetActive(true);
            // Walks forward until the saved next level is not yet complete; a name missing from
            // LevelProgression restarts the search at index 0, and reaching the last entry stops
            // the loop with no next level to offer.
            while (SaveData.GetLevelComplete(SaveData.NextLevel()))
            {
                var next = SaveData.LevelProgression.IndexOf(SaveData.NextLevel());
                if (next == -1)
                {
                    SaveData.SetNextLevel(SaveData.LevelProgression[0]);
                    continue;
                }
                if (next != SaveData.LevelProgression.Count - 1)
                    SaveData.SetNextLevel(SaveData.LevelProgression[next + 1]);
                else
                {
                    nextButton.gameObject.SetActive(false);
                    break;
                }
            }
            base.ShowView();
        }

        IEnumerator WaitForFade(System.Action OnComplete)
        {
            FadeIn.SetActive(true);
            FadeIn.GetComponent<Animator>().SetTrigger("Fade In");
            yield return new WaitForSeconds(0.5f);
            OnComplete?.Invoke();
        }

        public void OpenMainMenu()
        {
            StartCoroutine(WaitForFade(AfterFadeToMain));
        }

        public void NextLevel()
        {
            StartCoroutine(WaitForFade(AfterFadeToGame));
        }

        void AfterFadeToMain()
        {
            Find<GameScreen>().Clean();
            Show<UIView_Main>();
            HideView();
        }

        void AfterFadeToGame()
        {
            Find<GameScreen>().Clean();
            GameScreen.LevelName = SaveData.NextLevel();
            Show<GameScreen>();
            HideView();
        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OpenMainMenu();
            }
        }
    }
}
