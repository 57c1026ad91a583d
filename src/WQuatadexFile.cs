/*
 * Pairs one save slot's load button with its boss-cleared indicator image.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class WQuatadexFile
{
    public Button loadButton;
    public Image clearIndicator;
}
