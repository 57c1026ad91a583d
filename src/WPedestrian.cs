/*
* W.I.P - Override System
* ---------------------------------------
* WPedestrian.cs
*
* Walking ped that moves through waypoints.
* Pedestrians can also be real dicks :)
*/

using UnityEngine;

/// <summary>
/// Runs a state machine in FixedUpdate. The ped is either moving toward pBounds.center, dodging
/// sideways away from a player or hazard, or standing and then walking back to where the dodge
/// began.
/// </summary>
public class WPedestrian : MonoBehaviour {
     //PUBLIC FIELDS---------------------------------------------------------------
     public Transform[] path;
     public WPedProperties properties;
     public WPedAnim anim;

     //PRIVATE FIELDS--------------------------------------------------------------
     //Ped States: Constants used to avoid typos and thus breaking
     private const int s_standing = 0;
     private const int s_moving = 100;
     private const int s_dodging = 1000;
     //
     private int state = s_standing;
     /// <summary>
     /// Index into path of the point currently headed for.
     /// </summary>
     private int waypoint = 0;
     private float speed = 0;
     /// <summary>
     /// tSpeed is the target that FixedUpdate eases speed toward.
     /// </summary>
     private float tSpeed = 0;
     /// <summary>
     /// In back-and-forth mode this is true while the indices count down.
     /// </summary>
     private bool back = false;
     //
     private WVelocity diff;
     private float diffY;
     /// <summary>
     /// Center is the current goal. The unit-size extents set how close counts as arriving.
     /// </summary>
     private Bounds pBounds;
     private Transform nextPoint;
     /// <summary>
     /// Position and facing saved when a dodge starts, used to walk back and to restore facing on
     /// Stop.
     /// </summary>
     private WTransform retrace;
     /// <summary>
     /// -1 means no return is pending.
     /// </summary>
     private float retraceTimer = -1;
     /// <summary>
     /// Set while walking back to the retrace position, which is no waypoint to advance past.
     /// </summary>
     private bool retracing;

     private Transform tf;

     //MONO FUNCTIONS--------------------------------------------------------------
     private void Awake() {
          tf = transform;
          retrace = new WTransform(tf);

          pBounds = new Bounds(tf.position, Vector3.one);
          diff = new WVelocity(Vector3.forward);

          if(properties.tank)
               gameObject.tag = "Hazard";

          //first check if it has a path, otherwise it just stands around
          if(path.Length > 1) {
               // Clamping lets an out-of-range inspector value still pick a real waypoint.
               properties.startAt = Mathf.Clamp(properties.startAt, 0, path.Length - 1);
               waypoint = properties.startAt;
               // The goal Diff sets next is this same point, so the first Walk arrives at once and
               // advances to the following waypoint.
               tf.position = path[waypoint].position;
               Diff();
               anim.walking = true;
          }

          // Called after walking is set, so the animator starts in its walk state.
          anim.Init(name);
     }

     private void OnEnable() {
          anim.Init(name);
     }

     private void FixedUpdate() {
          switch(state) {
               case s_moving:   Walk(); break;
               case s_dodging:  Evade(); break;
               default:         Stand(); break;
          }

          // Speed closes 5% of the gap each physics step. For example, from 0 toward 2 it goes to
          // 0.1, then 0.195.
          speed = Mathf.Lerp(speed, tSpeed, 0.05f);
     }

     //PRIVATE FUNCTIONS-----------------------------------------------------------
     //Walking / Dodging ------
     private void Walk() {
          tSpeed = properties.walkSpeed;
          float s = speed * diffY;
          tf.forward = Vector3.RotateTowards(tf.forward, diff.dir, 0.1f, 1);
          // s / 60 is this step's distance, so s reads as units per second if physics runs 60
          // steps a second.
          tf.position = Vector3.MoveTowards(tf.position, pBounds.center, s / 60);
          anim.Walk(s, 0.1f);

          // The arrival test ignores height: within about 0.87 horizontally (the length of the
          // unit box's extents) the next goal is chosen.
          if (WGameStuff.Flatten(pBounds.center - tf.position).sqrMagnitude <= pBounds.extents.sqrMagnitude)
               WaypointSystem();

          GroundCheck(properties.walkSpeed / 60);
     }

     private void Dodge(Transform player) {
          // Only pathed peds record a new retrace point; a ped without a path keeps the one from
          // Awake.
          if(path.Length > 1)
               retrace.Update(tf);

          anim.Walk(0, 1);
          state = s_dodging;
          Vector3 d = player.position - tf.position;
          diff.Update(d);

          tf.forward = WGameStuff.Flatten(d);

          // Keeps only the component along the player's right axis, so the dodge goes sideways
          // relative to the player.
          diff.Update(player.right * Vector3.Dot(diff.dir, player.right));
          anim.walking = true;
          // The animator gets the local x of that direction, which tells the left side from the
          // right.
          anim.Dodge(true, tf.InverseTransformVector(diff.dir).x);
          // The goal lies opposite the projected direction, scaled by half of dodgeSpeed.
          pBounds.center = tf.position - diff.dir * properties.dodgeSpeed * 0.5f;

          WAudio.PlaySound(properties.voice, properties.audio);
     }

