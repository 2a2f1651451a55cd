// Plain stand-in for Unity's attributes, Debug, Application, Resources, Input, yield instructions and
// scene management: only the members that src/ calls. Debug prints to standard output.
using System;
using System.Collections;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType = RuntimeInitializeLoadType.AfterSceneLoad) { this.loadType = loadType; }
    }

    public static class Debug
    {
        static readonly object gate = new object();
        static void write(string line) { lock (gate) Console.Out.WriteLine(line); }

        /// <summary>
        /// A null message writes an empty line here, unlike Unity, which logs "Null".
        /// </summary>
        public static void Log(object message) { write(message?.ToString()); }
        public static void LogError(object message) { write("ERROR: " + message); }
        public static void LogException(Exception exception) { write("EXCEPTION: " + exception); }
    }

    public static class Application
    {
        public static void Quit() { Engine.QuitRequested = true; }
    }

    public static class Resources
    {
        public static Object Load(string path) { return Engine.loadAsset(path); }
        public static T[] LoadAll<T>(string path) where T : Object { return Engine.loadAll<T>(path); }
    }

    public static class Input
    {
        internal static Vector3 mousePos = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        internal static bool held, down, up;
        internal static Vector2 scroll;

        public static Vector3 mousePosition { get { return mousePos; } }
        public static Vector2 mouseScrollDelta { get { return scroll; } }
        /// <summary>
        /// Only the left button (0) can report a press here; other buttons always give false,
        /// unlike Unity.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// In Unity this type derives from CustomYieldInstruction; here it is a plain YieldInstruction.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        public float waitTime;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always true in this base class, unlike Unity, which reports whether the operation has
        /// finished.
        /// </summary>
        public virtual bool isDone { get { return true; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal bool done, stopped;
        internal int readyFrame;
        internal float resumeTime;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>The scene is replaced at the end of the frame; the last request of a frame wins.</summary>
        public static void LoadScene(string sceneName) { Engine.requestScene(sceneName); }

        public static Scene GetActiveScene()
        {
            return new Scene { buildIndex = Engine.activeScene, name = Engine.ActiveSceneName };
        }
    }
}
