/*
 * Randomizes one vegetation instance. Init orients it to a ground normal, optionally found by
 * short raycasts along the six axes, and adds a random offset, scale and rotation. It then edits a
 * copy of the mesh to stretch the second UVs by the scale, bend the normals toward the ground and
 * tint the vertex colors. The parameterless Init uses the object's own position and up with scale
 * factor 1.
 */
using UnityEngine;
using System.Xml.Serialization;

public class RandomVegetation : MonoBehaviour {

	[Header("Scale")]
	public float minScale = 0.75f;
	public float maxScale = 1.75f;
	public bool discretizeScale = false;
	public int nbStepScale = 3;

	public bool nonUniformScale = false;
	public Vector3 nonUniformMinScale = new Vector3(0.5f,0.5f,0.5f);
	public Vector3 nonUniformMaxScale = new Vector3(1f,1f,1f);

	public float autoDensityMinScale = 1f; // plus le facteur de scale est faible (les plantes sont naines), plus la densité augmente
	public float autoDensityMaxScale = 1f;

	[Header("Rotation")]
	public bool fullRandomRotation;
	public float UpPercentage;
	public bool castShadows;

	[Header("Color")]
	public Color colorMin = Color.white;
	public Color colorMax = Color.white;

	[Header("Normals")]
	public bool setUnderlyingNormal;
	[Header("Snap")]
	public float raycastYUp = 0.5f;
	public float raycastYDown = -0.5f;
	public float normalYLowerThreshold = 0.5f;
	public float normalYUpperThreshold = 1f;
	public float snapOnlyAbove = 0.05f;
	public float minDistanceBias = 0f;
	public bool snapOnNearestSurface = true;

	private string[] authorizedColliders = new string[] {
		"eagleSimpleRock",
	};

	public Vector3 randomLocalOffsetMin = Vector3.zero;
	public Vector3 randomLocalOffsetMax = Vector3.zero;

	public Vector3 UpDirection = Vector3.up;

	[Header("Density")]
	public float density = 1f;

	public float groundNormalBlend = 1f;
	public Vector3 normalOffset = Vector3.zero;

    // on vérifie qu'on est dans une des zones authorisees
    bool IsSnappingAuthorizedOn(GameObject go) {
		for( int i=0; i<authorizedColliders.Length; i++ ) {
			if( go.name == authorizedColliders[i] ) {
				return true;
			}
		}
		return false;
	}


	public bool IsPositionNormalOK(Vector3 pos, Vector3 normal, out Vector3 newPos, out Vector3 newNormal) {
		newPos = Vector3.zero;
		newNormal = Vector3.up;
		return true;
	}

	public void Init() {
		Init(transform.position, transform.up, 1f, true);
	}

	/// <summary>
	/// Casts from pos plus each axis times raycastYUp back toward pos, over raycastYUp minus
	/// raycastYDown (1 by default), and returns the axis with the nearest hit. A later hit must be
	/// closer by minDistanceBias to win, and with no hit up is returned.
	/// </summary>
	public Vector3 FindGroundNormal(Vector3 pos) {
		Vector3[] hitDirs = new Vector3[] {new Vector3(0,1,0), new Vector3(0,-1,0), new Vector3(1,0,0), new Vector3(-1,0,0), new Vector3(0,0,1), new Vector3(0,0,-1)};
		
		RaycastHit rh;
		int hitId = 0;
		float minDist = 100f;
		int v=0;
		for( int i=0; i<hitDirs.Length; i++ ) {
			if( Physics.Raycast(pos+hitDirs[i]*raycastYUp, -hitDirs[i], out rh, raycastYUp-raycastYDown, Utils.playerCollisionFrameMask) ){
				if( (rh.point-pos).magnitude < minDist-minDistanceBias ) {
					minDist = (rh.point-pos).magnitude;
					hitId = i;
					v++;
				}
			}
		}
		return hitDirs[hitId];
	}

