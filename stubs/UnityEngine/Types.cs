// Stand-in for the Unity engine (UnityEngine.dll): value types, attributes, logging and application paths.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    [Serializable]
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1})", x, y);
    }

    [Serializable]
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        /// <summary>
        /// Only a magnitude of exactly zero gives the zero vector here, while Unity also returns
        /// zero for magnitudes below about 1e-5.
        /// </summary>
        public Vector3 normalized => magnitude == 0 ? zero : this / magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", x, y, z);
    }

    [Serializable]
    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(u, v);
            t = new Vector3(t.x * 2, t.y * 2, t.z * 2);
            var c = Vector3.Cross(u, t);
            return new Vector3(v.x + q.w * t.x + c.x, v.y + q.w * t.y + c.y, v.z + q.w * t.z + c.z);
        }

        /// <summary>The shortest rotation turning direction from into direction to.</summary>
        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            from = from.normalized; to = to.normalized;
            var dot = Vector3.Dot(from, to);
            if (dot < -0.999999f)
            {
                var axis = Vector3.Cross(new Vector3(1, 0, 0), from);
                if (axis.magnitude < 0.000001f) axis = Vector3.Cross(new Vector3(0, 1, 0), from);
                axis = axis.normalized;
                return new Quaternion(axis.x, axis.y, axis.z, 0);
            }
            var c = Vector3.Cross(from, to);
            var q = new Quaternion(c.x, c.y, c.z, 1 + dot);
            var n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2}, {3})", x, y, z, w);
    }

    [Serializable]
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Resolution { public int width; public int height; }

    /// <summary>
    /// This stub always reports a fixed resolution, while Unity reports the display's actual
    /// resolution.
    /// </summary>
    public static class Screen { public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 }; }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
    }

    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, LinuxEditor = 16 }

    public static class Application
    {
        /// <summary>The open project's Assets folder; the host sets the project folder as the working directory.</summary>
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/');
        /// <summary>
        /// Always false in this stub, while Unity returns true in play mode.
        /// </summary>
        public static bool isPlaying => false;
        /// <summary>
        /// A fixed string here, while Unity returns the version of the running editor or player.
        /// </summary>
        public static string unityVersion => "2019.4.0f1";
        public static RuntimePlatform platform => OperatingSystem.IsMacOS() ? RuntimePlatform.OSXEditor : OperatingSystem.IsWindows() ? RuntimePlatform.WindowsEditor : RuntimePlatform.LinuxEditor;
    }

    public static class Debug
    {
        static void Write(string kind, object message) => Console.WriteLine(kind + message);
        public static void Log(object message) => Write("[Log] ", message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write("[Warning] ", message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Write("[Error] ", message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => Write("[Exception] ", exception);
    }

    [AttributeUsage(AttributeTargets.Field)] public class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    /// <summary>
    /// The min and max arguments are discarded here, while Unity's attribute keeps them in public
    /// fields.
    /// </summary>
    public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, OpenGLCore = 17 }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }
    public class StandaloneInputModule : MonoBehaviour { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        /// <summary>
        /// A fixed name here, whatever is open, while Unity returns the active scene's own name.
        /// </summary>
        public string name => "Untitled";
        public GameObject[] GetRootGameObjects() => GameObject.SceneRoots.ToArray();
    }

    public static class SceneManager { public static Scene GetActiveScene() => new Scene(); }
}

namespace Unity.IO.Compression
{
    /// <summary>Hands on to System.IO.Compression.</summary>
    public class DeflateStream : System.IO.Compression.DeflateStream
    {
        public DeflateStream(System.IO.Stream stream, CompressionMode mode) : base(stream, (System.IO.Compression.CompressionMode)mode) { }
    }

    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(System.IO.Stream stream, CompressionMode mode) : base(stream, (System.IO.Compression.CompressionMode)mode) { }
    }

    public enum CompressionMode { Decompress = 0, Compress = 1 }
}

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class UnityAPICompatibilityVersionAttribute : Attribute
    {
        public UnityAPICompatibilityVersionAttribute(string version, bool checkOnlyUnityVersion) { }
    }
}
