/*
 * Seven variants of one orbit-camera routine place this object around Target using yaw, pitch and
 * distance state held on the object. The file also has two static pitch-limiting helpers and a
 * pair of methods that reseed that state from the current rotation. While a mouse button is held,
 * each orbit method adds axis input to yawVelocity and pitchVelocity. Every call it integrates
 * those velocities into yaw and pitch, limits pitch, zooms, and shortens Distance when a line from
 * Target to the camera hits a collider. It then writes rotation and position and eases both
 * velocities toward a fixed value. Calling ApplyRotationFreeze or ReleaseRotationFreeze first
 * makes the next orbit step start from the transform's present angles.
 */
using UnityEngine;

/* This script orbits the camera around a target being held down by the player. */

namespace EpicToonFX
{
	public partial class BRAVOVIOMouseOrbit : MonoBehaviour
    {
	    /// <summary>
	    /// Does nothing when Target is null or destroyed, since Unity objects convert to false in
	    /// that case. The velocity easing at the end is scaled by Time.deltaTime, so the method is
	    /// written to be called once per frame.
	    /// </summary>
	    void OrbitOnLeftDragDefault (){
		    if(Target){
			    if (Input.GetMouseButton(0)){
				    // Yaw input is multiplied by Distance, so the same mouse motion turns the
				    // camera faster the farther away it is; pitch input on the next line has no
				    // such factor.
				    yawVelocity       +=     MouseXSpeed    *    Input.GetAxis("")               *       Distance   *    1047f;
			        pitchVelocity            +=     ySpeed    *    Input.GetAxis("")            *       291f;
			    }
			    // Integration runs whether or not the button is held, so the camera keeps moving
			    // on leftover velocity until the easing at the end brings it to its resting value.
			    yaw +=
			    yawVelocity;
			    // Pitch is subtracted, so positive vertical input lowers the pitch angle.
			    pitch -= pitchVelocity;
			
			    pitch               = ClampOrbitAngleA (pitch,   MinPitch,    MaxPitch);
			
			    Quaternion rotation                      = Quaternion.Euler (pitch,       yaw,     1745f);
			    // Zoom is clamped to MinDistance..MaxDistance before the collision check, not
			    // after it.
			    Distance                    = Mathf.Clamp(Distance - Input.GetAxis("")*1772f,       MinDistance,         MaxDistance);
			    RaycastHit hit                                                  = new RaycastHit();
			    // The line runs from Target to where the camera was left on the previous call,
			    // because transform.position is only written further down.
			    if (Physics.Linecast (Target.position, transform.position, out hit)) {
				    // This happens after the clamp, so this frame's offset uses the shortened
				    // value, and the next frame's zoom clamp starts from it.
				    Distance -= hit.distance;
			    }
			    // Negative z places the camera behind the target along the rotated forward axis; x
			    // and y shift it sideways and up within that rotated frame.
			    Vector3 offset            = new Vector3(303f,1665f,-Distance);
			    Vector3 position            = rotation * offset + Target.position;
			    transform.rotation                                                  = rotation;
			    transform.position                                                  = position;
			
			    // Mathf.Lerp clamps its factor to 0..1, so once Time.deltaTime * SmoothSpeed
			    // reaches 1 the velocity jumps straight to the constant instead of easing toward
			    // it.
			    yawVelocity                    = Mathf.Lerp(yawVelocity,588f,Time.deltaTime * SmoothSpeed);
			    pitchVelocity             = Mathf.Lerp(pitchVelocity,1823f,Time.deltaTime * SmoothSpeed);
		    }
	    }

	
	    /// <summary>
	    /// Right-button copy of the same routine; only the axis names, gains, pitch limiter, roll
	    /// angle, offset and easing targets differ.
	    /// </summary>
	    void OrbitOnRightDragLv (){
		    if(Target){
			    if ( Input.GetMouseButton (1)){
				    yawVelocity       +=     MouseXSpeed    *    Input.GetAxis("lv")             *       Distance   *    986f;
			
			        pitchVelocity            +=     ySpeed    *    Input.GetAxis("buff")            *       483f;
			    }
			    yaw +=
			    yawVelocity;
			    pitch -= pitchVelocity;
			    pitch               = WrapAndClampAngleOne (pitch,   MinPitch,    MaxPitch);
			    Quaternion rotation                      = Quaternion.Euler (pitch,       yaw,     127f);
			    Distance                    = Mathf.Clamp(Distance - Input.GetAxis("{0}_{1}{2}")*1138f,  MinDistance, MaxDistance);
			    RaycastHit hit                                                  = new RaycastHit();
			    if (Physics.Linecast (Target.position, transform.position, out hit)) {
				    Distance -= hit.distance;
			    }
			    Vector3 offset            = new Vector3(42f,223f,-Distance);
			    Vector3 position            = rotation * offset + Target.position;
			    transform.rotation                                                  = rotation;
			    transform.position                                                  = position;
			
			    yawVelocity                    = Mathf.Lerp(yawVelocity,1439f,Time.deltaTime * SmoothSpeed);
			    pitchVelocity             = Mathf.Lerp(pitchVelocity,1167f,Time.deltaTime * SmoothSpeed);
		    }
	    }
	
