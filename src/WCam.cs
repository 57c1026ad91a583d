/*
 * A follow camera that orbits a target. Update adds player input to the orbit angles using
 * unscaled time. Each FixedUpdate, CamUpdate measures the target's motion, Orbit turns the angles
 * and that motion into a target pose, and Move eases the transform toward that pose. Init must run
 * first, because it fetches the camera and seeds lastPos, flatRot and the angles. The measured
 * motion also drives optional FOV and wind-volume effects, and collision pulls the camera closer
 * when the line from the target to the camera is blocked.
 */
using UnityEngine;
public class WCam : MonoBehaviour{public Camera cam;public bool collide;public LayerMask collideWith;public float radius,speed,stiffness;public bool _fixed;public CamOrbit orbit;public CamEffects effects;[HideInInspector]public CamMovement movement;[HideInInspector]public Vector3 input;
private RaycastHit contact;
public void Init()
{
if (effects.wind!=null)
{
effects.wind.playOnAwake=false;
effects.wind.volume=0;
effects.wind.Play();
}
cam=GetComponent<Camera>();
if (cam==null)
{
Debug.Log("Camera script needs, well, a camera. Disabling.");
enabled=false;
return;
}
if (orbit.target)
{
movement.lastPos=orbit.target.transform.position;
if (orbit.selfDetach) transform.parent=null;
}
else
movement.lastPos=transform.position;
contact.distance=1;
movement.flatRot=Quaternion.Euler(0,transform.eulerAngles.y,0);
orbit.degrees=transform.rotation.eulerAngles;
}
public void Pause(bool p){movement.pause=p;}
private void Update()
{
if (!movement.pause&&orbit.target)
orbit.degrees+=input*speed*WGameStuff.UnscaledDeltaTimesSixty();
}
private void FixedUpdate()
{
CamUpdate();
Move();
}
private void CamUpdate()
{
if (!_fixed)
{
movement.flatRot=Quaternion.Euler(0,transform.eulerAngles.y,0);
if (orbit.target)
{
Orbit();
movement.prevVel=movement.vel;
// This is the target's displacement since the last fixed step, expressed in the camera's local
// axes, so x is sideways and y is vertical relative to the view.
movement.vel=transform.InverseTransformVector(orbit.target.transform.position-movement.lastPos);
movement.lastPos=orbit.target.transform.position;
if (effects.FOV) FOVUpdate();
}
else
movement.lastPos=transform.position;
}
if (effects.speedWind&&effects.wind!=null) WindUpdate();
}
private void FOVUpdate()
{
// The FOV reacts to a change in speed, not to speed itself. For example, with baseFOV 60, FOVRange
// 20 and FOVSensitivity 1, a magnitude rise of 0.1 gives 62, which is then clamped to the range 50
// to 70.
float nextFOV=effects.baseFOV+(movement.vel.magnitude-movement.prevVel.magnitude)*(effects.FOVSensitivity*effects.FOVRange);
nextFOV=Mathf.Clamp(nextFOV,effects.baseFOV-effects.FOVRange*0.5f,effects.baseFOV+effects.FOVRange*0.5f);
float curFOV=Mathf.Lerp(cam.fieldOfView,nextFOV,effects.FOVSpeed);
cam.fieldOfView=curFOV;
foreach (Camera c in effects.FOVAlsoAffecting) c.fieldOfView=curFOV;
}
private void WindUpdate()
{
// Speed is mapped linearly, so windThreshold.x gives 0 and windThreshold.y gives 1, before scaling
// by half of windVolume.
float nextWind=(movement.vel.magnitude-effects.windThreshold.x)/(effects.windThreshold.y-effects.windThreshold.x);
nextWind*=effects.windVolume*0.5f;
effects.wind.volume=Mathf.Lerp(effects.wind.volume,nextWind,0.05f);
}
public void Move()
{
// Stiffness is the fraction of the remaining gap closed each fixed step; a value of 1 snaps
// straight to the target pose.
transform.position=Vector3.Lerp(transform.position,movement.targetPos,stiffness);
transform.rotation=Quaternion.Lerp(transform.rotation,movement.targetRot,stiffness);
}
public void Orbit()
{
// Sideways velocity adds yaw and vertical velocity adds pitch. Each is clamped to the range -1 to
// 1, then multiplied by its chaseFactor and by 90 degrees.
Vector3 addRotation=new Vector3(Mathf.Clamp(-movement.vel.y,-1,1)*orbit.chaseFactor.y,Mathf.Clamp(movement.vel.x,-1,1)*orbit.chaseFactor.x,0)*90;
if (orbit.secondaryTarget)
{
Vector3 stPos=orbit.secondaryTarget.transform.position-movement.targetPos;
orbit.degrees=Quaternion.LookRotation(stPos,Vector3.up).eulerAngles;
}
else
orbit.degrees+=addRotation*speed;
// This is 0 when the target is upright and 1 when it is upside down. For a clamp of (-30, 60), the
// pitch limits move from [-30, 60] to [-60, 30].
float targetYDot=1-(orbit.target.transform.up.y+1)*0.5f;
Vector2 pitchClamp=new Vector2(Mathf.Lerp(orbit.clamp.x,-orbit.clamp.y,targetYDot),Mathf.Lerp(orbit.clamp.y,-orbit.clamp.x,targetYDot));
orbit.degrees.x=WGameStuff.ClampAngle(orbit.degrees.x,pitchClamp.x,pitchClamp.y);
movement.targetRot=Quaternion.Euler(new Vector3(orbit.degrees.x,orbit.degrees.y,orbit.roll));
float defClamp=pitchClamp.y;if (orbit.degrees.x<0) defClamp=pitchClamp.x;//get clamp adjacent to view to know how far to widen offset
Vector3 widening=Vector3.Lerp(Vector3.zero,orbit.widening,Mathf.Abs(orbit.degrees.x)/Mathf.Abs(defClamp));
Vector3 off=orbit.offset;
Vector3 wVector=widening;wVector.y*=Mathf.Sign(orbit.degrees.x);
Vector3 defUpOffset=YToUp(orbit.offset,orbit.target,1);//crossing this with the up vector created by rotation results in stabilizing offset when flat
Vector3 widUpOffset=YToUp(widening,orbit.target,1);//and removes them when vertical
// The factor 1-|up.y| is 0 when the target is upright or inverted and 1 when it is on its side, so
// the up offsets only appear under tilt.
defUpOffset*=1-Mathf.Abs(orbit.target.transform.up.y);
widUpOffset*=(1-Mathf.Abs(orbit.target.transform.up.y))*0.5f;
//offset up vectors
Vector3 newPos=orbit.target.transform.position+movement.flatRot*(off+wVector)+(defUpOffset+widUpOffset);
if (collide)
{
Vector3 tPos=orbit.target.transform.position;
Vector3 deltaPos=newPos-tPos;
if (Physics.Linecast(tPos,newPos,out contact,collideWith))
{
Vector3 offUp=WGameStuff.Flatten(orbit.closeOffset)+YToUp(orbit.closeOffset,orbit.target,1);//ignore pitch offset entirely
// At contact distance 0 the camera sits beside the target, pushed off the surface by orbit.radius.
// As the distance nears orbit.radius it moves toward the contact point, backed off by deltaPos
// times radius. Vector3.Lerp clamps the blend factor to the range 0 to 1.
newPos=Vector3.Lerp(tPos-contact.normal*orbit.radius+offUp,contact.point-deltaPos*radius,contact.distance/orbit.radius);
//go between target position+offset, with a radius from position
//and contact point - offset * radius
//based on how far away from target the point is
}
}
movement.targetPos=newPos;
}
public static Vector3 FlattenAndUp(Vector3 vector,GameObject target,float factor=1){return WGameStuff.Flatten(vector)+YToUp(vector,target,factor);}
/// <summary>
/// Only the y of the vector is used, and it is redirected along the target's local up axis.
/// </summary>
public static Vector3 YToUp(Vector3 vector,GameObject target,float factor=1){return target.transform.up*(vector.y*factor);}}
