// Stand-in for Unity's built-in components (Unity engine): Animator, renderers, TextMesh, AudioSource, Camera, Canvas; they hold their values, draw and play nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MotionVectorGenerationMode
    {
        Camera,
        Object,
        ForceNoMotion
    }

    public struct AnimatorStateInfo
    {
        private readonly string stateName;

        internal AnimatorStateInfo(string name)
        {
            stateName = name;
        }

        public bool IsName(string name)
        {
            return stateName != null && (stateName == name || stateName.EndsWith("." + name));
        }
    }

    // Keeps its parameters; Play and SetTrigger make the named state the current one.
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        private string currentState;
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();

        private int stateVersion;

        public void Play(string stateName)
        {
            EnterState(stateName);
        }

        public void SetTrigger(string name)
        {
            // Unity only sets a trigger parameter that the controller's transitions consume; here
            // the trigger name is entered directly as the state name.
            EnterState(name);
        }

        // Enters the state; the animation events of its clip (if the controller has one) are sent
        // to the object's behaviours at their times, unless another state is entered first.
        private void EnterState(string name)
        {
            currentState = name;
            int version = ++stateVersion;
            AnimationClip clip;
            if (runtimeAnimatorController == null || !runtimeAnimatorController.states.TryGetValue(name, out clip))
            {
                return;
            }
            foreach (var animationEvent in clip.events)
            {
                string functionName = animationEvent.functionName;
                EngineLoop.RunAt(Time.time + animationEvent.time, () =>
                {
                    if (version != stateVersion || destroyed || !isActiveAndEnabled)
                    {
                        return;
                    }
                    foreach (var component in gameObject.GetComponents<MonoBehaviour>())
                    {
                        Lifecycle.Call(component, functionName);
                    }
                });
            }
        }

        // Triggers are not queued here, so there is nothing to reset.
        public void ResetTrigger(string name)
        {
        }

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return floats.TryGetValue(name, out float v) ? v : 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // layerIndex is ignored and there is one current state; Unity returns the state of the
            // given layer.
            return new AnimatorStateInfo(currentState);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public bool receiveShadows = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public MotionVectorGenerationMode motionVectorGenerationMode = MotionVectorGenerationMode.Object;
        private Material shared;
        private Material own;

        public Material sharedMaterial
        {
            get { return own ?? shared; }
            set
            {
                shared = value;
                own = null;
            }
        }

        // The renderer's own copy, made on first use, as Unity does.
        public Material material
        {
            get
            {
                if (own == null)
                {
                    own = shared != null ? new Material(shared) : new Material();
                }
                return own;
            }
            set
            {
                own = value;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    // Nothing is played; the clip and the volume are kept.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void PlayOneShot(AudioClip clip)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }

    // An orthographic camera looking along +z over the fixed 1280x720 screen.
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public RenderTexture targetTexture;

        // The first enabled camera on an active object, or null.
        public static Camera main
        {
            get
            {
                // Unity's Camera.main is the first enabled camera tagged MainCamera; this stub
                // ignores tags.
                foreach (var o in EngineLoop.FindLive(typeof(Camera)))
                {
                    var camera = (Camera)o;
                    if (camera.enabled)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        private float HalfWidth
        {
            get { return orthographicSize * Screen.width / Screen.height; }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(
                (local.x / HalfWidth + 1f) * 0.5f * Screen.width,
                (local.y / orthographicSize + 1f) * 0.5f * Screen.height,
                local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var local = new Vector3(
                (position.x / Screen.width * 2f - 1f) * HalfWidth,
                (position.y / Screen.height * 2f - 1f) * orthographicSize,
                position.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(pos.x, pos.y, 0f)), transform.forward);
        }

        // Nothing is drawn.
        public void Render()
        {
        }
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting;
        public Camera worldCamera;
        public int sortingOrder;
        public string sortingLayerName = "Default";

        /// <summary>
        /// Does nothing here; Unity forces a layout and mesh update of all canvases.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }

    public enum ReflectionProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }

    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }
}
