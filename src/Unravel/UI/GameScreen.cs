/*
 * Runs a level on screen. Showing the view reads the static LevelName, loads that SerializedLevel
 * from Resources/Levels asynchronously, and replaces any running GameController. Drag events from
 * a child SubscribeEventsPointer become rotations. LateUpdate polls the controller's ECS state and
 * releases tension when nothing is pressed. Win plays two haptic pulses, eases the camera to
 * identity rotation, starts an endless orbit and shows the tally. Clean disposes the controller;
 * the exit paths here call it before leaving.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using Unravel.LevelGeneration;
using FENMERO.Device.Haptic;
using FENMERO.UI;

namespace Unravel.UI
{
    public class GameScreen : View
    {
        /// <summary>
        /// Set before Show&lt;GameScreen&gt; by the menu, tally or splash; the special value
        /// Tutorial is rewritten to Level_01 when loading.
        /// </summary>
        public static string LevelName;
        public AnimationCurve camWinReset = new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 0, 0));
        public Gameplay.GameController CurrentLevel;
        public GameObject FadeOut, FadeIn;
        SubscribeEventsPointer sep;
        public float camWinResetTime;
        public float CameraDist;
        public GameObject MainTutorial;
        public GameObject ReminderTutorial;

        /// <summary>
        /// GotInput and TutorialWait together gate hiding the tutorial overlay: it closes only
        /// after the wait runs out and at least one drag has been seen.
        /// </summary>
        bool GotInput;
        float TutorialWait;
        GameObject TutObject;

        Coroutine WinRotationRoutine;
        void Start()
        {
            sep = GetComponentInChildren<SubscribeEventsPointer>();
            sep.Event_OnDragBegin += DragStart;
            sep.Event_OnDrag += Drag;
            sep.Event_OnDragEnd += DragEnd;
        }

        void Awake()
        {
            ReminderTutorial.SetActive(false);
            MainTutorial.SetActive(false);
        }

        public override void ShowView()
        {
            base.ShowView();
            FadeIn.SetActive(false);
            FadeOut.SetActive(true);
            FadeOut.GetComponent<Animator>().SetTrigger("Fade Out");
            StartCoroutine(WaitForLoad());
        }

        IEnumerator WaitForFadeThenMain()
        {
            FadeIn.SetActive(true);
            FadeIn.GetComponent<Animator>().SetTrigger("Fade In");

            yield return new WaitForSeconds(0.5f);
            FadeIn.SetActive(false);
            Clean();
            Show<UIView_Main>();
            HideView();
        }

        public void ToMain()
        {
            StartCoroutine(WaitForFadeThenMain());
        }

        public void Retry()
        {
            StartCoroutine(WaitForFadeThenGame());
        }

        IEnumerator WaitForFadeThenGame()
        {
            FadeIn.SetActive(true);
            FadeIn.GetComponent<Animator>().SetTrigger("Fade In");
            yield return new WaitForSeconds(0.5f);
            FadeIn.SetActive(false);
            Clean();
            Show<GameScreen>();
        }

        public void Clean()
        {
            CurrentLevel?.Dispose();
            CurrentLevel = null;
        }

        IEnumerator WaitForLoad()
        {
            // The tutorial uses Level_01's data with the main overlay and a 2-second minimum
            // display; any other level shows the reminder overlay with no minimum.
            if (LevelName == "Tutorial")
            {
                TutorialWait = 2;
                TutObject = MainTutorial;
                LevelName = "Level_01";
            }
            else
            {
                TutorialWait = 0;
                TutObject = ReminderTutorial;
            }
            TutObject.SetActive(true);
            GotInput = false;
            // The old orbit must stop here because Rotate loops while CurrentLevel is non-null and
            // would keep turning the camera in the new level.
            if (WinRotationRoutine != null)
                StopCoroutine(WinRotationRoutine);


            ResourceRequest rr = Resources.LoadAsync<SerializedLevel>($"Levels/{LevelName}");
            yield return rr;
            // A missing asset logs an error and ends the load, so WaitForFade never runs and the
            // fade-out overlay stays active.
            if (!rr.asset)
            {
                Debug.LogError("Unable to find Asset!");
                yield break;
            }

            var level = (SerializedLevel)rr.asset;

            if (CurrentLevel != null)
                CurrentLevel.Dispose();
            CurrentLevel = new Gameplay.GameController(level);

            StartCoroutine(WaitForFade());
        }

        // Update is called once per frame
        void Update()
        {
            if (TutObject.activeSelf)
            {
                if (TutorialWait > 0)
                    TutorialWait -= Time.deltaTime;
                if (TutorialWait <= 0 && GotInput)
                {
                    TutObject.SetActive(false);
                }
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Clean();
                Show<UIView_Main>();
                HideView();
            }
        }

        private void LateUpdate()
        {
            if (CurrentLevel != null)
            {
                CurrentLevel.PollECS();

                // Tension is released on any frame with no touches and no left mouse button held.
                if (Input.touchCount == 0 && !Input.GetMouseButton(0))
                    CurrentLevel.ReleaseTension();

                CurrentLevel.ColorTension();
            }
        }

        IEnumerator WaitForFade()
        {
            yield return new WaitForSeconds(0.5f);
            FadeOut.gameObject.SetActive(false);
        }

        void DragStart(PointerEventData ped)
        {
            RotateObj(ped);
        }

        void Drag(PointerEventData ped)
        {
            RotateObj(ped);
        }

        void DragEnd(PointerEventData ped)
        {
            RotateObj(ped);
        }

        void RotateObj(PointerEventData ped)
        {
            GotInput = true;
            if (CurrentLevel == null)
                return;
            CurrentLevel.TryRotate(ped);
        }

        public void Win()
        {
            StartCoroutine(Haptic(2, .25f));
            StartCoroutine(DoWin());
        }

        IEnumerator Haptic(int times, float time)
        {
            // The counter starts at 0, so the first pulse fires at once; with times 2 and time
            // 0.25, pulses land at about 0 and 0.25 seconds.
            float i = 0;
            do
            {
                if (i <= 0)
                {
                    Vibration.HapticFeedback();
                    times--;
                    i = time;
                }
                yield return 0;
                i -= Time.deltaTime;
            } while (times > 0);
        }

        IEnumerator Rotate()
        {
            float time = 0;
            while (CurrentLevel != null)
            {
                Camera.main.transform.RotateAround(CurrentLevel.ModelPosition, Vector3.up, Time.deltaTime * 45);
                time += Time.deltaTime;
                // Time wraps every 3 seconds and is clamped to 1..2, so shimmer holds 0 for the
                // first second, ramps from 0 to 1 over the next, then holds 1; time 1.5 gives 0.5.
                time %= 3;
                var shimmer = Mathf.Clamp(time, 1, 2);
                CurrentLevel.SetShimmer(shimmer - 1);
                yield return 0;
            }
        }

        IEnumerator DoWin()
        {
            Object.Destroy(Instantiate(QuickSettings.Data.references.winParticle, Camera.main.transform), 4);
            CurrentLevel.Clean(Gameplay.GameController.CleanFlags.OnWinTransition);
            float time = 0; var initialRot = Camera.main.transform.rotation;
            while (time < camWinResetTime)
            {
                // Clamping makes the last frame evaluate the curve at exactly 1, ending on
                // identity rotation; a non-positive camWinResetTime skips the ease entirely.
                // Position is recomputed each frame to keep the model CamDistance in front of the
                // camera.
                time = Mathf.Min(time + Time.deltaTime, camWinResetTime);
                Camera.main.transform.rotation = Quaternion.Slerp(initialRot, Quaternion.identity, camWinReset.Evaluate(time / camWinResetTime));
                Camera.main.transform.position = CurrentLevel.ModelPosition - Camera.main.transform.forward * Gameplay.GameController.CamDistance;
                yield return 0;
            }
            // Within this class, the orbit ends only when CurrentLevel becomes null or WaitForLoad
            // stops it.
            WinRotationRoutine = StartCoroutine(Rotate());
            Show<UIView_Tally>();

        }
    }
}