	public void Init(Vector3 pos, Vector3 normal, float scaleFactor, bool findNormal) {
		Vector3 finalPos = pos;
		Vector3 finalNormal = normal;
        bool createOne = true;
		RaycastHit rh;
		bool createPatch = true;
		createPatch = IsPositionNormalOK(transform.position, (findNormal)? FindGroundNormal(pos) : normal, out finalPos, out finalNormal);
		// When snapOnlyAbove is positive, a hit within that distance on either side along the
		// normal leaves the position where it is instead of moving it to finalPos.
		if( snapOnlyAbove > 0 )
		createOne = !Physics.Raycast(transform.position-finalNormal*snapOnlyAbove, finalNormal, out rh, snapOnlyAbove*2, Utils.playerCollisionFrameMask);
		if(createPatch) {
		    if(createOne)
               transform.position = finalPos;
			finalNormal = Vector3.Lerp(finalNormal, UpDirection, UpPercentage).normalized;
			// The reference axis is right unless it lies within about 37 degrees of the normal
			// (|dot| above 0.8), and then it is forward. Crossing it with the normal gives a
			// tangent that LookRotation uses as forward, with the normal as up.
			Vector3 nDir = Vector3.right;
			if( Mathf.Abs(Vector3.Dot(finalNormal, nDir)) > 0.8f )
				nDir = Vector3.forward;
			nDir = Vector3.Cross(nDir, finalNormal).normalized;
			transform.rotation = Quaternion.LookRotation(nDir, finalNormal);

			// The offset's middle term uses the input normal, not the blended one.
			Vector3 randNDir = Vector3.Cross(nDir, normal).normalized;
			transform.position +=
			    Random.Range(randomLocalOffsetMin.x, randomLocalOffsetMax.x) * nDir
			    + Random.Range(randomLocalOffsetMin.y, randomLocalOffsetMax.y) * normal
				+ Random.Range(randomLocalOffsetMin.z, randomLocalOffsetMax.z) * randNDir;
		}

		float scal = scaleFactor;
		if( nonUniformScale ) {
			transform.localScale = new Vector3(Random.Range(nonUniformMinScale.x, nonUniformMaxScale.x), Random.Range(nonUniformMinScale.y, nonUniformMaxScale.y), Random.Range(nonUniformMinScale.z, nonUniformMaxScale.z));
		}
		else {
			// The discrete scale picks a step from 0 to nbStepScale-1: with 3 steps and the
			// default range it is 0.75, 1.25 or 1.75.
			scal = Random.Range(minScale, maxScale)*scaleFactor;
			if( discretizeScale ) {
				scal = ((float) Random.Range(0, nbStepScale)) / ((float) (nbStepScale-1)) * (maxScale-minScale) + minScale;
			}
			transform.localScale = transform.localScale*scal;
		}

		if( fullRandomRotation ) {
            transform.localRotation = Random.rotationUniform;
        }
		else {
			transform.localRotation = transform.localRotation * Quaternion.Euler(0, Random.Range(0,360), 0);
		}

		MeshFilter mf = this.GetComponentInChildren<MeshFilter>();
		// The mesh is copied so the edits below change only this instance and not the shared
		// asset.
		Mesh mesh = (Mesh) Instantiate(mf.sharedMesh);

		int nbV = mesh.uv2.Length;
		Vector2[] uv2 = new Vector2[nbV];
		for( int v=0; v<nbV; v++ ) {
			// Only the v coordinate of the second UVs is scaled; in the non-uniform branch scal
			// stays equal to scaleFactor.
			uv2[v] = new Vector2(mesh.uv2[v].x, mesh.uv2[v].y*scal);
		}
		mesh.uv2 = uv2;

		mf.sharedMesh = mesh;

		if( setUnderlyingNormal ) {
			// The ground normal plus normalOffset is expressed in the first child's space;
			// groundNormalBlend 1 replaces each normal with it, and 0 keeps the original.
			Vector3 underlyingNormal = transform.GetChild(0).InverseTransformDirection((finalNormal+normalOffset).normalized);
			int nbN = mesh.normals.Length;
			Vector3[] n = mesh.normals;
			Vector3[] normals = new Vector3[nbN];
			for( int ni=0; ni<nbN; ni++ ) {
				normals[ni] = Vector3.Lerp(n[ni], underlyingNormal, groundNormalBlend).normalized;
			}
			mesh.normals = normals;
		}

		Color[] colors;
		// Without vertex colors, each vertex gets a random tint between colorMin and colorMax per
		// channel with alpha 1; existing colors are multiplied by such a tint.
		if( mesh.colors.Length == 0 ) {
			colors = new Color[mesh.vertexCount];
			for( int v=0; v<colors.Length; v++ ) {
				colors[v] = new Color(Random.Range(colorMin.r, colorMax.r), Random.Range(colorMin.g, colorMax.g), Random.Range(colorMin.b, colorMax.b), 1);
			}
		}
		else {
			colors = mesh.colors;
			for( int v=0; v<colors.Length; v++ ) {
				colors[v] = colors[v] * new Color(Random.Range(colorMin.r, colorMax.r), Random.Range(colorMin.g, colorMax.g), Random.Range(colorMin.b, colorMax.b), 1);
			}
		}
		mesh.colors = colors;
	}
}
