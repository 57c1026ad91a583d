/*
 * Marks a switch location with a camera point, an exit point and a number.
 */
using UnityEngine;

public class WQuatadexSwitchPoint : MonoBehaviour
{
    public Transform camPoint;
    public WQuatadexStartPoint exitPoint;
    public int pointNum;
}
