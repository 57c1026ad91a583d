/*
 * Holds the UI elements that show one rider's name, specialty, symbol and speed, power, tricks and
 * graffiti images.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public class WQuatadexRiderDataAnim
{ 
    public GameObject           parent;
    public TextMeshProUGUI      name;
    public TextMeshProUGUI      specialty;
    public Image                symbol;
    public Image                speed;
    public Image                power;
    public Image                tricks;
    public Image                graffiti;
}
