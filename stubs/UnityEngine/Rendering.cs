// Stand-in for the Unity engine's rendering (Camera, renderers, materials, sprites, particles, TextMesh): state only.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        // The first enabled camera tagged MainCamera that is active.
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.enabled && c.gameObject.tag == "MainCamera")
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        // Screen point (x, y) stands for the world point (x, 0, y): the ray comes straight down onto it.
        public Ray ScreenPointToRay(Vector3 kScreenPos) { return new Ray(new Vector3(kScreenPos.x, 100f, kScreenPos.y), Vector3.down); }
    }

    public class Sprite : Object
    {
        public Sprite(string strName) { name = strName; }
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> m_kValues = new Dictionary<string, object>();

        public void SetColor(string strName, Color kColor) { m_kValues[strName] = kColor; }

        public void SetFloat(string strName, float fValue) { m_kValues[strName] = fValue; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();

        /// <summary>
        /// The block is discarded in this stub; in Unity its values override the material's
        /// properties for this renderer.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock kBlock) { }
    }

    public class MeshRenderer : Renderer { }

    public enum SkinQuality { Auto, Bone1, Bone2, Bone4 }

    public class SkinnedMeshRenderer : Renderer
    {
        public SkinQuality quality;
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;
    }

    public class ParticleSystem : Component
    {
        private bool m_bPlaying;
        private bool m_bEmitting = true;

        public struct EmissionModule
        {
            internal ParticleSystem m_pSystem;

            public bool enabled { get { return m_pSystem.m_bEmitting; } set { m_pSystem.m_bEmitting = value; } }
        }

        public EmissionModule emission { get { return new EmissionModule { m_pSystem = this }; } }

        public bool isPlaying { get { return m_bPlaying; } }

        public void Play() { m_bPlaying = true; }

        public void Stop() { m_bPlaying = false; }

        public void Clear() { }
    }
}
