/*
 * Runs a level session. It keeps the controller for the current game mode, wires pause and menu
 * input, links the rider to the graffiti, camera and HUD, runs the start delay and time limit, and
 * routes score, time, damage, pause and menu calls. PreInit checks required references and calls
 * Init, which destroys the adventure, challenge and race objects not matching the mode. PlayerInit
 * then starts play directly or after a two-second wait. While countdown is true, FixedUpdate
 * drains remainingTime. Pause, GameOver and SlowTime drive Time.timeScale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class WQuatadexSystem : MonoBehaviour 
{
	public WGame game;
	public WRider rider;
	public WQuatadexSystemCameras cameras;
	public WQuatadexSystemAudio sound;
	public WGraffiti graffiti;
	public WQuatadexGameState state;
	public WRiderHUD HUD;
	public WQuatadexScoring scoring;
	public WRiderTrick[] universalTricks;
	public GameObject[] effects;
	public WQuatadexSystemUI ui;
	public WQuatadexSystemAnim anim;
	public bool overrideShading = false;
	public Color fogColour = new Color(1.0f, 0.5f, 0.35f, 1.0f);
	public Color outlineColour = new Color(0.4f, 0.18f, 0.2f, 1.0f);

	public WQuatadexAdventure adventure;
	public WQuatadexChallenge challenge;
	public WQuatadexRace race;

	public InputActionAsset riderInput;
	public InputActionAsset uiInput;

	public WTranslatables translatables;

	public bool countdown = false;
	public int score = 0;
	int scoreDisplay = 0;
	[HideInInspector] public readonly int utr_180 = 1;
	[HideInInspector] public readonly int utr_wallride = 2;
	[HideInInspector] public readonly int fx_leaves = 3;
	/// <summary>
	/// Length of the session in seconds and the ceiling for remainingTime. At -1, PlayerInit starts
	/// play at once, remainingTime stays -1, FixedUpdate never counts down and AddTime adds
	/// nothing.
	/// </summary>
	public float time = 60.0f;
	public float remainingTime = 60.0f;
	float timeDisplay = 60.0f;
	[HideInInspector] public bool allOK = false;

	[HideInInspector] public float baseHealth = 100.0f;

	public void Init()
	{
		InputInit();
		
		if (WGame.game.gameMode == WGame.WGameMode.adventure)
		{
			adventure.Init();
		}
		else
		{
			// Destroyed mode objects later compare equal to null, and the checks in GameStart,
			// TimeOver and the switch-point handlers rely on this.
			Destroy(adventure.gameObject);
		}
		
		if (WGame.game.gameMode == WGame.WGameMode.challenge)
		{
			challenge.Init();
		}
		else
		{
			Destroy(challenge.gameObject);
		}
		
		if (WGame.game.gameMode == WGame.WGameMode.race)
		{
			race.Init();
		}
		else
		{
			Destroy(race.gameObject);
		}
	}

	public void InputInit()
	{
		riderInput = WGame.game.stuff.riderInput;
		uiInput = WGame.game.stuff.uiInput;

		// Handlers added here are removed in OnDisable under the same mode check, so the two must
		// change together.
		uiInput["UI/Pause"].performed += TryPause;
		uiInput["UI/Pause"].Enable();

		if (WGame.game.gameMode == WGame.WGameMode.adventure)
		{
			uiInput["UI/Next Switch Point"].performed += TryNextSwitchPoint;
			uiInput["UI/Previous Switch Point"].performed += TryPreviousSwitchPoint;
		}
	}

	void TryNextSwitchPoint(InputAction.CallbackContext context)
	{
		if (adventure != null)
		{
			adventure.NextSwitchPoint();
		}
	}

	void TryPreviousSwitchPoint(InputAction.CallbackContext context)
	{
		if (adventure != null)
		{
			adventure.PreviousSwitchPoint();
		}
	}

	/// <summary>
	/// While paused, Escape held down does not unpause, so the key press that opened the pause menu
	/// can't also close it. Without a keyboard nothing holds it.
	/// </summary>
	void TryPause(InputAction.CallbackContext context)
	{
		
		if (state.pause)
		{
			if (Keyboard.current == null || Keyboard.current.escapeKey.isPressed == false) Pause(true);
		}
		else if (state.canPause)
		{
			Pause();
		}
	}
  
	void OnDisable()
	{
		if (riderInput != null)
		{
			riderInput.Disable();
		}

		if (uiInput != null)
		{
			uiInput["UI/Pause"].performed -= TryPause;

			// Mirrors the mode check in InputInit, so only handlers that were added get removed.
			if (WGame.game.gameMode == WGame.WGameMode.adventure)
			{
				uiInput["UI/Next Switch Point"].performed -= TryNextSwitchPoint;
				uiInput["UI/Previous Switch Point"].performed -= TryPreviousSwitchPoint;
			}
			
			uiInput.Disable();
		}
	}
	
	public void PreInit()
	{
		game = WGame.game;
		WGame.game.stuff.optionsMenu.system = this;

		bool motorcyclePhysics = sound.physics != null;
		bool graff = graffiti != null;

		if (!motorcyclePhysics) Debug.LogError("Some audio components missing.");
		if (!graff) Debug.LogError("Graffiti controller missing.");

		// Both the rider audio physics reference and the graffiti controller must be set;
		// otherwise the system object is switched off and Init never runs.
		allOK = motorcyclePhysics && graff;

		if (allOK) Init();
		else
		{
			Debug.LogError("Scene system not initialised properly. Disabling.");
			gameObject.SetActive(false);
		}
	}

	public void PlayerInit(WQuatadexStartPoint startPoint, int player = 0)
	{
		// The linking steps below match PlayerReinit, which skips the listener, mouse, timer,
		// countdown and touch setup done here.
		graffiti.rider = rider;
		rider.system = this;
		
		cameras.riderCam.orbit.target = rider.anim.orbitTarget;
		rider.PreInit();
		rider.anim.uveyes.baseTarget = cameras.eyeTarget;
		baseHealth = rider.state.health;
		
		graffiti.baseSpeed = rider.handling.tagging.speedFactor;
		graffiti.anim.rider = rider.anim.model;
		graffiti.anim.can = rider.anim.sprayCan;
		graffiti.anim.spine = rider.anim.spine;
		graffiti.anim.canPress = rider.anim.canPress;
		graffiti.sound.can = rider.sound.sources.can;
		// graffiti.Init runs after the rider's animation parts, speed factor and spray-can source
		// are copied in.
		graffiti.Init();

		WGame.game.sound.ReparentListener(cameras.riderCam.transform);
		if (Application.platform != RuntimePlatform.LinuxEditor) WGameStuff.EnableMouse(false);
		if (WGame.game.gameMode == WGame.WGameMode.adventure)
			ui.pauseMenu = adventure.ui.pauseMenu;

		// The timer refills to the full limit on each start, and the HUD shows it before the
		// countdown begins.
		remainingTime = time;
		HUD.UpdateTime(remainingTime);

		rider.StartPoint(startPoint);

		game.stuff.SwitchToUI(false);
		if (time == -1) GameStart();
		else StartCoroutine(PlayCountdown(startPoint));
		EnableTouchInput(true);
	}
	
	public void PlayerReinit(WQuatadexStartPoint startPoint)
	{
		graffiti.rider = rider;
		rider.system = this;
		
		cameras.riderCam.orbit.target = rider.anim.orbitTarget;
		rider.PreInit();
		rider.anim.uveyes.baseTarget = cameras.eyeTarget;
		baseHealth = rider.state.health;

		graffiti.baseSpeed = rider.handling.tagging.speedFactor;
		graffiti.anim.rider = rider.anim.model;
		graffiti.anim.can = rider.anim.sprayCan;
		graffiti.anim.spine = rider.anim.spine;
		graffiti.anim.canPress = rider.anim.canPress;
		graffiti.sound.can = rider.sound.sources.can;
		graffiti.Init();

		rider.StartPoint(startPoint);
	}

	void OverrideFog(Color colour)
	{
		FogInit(colour, true);
	}

	void FogInit(Color colour, bool force = false)
	{
		if (overrideShading || force)
		{
			// Force applies this regardless of overrideShading. The fog takes the argument, but
			// every material gets outlineColour for _RampAlbedo. Reading Renderer.materials gives
			// each renderer its own material instances.
			RenderSettings.fogColor = colour;

			Renderer[] allRends = FindObjectsOfType<Renderer>();
			List<Material> allMats = new List<Material>();

			foreach (Renderer rend in allRends) allMats.AddRange(rend.materials);

			foreach (Material mat in allMats) mat.SetColor("_RampAlbedo", outlineColour);
		}
	}

	IEnumerator PlayCountdown(WQuatadexStartPoint startPoint)
	{
		// Input, pausing and scoring are off during the two scaled seconds before GameStart.
		state.canPause = false;
		state.canScore = false;
		rider.EnableInput(false);

		countdown = false;

		yield return new WaitForSeconds(2);

		GameStart();
	}

	void GameStart()
	{
		rider.EnableInput();
		countdown = true;
		state.canPause = true;

		// Only the surviving mode controller is started; a race takes priority if both exist.
		if (race) race.Begin();
		else if (challenge) challenge.Begin();
	}

	public void ChallengeFinish()
	{
		graffiti.gameObject.SetActive(false);
		countdown = false;
		state.canPause = false;
		state.canScore = false;
		rider.state.invulnerable = true;
		rider.EndCombo(true);
	}

	public void Hud(bool toggle)
	{
		HUD.trick.text = "";
		HUD.Enable(toggle);
	}

	public void Trick(int t, string prefix = "")
	{
		if (t < universalTricks.Length)
		{
			Trick(universalTricks[t], prefix);
		}
	}

	public void Trick(WRiderTrick trick, string prefix = "", bool noPoints = false)
	{

		string trickName = trick.name;

		// A prefix replaces an empty name, or joins a non-empty one with a space.
		if (prefix != "")
		{
			if (trickName == "")
			{
				trickName = prefix;
			}
			else
			{
				trickName = prefix + " " + trickName;
			}
		}

		if (WGame.game.gameMode == WGame.WGameMode.adventure)
		{
			// In adventure mode the noPoints argument is overridden by whether a mission is
			// running.
			noPoints = (adventure.currentMission == null);
		}

		HUD.Trick(trickName, noPoints);
		
	}

	public void InCombo(int points)
	{
		if (state.canScore) HUD.UpdateAddedScore(points);
	}

	public void EndCombo(int points)
	{
		if (state.canScore)
		{
			AddScore(points);
			// combo.x is the bonus at zero points, and combo.y the bonus at combo.z points or
			// more, since Lerp clamps its factor. With defaults (0, 8, 8000), 4000 points gives 4
			// seconds and 10000 gives 8, times comboFactor.
			AddTime(Mathf.Lerp(scoring.timeBonuses.combo.x, scoring.timeBonuses.combo.y, points / scoring.timeBonuses.combo.z) * scoring.timeBonuses.comboFactor);
		}
	}

	public void AddScore(int points)
	{
		if (state.canScore)
		{
			score += points;
			// Each call starts another display coroutine, which runs until the shown score
			// matches.
			StartCoroutine(UpdateScoreDisplay());
		}
	}

	public IEnumerator UpdateScoreDisplay(float delta = 12)
	{
		while (scoreDisplay != score)
		{
			// Moves at most delta points per frame; from 0 to 30 with delta 12 the display shows
			// 12, 24, 30.
			scoreDisplay = (int)Mathf.MoveTowards(scoreDisplay, score, delta);
			HUD.UpdateScore(scoreDisplay);
			yield return new WaitForEndOfFrame();
		}
	}

	public void EnableScore(bool enable)
	{
		ResetScore();
		adventure.system.HUD.elements.Enable(true, false, enable, true);
		adventure.system.state.canScore = enable;
	}

	public void ResetScore()
	{
		rider.state.comboScore = 0;
		// The combo is zeroed first; while scoring is on, EndCombo(0) adds no points, only the
		// combo.x time bonus.
		EndCombo(0);
		HUD.Land();
		HUD.addedScore.text = "";
		score = 0;
		scoreDisplay = 0;
		HUD.UpdateScore(0);
	}

	public void AddTime(float t)
	{
		// Time is only added while some remains, clamped to [0, time]. With time 60 and 58 left,
		// +4 gives 60, though HUD.AddTime still shows the full 4.
		if (remainingTime > 0)
		{
			remainingTime += t;
			remainingTime = Mathf.Clamp(remainingTime, 0, time);
			HUD.AddTime(t);
			HUD.UpdateTime(remainingTime);
		}
	}

	void FixedUpdate()
	{
		if (countdown && remainingTime > 0)
		{
			Countdown();
		}
	}

	public void Countdown()
	{
		// Uses the physics step, so the clock follows Time.timeScale and halts while paused.
		remainingTime -= Time.fixedDeltaTime;

		if (remainingTime <= 0.0f)
		{
			// TimeOver sets remainingTime to 0 before the HUD update below, so no negative time is
			// shown.
			TimeOver();
		}

		HUD.UpdateTime(remainingTime);
	}

	public void TimeOver()
	{
		state.canPause = false;
		state.canScore = false;
		graffiti.gameObject.SetActive(false);
		remainingTime = 0.0f;
		rider.state.invulnerable = true;
		rider.EndCombo(true);

		ui.timeUp.Open(false);

		// A race ends through its own TimeOver and a challenge through GameOver; in adventure only
		// the time-up menu opens.
		if (race)
		{
			race.TimeOver();
		} 
		else if (challenge)
		{
			GameOver();
		}
	}

	public void Land(bool silent = false)
	{
		HUD.Land();
		StartCoroutine(UpdateScoreDisplay());
		
		if (silent == false)
		{
			if (WGame.game.gameMode == WGame.WGameMode.adventure)
			{
				if (adventure.currentSubMission != null)
				{
					adventure.currentSubMission.Land();
				}
			}
		}
	}

	public void Tag(WGraffitiSpot spot)
	{
		// pattern.value picks the tier: 3 or more gives a piece, 2 a throw-up, 1 a tag, each with
		// its own points and graffiti.z, .y or .x seconds. Only a tag is added to spotsDone. Other
		// values score nothing but still reach the mission and voice calls.
		if (spot.pattern.value >= 3)
		{
			spot.pattern.state = GraffitiSpotBar.GraffitiState.piece;
			AddScore(scoring.pointValues.piece);
			AddTime(scoring.timeBonuses.graffiti.z);
		}
		else if (spot.pattern.value == 2)
		{
			spot.pattern.state = GraffitiSpotBar.GraffitiState.throwup;
			AddScore(scoring.pointValues.throwup);
			AddTime(scoring.timeBonuses.graffiti.y);
		}
		else if (spot.pattern.value == 1)
		{
			spot.pattern.state = GraffitiSpotBar.GraffitiState.tag;
			AddScore(scoring.pointValues.tag);
			AddTime(scoring.timeBonuses.graffiti.x);
			graffiti.spotsDone.Add(spot);
		}

		if (WGame.game.gameMode == WGame.WGameMode.adventure)
		{
			if (adventure.currentSubMission != null)
			{
				// Spots in the running sub-mission clear it; any other spot goes to the adventure
				// itself.
				if (adventure.currentSubMission.spots.Contains(spot))
				{
					adventure.currentSubMission.Clear(spot);
				}
				else
				{
					adventure.Tag(spot);
				}
			}
			else
			{
				adventure.Tag(spot);
			}
		}
		
		if (WGame.game.gameMode == WGame.WGameMode.challenge)
		{
			challenge.Tag();
		}

		rider.sound.voice.Voice(rider.sound.voice.tag);
	}

	public void Speed(float speed)
	{
		// Scales by 3.6 / 4 before display; 40 becomes 36.
		HUD.Speed(speed / 4f * 3.6f);
	}

	public void Dash(float voltage, float energy, float sThreshold)
	{
		HUD.Energy(voltage, energy * voltage, sThreshold);
	}

	public void Effect(int effect, Vector3 pos, Quaternion rot)
	{
		Instantiate(effects[effect], pos, rot);
	}

	public void Damage(float health)
	{
		// Health is taken on a 0–100 scale and shown as a fraction.
		HUD.UpdateHealth(health / 100.0f);

		// Any damage fails the running sub-mission when its failIf.wasDamaged is set.
		if (adventure != null && adventure.currentSubMission != null && adventure.currentSubMission.failIf.wasDamaged)
		{
			adventure.currentSubMission.Fail();
		}
	}

	public void Heal(float health)
	{
		HUD.UpdateHealth(health / 100.0f);
	}

	public virtual void Pause(bool forceUnpause = false)
	{
		// forceUnpause always ends the pause; otherwise the call toggles it.
		if (forceUnpause)
		{
			state.pause = false;
		}
		else
		{
			state.pause = !state.pause;
		}
		
		rider.Pause(state.pause);
		WGameStuff.game.sound.MuteSFX(state.pause);

		if (state.pause)
		{
			ui.pauseBG.Open(false);
			ui.pauseMenu.Open(false);
			anim.Action("Pause");
			game.stuff.SwitchToUI(true);
			// Touch controls are hidden while menus are open and restored on resume.
			EnableTouchInput(false);
		}
		else
		{
			game.stuff.SwitchToUI(false);
			ui.pauseBG.Close();
			ui.pauseMenu.Close();
			game.stuff.optionsMenu.menu.Close();
			EnableTouchInput();
		}

		// Scaled time stops while paused; coroutines using WaitForSeconds also wait.
		Time.timeScale = state.pause ? 0 : 1;
	}
	
	public void EnableTouchInput(bool enable = true)
	{
		// Touch controls appear only if the options bindings enable them, whatever the caller
		// asks.
		enable = enable && WGame.game.stuff.optionsMenu.menus.bindings.touchControls;
		
		if (ui.touchInput != null)
		{
			ui.touchRaycaster.enabled = enable;
			ui.touchInput.SetActive(enable);
			
			if (enable)
			{
				ui.touch.Enable();
			}
			else
			{
				ui.touch.Disable();
			}
		}
	}

	public virtual void Call(string call)
	{
		// Menu buttons send these strings; one that matches no case does nothing.
		switch (call)
		{
			case "pause_continue":
				Pause(true);
				break;
			case "pause_retry":
				Retry(true);
				break;
			case "pause_retryMission":
				adventure.RetryMission();
				break;
			case "pause_missions":
				WMenu.ChangeMenu(adventure.ui.missionsMenu);
				break;
			case "missions_back":
				adventure.missionInterface.Scroll(0);
				WMenu.Back();
				break;
			case "pause_options":
				WMenu.ChangeMenu(game.stuff.optionsMenu.menu);
				break;
			case "pause_menu":
				ui.pauseMenu.Close();
				game.LoadScene(game.scenes.mainMenu, true);
				break;
			case "pause_quit":
				ui.pauseMenu.Close();
				WGame.QuitGame();
				break;
			case "pause_savemenu1":
				WMenu.ChangeMenu(adventure.ui.saveMenu1);
				break;
			case "pause_savemenu2":
				WMenu.ChangeMenu(adventure.ui.saveMenu2);
				break;
			case  "back":
				WMenu.Back();
				break;
			case "savemenu1_save":
				adventure.SaveProgress(WQuatadexAdventure.gameFile);
				adventure.ui.saveMenu1.Close();
				game.LoadScene(game.scenes.mainMenu, true);
				break;
			case "savemenu2_save":
				adventure.SaveProgress(WQuatadexAdventure.gameFile);
				adventure.ui.saveMenu2.Close();
				WGame.QuitGame();
				break;
			case "save":
				adventure.SaveProgress(WQuatadexAdventure.gameFile);
				break;
			case "gameo_retry":
				ui.gameOver.Close();
				state.canPause = true;
				game.sound.music.Restart();
				Retry();
				break;
			case "gameo_menu":
				ui.gameOver.Close();
				game.LoadScene(game.scenes.mainMenu, true);
				break;
			case "timeo_retry":
				state.canPause = true;
				game.sound.music.Restart();
				Retry();
				break;
			case "timeo_menu":
				game.LoadScene(game.scenes.mainMenu, true);
				break;
			case "sound1":
				game.sound.PlayUniversalSound(0);
				break;
		}
	}

	public void Retry(bool fromPause = false)
	{
		// Pause() toggles, so from the pause menu this unpauses, restoring timeScale 1 before the
		// reload.
		if (fromPause) Pause();
		game.ReloadLevel(false);
	}

	public virtual void Die()
	{
		GameOver();
	}

	public void GameOver()
	{
		rider.EnableInput(false);
		EnableTouchInput(false);
		WGame.game.stuff.SwitchToUI(true);
		rider.state.invulnerable = true;
		game.sound.music.Stop();
		graffiti.gameObject.SetActive(false);

		// After one second, time slows to a stop over one second, then the game-over menu opens.
		SlowTime(1, 1, true);

		if (WGame.game.gameMode == WGame.WGameMode.adventure)
		{
			adventure.SaveProgress(WQuatadexAdventure.gameFile);
		}
	}

	public void SlowTime(float after, float over, bool gameOver = false)
	{
		// The extra false argument only selects the coroutine overload below.
		StartCoroutine(SlowTime(after, over, gameOver, false));
	}

	IEnumerator SlowTime(float after, float over, bool gameOver, bool dummy)
	{
		state.canPause = false;

		// WaitForSeconds counts scaled time, while the ramp uses unscaled time, so it keeps going
		// as timeScale drops. With over at 1, t falls from 1 to 0 in about a second of real time.
		yield return new WaitForSeconds(after);
		float t = 1.0f;

		while (t > 0)
		{
			Time.timeScale = t;
			yield return null;
			t -= Time.unscaledDeltaTime / over;
		}

		// canPause was set false above and stays false, so the frozen state cannot be paused or
		// unpaused here.
		Time.timeScale = 0;
		WGameStuff.game.sound.MuteSFX(true);

		if (gameOver)
		{
			ui.gameOver.Open(false);
			anim.Action("Game Over");
		}
		
		rider.EnableInput(false);
	}
}

[System.Serializable]
public class WQuatadexSystemAudio
{
	public WRiderAudio physics;
}

[System.Serializable]
public class WQuatadexScoring
{
	public WQuatadexPointValues pointValues;
	public WQuatadexTimeValues timeBonuses;
}

[System.Serializable]
public class WQuatadexPointValues
{
	public int airTrick1;
	public int airTrick2;
	public int airTrick3;
	public int grind;
	public int wallride;
	public int tag;
	public int throwup;
	public int piece;
	public int tag2;
	public int throwup2;
	public int piece2;
	public int unfinishedSpotPenalty;
	public int mission;
	public int healthBonus;
}

[System.Serializable]
public class WQuatadexTimeValues
{
	public float mission = 10;
	public float missionTrigger = 3;
	/// <summary>
	/// combo is (bonus at zero points, bonus at the cap, points at the cap); graffiti holds the
	/// tag, throw-up and piece bonuses in x, y and z.
	/// </summary>
	public Vector3 combo = new Vector3(0, 8, 8000);
	public Vector3 graffiti = new Vector3(2, 4, 10);
	public float comboFactor = 1;
}

[System.Serializable]
public class WQuatadexGameState
{
	public int playerNum = 0;
	public bool pause = false;
	public bool canPause = true;
	public bool canScore = true;
}

[System.Serializable]
public class WQuatadexSystemCameras
{
	public WCam riderCam;
	public Camera uiCam;
	public Camera taggingCam;
	public Camera trailCam;
	public Camera trailRef;
	public Transform eyeTarget;
}

[System.Serializable]
public class WQuatadexSystemAnim
{
	public Animator anim;

	public void Action(string action)
	{
		// Trigger names in the animator carry a "Triggers/" prefix.
		anim.SetTrigger("Triggers/" + action);
	}
}

[System.Serializable]
public class WQuatadexSystemUI
{
	public WMenu pauseBG;
	public WMenu pauseMenu;
	public WMenu timeUp;
	public WMenu gameOver;
	public GraphicRaycaster touchRaycaster;
	public InputActionAsset touch;
	public GameObject touchInput;
}
