/*
 * Shows the level-select menu. Each time the view opens, it clears the scroll list and loads every
 * LevelButton prefab under Resources/LevelButtons. It lays them out in a two-column grid, marked
 * complete or not from SaveData, and seeds the saved next level with the first button if none is
 * stored. Clicking a button calls OpenGame, which plays a half-second fade, then hands the level
 * name to GameScreen through its static LevelName and switches views. Escape quits the app.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unravel;
using Unravel.UI;
using Unravel.UI.Widgets;
using UnityEngine;
using UnityEngine.UI;

namespace FENMERO.UI
{
    public class UIView_Main : View
    {
        public ScrollRect scroller;
        public RectTransform ScrollContent;
        public LevelButton ButtonPrefab;
        public GameObject FadeIn;
        public GameObject FadeOut;

        public void OpenGame(string level)
        {
            FadeIn.SetActive(true);
            FadeIn.GetComponent<Animator>().SetTrigger("Fade In");
            StartCoroutine(WaitForFade(level));
        }

        IEnumerator WaitForFade(string level)
        {
            yield return new WaitForSeconds(0.5f);
            HideView();
            GameScreen.LevelName = level;
            Show<GameScreen>();
        }

        public void OpenSettings()
        {
            HideView();
            Show<UIView_Settings>();
        }

        /// <summary>
        /// Vertical offset above the first row; both the content height in ShowView and each row
        /// position in CreateButton add it.
        /// </summary>
        public static int YStart = 150;
        IEnumerator WaitFadeOut()
        {
            FadeOut.SetActive(true);
            FadeOut.GetComponent<Animator>().SetTrigger("Fade Out");
            yield return new WaitForSeconds(0.5f);
            FadeOut.SetActive(false);
        }

        public override void ShowView()
        {
            scroller.gameObject.SetActive(true);
            base.ShowView();
            StartCoroutine(WaitFadeOut());
            FadeIn.SetActive(false);

            foreach (RectTransform t in ScrollContent)
                Destroy(t.gameObject);

            var buttons = Resources.LoadAll<LevelButton>("LevelButtons");

            if (SaveData.NextLevel() == "")
                SaveData.SetNextLevel(buttons[0].name);

            // Rows are the button count halved and rounded up, e.g. 5 buttons give 2 + 1 = 3 rows.
            var rowNum = (buttons.Length / 2) + buttons.Length % 2;

            // The column unit is (480 - 14) / 4 = 116.5; buttons are 1.5 times that, 174.75, with
            // 58.25 spacing between rows.
            float sizeGiven = (480 - 14) / 4f;
            float xGiven = sizeGiven;
            sizeGiven *= 1.5f;
            float spacing = sizeGiven / 3f;
            ScrollContent.sizeDelta = new Vector2(ScrollContent.sizeDelta.x, YStart + spacing + rowNum * (spacing + sizeGiven));
            for (int i = 0; i < buttons.Length; i++)
            {
                CreateButton(buttons[i], i, sizeGiven, spacing, xGiven);
            }
        }

        public override void HideView()
        {
            base.HideView();
            scroller.gameObject.SetActive(false);
        }

        void CreateButton(LevelButton button, int i, float size, float vertSpacing, float XSpacing)
        {
            var newObj = Instantiate(button, ScrollContent, false);
            newObj.name = button.name;
            newObj.rect = scroller;
            newObj.MainMenu = this;
            var rt = newObj.RectTransform;
            rt.sizeDelta = Vector2.one * size;
            // Even indexes sit at x = 1 unit and odd ones at 3 units; row i/2 moves down by
            // spacing plus size, so index 3 lands at x 349.5, y -(58.25 + 233 + 150) = -441.25.
            rt.localPosition = new Vector3(
                XSpacing * ((i % 2) * 2 + 1),
                ((-1 * ((vertSpacing) + (i / 2) * (vertSpacing + size) + YStart)))
                );

            bool isComplete = SaveData.GetLevelComplete(button.name);
            newObj.Text.transform.parent.gameObject.SetActive(!isComplete);
            newObj.Preview.SetActive(isComplete);
            newObj.Text.text = (i + 1).ToString();
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
            }
        }
    }
}
