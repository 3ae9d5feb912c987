/*
 * Moves a platform along a chain of waypoints, and state is the index of the current target.
 * InitTransforms snaps the platform onto the nearest Path-tagged object and builds the waypoint
 * arrays. FixedUpdate steps toward the target and advances the index according to the platform
 * type: Once, Loop, Reverse or Discrete. Triggers advance Once and Discrete platforms through
 * UpdateInternState, and a player trigger also plays a cutscene from the nearest assigned camera.
 * While the platform moves, its climbable tag is switched off.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class MovingPlatform : Mechanics
{
	[Header("MovingPlatform Specific")]
	public PlatformType type;
	public enum PlatformType	{
		Once = 0,
		Loop = 1,
		Reverse = 2,
		Discrete = 3
	}
	public bool propagateClimbableTag;
	/// <summary>
	/// Filled in OnEnable and used by UpdateIsMoving when propagateClimbableTag is set.
	/// </summary>
	Collider[] childrenColliders;

	private float speed = 3.0f;
	/// <summary>
	/// Index where a Once platform stops: the node just before its starting node.
	/// </summary>
	[HideInInspector]
	public int nEnd;
	
	public Vector3[] positions;
	public Transform[] transforms;
	
	public bool isMoving = false;
	public bool rotationFromDirection = false;
	
	/// <summary>
	/// Direction flag used only by Reverse platforms.
	/// </summary>
	bool back = false;

	Vector3 direction = Vector3.zero;
	
	public void InitTransforms()	{

		// two types of path : either collapsed path or single paths
		GameObject [] paths = GameObject.FindGameObjectsWithTag("Path");
		GameObject goPath = null;
		int pathIndex = 0;
		float sqrDist = 100000000;
		// The starting value 2 accepts any first candidate, because GetGreaterOrientationDiff
		// never exceeds 1.
		float diffOrientation = 2.0f;
		
		bool isCollapsedPath = false;
		foreach(GameObject path in paths)	{
			MeshFilter verticesHolder = path.GetComponent<MeshFilter>();

			if(verticesHolder != null)	{
				for(int i = 0;i < verticesHolder.sharedMesh.vertices.Length;i++)	{
					float computeSqrDist = (verticesHolder.transform.TransformPoint(verticesHolder.sharedMesh.vertices[i]) - transform.position).sqrMagnitude;
					if(computeSqrDist < sqrDist)	{
						isCollapsedPath = true;
						goPath = path;
						pathIndex = i;
						sqrDist = computeSqrDist ;
					}
				}
			}	else	{
				
				float computeSqrDist = (path.transform.position - transform.position).sqrMagnitude;
				float currentDiffOrientation = GetGreaterOrientationDiff(path.transform, transform);
				
				// A transform path wins only if it is at least as close and about as well aligned
				// as the best so far; the 1e-3 tolerance lets near-equal orientations tie.
				if(computeSqrDist <= sqrDist &&
				   currentDiffOrientation <= diffOrientation + 1e-3)	{
					isCollapsedPath = false;
					goPath = path;
					pathIndex = 0;
					sqrDist = computeSqrDist;
					diffOrientation = currentDiffOrientation;
				}
			}
		}

		if(goPath != null)	{
			
			if(isCollapsedPath)	{
				MeshFilter verticesHolder = goPath.GetComponent<MeshFilter>();
				Vector3 [] originalVertices = verticesHolder.sharedMesh.vertices;
				positions = new Vector3[originalVertices.Length];
				for(int i = 0;i < originalVertices.Length;i++)   {
					positions[i] = verticesHolder.transform.TransformPoint(originalVertices[i]);
				}
				
				// This branch fills positions only and leaves transforms as it was.
				state = pathIndex;
				// The neighbours wrap around. With 4 vertices and nearest vertex 0, n1 is 3 and n2
				// is 1.
				int n1 = pathIndex - 1;
				if(n1 < 0)	{
					n1 += positions.Length;
				}
				
				int n2 = (pathIndex + 1) % positions.Length;
				Vector3 n1n2 = (positions[n2] - positions[n1]).normalized;
				
				Vector3 proj1 = Vector3.Dot(positions[state] - positions[n1], n1n2) * n1n2 + positions[n1];
				
				// If the platform lies past the nearest vertex in the n1-to-n2 direction, it
				// starts at n2 instead.
				if(Vector3.Dot(transform.position - proj1, positions[n2] - proj1) > 0)	{
					state = n2;
				}
				
				transform.position = positions[state];
				
				return;
			}
			
			GameObject goPathTF = goPath;
			// Waypoints come from the Path-tagged parent when there is one, so every sibling path
			// node is included. GetComponentsInChildren also returns that root itself.
			if(goPath.transform.parent != null && goPath.transform.parent.tag == "Path") {
				goPathTF = goPath.transform.parent.gameObject;
			}
			transforms = goPathTF.GetComponentsInChildren<Transform>();
			positions = new Vector3[transforms.Length];
			int startPathIndex = 0;
			for(int i = 0;i < transforms.Length;i++)	{
				if(goPath == transforms[i].gameObject)	{
					startPathIndex = i;
				}
				positions[i] = transforms[i].position;
			}
			state = startPathIndex;
			transform.position = transforms[state].position;
			
			// Example: with 5 transforms and start index 2, nEnd is 1, so a Once platform visits
			// 3, 4, 0 and 1 and then stops.
			nEnd = state - 1;
			if(nEnd < 0)	{
				nEnd += transforms.Length;
			}
		}
	}

	float GetGreaterOrientationDiff(Transform t1, Transform t2)	{
		// Each term is 1 minus the dot product of matching axes, capped at 1. Identical
		// orientations give 0, and a quarter turn about up gives 1.
		float diffForward = Mathf.Min(1.0f, 1.0f - Vector3.Dot(t1.forward, t2.forward));
		float diffRight = Mathf.Min(1.0f, 1.0f - Vector3.Dot(t1.right, t2.right));
		float diffUp = Mathf.Min(1.0f, 1.0f - Vector3.Dot(t1.up, t2.up));
		return Mathf.Max(diffForward, Mathf.Max(diffRight, diffUp));
	}

	protected override void UpdateInternState(int triggerValue)	{
		Debug.Log("Moving Platform before Update " + state + " " + type + " " + IsPowered() + " ");
		// Once platforms advance one node for each powered trigger. Discrete platforms advance
		// only when power actually changed. Loop and Reverse platforms ignore triggers.
		if(type == PlatformType.Once && IsPowered())	{
			state = (state + 1) % transforms.Length;
		}

		// added this to make discrete platform
		else if(type == PlatformType.Discrete && isPowered != lastIsPowered)	{
			state = (state + 1) % transforms.Length;
		}
		Debug.Log("Moving Platform after Update " + state + " " + type + " " + IsPowered() + " ");
	}
	
	BoxCollider [] boxes;
	IEnumerator CheckOptim(int offset)	{
		// The first check is staggered by instance ID over one second. An ID of 75 gives 15/60, a
		// 0.25 second delay.
		yield return new WaitForSeconds((offset % 60) / 60.0f);

		while(true)	{
			if(boxes != null && boxes.Length > 0 && MasterManager.player != null)	{
				// Every second, the box colliders are switched on within 15 units of the player
				// and off beyond that. The first box stands for the state of all of them.
				if(!boxes[0].enabled &&
				   Vector3.Distance(MasterManager.player.transform.position, transform.position) < 15.0f)	{
					foreach(BoxCollider bc in boxes)	{
						bc.enabled = true;
					}
				}	else if(boxes[0].enabled &&
				        Vector3.Distance(MasterManager.player.transform.position, transform.position) >= 15.0f)	{
					foreach(BoxCollider bc in boxes)	{
						bc.enabled = false;
					}
				}
			}
			yield return new WaitForSeconds(1.0f);
		}
	}
	
	void UpdateIsMoving()	{
		// Loop and Reverse platforms always count as moving. Once counts only while more than one
		// step from the target, and Discrete also while its rotation is unfinished. direction is
		// zero until the first FixedUpdate, so a Once platform starts as not moving.
		isMoving = (type == PlatformType.Loop || type == PlatformType.Reverse ||
		            (type == PlatformType.Once && direction.magnitude > speed * Time.deltaTime) ||
		            (type == PlatformType.Discrete && ((direction.magnitude > speed * Time.deltaTime) || !IsRotationMoveFinished())));
		if(isMoving)	{
			if(propagateClimbableTag)	{
				foreach(Collider c in childrenColliders)	{
					if(c != null && !c.isTrigger)	{
						c.tag = "ClimbableDisabled";
					}
				}
			}	else	{
				tag = "ClimbableDisabled";
			}
		}	else	{
			if(propagateClimbableTag)	{
				foreach(Collider c in childrenColliders)	{
					if(c != null && !c.isTrigger)	{
						c.tag = "Climbable";
					}
				}
			}	else	{
				tag = "Climbable";
			}
		}
	}

	void FixedUpdate()	{
		// Nothing runs until transforms is set.
		if(transforms == null)	{
			return;
		}
		// Discrete platforms follow the target even when unpowered. Unpowered Loop and Reverse
		// platforms still finish moving to their current node but do not advance.
		if(IsPowered() || type == PlatformType.Discrete)	{
			direction = transforms[state].position - transform.position;
			
			if(direction.magnitude <= speed * Time.deltaTime)	{
				if(type == PlatformType.Once)	{
					if(state != nEnd)	{
						state = (state + 1) % transforms.Length;		
					}
				}	else if(type == PlatformType.Loop)	{
					state = (state + 1) % transforms.Length;
				}	else if(type == PlatformType.Reverse)	{
					// Ping-pong over 3 nodes: from 2, forward gives 3, which equals the length, so
					// back becomes true and state becomes 1. From 0, going back gives -1, so state
					// becomes 1 and back becomes false.
					if(!back)	{
						state += 1;
						if(state == transforms.Length)	{
							back = true;
							state -= 2;
						}
					}	else	{
						state -= 1;
						if(state == -1)	{
							back = false;
							state += 2;
						}
					}
				}
				
				SaveState();
			}
		}
		UpdateIsMoving();
		
		if(isMoving)	{
			// Moves at speed units per second: 3 units per second, or 0.06 units per 0.02-second
			// step.
			transform.position = Vector3.MoveTowards(transform.position, transforms[state].position, speed * Time.deltaTime);		
			if(rotationFromDirection)	{
				// Turns 2 percent of the way toward the travel direction each fixed step. Discrete
				// platforms instead turn toward the node's rotation at 30 degrees per second.
				transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(direction, Vector3.up), 2.0f / 100.0f);
			}	else if(type == PlatformType.Discrete)	{
				transform.rotation = Quaternion.RotateTowards(transform.rotation, transforms[state].rotation, 30.0f * Time.deltaTime);
			}
		}
	}
	
	protected override void ManageAnimations(string origin)	{
		// Player triggers show the move in a cutscene. Other origins, such as enable or
		// propagation, snap straight to the node.
		if(origin == "player")	{
			StartCoroutine(AnimationCoroutine());
		}	else	{
			transform.position = transforms[state].position;
		}
	}

	bool IsRotationMoveFinished()		{
		// Finished means within 0.1 units and with forward and right axes aligned to within 1e-6
		// of the dot product.
		float epsilon = 1.0f - 0.000001f;
		if((transform.position - transforms[state].position).magnitude > 0.1f)	{
			return false;
		}
		if(Vector3.Dot(transform.forward, transforms[state].forward) < epsilon)	{
			return false;
		}
		if(Vector3.Dot(transform.right, transforms[state].right) < epsilon)	{
			return false;
		}
		return true;
	}

	IEnumerator AnimationCoroutine()	{

		// Runs only when a camera is assigned. SkipAnimation is registered as the escape callback,
		// and the cutscene camera is placed at the camera nearest the player.
		if(GetCamera())	{
			// camera animation
			EscapableCutscene cutscene =
				EscapableCutscene.CreateEscapableCutscene(new EscapeCallback(SkipAnimation));

			MasterManager.cutSceneManager.RegisterAnim(Utils.GetFullName(this.gameObject),
			                                           cutscene);
			GameObject cutSceneCamera =
				MasterManager.cutSceneManager.GetCutsceneCamera(Utils.GetFullName(this.gameObject));
			
			Utils.MoveAtCameraFrame(cutSceneCamera, GetCamera().transform);

			MasterManager.playerControl.SetCutSceneStartState();
			
			
			// wait One second for platform to start moving
			yield return new WaitForSeconds(1.0f);
			// Polls once per second until the platform reaches the node, and for Discrete
			// platforms also until its rotation matches.
			while((transform.position - transforms[state].position).magnitude > 0.1f ||
			      (type == PlatformType.Discrete && !IsRotationMoveFinished()))	{
				yield return new WaitForSeconds(1.0f);
			}
			// if something go wrong we wait anyway to be sure
			yield return new WaitForSeconds(1.0f);

			MasterManager.cutSceneManager.RemoveAnim(Utils.GetFullName(this.gameObject));
			MasterManager.cutSceneManager.RemoveCutsceneCamera(Utils.GetFullName(this.gameObject));
		}
	}

	public void SkipAnimation(string info)		{
		// Jumps to the end of the move, including the final rotation.
		transform.position = transforms[state].position;
		if(rotationFromDirection)			{
			transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
		}	else if(type == PlatformType.Discrete)	{
			transform.rotation = transforms[state].rotation;
		}
	}
	
	protected override void OnEnable()		{
		base.OnEnable();
		// Child colliders are collected before UpdateIsMoving, which tags them.
		childrenColliders = GetComponentsInChildren<Collider>();
		UpdateIsMoving();
		
		boxes = GetComponents<BoxCollider>();

		StartCoroutine(CheckOptim(GetInstanceID()));
	}
}
