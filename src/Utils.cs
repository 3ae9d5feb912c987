using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Various utilities, as seen in the name, very useful.
/// </summary>
public class Utils {

    /// <summary>
    /// Returns 1 at the camera, falling linearly to 0 at dMax or beyond, so dMax must be positive.
    /// Example: dMax 10 at distance 4 gives 0.6.
    /// </summary>
    public static float PowerFromDistanceToCam(float dMax, Vector3 pos)
	{
		//Get power according to distance to camera
		Vector3 camPos = pos;
		// With no main camera the distance is zero, so the result is 1.
		if (Camera.main != null)
		{
			camPos = Camera.main.transform.position;
		}
		return (dMax - Mathf.Clamp((pos - camPos).magnitude, 0.0f, dMax)) / dMax;
	}

	/// <summary>
	/// Gets the flower price.
	/// </summary>
	/// <returns>The flower price.</returns>
	public static int GetFlowerPrice()
	{
		//Make list of flower ids present in SavedGame
		var list = new List<string>(SavedGame.Get().flowers.Keys);

		// Sum of (collected - sold) times unit price per flower id. Example: 5 collected, 2 sold,
		// price 3 adds 9.
		int price = 0;

		//For given flower id
		for (int i = 0; i < list.Count; i++)
		{

			//Calculate number of flowers
			//Get the number of sold flowers for given flower id
			int substractor = 0;
			// Ids never sold subtract nothing.
			if (SavedGame.Get().soldFlowers.ContainsKey(list[i]))
			{
				substractor = SavedGame.Get().soldFlowers[list[i]];
			}

			//Get the number of flower carried by player for given flower id
			int flowerValue = SavedGame.Get().flowers[list[i]] - substractor;


			//Add to price
			//Multiply number of flowers by price of given flower
			price += flowerValue * MasterManager.flowerPrices[list[i]];
		}

		return price;
	}

    /// <summary>
    /// Steps a capsule standing on from along direction until it no longer overlaps mask or the
    /// steps run out. Up to stepMax + 1 moves are tried, because the loop runs while stepMax &gt;=
    /// 0. safePos is set even on failure, to the last tried position.
    /// </summary>
    public static bool CapsuleBackCast(Vector3 from, Vector3 direction, float radius, float height, float step,
		int stepMax, out Vector3 safePos, LayerMask mask) {

		safePos = Vector3.zero;
		// Normalised so each move is exactly step units.
		direction.Normalize();
		Vector3 p1 = from + radius * Vector3.up; //p1 is the lowest point of the capsule
		// p2 is the centre of the top sphere, height - 2 * radius above p1, so height should be at
		// least 2 * radius. Example: radius 0.5 and height 2 put p2 one unit above p1.
		Vector3 p2 = p1 + (height - 2f * radius) * Vector3.up;
		bool hasHit = Physics.CheckCapsule(p1, p2, radius, mask);

		while (hasHit && stepMax >= 0) {
			p1 += step * direction;
			p2 = p1 + (height - 2f * radius) * Vector3.up;
			stepMax--;
			hasHit = Physics.CheckCapsule(p1, p2, radius, mask);
		}
		
		// Back to the foot point, so safePos uses the same convention as from.
		safePos = p1 - radius * Vector3.up;

		return (!hasHit);
	}

	public static bool CapsuleBackCastWallDistance(Vector3 from, Vector3 direction, float radius, float height, float step,
		int stepMax, out Vector3 safePos, LayerMask mask){

		safePos = Vector3.zero;
		direction.Normalize();
		Vector3 p1 = from + radius * Vector3.up; //p1 is the lowest point of the capsule
		Vector3 p2 = p1 + (height - 2f * radius) * Vector3.up;
		bool hasHit = Physics.CheckCapsule(p1, p2, radius, mask);

		// Horizontal axis across the move direction. It is zero if direction is vertical, which
		// collapses the side capsule onto p1.
		Vector3 ortho = Vector3.Cross (direction, Vector3.up);
		direction.Normalize ();
		float dist = 0.7f;
		// A second capsule lying sideways through p1, with sphere centres dist - radius either
		// side. Its surface reaches about 0.7 from p1 on each side for a horizontal direction.
		// Example: radius 0.5 puts the centres at ±0.2.
		Vector3 r1 = p1 - (dist - radius) * ortho;
		Vector3 r2 = p1 + (dist - radius) * ortho;
		// A position counts as blocked if either the upright or the sideways capsule overlaps.
		hasHit = hasHit || Physics.CheckCapsule (r1, r2, radius, mask);

		while (hasHit && stepMax >= 0) {
			p1 += step * direction;
			p2 = p1 + (height - 2f * radius) * Vector3.up;
			stepMax--;
			hasHit = Physics.CheckCapsule(p1, p2, radius, mask);
			r1 = p1 - (dist - radius) * ortho;
			r2 = p1 + (dist - radius) * ortho;
			hasHit = hasHit || Physics.CheckCapsule (r1, r2, radius, mask);
		}

		safePos = p1 - radius * Vector3.up;

		return (!hasHit);
	}

	/// <summary>
	/// Unlike the capsule versions, this returns true when the final position still overlaps.
	/// </summary>
	public static bool SphereBackCast (Vector3 from, Vector3 direction, float radius, float step,
		int stepMax, out Vector3 safePos, LayerMask mask) {
		
		safePos = Vector3.zero;
		direction.Normalize();
		Vector3 p = from;
		// Starts true so the starting point is always tested once.
		bool hasHit = true;

		while (hasHit && stepMax >= 0) {
			hasHit = Physics.CheckSphere(p, radius, mask);
			//note: wait for next step to check collider again
			if (hasHit) {
				// When the last step is used here, the loop exits without testing the new p.
				// safePos is then an untested point and the result is true.
				p += step * direction;
				stepMax--;
				}
		}

		safePos = p;
		return hasHit;
	}

	/// <summary>
	/// Raycast from a sphere's initial position to a target vector, and returns the point of impact and the point arrived.
	/// </summary>
	/// <returns><c>true</c>, if impact was found, <c>false</c> otherwise.</returns>
	/// <param name="origin">Origin can by startSphere position.</param>
	/// <param name="radius">Radius of the throw sphere, used to cast.</param>
	/// <param name="direction">Direction of the throw (origin + direction).</param>
	/// <param name="contact">Where is the contact point.</param> 
	/// <param name="contactCenter">Where is the center of the target sphere in contact.</param>
	/// <param name="distanceMax">Casting distance max (cheap performance).</param>
	/// <param name="mask">What collision mask to compute.</param>
	public static bool RaySphereCast(Vector3 origin, float radius, Vector3 direction,
									 out RaycastHit contact, out Vector3 contactCenter,
                                     float distanceMax, LayerMask mask){

		contactCenter = Vector3.zero;

		// Check normalization.
		direction.Normalize ();

		// First spherecast to evaluate distance.
		bool hasHit = Physics.SphereCast(origin, radius, direction, out contact, distanceMax, mask);

		if (!hasHit) {
			return false;
		}

		// Setup contact as close as possible to center coordinates, where the short ray hits.
		RaycastHit refined;
		if (Physics.Raycast(contact.point + contact.normal * 0.1f, -contact.normal, out refined, 
		                    0.2f, mask)) contact = refined;

		// Compute the center, knowing we have a new contact point:
		Vector3 localContactVector = contact.point - origin;
		// Keeps only the part of the contact offset perpendicular to the cast axis.
		localContactVector -= Vector3.Dot (localContactVector, direction) * direction;
		// Worked numbers: radius 1 and a contact 0.6 off-axis give 0.8 back along the axis. With
		// the contact 5 along the axis, the center lands 5 - 0.8 - 0.01 = 4.19 along direction.
		float localContactMagnitude = localContactVector.magnitude;
		// Thanks pythagore.
		// An off-axis distance larger than radius is clamped so the square root stays real.
		float distOriginCenterY = Mathf.Sqrt(Mathf.Max(0f, radius * radius - localContactMagnitude * localContactMagnitude));
		// Localize center:
		// ~ 0.01f is a safeguard to avoid target expending.
		Vector3 center = origin + direction * (Vector3.Dot (contact.point - origin, direction) - distOriginCenterY - 0.01f);
		// ~ 0.01f is a safeguard to avoid collision when a throw is perfectly placed

		contactCenter = center;

		return true;

	}


