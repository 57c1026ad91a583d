using UnityEngine;

//spawns crowd shit around an origin point
public class WQuatadexCrowd : MonoBehaviour
{
    public BoxCollider volume;
    public int copies;
    public WPedestrian[] models;

    void Awake()
    {
        // Offsets span the box's local x and y only; z stays 0.
        Vector3 halfExtents = volume.size/2;
        Vector3 origin = transform.position;

        //spawning shit
        //instantiate x copies of each ped within the collider
        for(int i = copies; i > 0; i--)
        {
            foreach (WPedestrian o in models)
            {
                //random offset within the volume, rotated to match the transform
                Vector3 unrotated = new Vector3(Random.Range(-halfExtents.x, halfExtents.x),
                                                Random.Range(-halfExtents.y, halfExtents.y),
                                                0);

                // Rotating the offset makes the spawn plane follow the crowd object's orientation.
                Vector3 pos = origin + transform.rotation * unrotated;

                //Instantiate a ref of our prefab
                WPedestrian p = Instantiate(o, pos, Quaternion.Euler(new Vector3(0, Random.Range(0, 360-1), 0)));
                // Pedestrians are parented to the crowd object, so they move and deactivate with
                // it.
                p.transform.SetParent(transform);
            }
        }

        // The collider only marks the spawn area, so it is switched off once spawning is done.
        volume.enabled = false;
    }
}
