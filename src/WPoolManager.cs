/*
 * Recycles GameObjects by parking inactive copies under per-prefab child containers of this object
 * and handing them back out. Pool files each object under "POOL." plus its name with "(Clone)"
 * removed. Unpool looks up the same name and either detaches the first child or instantiates a new
 * copy. The positioned Unpool overloads then call PlaceUnpooled, which copies a reference
 * transform's parent and local pose and activates the object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public class WPoolManager : MonoBehaviour
{

    public void Pool(GameObject what)
    {
        // Stripping "(Clone)" puts an instance named "Bolt(Clone)" into "POOL.Bolt", the same
        // container that Unpool searches for the prefab "Bolt".
        string poolName = "POOL." + what.name.Replace("(Clone)", "");
        Transform pool = transform.Find(poolName);
        if (pool == null) {
            pool = new GameObject(poolName).transform;
            pool.parent = transform;
        }
        what.transform.SetParent(pool);
        what.gameObject.SetActive(false);
    }

    public GameObject Unpool(GameObject what)
    {
        string poolName = "POOL." + what.name.Replace("(Clone)", "");
        Transform pool = transform.Find(poolName);
        Transform unpooled = null;
        // A recycled child is detached to the scene root but stays inactive until PlaceUnpooled
        // activates it.
        if (pool == null || (pool != null && pool.childCount <= 0)) {
            unpooled = Instantiate(what).transform;
        } else {
            unpooled = pool.GetChild(0);
            unpooled.SetParent(null);
        }
        return unpooled.gameObject;
    }

    public void PlaceUnpooled(Transform what, Transform tf, bool activate = true)
    {
        // Taking tf's parent first makes the copied local position and rotation put the object at
        // tf's pose.
        what.parent = tf.parent;
        what.localPosition = tf.localPosition;
        what.localRotation = tf.localRotation;

        if (activate) {
            what.gameObject.SetActive(true);
        }
    }

    public GameObject Unpool(GameObject what, Transform tf)
    {
        var obj = Unpool(what);
        PlaceUnpooled(obj.transform, tf, true);
        return obj;
    }

    public WProjectile Unpool(WProjectile what, Transform tf)
    {
        var proj = Unpool(what.gameObject).GetComponent<WProjectile>();
        PlaceUnpooled(proj.transform, tf, true);
        return proj;
    }

    public WEffect Unpool(WEffect what, Transform tf)
    {
        var eff = Unpool(what.gameObject).GetComponent<WEffect>();
        PlaceUnpooled(eff.transform, tf, true);
        return eff;
    }

    public void Flush()
    {
        var flush = new List<Transform>();
        // The children are gathered into a list first, so the destroy loop does not walk the
        // transform it is changing.
        foreach (Transform child in transform) {
            flush.Add(child);
        }

        foreach (var child in flush) {
            Destroy(child.gameObject);
        }
    }
}