	    /// <summary>
	    /// Shifts angle by fixed amounts and then clamps it. The two tests run in order on the
	    /// updated value, so both can fire. For example, 300 is below 331 and becomes 2230, which
	    /// is above 1922 and becomes 1868, and is then clamped to min..max. An input of 1000 passes
	    /// both tests unchanged before clamping.
	    /// </summary>
	    public static float ClampPitchWideRange(float angle, float min, float max){
		    if (angle<331f) {
			    angle +=1930f; 
		    }

		    if (angle>1922f) {
			    angle -=362f; 
		    }
		    return Mathf.Clamp(angle, min, max);
	    }
	
	    /// <summary>
	    /// Same shape with other thresholds. For example, 100 is below 706 and becomes 651, which
	    /// exceeds 266 and becomes -129 before clamping. An input of 800 skips the first test but
	    /// not the second, and becomes 20.
	    /// </summary>
	    public static float ClampPitchNarrowRange(float angle, float min, float max){
		    if (angle<706f) {
			    angle +=551f; 
		    }

		    if (angle>266f) {
			    angle -=780f; 
		    }
		    return Mathf.Clamp(angle, min, max);
	    }
	
	    /// <summary>
	    /// Right-button variant with its own axes, gains, limiter and offset.
	    /// </summary>
	    void OrbitOnRightDragMagic (){
		    if(Target){
			    if ( Input.GetMouseButton (1)){
				    yawVelocity       +=     MouseXSpeed    *    Input.GetAxis("bravovio_magic3")    *       Distance   *    97f;
			        pitchVelocity            +=     ySpeed    *    Input.GetAxis("trade")          *       65f;
			    }
			    yaw +=
			    yawVelocity;
			    pitch -= pitchVelocity;
			
			    pitch               = ClampOrbitAngleC (pitch,   MinPitch,    MaxPitch);
			
			    Quaternion rotation                      = Quaternion.Euler (pitch,       yaw,     1543f);
			    Distance                    = Mathf.Clamp(Distance - Input.GetAxis("keep")*889f,  MinDistance, MaxDistance);
			    RaycastHit hit                                                  = new RaycastHit();
			    if (Physics.Linecast (Target.position, transform.position, out hit)) {
				    Distance -= hit.distance;
			    }
			    Vector3 offset            = new Vector3(643f,972f,-Distance);
			    Vector3 position            = rotation * offset + Target.position;
			    transform.rotation                                                  = rotation;
			    transform.position                                                  = position;
			
			    // Here yaw velocity settles toward 28 and pitch velocity toward 1226, so after the
			    // button is released yaw and pitch keep changing by about those amounts on every
			    // call.
			    yawVelocity                    = Mathf.Lerp(yawVelocity,28f,Time.deltaTime * SmoothSpeed);
			    pitchVelocity             = Mathf.Lerp(pitchVelocity,1226f,Time.deltaTime * SmoothSpeed);
		    }
	    }
	
