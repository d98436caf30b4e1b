/*
 * Reports a score to one of three leaderboards through Unity's Social API. Nothing is sent unless
 * the local user is authenticated, and a higher level accepted on board 1 is stored in
 * GlobalGameHelper.submitLevel.
 */
using UnityEngine;

/// <summary>
/// Leaderboards: 0 arcade score, 1 level, 2 total levels.
/// </summary>
public static class GlobalMarketHelper {
    static string[] boards = { "arcade_score", "level", "total_level" };

    public static void SubmitScore(int mBoard, int mScore) {
        if (!Social.localUser.authenticated) {
            return;
        }
        Social.ReportScore(mScore, boards[mBoard], mSuccess => {
            if (mSuccess && mBoard == 1 && mScore > GlobalGameHelper.submitLevel) {
                GlobalGameHelper.submitLevel = mScore;
            }
        });
    }
}
