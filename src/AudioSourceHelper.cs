/*
 * Extension overloads of PlayClip that set the pitch, the clip or both on an AudioSource and then
 * play it.
 */
using UnityEngine;

public static class AudioSourceHelper
{
    public static void PlayClip(this AudioSource audioSource, bool randomizePitch = true)
    {
        if (randomizePitch)
        {
            RandomizePitch(audioSource);
        }
        
        audioSource.Play();
    }
    
    public static void PlayClip(this AudioSource audioSource, float pitch)
    {
        // The pitch stays on the source, so later plays without randomization reuse it.
        audioSource.pitch = pitch;
        
        audioSource.Play();
    }

    public static void PlayClip(this AudioSource audioSource, AudioClip audioClip, bool randomizePitch = true)
    {
        if (randomizePitch)
        {
            RandomizePitch(audioSource);
        }
        audioSource.clip = audioClip;
        audioSource.Play();
    }

    public static void PlayClip(this AudioSource audioSource, AudioClip[] audioClips, bool randomizePitch = true)
    {
        // Integer Random.Range excludes its upper bound, so any index from 0 to Length-1 can be
        // picked. The array must hold at least one clip.
        PlayClip(audioSource, audioClips[UnityEngine.Random.Range(0, audioClips.Length)], randomizePitch);
    }
    
    private static void RandomizePitch(this AudioSource audioSource)
    {
        audioSource.pitch = UnityEngine.Random.Range(0.96f, 1.04f);
    }
}
