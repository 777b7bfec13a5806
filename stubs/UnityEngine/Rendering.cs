// Stand-in for the engine's camera, screen, rendering, animation, UI, TextMeshPro and Localization
// parts: not the engine's code. Nothing is drawn; art is a blank placeholder.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Engine.objects.Where(go => go.activeInHierarchy && go.CompareTag("MainCamera"))
            .Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        private float TanHalfFov => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        private float Aspect => (float)Screen.width / Screen.height;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = local.x / (local.z * TanHalfFov * Aspect), y = local.y / (local.z * TanHalfFov);
            return new Vector3((x * 0.5f + 0.5f) * Screen.width, (y * 0.5f + 0.5f) * Screen.height, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = (position.x / Screen.width * 2f - 1f) * TanHalfFov * Aspect, y = (position.y / Screen.height * 2f - 1f) * TanHalfFov;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Writable here, with fixed starting sizes; in Unity both are read-only and report the
        /// actual window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        // There is no pointer to draw.
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public class Texture2D : Object
    {
        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object { }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Material() { }
        public Material(Material source) => color = source.color;
    }

    public class Renderer : Component
    {
        private Material _material;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; } = new Material();

        // Reading material gives this renderer its own copy.
        public Material material
        {
            get => _material ??= new Material(sharedMaterial);
            set => _material = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        private readonly Vector3[] positions = new Vector3[2];
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class Animator : Behaviour
    {
        private readonly System.Collections.Generic.Dictionary<string, bool> bools = new System.Collections.Generic.Dictionary<string, bool>();
        /// <summary>
        /// Only stores the value: nothing animates, and a name with no matching parameter is
        /// accepted silently, where Unity logs a warning.
        /// </summary>
        public void SetBool(string name, bool value) => bools[name] = value;
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class TMP_InputField : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}

namespace UnityEngine.Localization.SmartFormat
{
    public class SmartFormatter
    {
        private readonly System.Collections.Generic.List<object> sources = new System.Collections.Generic.List<object>();

        public T GetSourceExtension<T>() where T : class, new()
        {
            T source = sources.OfType<T>().FirstOrDefault();
            if (source == null) sources.Add(source = new T());
            return source;
        }
    }
}

namespace UnityEngine.Localization.SmartFormat.Extensions
{
    public class PersistentVariablesSource { }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalizedStringDatabase
    {
        public SmartFormat.SmartFormatter SmartFormatter { get; } = new SmartFormat.SmartFormatter();
    }

    public static class LocalizationSettings
    {
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
    }
}

namespace UnityEngine.Localization.Components
{
    // Here so that the namespace the game's HUD imports exists; it localizes nothing.
    public class LocalizeStringEvent : MonoBehaviour { }
}
