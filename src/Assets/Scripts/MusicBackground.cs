/*
 * Keeps only the first instance alive across scene loads and destroys later copies, so the music
 * continues.
 */
using UnityEngine;

public class MusicBackground : MonoBehaviour
{
    private static MusicBackground instance;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
