using UnityEngine;
using System.Collections;

public class LoopingAudioObject : MonoBehaviour
{
    public Transform parentObj;
    public AudioObject audioObject;
    public bool isInside;
    public float baseVolume;
    public float interval = 0.3f;

    // Use this for initialization
    void Start ()
    {
        audioObject = GetComponent<AudioObject>();
        baseVolume = audioObject.volume;
    }

    /// <summary>
    /// The check loop restarts every time the object is enabled, since disabling stops its
    /// coroutines.
    /// </summary>
    void OnEnable()
    {
        StartCoroutine(waitToCheckPlayer());
    }


    void checkGround()
    {
        RaycastHit hit;
        // Casts down from 300 units above; a hit takes isInside from the ground, while a miss sets
        // it false.
        if (Physics.Raycast(transform.position + new Vector3(0, 300, 0), new Vector3(0, -1, 0), out hit, 1000, 2))
        {
            var ground = hit.collider.GetComponent<Ground>();
            if (ground != null && ground.isInside == true)
            {
                isInside = true;
            }
            else
            {
                isInside = false;
            }
        }
        else
        {
            isInside = false;
        }
    }

    IEnumerator waitToCheckPlayer()
    {
        while (true)
        {
            yield return new WaitForSeconds(interval);

            var wantToContinue = true;

            //check dist from player for performance
            var distFromPlayer = Core.trueDistance(transform.position, Core.Player.transform.position);
            // Beyond 2000 units the filters are left untouched and the next check is about 3
            // seconds away.
            if (distFromPlayer > 2000)
            {
                interval = UnityEngine.Random.Range(2.8f, 3.2f);
                wantToContinue = false;
            }
            else if (distFromPlayer <= 2000 && distFromPlayer > 800)
            {
                interval = UnityEngine.Random.Range(0.8f, 1.2f);
            }
            else if (distFromPlayer <= 800)
            {
                interval = UnityEngine.Random.Range(0.2f, 0.3f);
            }



            if (wantToContinue == true)
            {
                var hasReverb = false;
                var hasLowPass = false;
                //start by checking if the player is in a big building
                checkGround();
                if (isInside)
                {
                    hasReverb = true;
                    if (!GetComponent<AudioReverbFilter>())
                    {
                        gameObject.AddComponent<AudioReverbFilter>();
                    }
                }

                //do a raycast from the object to the player so see if there is a wall between the two
                Vector3 start = transform.position;
                Vector3 dir = Core.Player._transform.position - transform.position;
                Debug.DrawRay(start, dir);
                RaycastHit hit;
                // Any hit on these layers between source and player counts as a wall and muffles
                // the sound.
                if (Physics.Raycast(new Ray(start, dir), out hit, Core.trueDistance(start, Core.Player._transform.position), 32769))
                {
                    hasLowPass = true;
                }


                if (hasLowPass == true)
                {
                    hasLowPass = true;
                    // Muffled sound plays at 85% of the volume read in Start.
                    audioObject.volumeItem = baseVolume * 0.85f;

                    if (!GetComponent<AudioLowPassFilter>())
                    {
                        gameObject.AddComponent<AudioLowPassFilter>().cutoffFrequency = 1500;
                    }


                }

                //if we dont have reverb or low pass, destroy all filters if there are any
                if (hasReverb == false)
                {
                    Object.Destroy(GetComponent<AudioReverbFilter>());
                }
                if (hasLowPass == false)
                {
                    audioObject.volumeItem = baseVolume;
                    Object.Destroy(GetComponent<AudioLowPassFilter>());
                }





            }


        }
    }


}