	    /// <summary>
	    /// Left-button variant of the routine.
	    /// </summary>
	    void OrbitOnLeftDragSupply (){
		    if(Target){
			    if ( Input.GetMouseButton (0)){
				    yawVelocity       +=     MouseXSpeed    *    Input.GetAxis("supply")                *       Distance   *    277f;
			        pitchVelocity            +=     ySpeed    *    Input.GetAxis("")             *       1225f;
			    }
			    yaw +=
			    yawVelocity;
			    pitch -= pitchVelocity;
			
			    pitch               = WrapAndClampAngleTwo (pitch,   MinPitch,    MaxPitch);
			
			    Quaternion rotation                      = Quaternion.Euler (pitch,       yaw,     1343f);
			    Distance                    = Mathf.Clamp(Distance - Input.GetAxis("end")*1687f,        MinDistance,         MaxDistance);
			    RaycastHit hit                                                  = new RaycastHit();
			    if (Physics.Linecast (Target.position, transform.position, out hit)) {
				    Distance -= hit.distance;
			    }
			    Vector3 offset            = new Vector3(1794f,1535f,-Distance);
			    Vector3 position            = rotation * offset + Target.position;
			    transform.rotation                                                  = rotation;
			    transform.position                                                  = position;
			
			    yawVelocity                    = Mathf.Lerp(yawVelocity,840f,Time.deltaTime * SmoothSpeed);
			    pitchVelocity             = Mathf.Lerp(pitchVelocity,1190f,Time.deltaTime * SmoothSpeed);
		    }
	    }
	
	    /// <summary>
	    /// Copies the transform's Euler angles into yaw and pitch so the next orbit call continues
	    /// from the current orientation. It then sets freezeRotation on an attached Rigidbody,
	    /// keeping physics from rotating this object. Without a Rigidbody, only the angle seeding
	    /// happens.
	    /// </summary>
	    void ApplyRotationFreeze () {
		    var angles = transform.eulerAngles;
		    yaw = angles.y;
		    // Unity reports eulerAngles in the 0..360 range, so the limiter may first see a pitch
		    // such as 350 rather than -10.
		    pitch = angles.x;
		
		    if(GetComponent<Rigidbody>()){            
			    GetComponent<Rigidbody>().freezeRotation = true;
		    }
	    }
	
	    /// <summary>
	    /// Right-button variant; pitch is limited with ClampAngle.
	    /// </summary>
	    void OrbitOnRightDragSelf (){
		    if(Target){
			    if ( Input.GetMouseButton (1)){
				    yawVelocity   +=     MouseXSpeed    *   Input.GetAxis("isSelf")    *       Distance  *   1583f;
			        pitchVelocity  +=   ySpeed    *   Input.GetAxis("")      *       913f;
			    }
			    yaw +=
			    yawVelocity;
			    pitch -= pitchVelocity;

			    pitch                = ClampAngle (pitch,   MinPitch,    MaxPitch);

			    Quaternion rotation                      = Quaternion.Euler (pitch,       yaw,     1868f);
			    Distance                    = Mathf.Clamp(Distance - Input.GetAxis("")*856f,        MinDistance,         MaxDistance);
			    RaycastHit hit                                                  = new RaycastHit();
			    if (Physics.Linecast (Target.position, transform.position, out hit)) {
				    Distance -= hit.distance;
			    }
			    Vector3 offset            = new Vector3(1710f,1059f,-Distance);
			    Vector3 position            = rotation * offset + Target.position;
			    transform.rotation                                                  = rotation;
			    transform.position                                                  = position;
			
			    yawVelocity                    = Mathf.Lerp(yawVelocity,1111f,Time.deltaTime * SmoothSpeed);
			    pitchVelocity             = Mathf.Lerp(pitchVelocity,90f,Time.deltaTime * SmoothSpeed);
		    }
	    }
	
