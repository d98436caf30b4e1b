/*
 * Keeps the current round's score and two records in PlayerPrefs: the all-time high score, and
 * today's high score stored with the date it was set. Reset snapshots both records when a round
 * starts, so the old values stay available for comparison. AddScore writes any new record and
 * saves on every call, then raises ScoreUpdated with the new total.
 */
using System;
using UnityEngine;

/// <summary>
/// The round's score and the records, all-time and today's, kept in PlayerPrefs.
/// </summary>
public class ScoreManager : MonoBehaviour {
    public static ScoreManager instance;
    public static Action<int> ScoreUpdated;

    public int Score = 0;
    public int Lives = 1;
    //本局开始时的纪录
    public int OldHighScore = 0;
    public int OldTodayHighScore = 0;

    void Awake() {
        instance = this;
    }

    static string Today() {
        return DateTime.Now.ToString("yyyyMMdd");
    }

    static int TodayHighScore() {
        // A record stored under an earlier date counts as 0, so the first points scored on a new
        // day set today's record.
        return PlayerPrefs.GetString("TodayHighScoreDate") == Today() ? PlayerPrefs.GetInt("TodayHighScore") : 0;
    }

    public void Reset() {
        Score = 0;
        OldHighScore = PlayerPrefs.GetInt("HighScore");
        OldTodayHighScore = TodayHighScore();
    }

    public void AddScore(int mAdd) {
        Score += mAdd;
        if (Score > PlayerPrefs.GetInt("HighScore")) {
            PlayerPrefs.SetInt("HighScore", Score);
        }
        if (Score > TodayHighScore()) {
            PlayerPrefs.SetInt("TodayHighScore", Score);
            PlayerPrefs.SetString("TodayHighScoreDate", Today());
        }
        PlayerPrefs.Save();
        if (ScoreUpdated != null) {
            ScoreUpdated(Score);
        }
    }
}
