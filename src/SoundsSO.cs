using UnityEngine;

[CreateAssetMenu(menuName = "Scriptable Objects/Sounds SO", fileName = "Sounds SO")]
public class SoundsSO : ScriptableObject
{
    /// <summary>
    /// Indexed by (int)SoundType and (int)MusicType, so element order must match those enums.
    /// </summary>
    public SoundList[] sounds;
    public SoundList[] music;
}
