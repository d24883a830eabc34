// Stand-in for the Unity engine, written for this project: materials, renderers, sound, textures
// and the render pipeline's volume with its vignette.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps colours by name and the keywords enabled.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        /// <summary>
        /// The host's way to make a material: a blank one with this name.
        /// </summary>
        public Material(string name) => this.name = name;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

        public void SetColor(string name, Color value) => colors[name] = value;

        public Color GetColor(string name) => colors.TryGetValue(name, out Color value) ? value : default;
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public class AudioSource : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }

    public class Texture2D : Object
    {
    }
}

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }

        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            T component = CreateInstance<T>();
            components.Add(component);
            return component;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
    }

    /// <summary>
    /// A float kept between min and max.
    /// </summary>
    public class ClampedFloatParameter
    {
        private float current;
        public readonly float min, max;

        public ClampedFloatParameter(float value, float min, float max)
        {
            this.min = min;
            this.max = max;
            this.value = value;
        }

        public float value
        {
            get { return current; }
            set { current = Mathf.Clamp(value, min, max); }
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0, 0, 1);
    }
}
