/*
 * Starts the Facebook SDK in Awake and GameAnalytics in Start, caps the frame rate at 60 on every
 * platform but Android, and logs a Facebook app activation once init finishes and again on each
 * resume.
 */
using Facebook.Unity;
using GameAnalyticsSDK;
using UnityEngine;

namespace BELROREN
{
	public class Analytics : MonoBehaviour
	{
		private void Awake()
		{
			if (Application.platform != RuntimePlatform.Android)
			{
				Application.targetFrameRate = 60;
			}

			FB.Init(FBInitCallback);
		}

		private void Start()
		{
			GameAnalytics.Initialize();
		}

		private void FBInitCallback()
		{
			if (FB.IsInitialized)
			{
				// Signal an app activation App Event
				FB.ActivateApp();
			}
		}

		public void OnApplicationPause(bool paused)
		{
			// Check the pauseStatus to see if we are in the foreground
			// or background
			if (!paused)
			{
				//app resume
				if (FB.IsInitialized)
				{
					FB.ActivateApp();
				}
			}
		}
	}
}
