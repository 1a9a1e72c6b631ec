using UnityEngine;
///<summary>
///GameAudioManager is the AudioManager used by the game, initialized on Awake and reachable through Instance
/// </summary>

public class GameAudioManager : AudioManager
{
    public static GameAudioManager Instance = null;

    /// <summary>
    /// Instance is assigned only after Initialize has run.
    /// </summary>
    void Awake()
    {
        base.Initialize();

        Instance = this;
    }

    public bool IsPlayingMusic(string name)
    {
        // An empty name matches after StopMusic or a finished fade-out, which clear the last
        // music.
        return GetLastMusic() == name;
    }
}
