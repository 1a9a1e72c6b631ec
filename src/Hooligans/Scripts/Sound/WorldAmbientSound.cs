/*
 * Plays this object's AudioSource only while the main camera is within the source's maxDistance.
 * It checks the distance every tenth of a second or so, and mutes the source every frame while
 * game sounds are off or time is frozen.
 */
using UnityEngine;

public class WorldAmbientSound : MonoBehaviour
{
    protected AudioSource myAudioSource;
    protected Transform myListener;
    protected float maxDistance;
    protected float nextUpdateTime = -1f;

    void Start()
    {
        myAudioSource = gameObject.GetComponent<AudioSource>();

        myListener = GameObject.FindGameObjectWithTag("MainCamera").transform;

        // The source's own maxDistance is the range, compared squared against the squared
        // distance.
        maxDistance = myAudioSource.maxDistance;
        nextUpdateTime = Time.time;
    }

    void Update()
    {
        myAudioSource.mute = !GameAudioManager.Instance.SoundsEnabled || Time.timeScale <= 0f;

        float curTime = Time.time;

        if (curTime > nextUpdateTime)
        {
            // Random.Range(0, 4) yields 0 to 3, so the gap is 0.1 to 0.148 s, which staggers
            // instances.
            nextUpdateTime = curTime + 0.1f + Random.Range(0, 4) * 0.016f;

            float sqrDist = Vector3.SqrMagnitude(myListener.position - transform.position);

            if (sqrDist <= maxDistance * maxDistance)
            {
                if (!myAudioSource.isPlaying)
                {
                    myAudioSource.Play();
                }
            }
            else if (myAudioSource.isPlaying)
            {
                myAudioSource.Stop();
            }
        }
    }
}
