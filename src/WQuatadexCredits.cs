/*
 * Plays the credits. Play translates the final card, takes the card count from the first set and
 * shows card 0 in every set. NextCard advances all sets together and calls Final after the last
 * card. Final plays the "final" state, then waits for the input action to set the end flag. After
 * that it fades for 5 seconds and loads the main menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;

//controls the credits, responds to button presses and will transition over to the main menu
public class WQuatadexCredits : MonoBehaviour
{
    public Animator anim;
    public WQuatadexCreditsCardSet[] cards;
    public InputAction anyToEnd;

    public WTranslatableField finalCardText;
    public TextMeshProUGUI finalCardDisplay;

    bool end = false;
    int currentCard = 0;
    int totalCards = 0;

    public void Play()
    {
        WTranslations.TranslateField(finalCardDisplay, finalCardText, true, -1);

        if (cards.Length > 0)
        {
            // Every set is shown at the same currentCard, so each set needs at least as many cards
            // as the first. With no sets, totalCards stays 0 and the first NextCard goes straight
            // to Final.
            totalCards = cards[0].cards.Length;
        }

        // The handler only sets the end flag. A press made before Final lets End continue at once.
        anyToEnd.performed += delegate {
            Next();
        };
        anyToEnd.Enable();

        DisplayCard();
        anim.SetTrigger("Triggers/Credits");
    }

    public void PlayMusic()
    {
        anim.SetTrigger("Triggers/Music");
    }

    public void NextCard()
    {
        currentCard += 1;

        // With 3 cards, currentCard reaches 1 and then 2, and each is displayed. At 3 it calls
        // Final.
        if (currentCard >= totalCards)
        {
            //ENDING
            Final();
        }
        else
        {
            DisplayCard();
        }
    }

    void DisplayCard()
    {
        foreach (WQuatadexCreditsCardSet cs in cards)
        {
            cs.cardDisplay.Display(cs.cards[currentCard]);
        }
        anim.SetTrigger("Triggers/Card");
    }

    public void Final()
    {
        anim.Play("final", 0);
        StartCoroutine(End());
    }

    IEnumerator End()
    {
        yield return new WaitUntil(() => { return end; });
        anim.SetTrigger("Triggers/Music");
        anyToEnd.Disable();
        yield return WGame.game.stuff.fader.StartCoroutine(WGame.game.stuff.fader.DoFade(5, false));
        WGame.game.LoadScene(WGame.game.scenes.mainMenu, true);
    }

    public void Next()
    {
        end = true;
    }
}
