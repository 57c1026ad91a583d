/*
 * Holds score texts, menu panels and a score for level speedruns. The constants name five
 * leaderboard states.
 */
using UnityEngine;
using UnityEngine.UI;

//leaderboard for level speedruns
public class WQuatadexLeaderboard : MonoBehaviour
{
    public Text[] scores;

    public WMenu[] elements;

    int score;

    const int gettingScores = 0;
    const int couldntGetScores = 1;
    const int scoreboard = 2;
    const int nameInput = 3;
    const int doneMenu = 4;

    WGame game;
    WQuatadexSystem sys;
}
