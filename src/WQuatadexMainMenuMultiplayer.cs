/*
 * Drives the multiplayer part of the main menu. String commands from buttons and UI events all
 * arrive through Call, which either sets a game mode and launches, opens the race menu, or handles
 * track choices. MakeTracks builds one hidden minimap per track, and ListTracks builds a wrapping
 * list of buttons whose events feed back into Call. selectedTrack ties the minimap being shown to
 * the track that is handed to the race controller.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

[System.Serializable]
public class WQuatadexMainMenuMultiplayerElements
{
	public WMenu mode;
	public WMenu race;
	public ScrollRect raceScroller;
	public GameObject trackItemPrefab;
	public Vector2 trackItemOffset;
	public int trackItemHeight = 25;
	public TextMeshProUGUI modeFlavourText;
	public WTranslatableField[] modeFlavourTexts;
	public Transform minimap;
	public WQuatadexMinimapPoint minimapPointPrefab;
	public WQuatadexMinimapPoint minimapStartPrefab;
	public WQuatadexMinimapPoint minimapFinishPrefab;
	public float minimapPointScale = 1;
	public WQuatadexMinimapTrack[] trackPrefabs;
}

public class WQuatadexMainMenuMultiplayer : MonoBehaviour
{
	public WQuatadexMainMenu main;
	public WQuatadexMainMenuMultiplayerElements menu;
	public WQuatadexMainMenuTracks tracks;
	/// <summary>
	/// Index into both menu.trackPrefabs and tracks.tracks; it starts at 0, so the first
	/// ChangeTrack hides minimap 0 before showing the chosen one.
	/// </summary>
	int selectedTrack;

	public void Call(string call)
	{
		// Splitting on underscores, "track_3" gives a numeric second part and takes the first
		// branch with num 3, while "mode_mp_race" and "track_select" fail the parse and fall to
		// the full-string switch below, as does "back" with its single part.
		string[] split = call.Split(new string[] { "_" }, System.StringSplitOptions.RemoveEmptyEntries);

		int num = 0;
		if (split.Length > 1 && int.TryParse(split[1], out num))
		{
			switch (split[0])
			{
				case "track":
					ChangeTrack(num);
					main.Call("sound1");
					OnSelectInList(num);
					break;
				case "ft":
					// The number picks which flavour text to show by indexing
					// menu.modeFlavourTexts.
					WTranslations.TranslateField(menu.modeFlavourText, menu.modeFlavourTexts[num]);
					break;
			}
		}
		else
		{
			switch (call)
			{
				// Select mode
				case "mode_mp_race":
					// Race is the only mode here that opens a further menu for choosing a track
					// instead of launching at once.
					WGame.game.gameMode = WGame.WGameMode.mpRace;
					WMenu.ChangeMenu(menu.race);
					main.anim.MP(true);
					main.Call("sound2");
					break;
				case "mode_mp_tag":
					WGame.game.gameMode = WGame.WGameMode.mpTag;
					main.LaunchGame(true);
					break;
				case "mode_mp_free":
					WGame.game.gameMode = WGame.WGameMode.mpFree;
					main.LaunchGame(true);
					break;
				case "mode_mp_survival":
					WGame.game.gameMode = WGame.WGameMode.mpSurvival;
					main.LaunchGame(true); ;
					break;
				case "back":
					WMenu.Back();
					main.anim.MP(false);
					break;
				case "track_select":
					// The chosen track is stored on the race controller before the main menu is
					// asked to start the race.
					SelectTrack();
					main.Call("mp_race_start");
					break;
			}
		}
	}

	/// <summary>
	/// Needs MakeTracks to have filled menu.trackPrefabs first; since every minimap starts hidden,
	/// this keeps at most one active.
	/// </summary>
	public void ChangeTrack(int num)
	{
		menu.trackPrefabs[selectedTrack].gameObject.SetActive(false);
		menu.trackPrefabs[num].gameObject.SetActive(true);
		selectedTrack = num;
	}

	public void SelectTrack()
	{
		WQuatadexMPRaceController.trackPrefab = tracks.tracks[selectedTrack].trackPrefab;
	}

	void ScrollTo(int num)
	{
		// Scrollbar value 1 is the top, so with 8 tracks, selecting index 2 gives 1 - 2/8 = 0.75.
		menu.raceScroller.verticalScrollbar.value = 1 - (float)num / tracks.tracks.Length;
	}

	public void ListTracks(WQuatadexMainMenuTrack[] tracksToList)
	{
		List<Button> buttons = new List<Button>();

		for (int i = 0; i < tracksToList.Length; i++)
		{
			buttons.Add(MakeListItem(tracksToList[i], i));
		}

		// Links the buttons explicitly: up from the first goes to the last and down from the last
		// goes to the first, the middle ones take their neighbours, and a single button points to
		// itself both ways.
		for (int i = 0; i < buttons.Count; i++)
		{
			Button b = buttons[i];
			Navigation nav = new Navigation();
			nav.mode = Navigation.Mode.Explicit;
			if (i == 0)
			{
				nav.selectOnUp = buttons[buttons.Count - 1];
			}
			if (i == buttons.Count - 1)
			{
				nav.selectOnDown = buttons[0];
			}
			if (buttons.Count > 1)
			{
				if (nav.selectOnUp == null)
				{
					nav.selectOnUp = buttons[i - 1];
				}
				if (nav.selectOnDown == null)
				{
					nav.selectOnDown = buttons[i + 1];
				}
			}
			b.navigation = nav;
		}

		menu.race.firstSelected = buttons[0].gameObject;
	}

	public Button MakeListItem(WQuatadexMainMenuTrack track, int i)
	{
		GameObject t = GameObject.Instantiate(menu.trackItemPrefab, menu.raceScroller.content);

		// Items stack downward from trackItemOffset: with a height of 25, item 2 sits 50 units
		// below it.
		t.GetComponent<RectTransform>().localPosition = (Vector3)menu.trackItemOffset + Vector3.down * menu.trackItemHeight * i;

		WTranslations.TranslateField(t.GetComponent<TextMeshProUGUI>(), track.name);
		t.GetComponent<WTranslatable>().stringKey = track.name.stringKey;

		// Clicking any item confirms whatever track is currently selected; it is the Select event
		// below that changes the track.
		t.GetComponent<Button>().onClick.AddListener(delegate { Call("track_select"); });

		EventTrigger.Entry send = new EventTrigger.Entry();
		send.eventID = EventTriggerType.Select;
		// i is a parameter, so each closure keeps its own index and sends, for example, "track_2".
		send.callback.AddListener((BaseEventData a) => { Call("track_" + i); });
		EventTrigger.Entry back = new EventTrigger.Entry();
		back.eventID = EventTriggerType.Cancel;
		back.callback.AddListener((BaseEventData a) => { Call("back"); });
		t.GetComponent<EventTrigger>().triggers.Add(send);
		t.GetComponent<EventTrigger>().triggers.Add(back);

		return t.GetComponent<Button>();
	}

	void OnSelectInList(int num)
	{
		// Auto-scrolling to the selected item is skipped while any touch is active.
		if (Input.touches.Length == 0) { ScrollTo(num); }
	}

	public void MakeTracks()
	{
		// Rebuilds the array so that each minimap shares its index with its entry in
		// tracks.tracks.
		menu.trackPrefabs = new WQuatadexMinimapTrack[tracks.tracks.Length];

		for (int i = 0; i < tracks.tracks.Length; i++)
		{
			menu.trackPrefabs[i] = WQuatadexMinimapTrack.Generate(menu.minimap.transform.parent, menu.minimap, tracks.tracks[i].trackPrefab, menu.minimapStartPrefab, menu.minimapPointPrefab, menu.minimapFinishPrefab, menu.minimapPointScale);
		}
	}
}