	/// <summary>
	/// Gets the center of the sphere cast from a rayspherecast impact point.
	/// </summary>
	/// <returns>The new center.</returns>
	/// <param name="origin">Origin.</param>
	/// <param name="radius">Radius.</param>
	/// <param name="direction">Direction.</param>
	/// <param name="impact">Impact.</param>
	public static Vector3 GetSphereCastCenter(Vector3 origin, float radius, Vector3 direction, Vector3 impact){
		// Check normalization.
		direction.Normalize();

		// Compute the center, knowing we have a new contact point:
		Vector3 localContactVector = impact - origin;
		// Project onto the cast line (we compute position on x axis).
		localContactVector -= Vector3.Dot(localContactVector,direction) * direction;
		float localContactMagnitude = localContactVector.magnitude;
		// Thanks pythagore.
		float sqrAtanBctc = radius * radius - localContactMagnitude * localContactMagnitude;
		// An off-axis distance larger than radius is clamped so the square root stays real. The
		// center then sits at the impact's axial position minus 0.01.
		if (sqrAtanBctc < 0f) {
			sqrAtanBctc = 0f;
		}
		float distOriginCenterY = Mathf.Sqrt(sqrAtanBctc);
		// Localize center:
		// (+ c * b)
		// ~ 0.01f is a safeguard to avoid target expending.
		Vector3 center = origin + direction * (Vector3.Dot (impact - origin, direction) - distOriginCenterY - 0.01f);
		// ~ 0.01f is a safeguard to avoid collision when a throw is perfectly placed
		
		return center;	
	}

	/// <summary>
	/// Check if a 2d edge (point and margin) intersect with scene collisions.
	/// In 3d, the point is likely to be in relative coordinates
	/// </summary>
	/// <param name="p1">position of the edge.</param>
	/// <param name="d1">Direction of the edge.</param>
	/// <param name="p2">The 2nd position.</param>
	/// <param name="d2">Direction of the second line.</param>
	/// <param name="mask">Mask to check collision.</param>
	public static bool CheckEdgeRaycast(Vector3 p1, Vector3 d1, Vector3 p2, Vector3 d2, LayerMask mask) {

		float angle = Vector3.Dot (d1.normalized, d2.normalized);
		float d1normalizedP2dist = Vector3.Dot (p2 - p1, d1.normalized);
		float d2normalizedP2dist = Vector3.Dot (p2 - p1, d2.normalized);

		//d1 = [d1.normalized,d2.normalized] * [[1,-angle],[-angle,1]]^(-1) * [[1,0],[0,d1.normalized.(p2-p1)]] * [d1.normalized,d2.normalized] * X
		// with X is the column vector [p2-p1]
		float p1AngularDist = (d1normalizedP2dist - d2normalizedP2dist * angle) / (1 - angle * angle);
		float p2AngularDist = (d2normalizedP2dist - d1normalizedP2dist * angle) / (1 - angle * angle);
		// meetingPoint averages a point on the line through p1 along d1 and a point on the line
		// through p2 along d2. The path is then tested as two straight legs, p1 to meetingPoint
		// and meetingPoint to p2. Either leg hitting returns false.
		Vector3 meetingPoint = 0.5f * ( p1 + p1AngularDist * d1 + p2 + p2AngularDist * d2);

		Vector3 dirApex = meetingPoint - p1;
		Vector3 dirEnd = p2 - meetingPoint;

		bool hasHit = Physics.Raycast(p1, dirApex, dirApex.magnitude, mask);
		if (hasHit) {
			return false;
		}

		hasHit = Physics.Raycast(meetingPoint, dirEnd, dirEnd.magnitude, mask);
		if (hasHit) {
			return false;
		}

		return true;
	}


