// Stand-in for UnityEngine's animation, effect, rendering and physics components the scripts drive (Animator, ParticleSystem, Material, LineRenderer, Rigidbody2D, SpriteRenderer, SpriteMask, Canvas): plain state, set and read back; nothing is drawn or simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public float normalizedTime;
    }

    public struct AnimatorClipInfo
    {
    }

    // No controller or clips exist: parameters and the played state are only recorded.
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private AnimatorStateInfo stateInfo;

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public void SetTrigger(string name)
        {
            bools[name] = true;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return floats.TryGetValue(name, out float value) ? value : 0f;
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            stateInfo.shortNameHash = stateNameHash;
            stateInfo.normalizedTime = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return stateInfo;
        }

        // No clips play (the art is missing).
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return new AnimatorClipInfo[0];
        }
    }

    public class ParticleSystem : Component
    {
        private bool playing;

        public Color startColor = Color.white;

        public bool isPlaying => playing;

        // No particles are simulated: one stands for the running effect, none once stopped.
        public int particleCount => playing ? 1 : 0;

        public void Play()
        {
            playing = true;
        }

        /// <summary>
        /// Here particleCount falls to zero at once, whereas Unity's Stop() by default only ends
        /// emission and lets the particles already alive run out.
        /// </summary>
        public void Stop()
        {
            playing = false;
        }
    }

    // Shader properties by name; ints are stored as floats, as Unity's SetInt does.
    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return floats.TryGetValue(name, out float value) ? value : 0f;
        }

        public void SetInt(string name, int value)
        {
            floats[name] = value;
        }

        public int GetInt(string name)
        {
            return (int)GetFloat(name);
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        public Color GetColor(string name)
        {
            return colors.TryGetValue(name, out Color value) ? value : new Color(0f, 0f, 0f, 0f);
        }
    }

    public class LineRenderer : Component
    {
        private Vector3[] positions = new Vector3[0];

        public Color startColor = Color.white;
        public Color endColor = Color.white;

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }
    }

    public class Rigidbody2D : Component
    {
        private bool sleeping;

        public void Sleep()
        {
            sleeping = true;
        }

        public void WakeUp()
        {
            sleeping = false;
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class SpriteMask : Component
    {
        public Sprite sprite;
    }

    public class Canvas : Behaviour
    {
        public string sortingLayerName = "Default";
    }
}
