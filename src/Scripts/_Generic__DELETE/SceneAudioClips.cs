/*
 * On Awake, replaces the game audio manager's scene clips with this array and removes itself; does
 * nothing when the array is empty or no manager exists.
 */
using UnityEngine;

public class SceneAudioClips : MonoBehaviour
{
    public AudioClip[] SceneClips;

    void Awake()
    {
        if (SceneClips == null || SceneClips.Length <= 0)
        {
            return;
        }

        if (GameAudioManager.Instance == null)
        { return; }

        GameAudioManager.Instance.ReplaceSceneClips(SceneClips);

        DestroyImmediate(this);
    }

}