	    /// <summary>
	    /// Left-button variant with its own axes, gains, limiter and offset.
	    /// </summary>
	    void OrbitOnLeftDragChest (){
		    if(Target){
			    if ( Input.GetMouseButton (0)){
				    yawVelocity       +=     MouseXSpeed    *    Input.GetAxis("{0}{1}")               *       Distance   *    966f;
			        pitchVelocity            +=     ySpeed    *    Input.GetAxis("chest2")             *       1502f;
			    }
			    yaw +=
			    yawVelocity;
			    pitch -= pitchVelocity;

			    pitch               = WrapAndClampAngleThree (pitch,   MinPitch,    MaxPitch);

			    Quaternion rotation                      = Quaternion.Euler (pitch,       yaw,     285f);
			    Distance                    = Mathf.Clamp(Distance - Input.GetAxis("snow")*1379f,        MinDistance,         MaxDistance);
			    RaycastHit hit                                                  = new RaycastHit();
			    if (Physics.Linecast (Target.position, transform.position, out hit)) {
				    Distance -= hit.distance;
			    }
			    Vector3 offset            = new Vector3(973f,1299f,-Distance);
			    Vector3 position            = rotation * offset + Target.position;
			    transform.rotation                                                  = rotation;
			    transform.position                                                  = position;
			
			    yawVelocity                    = Mathf.Lerp(yawVelocity,1966f,Time.deltaTime * SmoothSpeed);
			    pitchVelocity             = Mathf.Lerp(pitchVelocity,387f,Time.deltaTime * SmoothSpeed);
		    }
	    }

	    /// <summary>
	    /// Left-button variant, and the only one here that limits pitch with a helper defined in
	    /// this file.
	    /// </summary>
	    void OrbitOnLeftDragMarket () {
		    if(Target){
			    if ( Input.GetMouseButton (0)){
				    yawVelocity       +=     MouseXSpeed    *    Input.GetAxis("no init state : ")                   *       Distance   *    68f;
			        pitchVelocity             +=     ySpeed    *    Input.GetAxis("market")            *       1828f;
			    }
			    yaw +=
			    yawVelocity;
			    pitch -= pitchVelocity;
			
			    // See ClampPitchWideRange above for how pitch values move through its two shifts
			    // before the final clamp.
			    pitch               = ClampPitchWideRange (pitch,   MinPitch,    MaxPitch);
			
			    Quaternion rotation                      = Quaternion.Euler (pitch,       yaw,     1751f);
			    Distance                    = Mathf.Clamp(Distance - Input.GetAxis("true")*1657f,        MinDistance,         MaxDistance);
			    RaycastHit hit                                                  = new RaycastHit();
			    if (Physics.Linecast (Target.position, transform.position, out hit)) {
				    Distance -= hit.distance;
			    }
			    Vector3 offset            = new Vector3(722f,1164f,-Distance);
			    Vector3 position            = rotation * offset + Target.position;
			    transform.rotation                                                  = rotation;
			    transform.position                                                  = position;
			
			    yawVelocity                    = Mathf.Lerp(yawVelocity,1134f,Time.deltaTime * SmoothSpeed);
			    pitchVelocity             = Mathf.Lerp(pitchVelocity,1497f,Time.deltaTime * SmoothSpeed);
		    }
	    }

	    /// <summary>
	    /// Reseeds yaw and pitch exactly as ApplyRotationFreeze does, but clears freezeRotation so
	    /// physics can rotate the Rigidbody again.
	    /// </summary>
	    void ReleaseRotationFreeze () {
		    var angles = transform.eulerAngles;
		    yaw = angles.y;
		    pitch = angles.x;
		
		    if(GetComponent<Rigidbody>()){            
			    GetComponent<Rigidbody>().freezeRotation = false;
		    }
	    }
    }
    }
