using UnityEngine;

/// <summary>
/// Music and effects, kept across scenes. soundStatus 0 is on; soundMusicType 0 none, 1 the begin
/// music throughout, 2 the game music in play.
/// </summary>
public class SoundManager : MonoBehaviour {
    public static SoundManager instance;

    public AudioSource musicSource;
    public AudioSource effectSource;
    public int soundStatus = 0;
    public int soundMusicType = 1;

    public AudioClip beginMusic;
    public AudioClip gameMusic;
    public AudioClip tapAudio;
    public AudioClip breakAudio;
    public AudioClip[] gameGetScore;
    public AudioClip gameOver;
    public AudioClip gameOverSuccess;

    void Awake() {
        if (instance) {
            DestroyImmediate(gameObject);
        }
        else {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public bool IsMusicOn() {
        return musicSource.isPlaying;
    }

    public void PlayMusic(AudioClip mClip, bool mLoop) {
        musicSource.clip = mClip;
        musicSource.loop = mLoop;
        musicSource.Play();
    }

    public void Stop() {
        musicSource.Stop();
    }

    public void PauseMusic() {
        musicSource.Pause();
    }

    public void ResumeMusic() {
        musicSource.UnPause();
    }

    // mStopOthers cuts the effects still playing; mOneShot lets the effect overlap them.
    public void PlaySound(AudioClip mClip, bool mStopOthers, bool mOneShot) {
        if (soundStatus != 0) {
            return;
        }
        if (mStopOthers) {
            effectSource.Stop();
        }
        if (mOneShot) {
            effectSource.PlayOneShot(mClip);
        }
        else {
            effectSource.clip = mClip;
            effectSource.Play();
        }
    }
}
