/*
 * Shows and hides a set of objects, scripts and renderers depending on how many cull-field trigger
 * volumes currently overlap this object. Start hides everything. Each cull-field enter adds one to
 * visibleBy and each exit takes one away. Content reappears when the count rises from zero and is
 * hidden again when it drops back to zero.
 */
using UnityEngine;

public class WCullable : MonoBehaviour {
    public SphereCollider cullSphere;
    public GameObject[] users;
    public MonoBehaviour[] scripts;
    public Renderer[] renderers;
    int visibleBy = 0;

    void Start() {
        Cull();
    }

    void OnTriggerEnter(Collider other) {
        if(other.gameObject.layer == WGameStuff.l_cullField) {
            AddCam();
        }
    }

    void OnTriggerExit(Collider other) {
        if(other.gameObject.layer == WGameStuff.l_cullField) {
            RemoveCam();
        }
    }

    void CullInit() {
        // QueryTriggerInteraction.Collide lets the sphere test detect cull fields, which are
        // trigger colliders. A field that already overlaps counts as one viewer.
        if(Physics.CheckSphere(cullSphere.bounds.center, cullSphere.radius, WGameStuff.m_cullField, QueryTriggerInteraction.Collide)) {
            AddCam();
        } else {
            Cull();
        }
    }

    /// <summary>
    /// If the count was zero before, appear is true. For example, going from 0 to 1 calls Decull,
    /// while going from 1 to 2 passes false and does nothing.
    /// </summary>
    void AddCam() {
        float old = visibleBy;
        visibleBy++;
        CullTest(old <= 0);
    }

    void RemoveCam() {
        float old = visibleBy;
        visibleBy--;
        // Going from 1 to 0 passes true and calls Cull. An exit at 0 passes false, so the count,
        // which drops to -1, is clamped back to 0 without re-culling.
        CullTest(old > 0);
    }

    void CullTest(bool appear = false) {
        // Negative counts are reset to zero, so extra exits cannot push visibility into debt.
        if(visibleBy <= 0) {
            visibleBy = 0;
            if(appear) Cull();
        } else {
            if(appear) Decull();
        }
    }

    public void Cull() {
        foreach(GameObject user in users) {
            user.SetActive(false);
        }
        foreach(MonoBehaviour script in scripts) {
            script.enabled = false;
        }
        foreach(Renderer renderer in renderers) {
            renderer.enabled = false;
        }
    }

    void Decull() {
        foreach(GameObject user in users) {
            user.SetActive(true);
        }
        foreach(MonoBehaviour script in scripts) {
            script.enabled = true;
        }
        foreach(Renderer renderer in renderers) {
            renderer.enabled = true;
        }
    }
}
