/*
 * Wraps the AudioSource on its object so other components can play, stop, pause or resume it, and
 * playing one instance first stops every other instance in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioSourceCaller : MonoBehaviour
{
    private AudioSource audioSource;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();

    }

    public void Play()
    {
        // 外したラジオが鳴きっぱなしになるので、他のラジオを止める
        foreach (AudioSourceCaller other in FindObjectsOfType<AudioSourceCaller>())
        {
            if (other != this) other.Stop();
        }

        audioSource?.Play();
    }
    public void Stop() => audioSource?.Stop();
    public void Pause() => audioSource?.Pause();
    public void UnPause() => audioSource?.UnPause();
}
