/*
 * A scene component holding an ordered list of songs.
 */
using System.Collections.Generic;
using UnityEngine;

public class WQuatadexPlaylist : MonoBehaviour
{
    public List<WSong> playlist;
}
