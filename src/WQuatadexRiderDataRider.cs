/*
 * Holds one selectable rider's data: name, colour, symbol, four stats in 0..1 that are used as
 * fill amounts, and a prefab name that Load passes to the game's character loader.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WQuatadexRiderDataRider : MonoBehaviour
{
    public bool locked;
    public bool unlocked;
    public string prefab;

    public Sprite[] graffitiStages;

    public WTranslatableField charName;
    public Color colour;
    public Sprite symbol;

    [Range(0, 1)]
    public float speed;
    [Range(0, 1)]
    public float power;
    [Range(0, 1)]
    public float tricks;
    [Range(0, 1)]
    public float graffiti;

    public WTranslatableField specialty;

    public WSoundEffect selectSound;

    public void Load(int player = -1)
    {
        WGame.game.stuff.LoadCharacter(prefab, player);
    }
}
