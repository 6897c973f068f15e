// A stand-in for Unity's audio, events and UI and for its Input System and TextMesh Pro packages,
// not the engine: audio plays by saying so on standard output.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A named blank placeholder.</summary>
    public class AudioClip : Object
    {
        internal static AudioClip Placeholder(string name) => new AudioClip { name = name };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying turns true whenever a clip is set and never goes back to false here; in
            // Unity it turns false once the clip finishes or Stop is called.
            isPlaying = clip != null;
            Console.WriteLine($"[sound] {name} plays {clip?.name} at {volume:0.##} on {outputAudioMixerGroup?.name}");
        }

        public void PlayOneShot(AudioClip clip, float volumeScale) =>
            Console.WriteLine($"[sound] {name} one-shot {clip.name} at {volumeScale:0.##} on {outputAudioMixerGroup?.name}");
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            // Any name is accepted and stored, unlike Unity, where SetFloat returns false for a
            // name that is not an exposed parameter of the mixer.
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> calls = new List<Action>();
        public void AddListener(Action call) => calls.Add(call);
        public void Invoke()
        {
            foreach (var call in calls.ToArray()) call();
        }
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>The host sets its value or presses it; a press or release counts on the next frame.</summary>
    public class InputAction
    {
        object value;
        bool isEnabled, isDown;
        int pressedFrame = -1, releasedFrame = -1;

        public InputAction(string name) => this.name = name;
        public string name { get; }
        public void Enable() => isEnabled = true;
        public void Disable() => isEnabled = false;
        public T ReadValue<T>() where T : struct => isEnabled && value is T read ? read : default;
        public bool IsPressed() => isEnabled && isDown;
        public bool WasPressedThisFrame() => isEnabled && pressedFrame == Time.frameCount;
        public bool WasReleasedThisFrame() => isEnabled && releasedFrame == Time.frameCount;

        internal void Set(object newValue) => value = newValue;

        internal void Press(bool down)
        {
            isDown = down;
            if (down) pressedFrame = Time.frameCount + 1;
            else releasedFrame = Time.frameCount + 1;
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }
        public static InputActionReference Create(InputAction action) => new InputActionReference { action = action };
    }

    public class InputActionAsset : ScriptableObject
    {
        internal readonly List<InputAction> actions = new List<InputAction>();
        /// <summary>Finds an action by its "Map/Action" name.</summary>
        public InputAction FindAction(string actionNameOrId) => actions.Find(a => a.name == actionNameOrId);
    }

    public static class InputSystem
    {
        public static InputActionAsset actions { get; internal set; }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component { public Sprite sprite; }
    public class Slider : Component { public float value; }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component { public string text; }
    public class TextMeshProUGUI : TMP_Text { }
    public class TMP_Dropdown : UnityEngine.Component { public int value; }
}
