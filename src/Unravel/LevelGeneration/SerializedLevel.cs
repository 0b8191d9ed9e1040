/*
 * Asset describing one level: the model prefab, the saved camera rotation, the stored rope points
 * and the rope's shared settings.
 */
using UnityEngine;
using Unravel.Rope.Data;

namespace Unravel.LevelGeneration
{
    [System.Serializable]
    public class SerializedLevel : ScriptableObject
    {
        public GameObject Model;
        public Quaternion CameraRotation;
        public Point[] RopePoints;
        public RopeID ID;
        public float slackMultiplier = 1;
        public float anchorHeight = 10;
    }
}
