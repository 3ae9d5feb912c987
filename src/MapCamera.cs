/*
 * Renders a top-down orthographic map into a 2048x2048 render texture through a hidden camera
 * built in Awake, which stays disabled and draws only when Render is called. Map floors are the
 * objects tagged "MapFloor", sorted by height, and the selected floor sets the clip planes so that
 * only the band between that floor and the one above is drawn. Update either follows the player
 * or, while the map menu is open, applies zoom and switches between a local view and a wider world
 * view. Render reads that view and the save data to choose which passes to draw.
 */
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class MapCamera : MonoBehaviour
{
	public Shader mapShader;

	public Shader mapBackgroundShader;

	public Color shaderColor = new Color(0.075f, 0.0375f, 0.01f, 1f);

	public Color shaderBackgroundColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);

	/// <summary>
	/// True while the zoom is at or below 1000 units; false means world view. Update sets it and
	/// Render reads it.
	/// </summary>
	[HideInInspector]
	public bool localView = true;

	private GameObject mapCamera;

	private Camera mapCameraCamera;

	private RenderTexture texture;

	private GameObject player;

	/// <summary>
	/// Sorted by ascending y only when more than one floor is found; mapFloor indexes into this
	/// array.
	/// </summary>
	private GameObject[] mapFloors;

	private int mapFloor;

	private EdgeDetection edge;

	public Camera GetCamera()
	{
		return this.mapCameraCamera;
	}

	private void Awake()
	{
		// The camera sits at y=1000 looking straight down, so a plane at height h is 1000-h from
		// the camera; the clip distances below rely on this.
		this.texture = new RenderTexture(2048, 2048, 16);
		this.mapCamera = new GameObject();
		this.mapCamera.name = "mapCamera";
		this.mapCameraCamera = this.mapCamera.AddComponent<Camera>();
		this.mapCameraCamera.orthographic = true;
		this.mapCameraCamera.orthographicSize = 15f;
		this.mapCameraCamera.useOcclusionCulling = false;
		this.mapCameraCamera.targetTexture = this.texture;
		this.mapCamera.AddComponent<DontDestroyOnLoad>();
		this.mapCamera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		this.mapCamera.transform.position = new Vector3(0f, 1000f, 0f);
		this.mapCameraCamera.nearClipPlane = 1f;
		this.mapCameraCamera.farClipPlane = 1000.1f;
		this.mapCameraCamera.clearFlags = CameraClearFlags.SolidColor;
		this.mapCameraCamera.backgroundColor = new Color(0f, 0f, 0f, 0.5f);
		// Kept disabled so it draws only through the explicit RenderWithShader calls in Render.
		this.mapCameraCamera.enabled = false;
		this.mapCameraCamera.SetReplacementShader(this.mapShader, string.Empty);
		this.edge = this.mapCamera.AddComponent<EdgeDetection>();
		this.edge.edgeDetectShader = Shader.Find("Hidden/EdgeDetect");
		this.edge.mode = EdgeDetection.EdgeDetectMode.SobelDepth;
		this.edge.edgeExp = 0.11f;
		this.edge.edgesOnly = 0.32f;
		this.edge.edgesOnlyBgColor = new Color(0.36078432f, 0.36078432f, 0.36078432f, 1f);
		this.mapFloor = 0;
		this.UpdateClipPlanes();
	}

	/// <summary>
	/// Finds the floors again on every call and resets the planes to the full range before clipping
	/// to the current floor's band.
	/// </summary>
	private void UpdateClipPlanes()
	{
		this.mapFloors = GameObject.FindGameObjectsWithTag("MapFloor");
		this.mapCameraCamera.nearClipPlane = 1f;
		this.mapCameraCamera.farClipPlane = 1000.1f;
		// With zero or one floor, the full 1 to 1000.1 range is kept.
		if (this.mapFloors.Length > 1)
		{
			Array.Sort<GameObject>(this.mapFloors, (GameObject o1, GameObject o2) => o1.transform.position.y.CompareTo(o2.transform.position.y));
			// Example: with the camera at y=1000 and floors at 0 and 5, floor 0 gives far=1000 and
			// near=995.1, so only geometry from y=0 up to about 4.9 is drawn.
			this.mapCameraCamera.farClipPlane = this.mapCameraCamera.transform.position.y - this.mapFloors[this.mapFloor].transform.position.y;
			if (this.mapFloor + 1 < this.mapFloors.Length)
			{
				this.mapCameraCamera.nearClipPlane = this.mapCameraCamera.transform.position.y - this.mapFloors[this.mapFloor + 1].transform.position.y + 0.1f;
			}
			else
			{
				// The top floor has no floor above it, so the near plane covers everything up to
				// the camera.
				this.mapCameraCamera.nearClipPlane = 1f;
			}
			UnityEngine.Debug.Log(string.Concat(new object[]
			{
				"Update Clip ",
				this.mapFloor,
				" : ",
				this.mapCameraCamera.nearClipPlane,
				" to ",
				this.mapCameraCamera.farClipPlane
			}));
		}
	}

	/// <summary>
	/// Cycles through the floors, for example 0, 1, 2, 0 with three floors, using the array from
	/// the last UpdateClipPlanes call.
	/// </summary>
	public void ChangeMapFloor()
	{
		if (this.mapFloors.Length > 0)
		{
			this.mapFloor = (this.mapFloor + 1) % this.mapFloors.Length;
			this.UpdateClipPlanes();
		}
	}

	public int GetFloor()
	{
		return this.mapFloor;
	}

	public int GetFloorsTotal()
	{
		return this.mapFloors.Length;
	}

	/// <summary>
	/// With no tagged floors, this index is out of range and throws.
	/// </summary>
	public string GetMapFloorName()
	{
		return this.mapFloors[this.mapFloor].name;
	}

	public string GetMapFloorName(int i)
	{
		return this.mapFloors[i].name;
	}

	public bool IsInCurrentFloor(Vector3 pos)
	{
		// With zero or one floor, every position counts. Otherwise a point must be strictly above
		// the current floor and, unless it is the top floor, strictly below the next one: with
		// floors at 0 and 5, y=3 is on floor 0 and y=7 is on floor 1.
		return this.mapFloors.Length <= 1 || ((this.mapFloor >= this.mapFloors.Length - 1) ? (pos.y > this.mapFloors[this.mapFloor].transform.position.y) : (pos.y > this.mapFloors[this.mapFloor].transform.position.y && pos.y < this.mapFloors[this.mapFloor + 1].transform.position.y));
	}

	public bool IsInFloor(Vector3 pos, int i)
	{
		return this.mapFloors.Length <= 1 || ((i >= this.mapFloors.Length - 1) ? (pos.y > this.mapFloors[i].transform.position.y) : (pos.y > this.mapFloors[i].transform.position.y && pos.y < this.mapFloors[i + 1].transform.position.y));
	}

	private void Update()
	{
		if (MasterManager.player == null)
		{
			return;
		}
		if (GameManager.GetInGameState() == GameManager.InGameState.LinkMenu && UIManager.Get().linkState == UIManager.LinkState.Map)
		{
			// The wheel value is negated so that scrolling forward zooms in; the zoom buttons
			// override the wheel for that frame.
			float zoom = -MasterManager.input.GetAxis("Mouse ScrollWheel");
			if (MasterManager.input.GetButtonDown("UIZoomIn"))
			{
				zoom = -1f;
			}
			if (MasterManager.input.GetButtonDown("UIZoomOut"))
			{
				zoom = 1f;
			}
			// Factor is 1 + zoom/2: zoom in (-1) halves the size, zoom out (+1) multiplies it by
			// 1.5.
			this.mapCameraCamera.orthographicSize *= (zoom + 3f) / 2f - 0.5f;
			// Indoors the size is capped at 1000, so the world view below can't be entered, and
			// the else branch then raises the minimum to 20.
			if (!DayManager.Get().outside)
			{
				this.mapCameraCamera.orthographicSize = Mathf.Clamp(this.mapCameraCamera.orthographicSize, 5f, 1000f);
			}
			// Example: at size 800, zooming out gives 1200, which enters the world view; zooming
			// in from 1000 gives 500, which returns to the local view.
			if (this.mapCameraCamera.orthographicSize > 1000f)
			{
				// The world view opens centred on the player's wrapped position; then it pans freely.
				bool enteringWorldView = this.localView;
				this.localView = false;
				this.mapCameraCamera.orthographicSize = Mathf.Clamp(this.mapCameraCamera.orthographicSize, 1000f, 10000f);
				Vector3 position = MasterManager.player.transform.position;
				// Each axis is shifted by at most one full world width (2*size) to bring it back
				// inside the ±size range.
				if (position.x < -TeleportUtils.size)
				{
					position.x += 2f * TeleportUtils.size;
				}
				if (position.x > TeleportUtils.size)
				{
					position.x -= 2f * TeleportUtils.size;
				}
				if (position.z < -TeleportUtils.size)
				{
					position.z += 2f * TeleportUtils.size;
				}
				if (position.z > TeleportUtils.size)
				{
					position.z -= 2f * TeleportUtils.size;
				}
				if (enteringWorldView)
				{
					this.mapCamera.transform.position = new Vector3(position.x, 1000f, position.z);
				}
			}
			else
			{
				this.localView = true;
				this.mapCameraCamera.orthographicSize = Mathf.Clamp(this.mapCameraCamera.orthographicSize, 20f, 1000f);
			}
		}
		else
		{
			// Outside the map menu the camera tracks the player's x and z at a fixed height and
			// keeps a square aspect.
			this.mapCamera.transform.position = new Vector3(MasterManager.player.transform.position.x, 1000f, MasterManager.player.transform.position.z);
			this.mapCameraCamera.aspect = 1f;
		}
	}

	public void Render()
	{
		this.mapCameraCamera.cullingMask = Utils.mapCullMask;
		this.mapCameraCamera.backgroundColor = new Color(0f, 0f, 0f, 0.5f);
		Shader.SetGlobalColor(Shader.PropertyToID("_MapColor"), this.shaderColor);
		// The map counts as owned when the save's story holds the current level name followed by
		// "Map".
		bool hasMap = SavedGame.Get().story.ContainsKey(Utils.GetCurrentLevel() + "Map");
		bool needsMap = Utils.CurrentLevelNeedsMap();
		if (this.localView && (!needsMap || hasMap))
		{
			// With several floors, the first pass draws every floor at full range in the
			// background colour. The floor planes are then restored, and clearing is switched off
			// so that the second pass draws the current floor over the first.
			if (this.mapFloors.Length > 1)
			{
				float nearClipPlane = this.mapCameraCamera.nearClipPlane;
				float farClipPlane = this.mapCameraCamera.farClipPlane;
				this.mapCameraCamera.nearClipPlane = 1f;
				this.mapCameraCamera.farClipPlane = 1000f;
				Shader.SetGlobalColor(Shader.PropertyToID("_MapColor"), this.shaderBackgroundColor);
				this.mapCameraCamera.RenderWithShader(this.mapBackgroundShader, "RenderType");
				this.mapCameraCamera.nearClipPlane = nearClipPlane;
				this.mapCameraCamera.farClipPlane = farClipPlane;
				this.mapCameraCamera.clearFlags = CameraClearFlags.Nothing;
			}
			Shader.SetGlobalColor(Shader.PropertyToID("_MapColor"), this.shaderColor);
			this.mapCameraCamera.RenderWithShader(this.mapShader, "RenderType");
		}
		else if (!this.localView)
		{
			// World view drops floor clipping and draws only the map-only layers, then restores
			// the floor clip planes.
			float nearClipPlane = this.mapCameraCamera.nearClipPlane;
			float farClipPlane = this.mapCameraCamera.farClipPlane;
			this.mapCameraCamera.nearClipPlane = 1f;
			this.mapCameraCamera.farClipPlane = 1000f;
			this.mapCameraCamera.cullingMask = Utils.mapOnlyCullMask;
			this.mapCameraCamera.RenderWithShader(this.mapShader, "RenderType");
			this.mapCameraCamera.cullingMask = Utils.mapCullMask;
			this.mapCameraCamera.nearClipPlane = nearClipPlane;
			this.mapCameraCamera.farClipPlane = farClipPlane;
		}
		else
		{
			// The replacement tag is "Nothing", so only objects whose shaders carry that tag are
			// drawn.
			this.mapCameraCamera.RenderWithShader(this.mapShader, "Nothing");
		}
		// Restores clearing for the next call, since the multi-floor pass turned it off.
		this.mapCameraCamera.clearFlags = CameraClearFlags.SolidColor;
	}

	/// <summary>
	/// A new scene resets the map to the lowest floor and finds that scene's floors.
	/// </summary>
	private void OnLevelWasLoaded()
	{
		this.mapFloor = 0;
		this.UpdateClipPlanes();
	}
}