     private void Stop(bool fromEvade = false) {
          anim.Walk(0, 1);
          state = s_standing;

          //Otherwise, reset back to normal
          if(fromEvade) {
               anim.Dodge(false);
               // Arms the wait that Stand counts down before walking back.
               retraceTimer = 1;
          } else {
               // Reached from WaypointSystem when there is no path to follow: it restores the
               // saved facing and drops the walk pose.
               tf.forward = retrace.forward;
               anim.walking = false;
               anim.Init(name);
          }
     }

     private void Stand() {
          if(retraceTimer == -1)
               return;

          retraceTimer = WGameStuff.Countdown(retraceTimer, 5);
          // Once the wait runs out, the retrace point becomes the goal. The retracing flag stops
          // WaypointSystem from advancing on arrival.
          if(retraceTimer <= 0) {
               retraceTimer = -1;
               retracing = true;
               Diff(true);    //Go back after waiting
          }
     }

     private void Evade() {
          GroundCheck(properties.dodgeSpeed / 60, true);

          // Exact equality, so Stop runs only once GroundCheck has carried the ped fully onto the
          // goal.
          if(tf.position == pBounds.center)
               Stop(true);      //snap after leaving
     }

     //Shared -----------------
     private void GroundCheck(float speed, bool dodge = false) {
          //A little bit of ground stability!
          float s = properties.collider.height;

          var center = properties.collider.bounds.center;
          if(dodge) {
               // The ray points down and toward the dodge goal (opposite diff.dir) to probe the
               // ground being moved onto.
               Ray ray = new Ray(center, (Vector3.down - diff.dir) * s);
               if(Physics.Raycast(ray, out RaycastHit hit, s, properties.collideWith)) {
                    // Ground tilted less than about 60° lifts the goal to the hit height and moves
                    // the ped. Steeper ground, or no hit, pulls the goal back toward the ped,
                    // shortening the dodge until Evade sees them meet.
                    if(hit.normal.y > 0.5f) {
                         pBounds.center = new Vector3(pBounds.center.x, hit.point.y, pBounds.center.z);
                         tf.position = Vector3.MoveTowards(tf.position, pBounds.center, speed);
                    } else {
                         pBounds.center = Vector3.MoveTowards(pBounds.center, tf.position, speed);
                    }
               } else {
                    pBounds.center = Vector3.MoveTowards(pBounds.center, tf.position, speed);
               }
          } else {
               Ray ray = new Ray(center, Vector3.down * (s * 1.5f));
               // Without a hit within the collider's height, the walking ped does not move this
               // step.
               if(Physics.Raycast(ray, out RaycastHit hit, s, properties.collideWith)) {
                    tf.position = Vector3.MoveTowards(tf.position, pBounds.center, speed);
                    // The horizontal move comes first, then the height snaps to the ground.
                    tf.position = new Vector3(tf.position.x, hit.point.y, tf.position.z);
               }
          }
     }

     private void Diff(bool walkTeleport = false) {
          Vector3 topoint = retrace.position;
          // When walkTeleport is set or there is no path, the saved retrace position is the
          // target.
          if(!walkTeleport && path.Length > 1) {
               nextPoint = path[waypoint];
               topoint = nextPoint.position;
          }

          diff.Update(topoint - tf.position);
          // Slope factor: a level goal gives 1, while a 45° rise (dir.y about 0.707) gives about
          // 0.43.
          diffY = 1f - Mathf.Abs(diff.dir.y) * 0.8f;
          
          // Flattening after diffY is taken keeps turning level while the slope still slows the
          // walk.
          diff.Update(WGameStuff.Flatten(diff.raw));
          pBounds.center = topoint;

          state = s_moving;
     }

     private void WaypointSystem() {
          //Head to the next point
          if(path.Length > 1) {
               // Back where the dodge began, the waypoint it was heading to is still ahead.
               if(retracing) {
                    retracing = false;
               } else
               //Backnforth code
               if(properties.backAndForth) {
                    // Direction flips at either end, so four points run 0,1,2,3,2,1,0.
                    if(waypoint + 1 == path.Length)
                         back = true;

                    if(waypoint == 0)
                         back = false;

                    if(back)
                         waypoint--;
                    else
                         waypoint++;
               } else {
               //Normal code
                    if(waypoint + 1 == path.Length) {
                         // With teleport the ped lands on point 0, which is also the next goal, so
                         // it advances straight on to point 1.
                         waypoint = 0;
                         if(properties.teleport)
                              tf.position = path[waypoint].position;
                    } else waypoint++;
               }

               Diff();
          } else {
               // With no path to follow, reaching the retrace point ends the walk.
               Stop();
          }
     }

     //COLLISION / TRIGGERS--------------------------------------------------------
     private void OnTriggerEnter(Collider other) {
          // Contacts are ignored while dodging, so a dodge cannot restart midway.
          if(state != s_dodging) {
               if(other.attachedRigidbody) {
                    //A player or another ped should be dodged- (proxy)
                    if(other.attachedRigidbody.CompareTag("Player"))
                         Dodge(other.attachedRigidbody.transform);
               } else if(other.CompareTag("Hazard")) {
                    Dodge(other.transform); //An object should be dodged
               }
          }
     }
     //---------------------------------------------------------------------
}
