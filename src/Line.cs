/*
 * Builds a swinging line, such as a rope, chain, liana or rail, from a mesh's vertices. SetLine
 * styles the LineRenderer, and TransformForZAnim re-roots the object under a pivot at the first
 * vertex so the swing animation turns it about the line's axis. Rails get no swing and spawn path
 * nodes at each vertex instead. OnEnable sets the swing speed and start point from period and
 * phase.
 */
using UnityEngine;

public class Line : MonoBehaviour {
	private LineRenderer line;
	public bool wind = true;
	public float amplitude = 10f; // Amplitude du mouvement
	public float period = 6.28f; // Période du mouvement
	public bool random = true;
	public string style = "rope";
	private float optimDistance = 60f;

	public Vector3 rotationAxis;
	public Vector3 rotationPoint;
	public float length = 0f;
	public float phase;

	private Quaternion rotation0;
	private Vector3 position0;

	// Genere un Path a partir du MeshFilter et le fait correspondre.
	private void GeneratePath(MeshFilter meshFilter) {
		Vector3[] vertices = meshFilter.sharedMesh.vertices;

		string levelStr = Utils.GetLevelOf(gameObject);
		GameObject generatedObject = GameObject.Find (levelStr + "Generated"); // Utilisé dans la création des noeuds ci-dessous.

		GameObject head =  (GameObject) Instantiate(Resources.Load("Prefabs/Utils/path"), meshFilter.transform.TransformPoint(vertices[0]), Quaternion.identity);
		head.transform.parent = generatedObject.transform;
		for(int i = 1; i < vertices.Length; i++) {
			GameObject next =  (GameObject) Instantiate(Resources.Load("Prefabs/Utils/path"), meshFilter.transform.TransformPoint(vertices[i]), Quaternion.identity);
			next.transform.parent = head.transform;
		}
	}

	private void TransformForZAnim(MeshFilter meshFilter, Vector3 origin, Vector3 zAxis) {
		
		GameObject pivot = new GameObject("pivot_" + name);
		
		pivot.transform.position = transform.TransformPoint(origin);
		pivot.transform.rotation = Quaternion.LookRotation(transform.TransformDirection(zAxis), Vector3.up);
		
		length = 0;
		
		Vector3[] vertices = meshFilter.sharedMesh.vertices;
		int id = 0;
		foreach(Vector3 v in vertices ) {
			// Each vertex is stored in pivot space, and the object later gets a zero local
			// transform under the pivot, so the line is drawn where the mesh was.
			var v2 = pivot.transform.InverseTransformPoint(transform.TransformPoint(v));
			line.SetPosition(id, v2);
			if(id > 0)
				length += Vector3.Distance(v, vertices[id-1]);
			id++;
		}
		
		pivot.transform.parent = transform.parent;
		transform.parent = pivot.transform;
		
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
	}

	// Génère le chaîne
	public void SetLine(MeshFilter meshFilter, string style) {

		line = GetComponent<LineRenderer>();
		line.SetVertexCount(meshFilter.sharedMesh.vertices.Length);
		length = 0;
		
		Vector3[] vertices = meshFilter.sharedMesh.vertices;
		this.style = style; 
		
		rotationAxis = (vertices[vertices.Length - 1] - vertices[0]).normalized; // Vecteur directeur
		
		// A nearly vertical axis (|y| above 0.9) would be almost parallel to the up vector that
		// LookRotation uses, so Vector3.right is used instead.
		if(Mathf.Abs(transform.TransformDirection(rotationAxis).y) > 0.9f)
			rotationAxis = Vector3.right;
		
		TransformForZAnim(meshFilter, vertices[0], rotationAxis);
		rotationPoint = vertices[0];

		if(style == "rope") {
			line.SetWidth(0.2f, 0.2f);
			line.sharedMaterial = (Material) Resources.Load("Materials/rope");
		}
		else if(style == "thinRope") {
			line.SetWidth(0.1f, 0.1f);
			line.sharedMaterial = (Material) Resources.Load("Materials/rope");
		}
		else if(style == "chain") {
			line.SetWidth(0.3f, 0.3f);
			line.sharedMaterial = (Material) Resources.Load("Materials/chain");
		}
		else if(style == "liana") {
			line.SetWidth(0.15f, 0.15f);
			line.sharedMaterial = (Material) Resources.Load("Materials/liana");
		}
		else if(style == "rail") {
			line.SetWidth(0.6f, 0.6f);
			line.sharedMaterial = (Material) Resources.Load("Materials/rail");
			wind = false;
			length /= 2;
			GeneratePath(meshFilter);
		}
		else {
			line.SetWidth(0.2f, 0.2f);
			line.sharedMaterial = (Material) Resources.Load("Materials/rope");
		}
		
		// The rail style clears wind above, so only the other styles get the kinematic Rigidbody.
		if (wind) {
			gameObject.AddComponent<Rigidbody>();
			GetComponent<Rigidbody>().isKinematic = true;
		}

		if(style != "rail") {
			var anim = gameObject.AddComponent<Animation>();
			anim.AddClip((AnimationClip)Resources.Load("Animations/swing"), "swing");
			anim.clip = anim.GetClip("swing");
			anim.playAutomatically = true;
			anim.animatePhysics = true;
		}
	}

	void OnEnable() {

		line = GetComponent<LineRenderer>();

		if(random)
			period = Random.Range (4f,8f);

		if(style != "rail") {
			// Speed is 2 / period: the default 6.28 gives about 0.32, and a random period of 4 to
			// 8 gives 0.5 down to 0.25. normalizedTime phase / period sets where the swing starts.
			GetComponent<Animation>()["swing"].speed = 2 / period;
			GetComponent<Animation>()["swing"].normalizedTime = phase / period;
		}
	}

	/// <summary>
	/// Returns true when there is no main camera or when the camera is more than 60 units away.
	/// </summary>
	bool CheckOptim() {
		if(MasterManager.mainCamera == null)
			return true;
		return(Vector3.Distance(MasterManager.mainCamera.transform.position, transform.position) > optimDistance);
	}

	void FixedUpdate() {
	}
}
