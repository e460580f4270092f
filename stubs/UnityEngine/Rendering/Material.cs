// Stand-in for Unity's Material: no shader; colours, floats and textures are kept by property name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();

        // A material of the given name whose main colour starts white, as a standard shader's does.
        public Material(string name)
        {
            this.name = name;
            SetColor("_Color", Color.white);
        }

        public Material(Material source)
        {
            name = source.name;
            props = new Dictionary<string, object>(source.props);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        // Every property set, by name, for the host to show.
        public IReadOnlyDictionary<string, object> values => props;

        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => props.TryGetValue(name, out object v) && v is Color c ? c : default;
        public void SetFloat(string name, float value) => props[name] = value;
        public float GetFloat(string name) => props.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetTexture(string name, Texture value) => props[name] = value;

        // A shader keyword changes only how the material draws, and nothing is drawn.
        public void EnableKeyword(string keyword) { }
    }
}
