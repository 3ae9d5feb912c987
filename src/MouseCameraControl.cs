using UnityEngine;

/// <summary>
/// The main camera: it follows the hero, turned by the camera axes of the input scaled by
/// PlayerPrefs "CameraSensitivity", comes closer when the view is blocked (proximityFactor), blends
/// toward the cutscene camera by cutSceneFactor, and shakes on SetBuzz.
/// </summary>
public class MouseCameraControl : MonoBehaviour
{
	public float distance = 6.0f;
	public float height = 1.8f;
	public float turnSpeed = 180.0f;
	public float minPitch = -30.0f;
	public float maxPitch = 70.0f;

	[HideInInspector]
	public Camera cutSceneCamera;
	[HideInInspector]
	public float cutSceneFactor;
	[HideInInspector]
	public float proximityFactor;
	[HideInInspector]
	public Texture2D screenShot;

	private Camera cameraComponent;
	private float yaw;
	private float pitch = 15.0f;
	private float defaultFov;
	private float fovGoal;
	private float fovSpeed;
	private float blur;

	private Vector3 buzzOrigin;
	private float buzzRange;
	private float buzzPower;
	private float buzzTime;
	private float buzzDuration;
	private float buzzFade;

	void Awake()
	{
		cameraComponent = GetComponent<Camera>();
		defaultFov = cameraComponent.fieldOfView;
		fovGoal = defaultFov;
	}

	/// <summary>
	/// Puts the camera behind the hero at once.
	/// </summary>
	public void InitPosition()
	{
		if (!MasterManager.player)
		{
			return;
		}
		yaw = MasterManager.player.transform.eulerAngles.y;
		pitch = 15.0f;
		Place(0);
	}

	/// <summary>
	/// Follows the hero in play; in the menus and while loading the camera stays where it is.
	/// </summary>
	public void UpdateCamera()
	{
		if (!MasterManager.player || GameManager.GetGameState() != GameManager.GameState.Game)
		{
			return;
		}
		float sensitivity = PlayerPrefs.GetFloat("CameraSensitivity");
		yaw += MasterManager.input.GetAxis("Mouse X") * turnSpeed * sensitivity * Time.deltaTime;
		pitch = Mathf.Clamp(pitch - MasterManager.input.GetAxis("Mouse Y") * turnSpeed * sensitivity * Time.deltaTime, minPitch, maxPitch);
		Place(Time.deltaTime);
	}

	private void Place(float deltaTime)
	{
		Vector3 target = MasterManager.player.transform.position + Vector3.up * height;
		Quaternion rotation = Quaternion.Euler(pitch, yaw, 0);
		Vector3 back = rotation * Vector3.back;
		float d = distance;
		RaycastHit hit;
		if (Physics.Raycast(target, back, out hit, distance, Utils.cameraCastMask))
		{
			d = Mathf.Max(hit.distance - 0.2f, 0.3f);
		}
		proximityFactor = 1.0f - d / distance;
		Vector3 position = target + back * d;

		if (buzzTime < buzzDuration + buzzFade)
		{
			buzzTime += deltaTime;
			float fade = buzzTime < buzzDuration ? 1.0f : 1.0f - (buzzTime - buzzDuration) / buzzFade;
			float attenuation = 1.0f - Mathf.Clamp01(Vector3.Distance(buzzOrigin, target) / buzzRange);
			position += Random.insideUnitSphere * buzzPower * fade * attenuation;
		}

		float fov = Mathf.Lerp(cameraComponent.fieldOfView, fovGoal, fovSpeed);
		fovGoal = Mathf.Lerp(fovGoal, defaultFov, fovSpeed);

		if (cutSceneCamera != null && cutSceneFactor > 0)
		{
			position = Vector3.Lerp(position, cutSceneCamera.transform.position, cutSceneFactor);
			rotation = Quaternion.Slerp(rotation, cutSceneCamera.transform.rotation, cutSceneFactor);
			fov = Mathf.Lerp(fov, cutSceneCamera.fieldOfView, cutSceneFactor);
		}

		transform.position = position;
		transform.rotation = rotation;
		cameraComponent.fieldOfView = fov;
	}

	/// <summary>
	/// Widens or narrows the view toward fov, by speed each update, then eases back.
	/// </summary>
	public void SetFov(float fov, float speed)
	{
		fovGoal = fov;
		fovSpeed = speed;
	}

	public void SetBlur(float level)
	{
		blur = level;
	}

	/// <summary>
	/// Shakes the camera by power for duration, then fades it out over fade; the farther the hero
	/// from origin within range, the weaker.
	/// </summary>
	public void SetBuzz(Vector3 origin, float range, float power, float duration, float fade)
	{
		buzzOrigin = origin;
		buzzRange = range;
		buzzPower = power;
		buzzDuration = duration;
		buzzFade = fade;
		buzzTime = 0;
	}

	public void TakeScreenshot()
	{
		TakeScreenshot(Screen.width, Screen.height);
	}

	public void TakeScreenshot(int width, int height)
	{
		screenShot = new Texture2D(width, height);
		cameraComponent.Render();
	}
}
