using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class WQuatadexListMission : MonoBehaviour
{
    public TextMeshProUGUI[] text;
    public TextMeshProUGUI[] score;
    
    public Button button;


    public GameObject[] modes; //lock//unlock//completed

    /// <summary>
    /// Indices shared by modes, text and score, which must all follow the order locked, unlocked,
    /// cleared.
    /// </summary>
    public const int m_locked = 0;
    public const int m_unlocked = 1;
    public const int m_cleared = 2;

    public void Clear(WQuatadexMission mission)
    {
        modes[m_locked].SetActive(false);
        modes[m_unlocked].SetActive(false);
        modes[m_cleared].SetActive(true);

        // Button highlighting follows the cleared text once the mission is done.
        button.targetGraphic = text[m_cleared];
        
        // Zero or negative points leave the score blank.
        if(mission.clearPoints > 0)
        {
            score[m_cleared].text = mission.clearPoints.ToString();
        }
        else
        {
            score[m_cleared].text = "";
        }
    }

    //when first level is cleared, we come in here to unlock the next mission - glitching and ui changes abound
    public void Unlock(WQuatadexMission mission)
    {
        modes[m_locked].SetActive(false);
        modes[m_unlocked].SetActive(true);

        button.targetGraphic = text[m_unlocked];
        WTranslations.TranslateField(text[m_unlocked], mission.title, true, -1);
        WTranslations.TranslateField(text[m_cleared], mission.title, true, -1); //double up to make handling simple
        // Unlike Clear, the points are shown here even when they are zero.
        score[m_unlocked].text = mission.clearPoints.ToString();

        // The button can only be pressed once the mission is unlocked.
        button.interactable = true;
    }
}
