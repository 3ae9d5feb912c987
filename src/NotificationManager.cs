/*
 * Holds on-screen text state and draws control-help boxes with Unity's immediate-mode GUI. Timed
 * notifications sit in a static list, while hint, help, location and map point are strings; the
 * last two are stamped with Time.time when they change. The Display methods lay out rows of boxes
 * in fractions of Screen.width and Screen.height. Each box is drawn by one of three Draw helpers,
 * which return its width so boxes can be chained sideways. Update runs a short timer that keeps
 * the cut-scene skip help visible, and ClearAll resets the text state at Start and after each
 * level load.
 */
using UnityEngine;
using System.Collections.Generic;

public class NotificationManager : MonoBehaviour {

	private static List<Notif> notifications = new List<Notif>();

    class Notif
    {
        public float time;
        public string notif;
        public Notif(string n, float t)
        {
            time = t;
            notif = n;
        }
    }

    private string hint = string.Empty;
	private string location = string.Empty;
	private string mapPoint = string.Empty;
	private string help = string.Empty;

	private float delay = 10.0f;

	private float locationTime;
	private float mapPointTime;

	private string currentZone;
	private string lastCurrentZone;

	private float timeBeforeCutSceneHelpDisappears;

    // objs
    public GUISkin skin;

    public Texture2D backgroundTex;
    public Texture2D lmbIcon;
    public Texture2D rmbIcon;
    public Texture2D mouseIcon;
    public Texture2D rmbHoldIcon;
    public Texture2D lmbHoldIcon;
    public Texture2D rmbHoldlmbIcon;
    public Texture2D keysIcon;
    public Texture2D shiftIcon;
    public Texture2D spaceIcon;
    public Texture2D tabIcon;
    public Texture2D wheelMenuIcon;

    public Texture2D mapHeroIcon;
    public Texture2D mapAnimalIcon;
    public Texture2D mapFlowerIcon;
    public Texture2D mapGuardIcon;
    public Texture2D mapRobotIcon;
    public Texture2D mapChestIcon;
    public Texture2D mapMagnetiteIcon;
    public Texture2D mapPOIIcon;
    public Texture2D mapPaintingIcon;
    public Texture2D mapActionIcon;
    public Texture2D mapNPCIcon;

    private Localization globalLocalization;

    void Start ()
	{
		// The list is static and would otherwise keep notifications from an earlier instance. The
		// localization must be fetched here before any Display method calls GetLine.
		notifications = new List<Notif>();
		globalLocalization = MasterManager.Get().globalLocalization;
		ClearAll();
	}

	/// <summary>
	/// Returns the component on the object tagged NotificationManager, instantiating the prefab
	/// from Resources when no tagged object exists.
	/// </summary>
	public static NotificationManager Get ()
	{
		GameObject go = GameObject.FindGameObjectWithTag("NotificationManager");

		if (go == null)
		{
			go = Instantiate(Resources.Load("Prefabs/Utils/Managers/notificationManager")) as GameObject;
		}

		return go.GetComponent<NotificationManager>();
	}

	void Update () {

		// A Fire1 press during an escapable cut scene in the Game state restarts a 2 s timer,
		// which then counts down by deltaTime and stops at 0. Pressing at time t keeps the skip
		// help up until t + 2 unless Fire1 is pressed again.
		if (MasterManager.input.GetButtonDown("Fire1") && MasterManager.cutSceneManager.IsPlaying() && GameManager.GetGameState() == GameManager.GameState.Game && CutSceneManager.Get().IsCurrentSceneEscapable())
        {
            timeBeforeCutSceneHelpDisappears = 2.0f;
        }
        timeBeforeCutSceneHelpDisappears -= Time.deltaTime;
        if(timeBeforeCutSceneHelpDisappears < 0.0f)
        {
            timeBeforeCutSceneHelpDisappears = 0.0f;
        }
	}

    public void ClearAll ()
    {
        notifications.Clear();
        hint = string.Empty;
        location = string.Empty;
        mapPoint = string.Empty;
        help = string.Empty;
        locationTime = 0.0f;
        mapPointTime = 0.0f;
    }

	public void AddNotif(string notif)
    {
        notifications.Add(new Notif(notif, Time.time));
    }

    public void SetHint (string h)
    {
        hint = h;
    }

    public void ClearHint ()
    {
        hint = string.Empty;
    }

	public void SetHelp (string h)
	{
		help = h;
	}
	
	public void ClearHelp()
	{
		help = string.Empty;
	}

