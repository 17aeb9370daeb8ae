/*
 * Plays this renderer's movie texture on a loop once started.
 */
using UnityEngine;

public class DialoguePortrait : MonoBehaviour
{
    void Start()
    {
        MovieTexture theMovie = GetComponent<Renderer>().material.mainTexture as MovieTexture;
        theMovie.Play();
        theMovie.loop = true;
    }
}