	/// <summary>
	/// Check if a 2d othogonal edge (point and margin) intersect with scene collisions.
	/// </summary>
	/// <param name="p1">position of the edge.</param>
	/// <param name="d1">Direction of the edge.</param>
	/// <param name="p2">The 2nd position.</param>
	/// <param name="d2">Direction of the second line.</param>
	/// <param name="mask">Mask to check collision.</param>
	public static bool CheckOrthoRaycast(Vector3 p1, Vector3 d1, Vector3 p2, Vector3 d2, LayerMask mask) {

		// Same legs as CheckEdgeRaycast with the cosine between d1 and d2 taken as 0. The two
		// forms agree exactly only when d1 and d2 are perpendicular.
		float d1normalizedP2dist = Vector3.Dot (p2 - p1, d1.normalized);
		float d2normalizedP2dist = Vector3.Dot (p2 - p1, d2.normalized);

		float p1AngularDist = d1normalizedP2dist;
		float p2AngularDist = d2normalizedP2dist;
		Vector3 meetingPoint = 0.5f * ( p1 + p1AngularDist * d1 + p2 + p2AngularDist * d2);

		Vector3 dirApex = meetingPoint - p1;
		Vector3 dirEnd = p2 - meetingPoint;

		bool hasHit = Physics.Raycast(p1, dirApex, dirApex.magnitude, mask);
		if (hasHit) {
			return false;
		}

		hasHit = Physics.Raycast(meetingPoint, dirEnd, dirEnd.magnitude, mask);
		if (hasHit) {
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Splits p1 to p2 into distProj along n1 and the perpendicular rest distOrtho. Each leg is
	/// raycast at 0.4, 0.8 and 1.2 above the path (i = 4, 8, 12 times 0.1). Forward moves go
	/// sideways then along n1; backward moves go along -n1 then sideways.
	/// </summary>
	public static bool CheckTrajectory(Vector3 p1, Vector3 n1, Vector3 p2, LayerMask mask) {

		float distProj = Vector3.Dot(p2-p1, n1.normalized);
		Vector3 distOrtho = p2-p1 - distProj * n1.normalized;

		if (distProj > 0) {

			if (distOrtho.magnitude > 0) {
				for (int i = 4; i < 13; i += 4) {
					Vector3 realDirection = p1 + 0.1f * i * Vector3.up;
					if (Physics.Raycast(realDirection, distOrtho, distOrtho.magnitude, mask)) {
						return false;
					}
				}
			} // if(distOrtho.magnitude > 0)

			if (distProj != 0) {
				for (int i = 4; i < 13; i += 4) {
					if (Physics.Raycast(p1 + distOrtho + 0.1f * i * Vector3.up, n1, distProj, mask)) {
						return false;
					}
				}
			} // if(distProj != 0)

		} // if(distProj > 0)


		else {

			if (distProj != 0) {
				for (int i = 4; i < 13; i += 4) {
					// distProj is negative here, so -distProj is the positive length of the
					// backward leg.
					if (Physics.Raycast(p1 + 0.1f * i * Vector3.up, -n1, -distProj, mask)) {
						return false;
					}
				}
			} // if(distProj != 0)

			if (distOrtho.magnitude != 0) {
				for (int i = 4; i < 13; i += 4) {
					Vector3 realDirection = p1 + n1.normalized * distProj + 0.1f * i * Vector3.up;
					if (Physics.Raycast(realDirection, distOrtho, distOrtho.magnitude, mask)) {
						return false;
					}
				}
			} // if(distOrtho.magnitude != 0)

		} // if(distProj > 0) {} else {}

		return true;
	}

	/// <summary>
	/// Same split as CheckTrajectory. When p2 is behind p1 along n1, the path first steps out
	/// edgeMargin past the edge, then goes across, then comes back to p2.
	/// </summary>
	public static bool CheckClimbDownTrajectory(Vector3 p1, Vector3 n1, Vector3 p2, float edgeMargin, LayerMask mask) {

		float distProj = Vector3.Dot(p2-p1, n1.normalized);
		Vector3 distOrtho = p2-p1 - distProj * n1.normalized;

		if (distProj > 0) {
			if (distProj != 0) {
				for (int i = 4; i < 13; i += 4) {
					if (Physics.Raycast(p1 + 0.1f * i * Vector3.up, n1, distProj, mask)) {
						return false;
					}
				}
			} // if(distProj != 0)

			if (distOrtho.magnitude > 0) {
				for (int i = 4; i < 13; i += 4) {
					Vector3 realDirection = p1 + n1.normalized * distProj + 0.1f * i * Vector3.up;
					if (Physics.Raycast(realDirection, distOrtho, distOrtho.magnitude, mask)) {
						return false;
					}
				}
			} // if(distOrtho.magnitude > 0)

		} // if(distProj > 0)
		else {

			for (int i = 4; i < 13; i += 4) {
				if (Physics.Raycast(p1 + 0.1f * i * Vector3.up, n1, edgeMargin, mask)) {
					return false;
				}
			}

			if (distOrtho.magnitude != 0) {
				for (int i = 4; i < 13; i += 4) {
					Vector3 realDirection = p1 + n1.normalized * edgeMargin + 0.1f * i * Vector3.up;
					if (Physics.Raycast(realDirection, distOrtho, distOrtho.magnitude, mask)) {
						return false;
					}
				}
			} // if(distOrtho.magnitude != 0)

			if (distProj != 0) {
				for (int i = 4; i < 13; i += 4) {
					// The return leg starts edgeMargin out along n1 and sideways by distOrtho. It
					// runs back edgeMargin - distProj, so it ends at p2's depth. Example:
					// edgeMargin 0.5, distProj -1 gives a 1.5 leg ending on p2.
					if (Physics.Raycast(p1 + n1.normalized * edgeMargin + distOrtho +  0.1f * i * Vector3.up,
					                    -n1,
					                    -distProj + edgeMargin, mask)) {
						return false;
					}
				}
			} // if(distProj != 0)


		} // if(distProj > 0) {} else {}

		return true;
	}

	/// <summary>
	/// Check if a trajectory can be done with no collision (like a flip). p1 is supposed to be grounded.
	/// </summary>
	/// <returns><c>true</c>, if trajectory was checked, <c>false</c> otherwise.</returns>
	/// <param name="p1">P1 is initial position.</param>
	/// <param name="p2">P2 is destination.</param>
	/// <param name="signedRightOrthoDistance">Signed right ortho distance : >0 to the right, <0 to the left.</param>
	/// <param name="mask">Mask.</param>
	public static bool CheckFlipTrajectory(Vector3 p1, Vector3 p2, float signedRightOrthoDistance, LayerMask mask) {

		Vector3 topoint = p2 - p1;
		// ortho is horizontal and perpendicular to p1 to p2, with length
		// abs(signedRightOrthoDistance); the sign picks the side. If p2 is straight above or below
		// p1, the cross product is zero and both sideways legs are skipped.
		Vector3 ortho = Vector3.Cross (Vector3.up, topoint).normalized * signedRightOrthoDistance;

		if (ortho.magnitude > 0) {
			for (int i = 4; i < 13; i += 4) {
				Vector3 realDirection = p1 + 0.1f * i * Vector3.up;
				Debug.DrawRay(realDirection, ortho, Color.green, 5);
				if (Physics.Raycast(realDirection, ortho, ortho.magnitude, mask)) {
					return false;
				}
			}
		}
		
		if (topoint != Vector3.zero) {
			for (int i = 4; i < 13; i += 4) {
				Debug.DrawRay(p1 + ortho + 0.1f * i * Vector3.up, topoint, Color.green, 5);
				if (Physics.Raycast(p1 + ortho + 0.1f * i * Vector3.up, topoint, topoint.magnitude, mask)) {
					return false;
				}
			}

		}
			
		if (ortho.magnitude > 0) {
			for (int i = 4; i < 13; i += 4) {
				Debug.DrawRay(p1 + ortho + topoint + 0.1f * i * Vector3.up, ortho, Color.green, 5);
				if (Physics.Raycast(p1 + ortho + topoint + 0.1f * i * Vector3.up, -ortho, ortho.magnitude,
				                    mask)) {
					return false;
				}
			}
		}
		
		return true;
	}

	/// <summary>
	/// Moves each channel of a color towards the target color by at most step.
	/// </summary>
	/// <returns>The moved color.</returns>
	/// <param name="from">Start color.</param>
	/// <param name="to">Target color.</param>
	/// <param name="step">Maximum change per channel.</param>
	public static Color MoveTowardsColor(Color from, Color to, float step)
	{
		return new Color(Mathf.MoveTowards(from.r, to.r, step),
			Mathf.MoveTowards(from.g, to.g, step),
			Mathf.MoveTowards(from.b, to.b, step),
			Mathf.MoveTowards(from.a, to.a, step));
	}

	/// <summary>
	/// Gets the color vector3.
	/// </summary>
	/// <returns>The Color vector3.</returns>
	/// <param name="c">Color c.</param>
	public static Vector3 ColorToVector3(Color c)
	{
		return new Vector3(c.r, c.g, c.b);
	}

    /// <summary>
    /// Send a single debug log framebuffer around the point
    /// </summary>
    /// <param name="position">position of the framed zone</param>
    /// <param name="color">frame color</param>
    /// <param name="time">duration</param>
    public static void DrawFrame(Vector3 position, Color color, float time)
    {
        DrawFrame(position, color, time, 1);
    }

    /// <summary>
    /// Send a single debug log framebuffer around the point
    /// </summary>
    /// <param name="position">position of the framed zone</param>
    /// <param name="color">frame color</param>
    /// <param name="time">duration</param>
    /// <param name="scale">size of the drawn frame </param>
    public static void DrawFrame(Vector3 position, Color color, float time, float scale) {
		Debug.DrawLine (position + scale * Vector3.forward, position - scale * Vector3.forward, color, time);
		Debug.DrawLine (position + scale * Vector3.right, position - scale * Vector3.right, color, time);
		Debug.DrawLine (position + scale * Vector3.up, position - scale * Vector3.up, color, time);
	}

    /// <summary>
    /// Get if target can be seen from the camera or not
    /// </summary>
    /// <param name="mainCamera">source gameobject of the camera</param>
    /// <param name="target">Target to see</param>
    /// <param name="mask">Mask to check collision.</param>
    /// <returns>True if seen, false otherwise</returns>
    public static bool CameraSees(GameObject mainCamera, Transform target, LayerMask mask)
	{
		// Viewport z > 0 means in front. x and y strictly inside (0, 1) means on screen.
		Vector3 p = mainCamera.GetComponent<Camera>().WorldToViewportPoint(target.position);
		if (p.z > 0 && Mathf.Abs(p.x - 0.5f) < 0.5f && Mathf.Abs(p.y - 0.5f) < 0.5f)
		{
			// Aims 1.5 above the target's pivot and casts 0.5 past it.
			Vector3 Dir = target.position + 1.5f * Vector3.up - mainCamera.transform.position;
			RaycastHit hit;
			if (Physics.Raycast(mainCamera.transform.position, Dir, out hit, Dir.magnitude + 0.5f, mask))
			{
				// Seen only if the first collider hit is on the target's own object. A collider on
				// a child counts as not seen.
				if (hit.collider.gameObject == target.gameObject)
				{
					return true;
				}
				return false;
			}
			return false;
		}
		return false;
	}

    /// <summary>
    /// Character detection helper. Tells if the target can be seen from the source
    /// </summary>
    /// <param name="source">start gameobject of the vision cone</param>
    /// <param name="target">target gameobject to see</param>
    /// <returns>true if the target is seen, false otherwise</returns>
    public static bool IsTargetVisibleFrom(Transform source, Transform target) {
		return IsTargetVisibleFrom (source, target, Vector3.zero, Vector3.zero);
	}

	/// <summary>
	/// Character detection helper, using offsets. Tells if the target can be seen from the source
	/// </summary>
	/// <param name="source">start gameobject of the vision cone</param>
	/// <param name="target">target gameobject to see</param>
	/// <returns>true if the target is seen, false otherwise</returns>
	public static bool IsTargetVisibleFrom(Transform source, Transform target, Vector3 sourceOffset, Vector3 targetOffset){
		Vector3 vdif = target.position + targetOffset - source.position - sourceOffset;
		Vector3 vect = vdif.normalized;
		// Check if the direction is Front:
		float fRight = Vector3.Dot (vect, source.right);
		float fUp = Vector3.Dot (vect, source.up);
		float fForward = Vector3.Dot (vect, source.forward);
		// Cone test on the unit direction: both side components under 0.5 means within about 30
		// degrees of forward on each axis.
		if (fForward > 0 && Mathf.Abs (fRight) < 0.5f && Mathf.Abs (fUp) < 0.5f) {
			RaycastHit hit;
			// No mask is given, so the default raycast layers decide what blocks the line.
			if (Physics.Raycast (source.position + sourceOffset, vdif, out hit, vdif.magnitude + 0.5f)) {
				if (hit.collider.gameObject == target.gameObject) {
					return true;
				} else {
					Debug.Log ("bad hit " + hit.collider.gameObject);
					return false;
				}
			} else {
				Debug.Log("no hit");
				return false;
			}
		} else {
			Debug.Log ("pouet " + fRight + fUp + fForward);
			return false;
		}
	}

	public static GameObject Instantiate(string prefabName, string frameName)
	{
		return Instantiate(prefabName, frameName, string.Empty);
	}

	public static GameObject Instantiate(string prefabName, string frameName, string parentName)
	{
		// frameName must name an active scene object, since GameObject.Find only finds active
		// ones.
		Transform t = GameObject.Find(frameName).transform;

		// This overload leaves the instance at scene root unless parentName finds an object.
		// prefabName is a path under a Resources folder.
		GameObject g = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefabName), t.position, t.rotation);


		if (parentName != string.Empty)
		{
			// set parent object
			GameObject parentFind = GameObject.Find(parentName);
			if (parentFind != null)
			{
				g.transform.parent = parentFind.transform;
			}
		}

		return g;
	}

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion orientation)
	{
		GameObject o = (GameObject)GameObject.Instantiate(Resources.Load(prefabName), position, orientation);

		// The remaining overloads always parent the new object under the master scene's dynamic
		// object.
		o.transform.parent = GetDynamicTransform();
		
		return o;
	}

	public static GameObject Instantiate(string prefabName)
	{
		GameObject o = (GameObject)GameObject.Instantiate(Resources.Load(prefabName), Vector3.zero, Quaternion.identity);

		o.transform.parent = GetDynamicTransform();
		
		return o;
	}

	public static GameObject Instantiate(UnityEngine.Object o, Vector3 position, Quaternion orientation)
	{	
		GameObject ret = (GameObject)UnityEngine.Object.Instantiate(o, position, orientation);

		ret.transform.parent = GetDynamicTransform();

		return ret;
	}

	public static GameObject Instantiate(UnityEngine.Object o)
	{	
		GameObject ret = (GameObject)UnityEngine.Object.Instantiate(o, Vector3.zero, Quaternion.identity);

		ret.transform.parent = GetDynamicTransform();
		
		return ret;
	}

	/// <summary>
	/// Moves the player back to the last ground position behind a fade.
	/// </summary>
	/// <returns>The coroutine enumerator.</returns>
	public static IEnumerator BackUp(string where)
	{
		// Set mastertime scale
		MasterManager.SetTimeScale(0.5f);

		// Fade
		Color fadeColor = Color.black;
		UIManager.Get().SetFadeGoal(fadeColor, 0.5f);

		yield return new WaitForSeconds(0.5f);

		// Set mastertime scale
		MasterManager.SetTimeScale(1.0f);

		// The "tuto" path drops the player 8 above the last ground spot. BorisControl must exist
		// in the scene.
		if (where == "tuto"){
			MasterManager.playerControl.SetPosition(MasterManager.playerControl.GetLastGroundPosition()
				+ Vector3.up * 8, 
				MasterManager.playerControl.GetLastGroundRotation());
			BorisControl boris = GameObject.FindObjectOfType<BorisControl>();
			boris.transform.position = MasterManager.playerControl.GetLastGroundPosition()+Vector3.up*10f;
			boris.transform.rotation = MasterManager.playerControl.GetLastGroundRotation();
			boris.GrabPlayer();
			boris.targetTransform.position = MasterManager.playerControl.GetLastGroundPosition()+Vector3.up*5f;
			// GetComponentsInChildren includes the target itself, so the path starts at the
			// target.
			boris.SetPath(boris.targetTransform.GetComponentsInChildren<Transform>());
		} else{
			MasterManager.playerControl.SetPosition(MasterManager.playerControl.GetLastGroundPosition(), 
													MasterManager.playerControl.GetLastGroundRotation());
		}

		// Fade
		UIManager.Get().SetFadeGoal(new Color(fadeColor.r, fadeColor.g, fadeColor.b, 0.0f), 1.0f);
	}

	/// <summary>
	/// Gets the full name (parent/parent/gameObject).
	/// </summary>
	/// <returns>The full name.</returns>
	/// <param name="go">Go.</param>
	public static string GetFullName(GameObject go)
	{
		// Recursive. Example: "level/props/crate".
		return go.transform.parent ? GetFullName(go.transform.parent.gameObject) + "/" + go.name : go.name;
	}

	public static string FormatSeconds(float seconds)
	{
		// Floors to whole seconds. Hours are not padded. Example: 3725.9 gives "1:02:05".
		int intSeconds = Mathf.FloorToInt(seconds);
		int hours = 0;
		int minutes = 0;
		
		seconds = intSeconds % 60;
		minutes = intSeconds % 3600 / 60;
		hours = intSeconds / 3600;
		
		return hours + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
	}

	public static bool isStatic(Transform t)
	{
		// Not static objects
		if (t == null)
			return true;

		if (t.GetComponent<Line>() != null || t.tag == "MovingPlatform")
			return false;

		if (t.CompareTag("Animal"))
			return false;
		
		// Not static componenents
		if (t.name.Contains("waterLevel"))
			return false;
		
		// Substring tests are case-sensitive. "latform" matches both "Platform" and "platform".
		if (t.name.Contains("latform") || t.name.Contains("simpleRotate"))
			return false;

		if (t.name.Contains("nostatic") || t.name.Contains("growingTree"))
			return false;

		if (t.name.Contains("sinkingBlock") || t.name.Contains("swing"))
			return false;

		if (t.name.Contains("iceCrystal") || t.name.Contains("flock"))
			return false;

		return isStatic(t.parent);
	}
	
	public static void MoveAtFrame(GameObject go, string frameName)
	{
		Transform frame = GameObject.Find(frameName).transform;
		
		go.transform.position = frame.position;
		go.transform.rotation = frame.rotation;
	}
	
	public static void MoveAtCameraFrame(Camera c, string cameraFrame)
	{
		Transform frame = GameObject.Find(cameraFrame).transform;
		
		c.transform.position = frame.position;
		// The camera looks along the frame's negative X axis, with the frame's up as up.
		c.transform.LookAt(frame.position - frame.right, frame.up);
	}
	
	public static void MoveAtCameraFrame(GameObject c, string cameraFrame)
	{
		Transform frame = GameObject.Find(cameraFrame).transform;
		
		c.transform.position = frame.position;
		c.transform.LookAt(frame.position - frame.right, frame.up);
	}
	
	public static void MoveAtCameraFrame(Camera c, Transform t)
	{
		if (t != null)
		{
			c.transform.position = t.position;
			c.transform.LookAt(t.position - t.right, t.up);
		}
		else
		{
			Debug.LogError("camera frame doesn't exist");
		}
	}
	
	public static void MoveAtCameraFrame(GameObject c, Transform t)
	{
		if (t != null)
		{
			c.transform.position = t.position;
			c.transform.LookAt(t.position - t.right, t.up);
		}
		else
		{
			Debug.LogError("camera frame doesn't exist");
		}
	}
	
	public static void SetBoneParent(Transform child, Transform parentBone)
	{
		child.parent = parentBone;
		child.localPosition = Vector3.zero;
		// The child's forward follows the bone's right and its up follows the bone's forward.
		child.rotation = Quaternion.LookRotation(parentBone.right, parentBone.forward);
	}
	
	public static GameObject GetActiveCamera()
	{
		GameObject ret = null;
		foreach (Camera c in Camera.allCameras)
		{
			// The first enabled camera is kept unless an enabled MainCamera follows, and the last
			// such MainCamera wins. Returns null when none is enabled.
			if (c.enabled && ret == null)
			{
				ret = c.gameObject;
			}
			if (c.enabled && c.tag == "MainCamera")
			{
				ret = c.gameObject;
			}
		}
		return ret;
	}
	
	public static void SetActiveCamera(Camera camera)
	{ 
		// Everything is switched off first, so the target is re-enabled even if it was in the
		// list. Only one AudioListener stays on.
		foreach (Camera c in Camera.allCameras)
		{ 
			// keep hud overlay camera
			if (c.gameObject.name == "hudOverlayCamera")
				continue;

			c.GetComponent<Camera>().enabled = false;
			if (c.GetComponent<AudioListener>())
				c.GetComponent<AudioListener>().enabled = false;

			// Iterating a Transform visits direct children only.
			foreach (Transform t in c.transform)
			{
				t.gameObject.SetActive(false);
			}
		}

		camera.enabled = true;
		foreach (Transform t in camera.transform)
		{
			t.gameObject.SetActive(true);
		}

		foreach (Camera c in camera.GetComponentsInChildren<Camera>())
		{
			c.enabled = true;
		}

		if (camera.GetComponent<AudioListener>())
			camera.GetComponent<AudioListener>().enabled = true;
	}
	
	public static GameObject GetMainCamera()
	{
		return GameObject.FindGameObjectWithTag("MainCamera");
	}
	
	public static GameObject GetCutsceneCamera()
	{
		GameObject o = GameObject.FindGameObjectWithTag("CutsceneCamera");
		if (o != null)
		{
			return o;
		}
		else
		{
			return Instantiate("Prefabs/Utils/cutsceneCamera");
		}
	}
	
	public static GameObject SetCutsceneCameraAtFrame(string frameName)
	{
		GameObject ret = null;
		// An empty name changes nothing and returns null.
		if (frameName != string.Empty)
		{
			ret = GetCutsceneCamera();
			// Stops any running clip so it does not move the camera off the placed frame. The
			// prefab needs an Animation component.
			ret.GetComponent<Animation>().Stop();
			MoveAtCameraFrame(ret.GetComponent<Camera>(), frameName);
			SetActiveCamera(ret.GetComponent<Camera>());
		}
		return ret;
	}
	
	public static GameObject SetCutsceneCameraAtFrame(Transform t)
	{
		GameObject ret = null;
		if (t != null)
		{
			ret = GetCutsceneCamera();
			ret.GetComponent<Animation>().Stop();
			MoveAtCameraFrame(ret.GetComponent<Camera>(), t);
			SetActiveCamera(ret.GetComponent<Camera>());
		}
		return ret;
	}
	
	public static GameObject GetObject(string name)
	{
		GameObject obj = GameObject.Find(name);
		if (obj)
		{
			return obj;
		}
		// A new empty object is created at scene root when no active object has that name.
		obj = new GameObject(name);
		return obj;
	}
	
	public static Transform GetDynamicTransform()
	{
		return MasterManager.GetMasterSceneDynamic().transform;
	}
	
	public static Transform GetDynamicTransform(string level)
	{
		return MasterManager.GetMasterSceneDynamic().transform;
	}
	
	public static Transform FindTransform(Transform current, string name)
	{
		// Depth-first and includes current. The first match wins, and inactive children are
		// searched too.
		if (current.name == name)
		{
			return current;
		}
		
		for (int i = 0; i < current.childCount; i++)
		{
			Transform ret = FindTransform(current.GetChild(i), name);
			if (ret != null)
			{
				return ret;
			}
		}
		return null;
	}
	
	public static void AddTag(GameObject g, string tag)
	{
		// These "tags" are empty direct child objects named by tag, not Unity tags. Adding twice
		// creates only one.
		if (g.transform.Find(tag) == null)
		{
			GameObject o = new GameObject(tag);
			o.transform.parent = g.transform;
		}
	}
	
	public static bool HasTag(GameObject g, string tag)
	{
		return g.transform.Find(tag) != null;
	}
	
	public static GameObject GetPlayer(GameObject o)
	{
		// A Suspicious tag on the object itself always returns null.
		if (o.CompareTag("Suspicious"))
			return null;

		Transform t = o.transform.root;
		if (t.CompareTag("Player"))
			return t.gameObject;

		while (!o.CompareTag("Player") && o.transform.parent)
		{
			o = o.transform.parent.gameObject;
		}
		if (o.CompareTag("Player"))
			return o;
		return null;
	}
	
	public static GameObject GetGuard(GameObject o)
	{
		// Returns the nearest object, starting at o, with the tag, not the topmost.
		while (!o.CompareTag("Guard") && o.transform.parent)
		{
			o = o.transform.parent.gameObject;
		}
		if (o.CompareTag("Guard"))
			return o;
		return null;
	}
	
	public static GameObject GetSpecificUpperTaggedObject(GameObject o, string tag){
		while (!o.CompareTag(tag) && o.transform.parent)
		{
			o = o.transform.parent.gameObject;
		}
		if (o.CompareTag(tag))
			return o;
		return null;
	}

	/// <summary>
	/// Gets the topmost object in hierarchy that is tagged.
	/// </summary>
	/// <returns>The upper tagged object.</returns>
	/// <param name="o">O.</param>
	public static GameObject GetUpperTaggedObject(GameObject o)
	{
		// Returns the nearest object, starting at o, whose tag is not Untagged. If there is none,
		// it returns the root.
		while (o.tag == "Untagged" && o.transform.parent)
		{
			o = o.transform.parent.gameObject;
		}
		return o;
	}

	/// <summary>
	/// Gets the topmost object in hierarchy that is a character.
	/// </summary>
	/// <returns>The upper character object.</returns>
	/// <param name="o">O.</param>
	public static GameObject GetUpperCharacterObject(GameObject o)
	{
		while (!o.GetComponent<CharacterController>() && o.transform.parent)
		{
			o = o.transform.parent.gameObject;
		}
		if (o.GetComponent<CharacterController>())
			return o;
		return null;
	}
	
	public static string UpperTag(GameObject o)
	{
		while (o.tag == "Untagged" && o.transform.parent)
		{
			o = o.transform.parent.gameObject;
		}
		return o.tag;
	}
	
	public static GameObject GetTopParent(GameObject o)
	{
		if (o.transform.parent == null)
		{
			return o;
		}
		return GetTopParent(o.transform.parent.gameObject);
	}
	
	public static string GetCurrentLevel()
	{
		GameObject g = MasterManager.player;
		
		GameObject[] zones = GameObject.FindGameObjectsWithTag("Level");
		
		if (!g)
		{
            return string.Empty;
		}
		
		string nLevel = string.Empty;
		Vector3 position = g.transform.position;
		// Level objects farther than 100000 from the player are never picked. Returns empty if
		// none qualify.
		float dNearest = 100000;
		
		foreach (GameObject o in zones)
		{
			//ignore auto generated levels
			if (o.name.Contains("Generated") || o.name.Contains("Colliders") || o.name.Contains("Tmp"))
				continue;

			float dist = Vector3.Distance(o.transform.position, position);
			
			if (dist < dNearest)
			{
				// The loading zones object is a Level but is never reported as the current level.
				if (o.name != "loadingZones")
				{
					dNearest = dist;
					nLevel = o.name;
				}
			}
		}
		return nLevel;
	}
	
	public static bool CurrentLevelNeedsMap()
	{
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		GameObject[] lZones = GameObject.FindGameObjectsWithTag("Zone");
		
		// With no player or no Zone objects, the map is treated as needed. Each Zone object needs
		// a Zone component.
		if (!player || lZones.Length == 0)
		{
			return true;
		}
		
		GameObject zoneNearest = null;
		Vector3 position = player.transform.position;
		float dNearest = 100000;
		
		foreach (GameObject o in lZones)
		{
			float dist = Vector3.Distance(o.transform.position, position);
			
			if (dist < dNearest)
			{
				dNearest = dist;
				zoneNearest = o;
			}
		}
		return zoneNearest.GetComponent<Zone>().needsMap;
	}
	
	public static string GetLevelOf(GameObject g)
	{
		GameObject p = GetTopParent(g);
		if (p.name.Contains("Generated"))
		{
			// Assumes the marker is the name's suffix. Example: "thiefGuildGenerated" gives
			// "thiefGuild".
			return p.name.Substring(0, p.name.Length - "Generated".Length);
		}
		
		else if (p.name.Contains("Colliders"))
		{
			return p.name.Substring(0, p.name.Length - "Colliders".Length);
		}
		
		else if (p.name.Contains("Dynamic"))
		{
			return p.name.Substring(0, p.name.Length - "Dynamic".Length);
		}
		else
		{
			return p.name;
		}
	}
	
	public static bool IsInLevel(GameObject g, string level)
	{
		// Substring match, so root "thiefGuildDynamic" is in level "thiefGuild".
		return g.transform.root.name.Contains(level);
	}
	
	/// <summary>
	/// Whether black water, a collider on the black water layer still wearing the black water
	/// material, lies below pos within height. breakDirection points from it back out, flat on the
	/// sea when horizontalOnly.
	/// </summary>
	public static bool CheckBlackWater(Vector3 pos, float height, Material blackWaterMat, bool horizontalOnly, out Vector3 breakDirection)
	{
		breakDirection = Vector3.zero;
		RaycastHit hit;
		if (!Physics.Raycast(pos, Vector3.down, out hit, height, playerBlackWater, QueryTriggerInteraction.Collide))
			return false;
		Renderer r = hit.collider.GetComponent<Renderer>();
		if (r == null || r.sharedMaterial != blackWaterMat)
			return false;
		breakDirection = pos - hit.collider.bounds.center;
		if (horizontalOnly)
			breakDirection.y = 0;
		return true;
	}

	public static Bounds GetSceneBounds()
	{
		Collider[] colliders = (UnityEngine.Object.FindObjectsOfType(typeof(Collider)) as Collider[]);
		// Needs at least one collider. The first collider's bounds are always included, whatever
		// its trigger flag or layer.
		Bounds mbs = colliders[0].bounds;
		foreach (Collider c in colliders)
		{
			if (!c.isTrigger && c.gameObject.layer != LayerMask.NameToLayer("BlackWater"))
			{
				// Very large bounds are warned about but still included.
				if (c.bounds.size.magnitude > 1000.0f)
				{
					Debug.LogWarning(Utils.GetFullName(c.gameObject) + " is very big");
				}
				mbs.Encapsulate(c.bounds);
			}
		}
		return mbs;
	}
	
	public static void OutlinedLabel(Rect r, string label)
	{
		Rect newRect;
		Color textColor = GUI.skin.label.normal.textColor;
		// Black copies keep the label's alpha. The shared skin is restored before the top label,
		// because later GUI calls use it too.
		GUI.skin.label.normal.textColor = new Color(0, 0, 0, textColor.a);
		for (int i = 0; i < outlineX.Length;i++)
		{
			if (i < outlineX.Length)
			{
                newRect = new Rect(r.x + outlineX[i], r.y + outlineY[i], r.width, r.height);
				GUI.Label(newRect, label);
			}
			else
			{
                newRect = new Rect(r.x + outlineX[i - outlineX.Length] * 2, r.y + outlineY[i - outlineX.Length] * 2, r.width, r.height);
				GUI.Label(newRect, label);
			}
		}
		GUI.skin.label.normal.textColor = textColor;
		GUI.Label(r, label);
	}
	
	public static void OutlinedLabel(Rect r, string label, GUIStyle style)
	{
		Rect newRect;
		Color textColor = style.normal.textColor;
		style.normal.textColor = new Color(0, 0, 0, textColor.a);
		for (int i = 0; i < outlineX.Length; i++)
		{
			if (i < outlineX.Length)
			{
                newRect = new Rect(r.x + outlineX[i], r.y + outlineY[i], r.width, r.height);
                GUI.Label(newRect, label, style);
			}
			else
			{
                newRect = new Rect(r.x + outlineX[i - outlineX.Length] * 2, r.y + outlineY[i - outlineX.Length] * 2, r.width, r.height);
                GUI.Label(newRect, label, style);
			}
		}
		style.normal.textColor = textColor;
		GUI.Label(r, label, style);
	}
	
	public static bool OutlinedButton(Rect r, string label)
	{
		// The button is drawn without text for the click. The outlined text is drawn over it with
		// the button's alignment and font size, then the label skin is restored.
		bool clicked = GUI.Button(r, string.Empty);
		TextAnchor a = GUI.skin.label.alignment;
        int f = GUI.skin.label.fontSize;
		GUI.skin.label.alignment = GUI.skin.button.alignment;
        GUI.skin.label.fontSize = GUI.skin.button.fontSize;
		OutlinedLabel(r, label);
		
		GUI.skin.label.alignment = a;
        GUI.skin.label.fontSize = f;
		return clicked;
	}
	
	public static bool PadButton(Rect r, string label, int id, int padSelect, bool padClick)
	{
		bool isSelected = id == padSelect;
		// Mouse clicks are not reported; only a pad click on the selected id returns true.
		GUI.Button(r, label, isSelected ? GUI.skin.GetStyle("PadHoverButton") : GUI.skin.GetStyle("PadButton"));
		return isSelected && padClick;
	}
	
	public static bool PadToggle(Rect r, bool toggle, string label, int id, int padSelect, bool padClick)
	{
		bool isSelected = id == padSelect;
		// The value GUI.Toggle returns is not passed back; only pad selection and click decide the
		// result.
		GUI.Toggle(r, toggle, label, isSelected ? GUI.skin.GetStyle("PadHoverButton") : GUI.skin.GetStyle("PadButton"));
		return isSelected && padClick;
	}
	/// <summary>
	/// Smooths the normals.
	/// </summary>
	/// <param name="g">The gameObject.</param>
	public static void SmoothNormals(GameObject g)
	{
		Debug.Log("Smoothing " + g.name);

		//get the mesh
		Mesh mesh = g.GetComponent<MeshFilter>().mesh;

		//create a copy of the normals array
		Vector3[] normals = mesh.normals;

		//get the array of vertices
		Vector3[] vertices = mesh.vertices;
		
		// One list per vertex index. Vertices split at seams keep separate normals.
		List<Vector3>[] trianglesNormals = new List<Vector3>[mesh.vertexCount];
		for (int i = 0; i < trianglesNormals.Length; i++)
		{
			trianglesNormals[i] = new List<Vector3>();
		}
		
		//gather all triangle normals and store them by vertex
		int[] triangles = mesh.triangles;
		for (int i = 0; i < triangles.Length; i += 3)
		{
			// The face normal's side follows the triangle's winding order.
			Vector3 normal = Vector3.Cross(vertices[triangles[i]] - vertices[triangles[i + 1]],
				vertices[triangles[i]] - vertices[triangles[i + 2]]).normalized;
			trianglesNormals[triangles[i]].Add(normal);
			trianglesNormals[triangles[i + 1]].Add(normal);
			trianglesNormals[triangles[i + 2]].Add(normal);
		}

		//smooth normals
		for (int i = 0; i < trianglesNormals.Length; i++)
		{
			// Faces count equally whatever their size. A vertex in no triangle keeps a zero
			// normal.
			normals[i] = Vector3.zero;
			float count = trianglesNormals[i].Count;
			for (int j = 0; j < count; j++)
			{
				normals[i] += trianglesNormals[i][j];
			}
			normals[i].Normalize();
		}

		//update mesh normals
		mesh.normals = normals;
	}

	/// <summary>
	/// Converts HSV space values to RGB Color for Unity.
	/// </summary>
	/// <param name="h">Hue in degrees.</param>
	/// <param name="s">Saturation (0..1).</param>
	/// <param name="v">Value (0..1).</param>
	/// <param name="a">Alpha (0..1)</param>
	/// <returns>Computed RGB color.</returns>
	public static Color ColorFromHSV(float h, float s, float v, float a = 1.0f)
	{
		if (s == 0)
			return new Color(v,v,v,a);

		// h is expected in [0, 360), and i picks the 60 degree sector. Example: h 90, s 1, v 1
		// gives f 1.5, i 1, mid 0.5, so r 0.5, g 1, b 0.
		float f = h / 60f; //sector 0 to 5
		int i = (int)f;
		float mid = f - i; // fractional part of h
		
		float toBeUsed = v * (1 - s);
		float down = v * (1 - s * mid);
		float up = v * (1 - s * (1 - mid));

		Color ret = new Color(0, 0, 0, a);

		switch(i)
		{
			case 0:		ret.r = v;	ret.g = up;		ret.b = toBeUsed;	break;
			case 1:		ret.r = down;	ret.g = v;		ret.b = toBeUsed;	break;
			case 2:		ret.r = toBeUsed;	ret.g = v;		ret.b = up;		break;
			case 3:		ret.r = toBeUsed;	ret.g = down;		ret.b = v;		break;
			case 4:		ret.r = up;		ret.g = toBeUsed;		ret.b = v;		break;
			default:	ret.r = v;		ret.g = toBeUsed;		ret.b = down;		break;
		};
		return ret;
	}

    /// <summary>
    /// Get the HSV Color that match the given rgb Color input
    /// </summary>
    /// <param name="color">Input RGB Color</param>
    /// <param name="h">Ouput hue</param>
    /// <param name="s">Ouput saturation</param>
    /// <param name="v">ouput value</param>
    public static void ColorToHSV(Color color, out float h, out float s, out float v)
    {
        float mi = Mathf.Min(Mathf.Min(color.r, color.g), color.b);
        float ma = Mathf.Max(Mathf.Max(color.r, color.g), color.b);
        float delta = ma - mi;

        v = ma;
        if (!Mathf.Approximately(ma, 0.0f)) {
            s = delta / ma;
        }
        else {
            s = 0.0f;
            // h is -1 when hue is undefined, for black and greys. Otherwise it is in degrees in
            // [0, 360). Example: (1, 0.5, 0) gives 30.
            h = -1;
            return;
        }

        if (Mathf.Approximately(mi, ma))
        {
            v = ma;
            s = 0;
            h = -1;
            return;
        }

        // Exact comparison holds because ma is one of the three channels.
        if (color.r == ma)
        {
            h = (color.g - color.b) / delta;
        }
        else if (color.g == ma)
        {
            h = 2 + (color.b - color.r) / delta;
        }
        else
        {
            h = 4 + (color.r - color.g) / delta;
        }

        h *= 60;
        // The red-max branch is negative when b > g, so it wraps into [0, 360).
        if (h < 0)
            h += 360;
    }

    public static double GaussianRandomRange() {
    //Box-Muller Random Method
		double x1, x2, w;

        do {
            x1 = 2d * UnityEngine.Random.value - 1d;
            x2 = 2d * UnityEngine.Random.value - 1d;
			w = x1 * x1 + x2 * x2;
		} while (w >= 1d);

		// Polar Box-Muller: a point drawn inside the unit circle gives a standard normal value
		// with mean 0 and sigma 1. The second value, x2 * w, is not used.
		w = System.Math.Sqrt ((-2d * System.Math.Log (w)) / w);

		return (x1 * w);
	}

	public static double GaussianRandomRange(double mean, double sigma) {
		double ret = GaussianRandomRange();

		// Clamped to ±3 before scaling. Example: mean 10 and sigma 2 always give a result within
		// [4, 16].
		if (ret < -3)
			ret = -3;
		if (ret > 3)
			ret = 3;

		return ret * sigma + mean;
	}

	public enum SpawnEnum
	{
		Arrow,
		Bomb,
		Magnetite,
		BlueMagnetite,
		Apple,
		LeverArm,
		None,
	}

	/// <summary>
	/// Serializable so arrays of it can be set in the inspector.
	/// </summary>
	[System.Serializable]
	public class SpawnedItem{
		public SpawnEnum item;
		public float proba;

		public SpawnedItem(SpawnEnum i, float p){
			item = i;
			proba = p;
		}
	}
    public static string[] possibleLevels = new string[] { "thiefGuild", "zephyrIsland", "eagleIsland", "pirateWarehouse" };


	static public LayerMask waterMask = ( 1 << 4);
    static public int overlayLayerNumber = 19;
    static public int ignoreRaycastLayerNumber = 2;
    static public int dontRenderOnMapLayerNumber = 17;
    static public int onlyCameraRaycastLayerNumber = 18;
    static public int defaultLayerNumber = 1;
    static public int blackWaterLayerNumber = 27;
    static public int waterLayerNumber = 4;
    /// <summary>
    /// Layers left out of most casts below. Masks built with ~ include every other layer, including
    /// layers added later.
    /// </summary>
    private static LayerMask baseMask = (1 << 2 | 1 << 18 | 1 << 20 | 1 << 23 | 1 << 24 | 1 << 27);
    public static LayerMask cameraMask = ~(1 << 2 | 1 << 8 | 1 << 9 | 1 << 10 | 1 << 11 | 1 << 12 | 1 << 13 |
                                          1 << 20 | 1 << 23 | 1 << 24);
    public static LayerMask cameraCastMask = ~(1 << 2 | 1 << 4 | 1 << 8 | 1 << 9 | 1 << 10 | 1 << 11 | 1 << 12 |
                                              1 << 13 | 1 << 20 | 1 << 23 | 1 << 24);
    public static LayerMask utilsSafePlaceMask = ~baseMask;
    public static LayerMask tutorialSeeMask = ~(baseMask | 1 << 8);
    public static LayerMask defaultReflectionMask = ~(1 << 5 | 1 << 23);
    public static LayerMask simpleReflectionMask = (1 << 14);
    public static LayerMask iaShootMask = ~(baseMask | 1 << 4 | 1 << 12 | 1 << 13);
    public static LayerMask iaPlayerVisibilityMask = ~(baseMask | 1 << 4 | 1 << 11 | 1 << 12 | 1 << 13);
    public static LayerMask iaCheckSurroundingsDetectMask = (1 << 11);
    public static LayerMask iaCheckSurroundingsVisibilityMask = ~(baseMask | 1 << 4);
    public static LayerMask iaContactAwareMoveMask = ~(baseMask | 1 << 11);
    public static LayerMask projectileTargetMask = ~(baseMask | 1 << 12);
    public static LayerMask projectileTargetFromGuardMask = ~(baseMask | 1 << 12 | 1 << 13);
    public static LayerMask guardMask = (1 << 11);
    public static LayerMask projectileOnlyMask = (1 << 23);
    public static LayerMask defaultLayerMask = (1 << 0);
    public static LayerMask physicsLayerMask = (1 << 26);
    public static int playerLayerNumber = 8;
    public static LayerMask playerMask = (1 << 8);
    public static LayerMask playerBaseMask = (baseMask | playerMask);
    public static LayerMask playerContactMoveMask = ~(playerBaseMask | 1 << 4);
    public static LayerMask playerContactCrouchMask = ~(playerBaseMask | 1 << 4 | 1 << 11 | 1 << 21 | 1 << 10 | 1 << 22 | 1 << 28);
    /// <summary>
    /// LayerMask is a struct, so this copies the value once at type load. Later changes to
    /// playerContactMoveMask do not carry over.
    /// </summary>
    public static LayerMask playerCollisionFrameMask = playerContactMoveMask;
    public static LayerMask playerAimMask = ~(playerBaseMask | 1 << 12);
    public static LayerMask playerClimbMask = ~(playerBaseMask | 1 << 4);
    public static LayerMask playerGrapleCastMask = ~(playerBaseMask | 1 << 11);
    public static LayerMask playerClimbWaterTest = (1 << 4);
    public static LayerMask playerFluteMask = ~(playerBaseMask);
    public static LayerMask playerBlackWater = (1 << 27); 

    public static LayerMask laserMask = ~(1 << 12 | 1 << 2);

    public static LayerMask windFlowMask = ~(baseMask | playerMask | 1 << 12);
    /// <summary>
    /// blackWater is taken out by baseMask, then added back for this mask only.
    /// </summary>
    public static LayerMask turtleMoveMask = ~(baseMask | playerMask | 1 << 4) | playerBlackWater;
    public static LayerMask mapCullMask = ~(1 << 4 | 1 << 15 | 1 << 16 | 1 << 11 | 1 << 17);
    public static LayerMask mapOnlyCullMask = (1 << 29);
    public static LayerMask navGraphMask = ~(baseMask | (1 << 4) | playerMask | 1 << 10 | 1 << 11);
    public static int bossLayerNumber = 21;
    public static int lavaLayerNumber = 22;
    /// <summary>
    /// Static initialisers run in textual order. bossLayerNumber, baseMask, playerMask and
    /// playerBlackWater must stay above the fields built from them.
    /// </summary>
    public static LayerMask bossMask = (1 << bossLayerNumber);
    public static int reflectionOnlyLayerNumber = 25;
    /// <summary>
    /// outlineX and outlineY pair by index and must keep the same length: four sides and four
    /// diagonals, one pixel out.
    /// </summary>
    private static int[] outlineX = {0,1,0,-1,-1,1,-1,1};
	private static int[] outlineY = {-1,0,1,0,-1,1,1,-1};

    static SpawnedItem[] defaultSpawnedItem = new SpawnedItem[]{
        new SpawnedItem(SpawnEnum.Apple, 1f),
        new SpawnedItem(SpawnEnum.Bomb, 1f),
        new SpawnedItem(SpawnEnum.Magnetite, 1f),
        new SpawnedItem(SpawnEnum.BlueMagnetite, 1f),
        new SpawnedItem(SpawnEnum.Arrow, 1f)
    };

    /// <summary>
    /// spawn an item with the default item more/less specific spawning and renormalizing probas
    /// </summary>
    public static void GenerateItem(Vector3 position, SpawnedItem[] items){
		List<SpawnedItem> availableList = new List<SpawnedItem>();
		float sum = 0;
		for (int i = 0; i < items.Length; i++){
			if (items[i].item == SpawnEnum.Bomb && !SavedGame.Get().hero.items[(int)ItemName.Bomb].enabled) {
				continue;
			}
			if (items[i].item == SpawnEnum.Arrow && !SavedGame.Get().hero.items[(int)ItemName.Arrow].enabled) {
				continue;
			}
			// Copies so the probabilities in the caller's array are not normalised in place.
			availableList.Add(new SpawnedItem(items[i].item, items[i].proba));
			sum += items[i].proba;
		}

		for (int i = 0; i < availableList.Count; i++) {
			// Weights are rescaled by the sum of the kept entries only. Example: apple 1, bomb 1,
			// magnetite 2 with arrows locked gives 0.25, 0.25 and 0.5. If every entry is filtered
			// out, nothing spawns.
			availableList[i].proba /= sum;
		}

		float randValue = UnityEngine.Random.Range(0f, 1f);
		float sumProba = 0f;
		GameObject newItem = null;

		for (int i = 0; i < availableList.Count; i++) {
			sumProba += availableList[i].proba;
			// Cumulative walk: the first entry whose running total reaches randValue is spawned. A
			// None entry wins its share of the roll and spawns nothing.
			if (randValue <= sumProba){
				if (availableList[i].item == SpawnEnum.Arrow) {
					newItem = Utils.Instantiate("Prefabs/Items/arrows", position + Vector3.up * 0.5f, Quaternion.identity);
				} else if (availableList[i].item == SpawnEnum.Bomb) {
					newItem = Utils.Instantiate("Prefabs/Items/bombItem", position + Vector3.up * 0.5f, Quaternion.identity);
				} else if (availableList[i].item == SpawnEnum.Magnetite) {
					newItem = Utils.Instantiate("Prefabs/Items/magnetiteItem", position + Vector3.up * 0.5f, Quaternion.identity);
				} else if (availableList[i].item == SpawnEnum.BlueMagnetite) {
					newItem = Utils.Instantiate("Prefabs/Items/blueMagnetite", position + Vector3.up * 0.5f, Quaternion.identity);
				} else if (availableList[i].item == SpawnEnum.Apple) {
					newItem = Utils.Instantiate("Prefabs/Items/apple", position + Vector3.up * 0.5f, Quaternion.identity);
				} else if (availableList[i].item == SpawnEnum.LeverArm) {
					newItem = Utils.Instantiate("Prefabs/Items/leverArmItem", position + Vector3.up * 0.5f, Quaternion.identity);
				}
				if (newItem) {
					// Pops upward at 3 with a random horizontal push up to 3 on each axis. The
					// prefab needs a Rigidbody and a PickableItem.
					newItem.GetComponent<Rigidbody>().velocity = new Vector3(UnityEngine.Random.Range(-3f, 3f), 3f,
					                                                         UnityEngine.Random.Range(-3f, 3f));
					newItem.GetComponent<PickableItem>().registerDestruction = false;
				}
                break;
			}
		}

	}

	/// <summary>
	/// spawn an item using basic defaults
	/// </summary>
	public static void GenerateItem(Vector3 position){

		// Range with ints excludes 5, so values are 0 to 4. A 4, or a roll for a locked arrow or
		// bomb, spawns nothing. Each outcome has a 1/5 chance.
		int rand = UnityEngine.Random.Range(0, 5);
		GameObject g = null;
		if (rand == 0 && SavedGame.Get().hero.items[(int)ItemName.Arrow].enabled)
		{
			g = Utils.Instantiate("Prefabs/Items/arrows", position + Vector3.up * 0.5f, Quaternion.identity);
		}
		if (rand == 1 && SavedGame.Get().hero.items[(int)ItemName.Bomb].enabled)
		{
			g = Utils.Instantiate("Prefabs/Items/bombItem", position + Vector3.up * 0.5f, Quaternion.identity);
		}
		if (rand == 2)
		{
			g = Utils.Instantiate("Prefabs/Items/magnetiteItem", position + Vector3.up * 0.5f, Quaternion.identity);
		}
		if (rand == 3)
		{
			g = Utils.Instantiate("Prefabs/Items/apple", position + Vector3.up * 0.5f, Quaternion.identity);
		}
		
		if (g)
		{
			g.GetComponent<Rigidbody>().velocity = new Vector3(UnityEngine.Random.Range(-3.0f, 3.0f), 3.0f, UnityEngine.Random.Range(-3.0f, 3.0f));
			g.GetComponent<PickableItem>().registerDestruction = false;
		}
	}

    /// <summary>
    /// Spawns an item only if the player is not full.
    /// </summary>
    /// <param name="position">Position at which the item will be spawn.</param>
    public static void SafeGenerateItem(Vector3 position)
    {
        //arrow
        GameObject g = null;
        // Priority order: arrows, then bombs, then magnetite, each only if unlocked and at zero
        // ammo. At most one is spawned. Otherwise a random GenerateItem is used.
        if (SavedGame.Get().hero.items[(int)ItemName.Arrow].enabled && SavedGame.Get().hero.items[(int)ItemName.Arrow].ammo == 0)
        {
            g = Utils.Instantiate("Prefabs/Items/arrows", position + Vector3.up * 0.5f, Quaternion.identity);
        }
        else if (SavedGame.Get().hero.items[(int)ItemName.Bomb].enabled && SavedGame.Get().hero.items[(int)ItemName.Bomb].ammo == 0)
        {
            g = Utils.Instantiate("Prefabs/Items/bombItem", position + Vector3.up * 0.5f, Quaternion.identity);
        }
        else if (SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].enabled && SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo == 0)
        {
            g = Utils.Instantiate("Prefabs/Items/magnetiteItem", position + Vector3.up * 0.5f, Quaternion.identity);
        }

        if (g)
        {
            g.GetComponent<Rigidbody>().velocity = new Vector3(UnityEngine.Random.Range(-3.0f, 3.0f), 3.0f, UnityEngine.Random.Range(-3.0f, 3.0f));
            g.GetComponent<PickableItem>().registerDestruction = false;
            return;
        }
		GenerateItem(position);
    }

	/// <summary>
	/// Determines if the value was reached for value was reached by comparing two values.
	/// </summary>
	/// <returns><c>true</c> if has reached value the specified newVal lastVal val; otherwise, <c>false</c>.</returns>
	/// <param name="newVal">New value.</param>
	/// <param name="lastVal">Last value.</param>
	/// <param name="val">Value to reach.</param>
	public static bool HasReachedValue(float newVal, float lastVal, float val){
		// True only on the update where the value crosses val upward. Example: last 0.9, new 1.0,
		// val 1 gives true, and the next call with last 1.0 gives false. Downward crossings never
		// count.
		return newVal >= val && lastVal < val;
	}
}
