using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The clips of one sound effect (one is picked at random each time) and its volume, relative
/// to the player's effects volume.
/// </summary>
[Serializable]
public class SoundProperties
{
    public List<AudioClip> clips = new List<AudioClip>();
    public float volume = 1f;
}
