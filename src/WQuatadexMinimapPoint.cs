/*
 * Minimap marker whose optional line is stretched toward the next marker.
 */
using UnityEngine;

public class WQuatadexMinimapPoint : MonoBehaviour
{
	public Transform line;
}
