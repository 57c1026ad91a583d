using UnityEngine;

[System.Serializable]
public class WDialogue
{
	/// <summary>
	/// Marks paragraph breaks in translated text, e.g. "Hi ## Bye" gives "Hi" and "Bye".
	/// </summary>
	public static string	separator = "##";

	/// <summary>
	/// Advance through text automatically?
	/// </summary>
	public bool				autoAdvance;

	public string			onlyIf;
	
	/// <summary>
	/// Character's name
	/// </summary>
	public WTranslatableField	characterName;

	/// <summary>
	/// Text
	/// </summary>
	public WTranslatableField	text;

	/// <summary>
	/// Which camera angle
	/// </summary>
	public WDialogueCamera	camera;

	/// <summary>
	/// Any additional objects to enable during display
	/// </summary>
	public GameObject[]		enableDuring;

	/// <summary>
	/// Which character is doing what
	/// </summary>
	public WDialogueCharacterAction[] characters;

	/// <summary>
	/// Animations for characters being listened to
	/// </summary>
	public WSpeechAnim[] 	speakers;

	/// <summary>
	/// Which sound to play at start of display
	/// </summary>
	public WSoundEffect[]	sounds;
	
	/// <summary>
	/// Which sound(s) to play at start of paragraph display
	/// </summary>
	public WParagraphSounds[]	paragraphSounds;

	/// <summary>
	/// Game behavior to invoke before any messages
	/// </summary>
	public string 			onStart;
	
	/// <summary>
	/// Game behavior to invoke after any messages
	/// </summary>
	public string 			onFinish;

	/// <summary>
	/// Automatically generated from the text
	/// </summary>
	[HideInInspector]public string[]	paragraphs;

	/// <summary>
	/// Gets the paragraph strings from the Text, splitting via the token defined in WDialogue.separator
	/// </summary>
	public void GetParagraphs(int language = -1) {
		// -1 means the current game language.
		if(language == -1) language = WLanguage.gameLanguage;
		// StringSplitOptions.None keeps empty pieces, so a trailing separator adds an empty
		// paragraph that still shows and waits for input.
		paragraphs = text.Translate(true,language).Split( new string[] { WDialogue.separator }, System.StringSplitOptions.None );
		for(int i=0;i<paragraphs.Length;i++)
		{
			paragraphs[i] = paragraphs[i].Trim();
		}
	}

	/// <summary>
	/// Trigger names get the "Triggers/" prefix, e.g. "wave" fires "Triggers/wave".
	/// </summary>
	public void Action(Animator character, string action){
		character.SetTrigger("Triggers/"+action);
	}
}

[System.Serializable]
public class WParagraphSounds
{
	/// <summary>
	/// Which sound to play at start of display
	/// </summary>
	public WSoundEffect[]	sounds;
}

/// <summary>
/// Camera angle and movement for dialogue
/// </summary>
[System.Serializable]
public class WDialogueCamera
{
	public Camera			camera;
	public float			movementTime;
	public AnimationCurve	movementCurve;
}

/// <summary>
/// Character, action, and transform settings for a given dialogue part
/// </summary>
[System.Serializable]
public class WDialogueCharacterAction
{
	public WDialogueCharacter 	character;
	public string 				action;
	public WDialogueTransform 	transform;
}

/// <summary>
/// GameObject positions and rotations within dialogue
/// </summary>
[System.Serializable]
public class WDialogueTransform
{
	public Transform		posAndRot;
	public Transform 		eyes;
	public Transform 		leftHand;
	public Transform 		rightHand;
	public Transform 		leftLeg;
	public Transform 		rightLeg;
}
