/*
 * Holds tuning values for gameplay, tension curves and a win particle reference in one
 * ScriptableObject asset, reached through the static Data property.
 */
using UnityEngine;

namespace Unravel
{
    [CreateAssetMenu(fileName = "Quick", menuName = "Settings/Quick", order = 0)]
    public class QuickSettings : ScriptableObject
    {
        static QuickSettings data;
        /// <summary>
        /// Loaded lazily from Resources/Settings/Quick on first access and cached; if the asset is
        /// absent, Data stays null and the load is retried on each access.
        /// </summary>
        public static QuickSettings Data
        {
            get
            {
                if(data == null)
                {
                    data = Resources.Load<QuickSettings>("Settings/Quick");
                }
                return data;
            }
        }

        [System.Serializable]
        public class Gameplay
        {
            public float grabDragCoef = 10;
            [System.Serializable]
            public class Tension
            {
                /// <summary>
                /// These curve defaults stay at 0 below 0.5 and reach 0.5 at 1; values serialized
                /// in the asset replace them.
                /// </summary>
                public AnimationCurve Glow
                   = new AnimationCurve(new Keyframe(.5f, 0), new Keyframe(1f, .5f, 1, 1));
                /// <summary>
                /// Pullback and InputFriction stay at 0 until 0.8, then climb steeply to 10 and 1
                /// respectively at 1.
                /// </summary>
                public AnimationCurve Pullback = new AnimationCurve(new Keyframe(0.8f, 0), new Keyframe(1f, 10, 15, 15));
                public AnimationCurve InputFriction = new AnimationCurve(new Keyframe(0.8f, 0), new Keyframe(1f, 1, 10, 10));
                public AnimationCurve HapticFeedback = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            }

            public Tension tension;

            public AnimationCurve CameraLoseTransition = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1, 1, 0));
        }

        public Gameplay gameplay;

        [System.Serializable]
        public class References
        {
            public GameObject winParticle;
        }

        public References references;
    }
}
