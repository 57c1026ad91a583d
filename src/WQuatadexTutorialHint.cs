/*
 * Writes the translated tutorial text into its label and plays the hint sound.
 */
using UnityEngine;
using TMPro;

public class WQuatadexTutorialHint : MonoBehaviour
{
	public TextMeshProUGUI tutorialText;
	public WTranslatableField text;

	public WSoundEffect hintSound;
	public AudioSource audioSource;

	public void Hint()
	{
		WTranslations.TranslateField(tutorialText, text, true);
		WAudio.PlaySound(hintSound, audioSource);
	}
}
