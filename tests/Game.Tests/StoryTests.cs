/*
 * Plays the story parts of the game from the main menu: the adventure intro, talks with level
 * characters, the ending sign and credits, tutorial hints and petting a cat. Talk drives any
 * dialogue window by pressing its next button whenever it shows and records each paragraph.
 * NewGame and Adventure chain the boot, a new file and the intro. Reach puts an interactable ahead
 * of the rider and taps Rider/Tag once it is in reach. Each test ends by requiring
 * UnityHost.Errors to be empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Dialogues, the intro and ending cutscenes, the credits, tutorial hints and petting, from the main menu on.</summary>
public class StoryTests
{
    /// <summary>
    /// Presses Enter (or <paramref name="press"/>) on the window's next button whenever it shows (a
    /// press while a paragraph types shows it whole, the next one goes on) until <paramref name="done"/>;
    /// returns each paragraph shown.
    /// </summary>
    static List<string> Talk(WDialogueWindow w, System.Func<bool> done, float seconds = 60f, string press = "<Keyboard>/enter")
    {
        List<string> seen = new List<string>();
        TestGame.RunUntil(() =>
        {
            // done is checked before any press, so no key goes out once the dialogue is over.
            if (done()) return true;
            if (w.nextButton.gameObject.activeInHierarchy)
            {
                // A press while a paragraph types leaves the same text showing in full, so a
                // paragraph is added only when it differs from the last one seen; two sightings of
                // one line give one entry.
                if (seen.Count == 0 || seen[seen.Count - 1] != w.window.text) seen.Add(w.window.text);
                TestGame.Key(press);
            }
            return false;
        }, seconds, "the dialogue never ended");
        return seen;
    }

    /// <summary>The main menu's adventure, "New Game" on the first file: the intro scene loads.</summary>
    static WDialogueWindow NewGame()
    {
        WQuatadexMainMenu menu = TestGame.Boot();
        menu.Call("mode_adventure");
        TestGame.Press(menu.menus.files[1].loadButton.transform.parent, "New Game");
        // The intro scene must be current and loading finished; 30 seconds covers the scene load.
        TestGame.RunUntil(() => WGame.game.scenes.current == WGame.game.scenes.intro && !WGame.game.loading, 30f, "the intro never loaded");
        return Object.FindObjectOfType<WCutscene>().dialogueWindow;
    }

    /// <summary>A new adventure, through the intro, to the rider standing in the level.</summary>
    static WQuatadexSystem Adventure()
    {
        Talk(NewGame(), TestGame.InLevel);
        UnityHost.RunSeconds(0.5f);
        return WGame.game.stuff.system;
    }

    /// <summary>Puts <paramref name="thing"/> two metres ahead of the rider and presses "Rider/Tag" once the rider has it in reach.</summary>
    static void Reach(WRider rider, Component thing, bool place = true)
    {
        // With place false the thing stays where the caller left it, as the petting test needs.
        if (place) thing.transform.position = rider.transform.position + rider.transform.forward * 2f;
        // Any interactable under the thing's transform counts, not only the thing itself.
        TestGame.RunUntil(() => rider.state.canInteractWith.Any(i => i.transform.IsChildOf(thing.transform)), 3f, "the rider never came in reach of " + thing.name);
        UnityHost.Tap("Rider/Tag");
        // Two frames pass after the tap before the caller checks its effect.
        UnityHost.RunFrames(2);
    }

    [Fact]
    public void IntroPlaysItsLinesAndGameStartLoadsTheLevel()
    {
        WDialogueWindow w = NewGame();
        TestGame.RunUntil(() => w.nextButton.gameObject.activeInHierarchy, 5f, "the intro's first line never showed");
        Assert.Equal("Nat", w.characterName.text);

        // The gamepad lets the lines be advanced with buttonSouth instead of Enter.
        InputSystem.AddDevice<Gamepad>();
        List<string> lines = Talk(w, TestGame.InLevel, press: "<Gamepad>/buttonSouth");

        // Each of the intro's three paragraphs is recorded once, in order, and afterwards the
        // level is current in adventure mode.
        Assert.Equal(new[] { "The city wakes up grey again.", "Time to give it some colour.", "Grab your board. The park's waiting." }, lines);
        Assert.Equal(WGame.game.scenes.level, WGame.game.scenes.current);
        Assert.Equal(WGame.WGameMode.adventure, WGame.game.gameMode);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void TalkingTypesEachParagraphSkipsAnotherRidersLineAndGivesTheRideBack()
    {
        WQuatadexSystem system = Adventure();
        WRider rider = system.rider;
        WInGameDialogueWindow w = system.adventure.ui.dialogueWindow;
        WDialogueSequence talker = TestGame.Named<WDialogueSequence>("Talker");
        // Camera position before the talk, compared afterwards to show the camera came back within
        // 0.2.
        Vector3 camPos = system.cameras.riderCam.transform.position;

        Reach(rider, talker);
        // maxVisibleCharacters above 0 means the paragraph has started typing.
        TestGame.RunUntil(() => w.nextButton.gameObject.activeInHierarchy && w.window.maxVisibleCharacters > 0, 5f, "the first paragraph never showed");

        // The rider's camera has moved to the talk's angle; the rider, HUD and pause are off; the paragraph is typing.
        Assert.Equal(talker.GetComponentInChildren<Camera>().transform.position, w.cam.transform.position);
        Assert.False(rider.gameObject.activeSelf || system.HUD.parent.activeSelf || system.state.canPause);
        Assert.Equal("Dee", w.characterName.text);
        Assert.Equal("Hey, new in the park?", w.window.text);
        // Between 1 and one short of the length: the line is still typing.
        Assert.InRange(w.window.maxVisibleCharacters, 1, w.window.text.Length - 1);
        // With canPause off, a pause press during the talk leaves pause unset.
        UnityHost.Tap("UI/Pause");
        UnityHost.RunFrames(1);
        Assert.False(system.state.pause);
        // Pressing next while typing shows the whole paragraph without moving on, so the text
        // stays the same.
        TestGame.Press(w.nextButton);
        UnityHost.RunFrames(3);
        Assert.Equal(w.window.text.Length, w.window.maxVisibleCharacters);
        Assert.Equal("Hey, new in the park?", w.window.text);

        // Zinnie's line (onlyIf "Zinnie") is skipped for Nat; hers plays.
        List<string> rest = Talk(w, () => !w.gameObject.activeSelf);
        // The list starts with the first paragraph again because Talk records whatever shows when
        // it begins.
        Assert.Equal(new[] { "Hey, new in the park?", "Nice wheels.", "Nat, the wall by the rail is all yours." }, rest);

        Assert.True(rider.gameObject.activeSelf && system.HUD.parent.activeSelf && system.state.canPause);
        Assert.True(talker.startTrigger.enabled, "a repeatable talk can be had again");
        Assert.True(Vector3.Distance(camPos, system.cameras.riderCam.transform.position) < 0.2f);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void TheEndingSignLeadsToTheEndingCreditsRollAndAKeyReturnsToTheMenu()
    {
        WQuatadexSystem system = Adventure();
        WInGameDialogueWindow w = system.adventure.ui.dialogueWindow;
        // Volume before the talk, for checking the fade the sign's dialogue starts.
        float volume = WGame.game.sound.music.source.volume;
        WDialogueSequence sign = TestGame.Named<WDialogueSequence>("Ending Sign");

        Reach(system.rider, sign);
        TestGame.RunUntil(() => w.nextButton.gameObject.activeInHierarchy, 5f, "the sign's line never showed");
        // One second gives the fade time to lower the volume.
        UnityHost.RunSeconds(1f);
        Assert.True(WGame.game.sound.music.source.volume < volume, "bgm_fade (onStart) did not fade the music");
        Talk(w, () => !w.gameObject.activeSelf);
        Assert.False(sign.startTrigger.enabled, "a talk that is not repeatable is switched off");
        TestGame.RunUntil(() => WGame.game.scenes.current == WGame.game.scenes.ending && !WGame.game.loading, 30f, "onFinish \"ending\" never loaded the ending");

        WCutscene ending = Object.FindObjectOfType<WCutscene>();
        WQuatadexCredits credits = ending.dialogueWindow.credits;
        // Only the first card's display is read: the loop below collects each title as that
        // display's text changes, three in order.
        WQuatadexCreditsCard card = credits.cards[0].cardDisplay;
        Talk(ending.dialogueWindow, () => !ending.dialogueWindow.gameObject.activeSelf);

        List<string> titles = new List<string>();
        TestGame.RunUntil(() =>
        {
            if (titles.Count == 0 || titles[titles.Count - 1] != card.title.text) titles.Add(card.title.text);
            // Titles are gathered until the credits animator's first layer reaches the state named
            // final.
            return credits.anim.GetCurrentAnimatorStateInfo(0).IsName("final");
        }, 30f, "the credits never reached the final card");
        Assert.Equal(new[] { "Code", "Art", "Music" }, titles);
        Assert.Equal("Thanks for riding.", credits.finalCardDisplay.text);

        // Space is held for two frames before its release.
        UnityHost.PressControl("<Keyboard>/space");
        UnityHost.RunFrames(2);
        UnityHost.ReleaseControl("<Keyboard>/space");
        TestGame.RunUntil(TestGame.AtMainMenu, 30f, "the main menu never came back");
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void TutorialRidesTheFirstRiderAndRidingIntoAHintShowsItsText()
    {
        TestGame.Click(TestGame.Boot().menus.title, "Tutorial");      // mode_tutorial
        TestGame.RunUntil(TestGame.InLevel, 40f, "the tutorial never started");
        // The tutorial plays the first additional scene with the first rider prefab.
        Assert.Same(WGame.game.scenes.additional[0], WGame.game.scenes.current);
        Assert.Same(Resources.Load<WRider>(GameBuilder.RiderPrefabPaths[0]), WGame.game.spCharacter);
        WQuatadexTutorialHint hint = TestGame.Named<WQuatadexTutorialHint>("Hint tut_move");
        // The hint shows no text before the rider rides into it.
        Assert.Equal("", hint.tutorialText.text);

        UnityHost.Drive("Rider/Move", new Vector2(0f, 1f));
        TestGame.RunUntil(() => hint.tutorialText.text != "", 10f, "the hint never showed");
        UnityHost.Release("Rider/Move");

        Assert.Equal("Push the stick forward to ride.", hint.tutorialText.text);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void PettingTheCatFacesBothAndPetEndGivesTheRideBack()
    {
        TestGame.Ride(TestGame.Boot());
        UnityHost.RunSeconds(0.5f);
        WRider rider = WGame.game.stuff.system.rider;
        WPedAnimal cat = TestGame.Named<WPedAnimal>("Stray Cat");

        // Just off the ground the cat is in reach, but a grounded interactable waits for the landing.
        cat.transform.position = rider.transform.position + rider.transform.forward * 2f;
        // The jump puts the rider in the air with the cat already in reach, so the first Reach
        // tests the wait for landing.
        UnityHost.Tap("Rider/Jump");
        TestGame.RunUntil(() => rider.state.state == WRider.s_inAir, 2f, "the rider never jumped");
        Reach(rider, cat, false);
        // In the air the Tag press does not start petting.
        Assert.NotEqual(WRider.s_Petting, rider.state.state);
        TestGame.RunUntil(() => rider.state.state == WRider.s_onGround, 5f, "the rider never landed");
        // Once landed, the same press starts the pet.
        Reach(rider, cat, false);

        Vector3 toCat = cat.transform.position - rider.transform.position;
        Assert.Equal(WRider.s_Petting, rider.state.state);
        // Petting leaves rider and cat 4 m apart, to two decimal places, each facing the other
        // within a degree.
        Assert.Equal(4f, toCat.magnitude, 2);
        Assert.True(Vector3.Angle(rider.transform.forward, toCat) < 1f && Vector3.Angle(cat.transform.forward, -toCat) < 1f);
        Assert.True(rider.anim.model.GetCurrentAnimatorStateInfo(rider.anim.model.GetLayerIndex("Action")).IsName("Pet"));
        Assert.True(cat.model.GetBool("Pet"));

        TestGame.RunUntil(() => rider.state.state != WRider.s_Petting, 5f, "PetEnd never came");
        Assert.Equal(WRider.s_onGround, rider.state.state);
        // After PetEnd the rigid body's constraints are back to the handling's moving set.
        Assert.Equal(rider.handling.misc.moving, rider.rigidBody.constraints);
        Assert.Empty(UnityHost.Errors);
    }
}
