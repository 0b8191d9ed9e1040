/*
 * Stand-in for the Unity player's frame and services: PlayerLoop runs one frame the way the engine
 * does (Start calls, Update, coroutines, the ECS world, LateUpdate, destroys due) at a fixed step;
 * Time, Input (fed by the host), Application, Debug, Handheld and Graphics print or keep what they
 * are asked instead of reaching a device or a screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal static bool loadingScene;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float due)> destroys = new List<(Object, float)>();

        /// <summary>Builds a scene, then wakes what is active in it, in the order it was made.</summary>
        public static void LoadScene(Action build)
        {
            loadingScene = true;
            try { build(); }
            finally { loadingScene = false; }
            foreach (var go in Scene.Where(g => g.transform.parent == null).ToList())
                go.Refresh();
        }

        /// <summary>One frame; events are the host's input events, handled as the event system's Update would.</summary>
        public static void RunFrame(Action events = null)
        {
            Debug.Lines.Clear();
            Graphics.Drawn.Clear();
            foreach (var b in Behaviours().Where(b => !b.started))
            {
                b.started = true;
                b.Send("Start");
            }
            events?.Invoke();
            Send("Update");
            foreach (var c in coroutines.ToList())
                if (!c.done && c.Ready()) c.Step();
            coroutines.RemoveAll(c => c.done);
            Unity.Entities.World.Active.Update();
            Send("LateUpdate");
            Time.frameCount++;
            foreach (var d in destroys.Where(d => d.due <= Time.time).ToList())
            {
                destroys.Remove(d);
                Object.DestroyImmediate(d.obj);
            }
            Input.EndFrame();
        }

        /// <summary>Sends a message to every running script, as the engine does with OnApplicationPause.</summary>
        public static void Send(string message, params object[] args)
        {
            foreach (var b in Behaviours().Where(b => b.started))
                if (b.running) b.Send(message, args);
        }

        /// <summary>Starts over as a new run of the player would: no scene, world, assets or input.</summary>
        public static void Reset()
        {
            foreach (var go in Scene.ToList()) Object.DestroyImmediate(go);
            coroutines.Clear();
            destroys.Clear();
            Unity.Entities.World.Active = null;
            Resources.Unload();
            Input.EndFrame();
            Input.Release();
            Time.frameCount = 0;
            Application.quitRequested = false;
        }

        static IEnumerable<MonoBehaviour> Behaviours()
            => Scene.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.running).ToList();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            c.Step();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.Where(c => c.owner == (object)owner)) c.done = true;
        }

        internal static void DestroyLater(Object obj, float delay) => destroys.Add((obj, Time.time + delay));
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        int frame;
        float resumeAt;

        internal bool Ready() => Time.frameCount > frame && Time.time >= resumeAt
            && !(routine.Current is ResourceRequest r && !r.isDone) && !(routine.Current is Coroutine c && !c.done);

        internal void Step()
        {
            frame = Time.frameCount;
            try
            {
                done = !routine.MoveNext();
                resumeAt = routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogError(e);
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float deltaTime => 1f / 60f;
        public static int frameCount { get; internal set; }
        public static float time => frameCount * deltaTime;
    }

    public enum KeyCode { None, A, C, D, S, W, Escape }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();
        static bool mouseHeld;

        public static int touchCount { get; set; }
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;

        /// <summary>The host presses a key: down in the coming frame, held until released.</summary>
        public static void Press(KeyCode key)
        {
            down.Add(key);
            held.Add(key);
        }

        public static void SetMouseButton(bool pressed) => mouseHeld = pressed;

        public static void Release()
        {
            held.Clear();
            mouseHeld = false;
        }

        internal static void EndFrame() => down.Clear();
    }

    public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static string identifier { get; set; } = "";
        public static bool quitRequested { get; internal set; }

        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
            quitRequested = true;
        }

        public static void OpenURL(string url) => Console.WriteLine("Application.OpenURL " + url);
    }

    public static class Debug
    {
        /// <summary>The lines asked for in the current frame, as the renderer would draw them.</summary>
        public static readonly List<(Vector3 start, Vector3 end, Color color)> Lines = new List<(Vector3, Vector3, Color)>();

        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) => Lines.Add((start, end, color));
        public static void DrawLine(Vector3 start, Vector3 end) => DrawLine(start, end, Color.white);
    }

    public static class Handheld
    {
        public static void Vibrate() => Console.WriteLine("Handheld.Vibrate");
    }

    public static class Graphics
    {
        /// <summary>The meshes asked for in the current frame, as the renderer would draw them.</summary>
        public static readonly List<(Mesh mesh, Matrix4x4 matrix, Material material, int layer)> Drawn = new List<(Mesh, Matrix4x4, Material, int)>();

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) => Drawn.Add((mesh, matrix, material, layer));
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
        public int order;
    }
}
