/*
 * Keeps the most recently awakened instance in a static field, so other code can play its three
 * clips as one-shots through one shared AudioSource without holding a reference to it.
 */
using UnityEngine;

public class SFXManager : MonoBehaviour
{
    public static SFXManager instance;
    public AudioSource audioSource;
    public AudioClip crunch;
    public AudioClip turn;
    public AudioClip death;

    private void Awake()
    {
        instance = this;
    }

    public void PlayCrunch()
    {
        audioSource.PlayOneShot(crunch);
    }

    public void PlayTurn()
    {
        audioSource.PlayOneShot(turn);
    }

    public void PlayDeath()
    {
        audioSource.PlayOneShot(death);
    }
}
