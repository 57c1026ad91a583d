using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// The countdown shown over every player's screen before a match.
/// </summary>
[System.Serializable]
public class WQuatadexMPCountdown
{
    public GameObject parent;
    public TextMeshProUGUI text;
    public WTranslatableField go;
    public int seconds = 3;
}

/// <summary>
/// The results menu opened when a match ends: a title (the winner, a draw, or a solo player's time)
/// and one line per player, best first. The title strings replace XXXX with the player ("P2") or
/// the time.
/// </summary>
[System.Serializable]
public class WQuatadexMPResults
{
    public WMenu menu;
    public TextMeshProUGUI title;
    public TextMeshProUGUI[] places;
    public WTranslatableField winString;
    public WTranslatableField drawString;
    public WTranslatableField soloString;
}

/// <summary>
/// The match's shared interface: the countdown that starts every player at once, and the results
/// of race, tag and survival. systems holds each player's system by player number (the controller
/// fills it in RiderInit; unused slots stay null).
/// </summary>
public class WQuatadexMPInterface : MonoBehaviour
{
    public WQuatadexMPSystem[] systems;
    public WQuatadexMPCountdown countdown;
    public WQuatadexMPResults results;

    /// <summary>
    /// The winner of the last match by player number, -1 for none (a draw, or a solo player whose
    /// time ran out); standings lists every player number, best first.
    /// </summary>
    public int winner = -1;
    public int[] standings = new int[0];
    public bool counting = false;

    private Coroutine counter;

    public void BeginCountdown()
    {
        if (counter == null)
        {
            counter = StartCoroutine(Countdown());
        }
    }

    /// <summary>
    /// Holds every rider, counts the seconds down on screen, then starts them all in the same frame.
    /// </summary>
    IEnumerator Countdown()
    {
        counting = true;
        foreach (WQuatadexMPSystem s in Playing())
        {
            s.MatchHold();
        }

        countdown.parent.SetActive(true);
        for (int i = countdown.seconds; i > 0; i--)
        {
            countdown.text.text = i.ToString();
            WQuatadexMultiplayer.mpController.Call("sound1");
            yield return new WaitForSeconds(1);
        }

        WTranslations.TranslateField(countdown.text, countdown.go);
        WQuatadexMultiplayer.mpController.Call("sound2");
        foreach (WQuatadexMPSystem s in Playing())
        {
            s.MatchStart();
        }
        counting = false;

        yield return new WaitForSeconds(1);
        countdown.parent.SetActive(false);
        counter = null;
    }

    /// <summary>
    /// Race results: the finisher first, then the others by checkpoints passed and, on a tie, by
    /// how close they are to their next checkpoint.
    /// </summary>
    public void CallFinish()
    {
        List<WQuatadexMPSystem> order = Playing();
        order.Sort((a, b) =>
        {
            if (a.mpRace.finished != b.mpRace.finished)
                return a.mpRace.finished ? -1 : 1;
            if (a.mpRace.finished)
                return a.playTime.CompareTo(b.playTime);
            if (a.mpRace.checkpointsHit != b.mpRace.checkpointsHit)
                return b.mpRace.checkpointsHit.CompareTo(a.mpRace.checkpointsHit);
            return DistanceToNext(a).CompareTo(DistanceToNext(b));
        });

        int first = (order.Count > 0 && order[0].mpRace.finished) ? order[0].player : -1;
        ShowResults(order, first, false);
    }

    /// <summary>
    /// Tag results: whoever is still in wins; the others by how long they lasted.
    /// </summary>
    public void CallTagFinish()
    {
        List<WQuatadexMPSystem> order = ByTimeLasted(-1);
        int first = (order.Count > 0 && !order[0].isOut) ? order[0].player : -1;
        ShowResults(order, first, false);
    }

    /// <summary>
    /// Survival results; winner is -1 when nobody had time left (a draw, or the solo player's time
    /// ran out), and solo shows how long the only player lasted.
    /// </summary>
    public void CallSurvivalFinish(int winner, bool solo)
    {
        ShowResults(ByTimeLasted(winner), winner, solo);
    }

    /// <summary>
    /// winner first when given, then the players still in (most time left first), then the others
    /// by how long they lasted.
    /// </summary>
    List<WQuatadexMPSystem> ByTimeLasted(int winner)
    {
        List<WQuatadexMPSystem> order = Playing();
        order.Sort((a, b) =>
        {
            if ((a.player == winner) != (b.player == winner))
                return a.player == winner ? -1 : 1;
            if (a.isOut != b.isOut)
                return a.isOut ? 1 : -1;
            if (!a.isOut)
                return b.remainingTime.CompareTo(a.remainingTime);
            return b.playTime.CompareTo(a.playTime);
        });
        return order;
    }

    void ShowResults(List<WQuatadexMPSystem> order, int first, bool solo)
    {
        winner = first;
        standings = new int[order.Count];
        for (int i = 0; i < order.Count; i++)
        {
            standings[i] = order[i].player;
        }

        if (solo && order.Count > 0)
        {
            WTranslations.TranslateFieldWithValue(results.title, results.soloString, WGameStuff.ToMinutes(order[0].playTime));
        }
        else if (first >= 0)
        {
            WTranslations.TranslateFieldWithValue(results.title, results.winString, "P" + (first + 1));
        }
        else
        {
            WTranslations.TranslateField(results.title, results.drawString);
        }

        for (int i = 0; i < results.places.Length; i++)
        {
            results.places[i].text = (i < order.Count) ? Line(i, order[i]) : "";
        }

        results.menu.Open();
    }

    /// <summary>
    /// "1. P2 name detail": the race time of a finisher or the checkpoints passed ("3/5"), and in
    /// tag and survival the time the player lasted.
    /// </summary>
    string Line(int place, WQuatadexMPSystem s)
    {
        string detail;
        if (WQuatadexMultiplayer.mpController.gameMode == WGame.WGameMode.mpRace && !s.mpRace.finished)
        {
            detail = s.mpRace.checkpointsHit + "/" + s.mpRace.track.triggers.Length;
        }
        else
        {
            detail = WGameStuff.ToMinutes(s.playTime);
        }

        string line = (place + 1) + ". P" + (s.player + 1) + " ";
        WQuatadexRiderDataRider data = WQuatadexMultiplayer.mpController.players[s.player].charData;
        if (data != null)
        {
            line += WTranslations.TranslateText(data.charName) + " ";
        }

        return line + detail;
    }

    float DistanceToNext(WQuatadexMPSystem s)
    {
        WObjectiveTrigger next = s.mpRace.Next(s.player);
        if (next == null)
            return 0;
        return Vector3.Distance(s.rider.transform.position, next.transform.position);
    }

    /// <summary>
    /// The systems of the players in this match, by player number.
    /// </summary>
    List<WQuatadexMPSystem> Playing()
    {
        List<WQuatadexMPSystem> playing = new List<WQuatadexMPSystem>();
        foreach (WQuatadexMPSystem s in systems)
        {
            if (s != null)
                playing.Add(s);
        }
        return playing;
    }
}