	/// <summary>
	/// The timestamp moves only when the text changes, so setting the same location every frame
	/// does not restart its timer.
	/// </summary>
	public void SetLocation (string l)
	{
		if (location != l)
		{
			location = l;
			locationTime = Time.time;
		}

	}

	/// <summary>
	/// Same rule as SetLocation: repeating the current map point keeps its original time.
	/// </summary>
	public void SetMapPoint (string l)
	{
		if (mapPoint != l)
		{
			mapPoint = l;
			mapPointTime = Time.time;
		}
	}

    /// <summary>
    /// Lays out pad, icon, pad, label, pad from the left edge x, and returns the total width. The
    /// label width is estimated as 1.8% of screen height per character, so 10 characters at 1080 px
    /// high give 194.4 px. With bh 54 and scale 2, the icon is 108 px square and is centred on the
    /// 54 px bar. Padding adds 3% of screen width.
    /// </summary>
    float DrawIconHelpBox (float x, float y, float bh, Texture2D img, float scale, string text)
    {
		float width = text.Length * 18.0f / 1000.0f * Screen.height;
		float h = bh * scale;
		float p = Screen.width * 0.01f;
		float w = h + width + 3 * p;

		GUI.DrawTexture(new Rect(x, y, w, bh), backgroundTex);
		GUI.DrawTexture(new Rect(x + p, y + bh / 2 - h / 2, h, h), img);
		// Setting the shared skin's label alignment leaves it in place for any later label.
		GUI.skin.label.alignment = TextAnchor.MiddleLeft;
		Utils.OutlinedLabel(new Rect(x + h + 2*p, y, width, bh), text);

        return w;
    }

    /// <summary>
    /// Mirror of DrawIconHelpBox with x as the right edge: the box extends leftward, the icon sits
    /// against the right padding and the label is right-aligned.
    /// </summary>
    float DrawRightIconHelpBox(float x, float y, float bh, Texture2D img, float scale, string text)
    {
		float width = text.Length * 18.0f / 1000.0f * Screen.height;
		float h = bh * scale;
		float p = Screen.width * 0.01f;
		float w = h +  width + 3 * p;


		GUI.DrawTexture(new Rect(x - w,y,w,bh), backgroundTex);
		GUI.DrawTexture(new Rect(x - p - h, y + bh /2 - h / 2, h, h), img);
		GUI.skin.label.alignment = TextAnchor.MiddleRight;
		Utils.OutlinedLabel(new Rect(x - w + p, y, width, bh), text);

        return w;
    }

    /// <summary>
    /// Two icons sit back to back with no gap between them, and padding stays at 3% of screen
    /// width, so w adds both icon sizes.
    /// </summary>
    float DrawDoubleIconHelpBox(float x, float y, float bh, Texture2D img, Texture2D img2, float scale, float scale2, string text)
    {
		float width = text.Length * 18.0f / 1000.0f * Screen.height;
		float h1 = bh * scale;
		float h2 = bh * scale2;
		float p = Screen.width * 0.01f;
		float w = h1 + h2 + width + 3 * p;

		GUI.DrawTexture(new Rect(x, y, w, bh), backgroundTex);
		GUI.DrawTexture(new Rect(x + p, y + bh / 2 - h1 / 2, h1, h1), img);
		GUI.DrawTexture(new Rect(x + p + h1, y + bh / 2 - h2 / 2, h2, h2), img2);
		GUI.skin.label.alignment = TextAnchor.MiddleLeft;
		Utils.OutlinedLabel(new Rect(x + h1 + h2 + 2*p, y, width, bh), text);

        return w;
    }

