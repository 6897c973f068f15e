using UnityEngine;
using UnityEngine.Audio;

[CreateAssetMenu(menuName = "Scriptable Objects/Sounds SO", fileName = "Sounds SO")]
public class SoundsSO : ScriptableObject
{
    /// <summary>
    /// Indexed by (int)SoundType and (int)MusicType, so element order must match those enums.
    /// </summary>
    public SoundList[] sounds;
    public SoundList[] music;
}

[System.Serializable]
public class SoundList
{
    public AudioClip[] sounds;
    public AudioMixerGroup mixer;
    public float volume;
}

// SoundType values index SoundsSO.sounds and MusicType values SoundsSO.music, in this order.
public enum SoundType
{
    Click
}

public enum MusicType
{
    MainMenu,
    Gameplay
}
