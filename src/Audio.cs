/*
 * Lists the kinds of game sound and a serializable pair binding one kind to an audio clip.
 */
using UnityEngine;
using System;

public enum TypeAudio{
    SoundTrue,
    SoundFalse,
    SoundChoice,
    SoundFind,
    SoundRenew,
    SoundClick,
    SoundWin,
    SoundLose,
    SoundBG,
    SoundStar
}
[System.Serializable]
public struct InputAudio{
    [SerializeField]
    public TypeAudio type;
    [SerializeField]
    public AudioClip audioClip;
}
