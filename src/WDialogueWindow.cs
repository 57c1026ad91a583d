/*
 * Plays dialogue in a UI window. Playing a sequence opens the window and runs the sequence's
 * dialogue objects, then its inline dialogue, one after another. Each dialogue stages characters,
 * may glide the camera to a preset angle, plays sounds, and then types out each paragraph. The
 * shared next flag links the button to the coroutines: NextClicked sets it, DisplayParagraph reads
 * and clears it. The window closes after a whole sequence, or after a single dialogue played on
 * its own.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Performs dialogue and dialogue sequences
/// </summary>
public class WDialogueWindow : MonoBehaviour
{
	public float			writingSpeed = 0.02f;
    public bool 			useSceneNames = true;
	
	// UI elements
	public Camera			cam;
	public WQuatadexCredits	credits;
	public TextMeshProUGUI 	characterName;
	public TextMeshProUGUI 	window;
	public GameObject 		bg;
	public AudioSource		sound;
	public GraphicRaycaster raycaster;
	public Button 			nextButton;

	[HideInInspector]
	public			bool				next;
	private			bool				proceed;
	
	/// <summary>
	/// Call game functions as specified in a string. 
	/// </summary>
	public virtual void Call(string action){
		// An action string that matches no case, including an empty or null one, falls through and
		// does nothing. This makes blank onStart and onFinish values harmless.
		switch(action){
			case "gameStart":
				WGame.game.LoadLevel(WGame.game.scenes.level);
				break;

			case "bgm_fade":
				StartCoroutine(WGame.game.sound.music.FadeOut(3f));
				break;

			case "ending":
				if(WGame.game.stuff.system.adventure != null)
					WGame.game.stuff.system.adventure.GoToEnding();
				break;

			case "credits_music":
				if(credits != null) {
					credits.PlayMusic();
				}
				break;
			
			case "credits":
				if(credits != null) {
					credits.Play();
				}
				break;
		}
	}

	/// <summary>
	/// Open the window
	/// </summary>
	public virtual void Open() {
		gameObject.SetActive(true);
		raycaster.enabled = true;
	}

	/// <summary>
	/// Begin displaying provided dialogue
	/// </summary>
	public virtual void Play(WDialogue dialogue)
	{
		// Passes false, so the dialogue closes the window itself. Open is not called, and
		// StartCoroutine needs this object to be active already.
		StartCoroutine(Play(dialogue, false));
	}

	/// <summary>
	/// Begin displaying a sequence of dialogue
	/// </summary>
	public virtual void Play(WDialogueSequence sequence)
	{
		// The window is activated before the coroutine starts, because Unity cannot start
		// coroutines on an inactive object.
		Open();
		StartCoroutine(PlaySequence(sequence));
	}

	/// <summary>
	/// Display a sequence of dialogue
	/// </summary>
	public virtual IEnumerator PlaySequence(WDialogueSequence sequence)
	{
		sequence.Icon(false);
		foreach(GameObject g in sequence.enableDuring)
		{
			g.SetActive(true);
		}
		// Each dialogue is awaited, so the entries play strictly in order, with dialogue objects
		// before the inline array.
		foreach(WDialogueObject d in sequence.dialogueObjects)
		{
			yield return StartCoroutine(Play(d.dialogue, true));
		}
		foreach(WDialogue d in sequence.dialogue)
		{
			yield return StartCoroutine(Play(d, true));
		}
		foreach(GameObject g in sequence.enableDuring)
		{
			g.SetActive(false);
		}
		End();
	}

	/// <summary>
	/// Display a given amount of dialogue
	/// </summary>
	public virtual IEnumerator Play(WDialogue dialogue, bool sequence)
	{
		// The next button stays hidden until a paragraph that needs manual advance shows it.
		WGameStuff.EnableMouse(true);
		nextButton.gameObject.SetActive(false);
		foreach(GameObject g in dialogue.enableDuring)
		{
			g.SetActive(true);
		}
		Call(dialogue.onStart);
		foreach(WDialogueCharacterAction c in dialogue.characters)
		{
			// An empty action skips the animator trigger.
			if(c.action != "") dialogue.Action(c.character.anim, c.action);
			// The character's IK takes this dialogue's transform set, so any limb left null here
			// is released by WDialogueIK.
			if(c.character.IK) c.character.IK.components = c.transform;
			if(c.transform.posAndRot != null)
			{
				c.character.gameObject.transform.position	= c.transform.posAndRot.position;
				c.character.gameObject.transform.rotation	= c.transform.posAndRot.rotation;
			}
		}
		// Paragraphs are rebuilt in the current game language only when there is a text key. The
		// "nobg" key is also split.
		if(dialogue.text.stringKey != "") dialogue.GetParagraphs();
		window.maxVisibleCharacters = 0;
		if(dialogue.characterName.stringKey == "")
		{
			characterName.text = "";
		}else
			WTranslations.TranslateField(characterName, dialogue.characterName, useSceneNames);
		// The "nobg" key hides the background and name plate before the camera moves.
		if(dialogue.text.stringKey == "nobg")
		{
			window.maxVisibleCharacters = 0;
			bg.SetActive(false);
			characterName.gameObject.SetActive(false);
		}
		// MoveCamera is yielded directly, so sounds and text wait until the camera has arrived.
		if(dialogue.camera.camera) yield return	MoveCamera(dialogue.camera);
		foreach(WSoundEffect c in dialogue.sounds)
		{
			WAudio.PlaySound(c,sound);
		}
		if(dialogue.text.stringKey != "")
		for(int i = 0; i < dialogue.paragraphs.Length; i++){
			string p = dialogue.paragraphs[i];
			WParagraphSounds pSounds = null;
			// Paragraph sounds are matched by index. With 3 paragraphs and 1 entry, only paragraph
			// 0 plays sounds, and a null array leaves all of them silent.
			if(dialogue.paragraphSounds!=null && i < dialogue.paragraphSounds.Length) pSounds = dialogue.paragraphSounds[i];
			yield return StartCoroutine(DisplayParagraph(p, pSounds, dialogue.speakers, dialogue.autoAdvance));
		}
		// onFinish always runs. The window is closed only when this dialogue is not part of a
		// sequence.
		EndDialogue(dialogue);
		if(!sequence) End();
	}

	/// <summary>
	/// Display a string paragraph and await player response
	/// </summary>
	public virtual IEnumerator DisplayParagraph(string paragraph, WParagraphSounds sounds, WSpeechAnim[] speakers, bool autoAdvance)
	{
		// A leftover click from an earlier paragraph is cleared so it cannot skip this one.
		next = false;
		if(!autoAdvance) nextButton.gameObject.SetActive(true);
		foreach(WSpeechAnim s in speakers)
		{
			s.Speak(true);
		}
		if(sounds!=null)
		{
			foreach(WSoundEffect c in sounds.sounds)
			{
				WAudio.PlaySound(c,sound);
			}
		}
		bg.SetActive(true);
		characterName.gameObject.SetActive(true);
		window.maxVisibleCharacters = 0;
		// The "$NOBG" paragraph shows no text and hides the background and name for one frame.
		if(paragraph == "$NOBG"){
			bg.SetActive(false);
			characterName.gameObject.SetActive(false);
			yield return null;
		}else{
			window.text = paragraph;
			// Reveals one character every writingSpeed seconds, so 50 characters at 0.02 take
			// about one second. A click reveals the rest at once and clears next, so the same
			// click does not also advance.
			foreach(char c in window.text.ToCharArray()){
				window.maxVisibleCharacters++;
				if(next) {
					next = false;
					window.maxVisibleCharacters = window.text.Length;
					break;
				}
				yield return new WaitForSeconds(writingSpeed);
			}
		}
		ParagraphEnd(speakers);
		// Manual advance waits here until NextClicked sets next again. The next button is kept
		// selected so input through the event system reaches it.
		if(!autoAdvance){
			WMenu.eventSystem.SetSelectedGameObject(nextButton.gameObject);
			while(!next){
				if(WMenu.eventSystem.currentSelectedGameObject != nextButton) WMenu.eventSystem.SetSelectedGameObject(nextButton.gameObject);
				yield return null;
			}
			// The click is consumed so the following paragraph starts clean.
			next = false;
		}
	}

	private void ParagraphEnd(WSpeechAnim[] speakers)
	{
		next = false;
		foreach(WSpeechAnim s in speakers)
		{
			s.Speak(false);
		}
	}

	/// <summary>
	/// Sets the flag that DisplayParagraph reads: the first press during typing reveals the full
	/// text, and the next press advances.
	/// </summary>
	public void NextClicked()
	{
		next = true;
	}

	public virtual void EndDialogue(WDialogue dialogue)
	{
		foreach(GameObject g in dialogue.enableDuring)
		{
			g.SetActive(false);
		}
		Call(dialogue.onFinish);
	}

	/// <summary>
	/// Deactivating the object also stops any coroutines still running on this component.
	/// </summary>
	public virtual void End(){
		WMenu.eventSystem.SetSelectedGameObject(null);
		next = false;
		gameObject.SetActive(false);
		raycaster.enabled = false;
	}

	/// <summary>
	/// Glides the view camera from its current pose and FOV to the target camera's. All three are
	/// blended by movementCurve at t/seconds, so with 2 seconds the curve is sampled at 0.5 after 1
	/// second. The target values are read once at the start. A time of zero or less skips the loop,
	/// and the final assignment always lands exactly on the target.
	/// </summary>
	public IEnumerator MoveCamera(WDialogueCamera tCam){
		float seconds = tCam.movementTime;
		Vector3 	pos1 = cam.transform.position;
		Quaternion	rot1 = cam.transform.rotation;
		float		fov1 = cam.fieldOfView;
		Vector3 	pos2 = tCam.camera.transform.position;
		Quaternion	rot2 = tCam.camera.transform.rotation;
		float		fov2 = tCam.camera.fieldOfView;
		for(float t = 0; t < seconds; t+=Time.deltaTime){
			cam.transform.position = Vector3.Lerp(pos1, pos2, tCam.movementCurve.Evaluate( t/seconds ));
			cam.transform.rotation = Quaternion.Lerp(rot1, rot2, tCam.movementCurve.Evaluate( t/seconds ));
			cam.fieldOfView = Mathf.Lerp(fov1, fov2, tCam.movementCurve.Evaluate( t/seconds ));
			yield return null;
		}
		cam.transform.position = pos2;
		cam.transform.rotation = rot2;
		cam.fieldOfView = fov2;
	}
}