    void DisplayClimbHelp ()
    {
		int w = Screen.width;
		int h = Screen.height;

		// Rows follow one pattern used across this class: row k starts at (0.08 + 0.01k) * width +
		// 0.05k * height. That is a 5%-height bar plus a 1%-width gap for each row above it.
		DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, keysIcon, 2.0f, globalLocalization.GetLine("helpMove"));
		DrawIconHelpBox(0.01f * w, 0.09f * w + 0.05f * h, 0.05f * h, spaceIcon, 2.0f, globalLocalization.GetLine("helpJump"));
		DrawIconHelpBox(0.01f * w, 0.10f * w + 0.10f * h, 0.05f * h, shiftIcon, 2.0f, globalLocalization.GetLine("helpClimbFall"));
	}

    public void DisplayMapHelp()
    {
		int w = Screen.width;
		int h = Screen.height;

        // Rows start below the top stripe plus a 1%-width margin and are right-aligned at 98% of
        // screen width.
        float hh = StripesManager.stripeLengthFactor * h + 0.01f * w;

        // The three arrays are parallel and must keep the same length and order. An empty key
        // means the entry is always listed; otherwise the inventory must hold that item.
        string[] texts = new string[] { "mapHeroIcon", "mapPOIIcon", "mapNPCIcon", "mapActionIcon", "mapMagnetiteIcon", "mapChestIcon", "mapGuardIcon", "mapRobotIcon", "mapAnimalIcon", "mapFlowerIcon", "mapPaintingIcon" };
        Texture2D[] textures = new Texture2D[] { mapHeroIcon, mapPOIIcon, mapNPCIcon, mapActionIcon, mapMagnetiteIcon, mapChestIcon, mapGuardIcon, mapRobotIcon, mapAnimalIcon, mapFlowerIcon, mapPaintingIcon };
        string[] keys = new string[] { string.Empty, string.Empty, string.Empty, string.Empty, "magnetiteDetector", "chestDetector", "guardDetector", "robotDetector", "animalDetector", "flowerDetector", "paintingDetector" };

        int j = 0;
        for (int i = 0; i < texts.Length; i++)
        {
            if (keys[i] == string.Empty || SavedGame.Get().inventory.ContainsKey(keys[i]))
            {
				// j counts only drawn rows, so skipped entries leave no gap: j = 0 sits at hh +
				// 0.01w, and j = 1 at hh + 0.02w + 0.05h.
				DrawRightIconHelpBox(0.98f * w, hh + 0.01f * (j + 1) * w + 0.05f * (j) * h, 0.05f * h, textures[i], 1.0f, globalLocalization.GetLine(texts[i]));
                j++;
            }
        }
    }
    
	void DisplayTurtleHelp ()
    {
		int w = Screen.width;
		int h = Screen.height;

		DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, shiftIcon, 2.0f, globalLocalization.GetLine("helpTurtleSpeed"));
	}
	
	void DisplayHelp (string help)
    {
		int w = Screen.width;
		int h = Screen.height;

		// The branches are exclusive. The new-mission notice shows only when help matches none of
		// the tutorial keys, and then only with an unread mission during play.
		if (help == "tuto1") {
			DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, mouseIcon, 1.0f, globalLocalization.GetLine("helpLook"));
		} else if (help == "tuto2") {
			DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, keysIcon, 2.0f, globalLocalization.GetLine("helpMove"));
		} else if (help == "tuto3") {
			DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, keysIcon, 2.0f, globalLocalization.GetLine("helpMove"));
			DrawIconHelpBox(0.01f * w, 0.09f * w + 0.05f * h, 0.05f * h, mouseIcon, 1.0f, globalLocalization.GetLine("helpLook"));
		} else if (help == "tuto40") {
			DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, keysIcon, 2.0f, globalLocalization.GetLine("helpMove"));
			DrawIconHelpBox(0.01f * w, 0.09f * w + 0.05f * h, 0.05f * h, spaceIcon, 2.0f, globalLocalization.GetLine("helpJump"));
			DrawIconHelpBox(0.01f * w, 0.10f * w + 0.10f * h, 0.05f * h, shiftIcon, 2.0f, globalLocalization.GetLine("helpCrouch"));
		} else if (help == "tuto4") {
			DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, keysIcon, 2.0f, globalLocalization.GetLine("helpMove"));
			DrawIconHelpBox(0.01f * w, 0.09f * w + 0.05f * h, 0.05f * h, spaceIcon, 2.0f, globalLocalization.GetLine("helpJump"));
			DrawIconHelpBox(0.01f * w, 0.10f * w + 0.10f * h, 0.05f * h, shiftIcon, 2.0f, globalLocalization.GetLine("helpCrouch"));
		} else if (help == "tutoBo") {
			DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, lmbIcon, 1.0f, globalLocalization.GetLine("helpAttack"));
			DrawIconHelpBox(0.01f * w, 0.09f * w + 0.05f * h, 0.05f * h, lmbHoldIcon, 1.0f, globalLocalization.GetLine("helpMegaAttack"));
			DrawIconHelpBox(0.01f * w, 0.10f * w + 0.10f * h, 0.05f * h, shiftIcon, 2.0f, globalLocalization.GetLine("helpBlock"));
		} else if (help == "tutoSlingshot") {
			DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, rmbHoldIcon, 1.0f, globalLocalization.GetLine("helpAim"));
			DrawIconHelpBox(0.01f * w, 0.09f * w + 0.05f * h, 0.05f * h, rmbHoldlmbIcon, 2.0f, globalLocalization.GetLine("helpShoot"));
        }
        else if ( SavedGame.Get().hero.HasUnreadMission() && GameManager.GetGameState() == GameManager.GameState.Game && GameManager.GetInGameState() == GameManager.InGameState.Play){
            DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, tabIcon, 1.0f, globalLocalization.GetLine("newMission"));
        }
	}

    void DisplayMenuHelp ()
    {
		int w = Screen.width;
		int h = Screen.height;

		// Puts the three rows just above the bottom stripe. They span 0.15h plus two 0.01w gaps,
		// so the last one ends at h minus the stripe minus 0.01w, leaving a 1%-width margin.
		float i = h - StripesManager.stripeLengthFactor * h - 0.03f * w - 0.15f * h;

		DrawIconHelpBox(0.01f * w, i, 0.05f * h, keysIcon, 2.0f, globalLocalization.GetLine("helpMenuMove"));
		DrawIconHelpBox(0.01f * w, i + 0.01f * w + 0.05f * h, 0.05f * h, lmbIcon, 1.0f, globalLocalization.GetLine("helpMenuSelect"));
		DrawIconHelpBox(0.01f * w, i + 0.02f * w + 0.10f * h, 0.05f * h, rmbIcon, 1.0f, globalLocalization.GetLine("helpMenuBack"));
	}

    public void DisplayLinkHelp ()
    {
		int w = Screen.width;
		int h = Screen.height;

		// One bottom row ends a 1%-width margin above the screen edge. Boxes are chained left to
		// right: each x is a 1%-width gap per earlier box plus averageWidth, the running sum of
		// widths drawn so far.
		float i = h - 0.01f * w - 0.05f * h;
		float averageWidth = 0.0f;

		if (SavedGame.Get().menu.linkCurrentMenu == MenuSaveData.Menu.Map) {
			averageWidth = DrawDoubleIconHelpBox(0.01f * w, i, 0.05f * h, keysIcon, lmbHoldIcon, 2.0f, 1.0f, globalLocalization.GetLine("helpMenuMove"));
		} else {
			averageWidth = DrawIconHelpBox(0.01f * w, i, 0.05f * h, keysIcon, 2.0f, globalLocalization.GetLine("helpMenuMove"));
			averageWidth += DrawIconHelpBox(0.02f * w + averageWidth, i, 0.05f * h, lmbIcon, 1.0f, globalLocalization.GetLine("helpMenuSelect"));
		}
			averageWidth += DrawIconHelpBox(0.03f * w + averageWidth, i, 0.05f * h, rmbIcon, 1.0f, globalLocalization.GetLine("helpMenuBack"));

		if (SavedGame.Get().menu.linkCurrentMenu == MenuSaveData.Menu.Map) {
			averageWidth += DrawDoubleIconHelpBox(0.04f * w + averageWidth, i, 0.05f * h, spaceIcon, shiftIcon, 2.0f, 2.0f, globalLocalization.GetLine("helpMenuZoom"));
			// The floor hint is added only when the map camera reports more than one floor.
			if (HUDManager.Get().GetComponent<MapCamera>().GetFloorsTotal() > 1) {
				averageWidth += DrawIconHelpBox(0.05f * w + averageWidth, i, 0.05f * h, wheelMenuIcon, 1.0f, globalLocalization.GetLine("helpMenuFloor"));
			}
		}

		if (SavedGame.Get().menu.linkCurrentMenu == MenuSaveData.Menu.Inventory) {

			// The selected inventory index is read against the inventory keys in enumeration
			// order, and an index outside them draws no item help.
			List<string> keys = new List<string>(SavedGame.Get().inventory.Keys);
			if (SavedGame.Get().menu.linkCurrentInventory < 0 || SavedGame.Get().menu.linkCurrentInventory >= keys.Count)
				return;

			// Item help goes to the top-left rows, independent of the bottom row drawn above.
			if (keys[SavedGame.Get().menu.linkCurrentInventory] == "bo") {
				DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, lmbIcon, 1.0f, globalLocalization.GetLine("helpAttack"));
				DrawIconHelpBox(0.01f * w, 0.09f * w + 0.05f * h, 0.05f * h,  lmbHoldIcon, 1.0f, globalLocalization.GetLine("helpMegaAttack"));
				DrawIconHelpBox(0.01f * w, 0.10f * w + 0.10f * h, 0.05f * h, shiftIcon, 2.0f, globalLocalization.GetLine("helpBlock"));
			} else if (keys[SavedGame.Get().menu.linkCurrentInventory] == "slingshot" || keys[SavedGame.Get().menu.linkCurrentInventory] == "bow" || keys[SavedGame.Get().menu.linkCurrentInventory] == "magneticBow") {
				DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, wheelMenuIcon, 1.0f, globalLocalization.GetLine("helpWeaponSelectionMenu"));
				DrawIconHelpBox(0.01f * w, 0.09f * w + 0.05f * h, 0.05f * h, rmbHoldIcon, 1.0f, globalLocalization.GetLine("helpAim"));
				DrawIconHelpBox(0.01f * w, 0.10f * w + 0.10f * h, 0.05f * h, rmbHoldlmbIcon, 2.0f, globalLocalization.GetLine("helpShoot"));
			} else if (keys[SavedGame.Get().menu.linkCurrentInventory] == "bomb" || keys[SavedGame.Get().menu.linkCurrentInventory] == "regenFruit" || keys[SavedGame.Get().menu.linkCurrentInventory] == "grapple") {
				DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, wheelMenuIcon, 1.0f, globalLocalization.GetLine("helpWeaponSelectionMenu"));
				DrawIconHelpBox(0.01f * w, 0.09f * w + 0.05f * h, 0.05f * h, rmbHoldIcon, 1.0f, globalLocalization.GetLine("helpAim"));
				DrawIconHelpBox(0.01f * w, 0.10f * w + 0.10f * h, 0.05f * h, rmbHoldlmbIcon, 2.0f, globalLocalization.GetLine("helpThrow"));
			} else if (keys[SavedGame.Get().menu.linkCurrentInventory] == "flute") {
				DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, wheelMenuIcon, 1.0f, globalLocalization.GetLine("helpWeaponSelectionMenu"));
				DrawIconHelpBox(0.01f * w, 0.09f * w + 0.05f * h, 0.05f * h, rmbHoldIcon, 1.0f, globalLocalization.GetLine("helpPlay"));
				DrawIconHelpBox(0.01f * w, 0.10f * w + 0.10f * h, 0.05f * h, rmbHoldlmbIcon, 2.0f, globalLocalization.GetLine("helpSelectMelody"));
			} else if (keys[SavedGame.Get().menu.linkCurrentInventory] == "apple") {
				DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, wheelMenuIcon, 1.0f, globalLocalization.GetLine("helpWeaponSelectionMenu"));
			}
		}
	}

	public void DisplayWeaponSelectionHelp ()
	{
		int w = Screen.width;
		int h = Screen.height;

		DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, lmbIcon, 1.0f, globalLocalization.GetLine("menuSelectSecondaryWeapon"));
		DrawIconHelpBox(0.01f * w, 0.09f * w + 0.05f * h, 0.05f * h, rmbIcon, 1.0f, globalLocalization.GetLine("helpMenuBack"));
	}

	public void DisplayMusicSelectionHelp ()
	{
		int w = Screen.width;
		int h = Screen.height;

		DrawIconHelpBox(0.01f * w, 0.08f * w, 0.05f * h, lmbIcon, 1.0f, globalLocalization.GetLine("menuSelectSecondaryWeapon"));
		DrawIconHelpBox(0.01f * w, 0.09f * w + 0.05f * h, 0.05f * h, rmbIcon, 1.0f, globalLocalization.GetLine("helpMenuBack"));
	}

	void DisplayCutSceneHelp ()
    {
        // Nothing is drawn once the timer set in Update has run out.
        if (timeBeforeCutSceneHelpDisappears <= 0.0f)
            return;
        
		int w = Screen.width;
		int h = Screen.height;
		
		float i = h - 0.01f * w - 0.05f * h;
		DrawIconHelpBox(0.01f * w, i, 0.05f * h, lmbIcon, 1.0f, globalLocalization.GetLine("helpSkipSequence"));
	}

	public bool IsCutSceneHelpVisible()
	{
		return timeBeforeCutSceneHelpDisappears > 0.0f;
	}

    /// <summary>
    /// Each scene load clears notifications, hint, help, location and map point.
    /// </summary>
    void OnLevelWasLoaded(int level) {
        ClearAll();
    }
}
