using UnityEngine;

public class WDialogueSequence : MonoBehaviour {
	public Collider			startTrigger;
	public GameObject		marker;
	public WQuatadexInteractable		interactable;
	public bool repeatable = true;

	/// <summary>
	/// Which sequence of dialogue to display
	/// </summary>
	public WDialogueObject[]	dialogueObjects;

	/// <summary>
	/// Which sequence of dialogue to display
	/// </summary>
	public WDialogue[]			dialogue;

	/// <summary>
	/// Any additional objects to enable during dialogue
	/// </summary>
	public GameObject[]			enableDuring;

	/// <summary>
	/// Switches both the interaction icon and the start trigger together.
	/// </summary>
	public void Enable(bool enable) {
		Icon(enable);
		if(startTrigger) {
			startTrigger.enabled = enable;
		}
	}

	public void Icon(bool enable) {
		if(interactable != null) {
			// Hiding passes a clear color; showing restores the particle start color.
			interactable.Icon(enable, enable ? interactable.icon.main.startColor.color : Color.clear);
		}
	}
}
