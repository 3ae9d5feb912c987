/*
 * Holds the HUD's textures, eases the shown money toward the saved money, and in the link or
 * weapon menu turns stick and button input into a cursor index, padId. Update must be reading live
 * input each frame, and vertical and horizontal keep the previous axis values so that one push
 * moves the cursor one step. Get finds this manager by tag or creates it from a prefab. The
 * drawing helpers scale coordinates by w. GetPlayerActionName turns the player's current action
 * into a localized label.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class HUDManager : MonoBehaviour {
	public GUISkin skin;
	public Texture2D linkBackground;
	public Texture2D lifeTex;
	public Texture2D forceTex;
	public Texture2D backgroundTex;
	public Texture2D barBackgroundTex;
	public Texture2D swimTex;
	public Texture2D selectedBackgroundTex;
	public Texture2D avatarCircle;
	public Texture2D moneyCircle;
	public Texture2D primaryCircle;
	public Texture2D secondaryCircle;
	public Texture2D avatarIcon;
	public Texture2D moneyIcon;
	public Texture2D swordIcon;
	public Texture2D stoneIcon;
	public Texture2D arrowIcon;
	public Texture2D boIcon;
	public Texture2D actionIcon;
	public Texture2D grapleIcon;
	public Texture2D bombIcon;
	public Texture2D regenFruitIcon;
	public Texture2D appleIcon;
	public Texture2D fluteIcon;
	public Texture2D magneticIcon;
	public Texture2D validIcon;
	public Texture2D newMailIcon;
	public Texture2D musicLiaIcon;
	public Texture2D musicSleepIcon;
	public Texture2D musicHiddenIcon;
	public Texture2D musicResonnanceIcon;
	public Texture2D musicGrowIcon;
	public Texture2D musicDayNightIcon;
	public Texture2D mapAvatarIcon;
	public Texture2D mapGuardIcon;
	public Texture2D mapNPCIcon;
	public Texture2D mapAnimalIcon;
	public Texture2D mapPointIcon;
	public Texture2D mapActionIcon;
	public GameObject clickSound;
	public Texture2D lmbIcon;
	public Texture2D rmbIcon;
	public Texture2D keysIcon;
	public Texture2D shiftIcon;
	public Texture2D spaceIcon;
	public Texture2D wheelBackground;
	public Texture2D gauntletIcon;
	public Texture2D finsIcon;

	/// <summary>
	/// padId is the cursor index in the range 0 to padIdMax. Indices form groups of padIdHIncr
	/// consecutive values: horizontal input jumps between groups and vertical input cycles inside
	/// one. padIdHIncr must stay nonzero because Update divides by it and takes the modulo by it.
	/// </summary>
	int padId;
	int padIdMax = 5;
	int padIdHIncr = 1;
	float vertical;
	float horizontal;
	bool click;
	bool backClick;
	bool weaponMenu;
	float offset;
	int weaponSelection = -1;
	int musicSelection = -1;

	public Dictionary<string, int> flowerPrices = new Dictionary<string, int>();

	/// <summary>
	/// Pairs a localization key with the link menu page it opens.
	/// </summary>
	struct LinkMenuItem{
		public string localisationLine;
		public MenuSaveData.Menu menu;
		public LinkMenuItem(string line, MenuSaveData.Menu m){
			localisationLine = line;
			menu = m;
		}
	}

	/// <summary>
	/// Keeps the money of every Flower-type prefab, keyed by item name; a repeated name keeps
	/// the last one loaded. Each asset in that folder must be a GameObject, since the direct cast
	/// throws otherwise.
	/// </summary>
	void InitFlowerList() {
		UnityEngine.Object[] objs = Resources.LoadAll("Prefabs/Nature/Flowers");
		foreach (UnityEngine.Object obj in objs) {
			GameObject go = (GameObject)obj;
			CollectibleItem item = go.GetComponent<CollectibleItem>();
			if (item != null) {
				if (item.type == CollectibleItem.CollectibleType.Flower) {
					flowerPrices[item.nameItem] = item.money;
					Debug.Log(item.nameItem + " : " + item.money);
				}
			}
		}
	}

	float currentMoneyDisplay;
	private Localization globalLocalization;

	/// <summary>
	/// SavedGame and MasterManager must be ready before this wakes. The money display starts equal
	/// to the saved money so it does not count up from zero.
	/// </summary>
	void Awake(){
		currentMoneyDisplay = SavedGame.Get().hero.money;
		globalLocalization = MasterManager.Get().globalLocalization;
		InitFlowerList();
	}

	/// <summary>
	/// Returns the component on the object tagged HUDManager, instantiating the manager prefab from
	/// Resources when none is found.
	/// </summary>
	public static HUDManager Get(){
		GameObject go  = GameObject.FindGameObjectWithTag("HUDManager");
		if(go == null)
			go = GameObject.Instantiate(Resources.Load("Prefabs/Utils/Managers/hudManager")) as GameObject;
		return go.GetComponent<HUDManager>();
	}

	/// <summary>
	/// All four values are multiplied by w, width and height alike, so sizes given in these units
	/// keep their proportions.
	/// </summary>
	void DrawTexture(float x, float y, float w_, float h_, Texture2D tex){
		GUI.DrawTexture(new Rect(x*this.w, y*this.w, w_*this.w, h_*this.w), tex);
	}

	/// <summary>
	/// Draws a square of side 2r centred on (x, y), in the same w-scaled units.
	/// </summary>
	void DrawTextureCenter(float x, float y, float r, Texture2D tex){
		GUI.DrawTexture(new Rect((x-r)*this.w, (y-r)*this.w, r*2*this.w, r*2*this.w), tex);
	}

	/// <summary>
	/// Draws the same centred square in raw screen pixels, with no scaling.
	/// </summary>
	void DrawTextureCenterAbsolute(float x, float y, float r, Texture2D tex){
		GUI.DrawTexture(new Rect(x-r, y-r, r*2, r*2), tex);
	}

	/// <summary>
	/// The arrows, bombs, regen fruits and magnetic arrows show their ammo beside the icon.
	/// </summary>
	void DrawItem(ItemName item, Vector3 icon, Rect text){
		// Each item is tested separately, so an item with no branch here draws nothing.
		if(item == ItemName.Bo){
			DrawTextureCenter(icon.x, icon.y, icon.z, boIcon);
		}
		if(item == ItemName.Arrow){
			DrawTextureCenter(icon.x, icon.y, icon.z, arrowIcon);
			GUI.Label(text, "" + SavedGame.Get().hero.items[(int)ItemName.Arrow].ammo);
		}
		if(item == ItemName.Stones){
			DrawTextureCenter(icon.x, icon.y, icon.z, stoneIcon);
		}
		if(item == ItemName.Grapple){
			DrawTextureCenter(icon.x, icon.y, icon.z, grapleIcon);
		}
		if(item == ItemName.Bomb){
			DrawTextureCenter(icon.x, icon.y, icon.z, bombIcon);
			GUI.Label(text, "" + SavedGame.Get().hero.items[(int)ItemName.Bomb].ammo);
		}
		if(item == ItemName.RegenFruit){
			DrawTextureCenter(icon.x, icon.y, icon.z, regenFruitIcon);
			GUI.Label(text, "" + SavedGame.Get().hero.items[(int)ItemName.RegenFruit].ammo);
		}
		if(item == ItemName.Flute){
			DrawTextureCenter(icon.x, icon.y, icon.z, fluteIcon);
		}
		if(item == ItemName.MagneticArrow){
			DrawTextureCenter(icon.x, icon.y, icon.z, magneticIcon);
			GUI.Label(text, "" + SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo);
		}
	}

	void Update(){
		// The display moves 0.5 per frame toward the saved money, comparing its truncated value.
		// Example: money 8 and display 10 give 9.5, then 9, then 8.5; (int)8.5 equals 8, so it
		// stops at 8.5.
		if((int)currentMoneyDisplay < SavedGame.Get().hero.money)
			currentMoneyDisplay+=0.5f;
		else if((int)currentMoneyDisplay > SavedGame.Get().hero.money)
			currentMoneyDisplay-=0.5f;

		// The money animation runs in every state, but menu input is read only in the link or
		// weapon menu during play.
		if(GameManager.GetGameState() != GameManager.GameState.Game
		   || (GameManager.GetInGameState() != GameManager.InGameState.LinkMenu
			&& GameManager.GetInGameState() != GameManager.InGameState.WeaponMenu))
			return;

		// Button presses are kept in fields for the rest of the frame.
		click = MasterManager.input.GetButtonDown("Fire1");
		backClick = MasterManager.input.GetButtonDown("Fire2");
		weaponMenu = MasterManager.input.GetButtonDown("Item Menu");
		bool switchDrag = false;

		// Compared with last frame's axis, stored at the end of Update, so one push moves one step
		// instead of one per frame. Moving right adds a whole group and wraps to the same row of
		// the first group.
		if(MasterManager.input.GetAxisRaw("Horizontal") > 0.5f
		   && horizontal <= 0.5f){
			switchDrag = true;
			padId+=padIdHIncr;
			if(padId >= padIdMax && padIdMax > 0)
				padId = padId % padIdHIncr;
		}

		if(MasterManager.input.GetAxisRaw("Horizontal") < -0.5f
		   && horizontal >= -0.5f){
			switchDrag = true;
			// Moving left keeps the row pad. On underflow it goes to the last group, or to the one
			// before if the last group is too short to have that row. Example with padIdMax 8 and
			// padIdHIncr 3: padId 1 gives 7, and padId 2 gives 5.
			int pad = padId % padIdHIncr;
			padId-=padIdHIncr;
			if(padId < 0)
			{
				if(padIdMax % padIdHIncr > pad)
					padId = (padIdMax / padIdHIncr) * padIdHIncr + pad;
				else
					padId = (padIdMax / padIdHIncr - 1) * padIdHIncr + pad;
			}
		}

		if(MasterManager.input.GetAxisRaw("Vertical") > 0.5f
		   && vertical <= 0.5f){
			switchDrag = true;
			// min and max bound the current group. With padIdMax 5 and padIdHIncr 1 each group is
			// a single index, so vertical input leaves padId unchanged.
			int min = (padId / padIdHIncr) * padIdHIncr;
			int max = Math.Min((padId / padIdHIncr + 1) * padIdHIncr, padIdMax);
			// Up steps back and wraps to the group's last index.
			padId--;
			if(padId < min)
				padId = max-1;
		}

		if(MasterManager.input.GetAxisRaw("Vertical") < -0.5f
		   && vertical >= -0.5f){
			switchDrag = true;
			int min = (padId / padIdHIncr) * padIdHIncr;
			int max = Math.Min((padId / padIdHIncr + 1) * padIdHIncr, padIdMax);

			// Down steps forward and wraps to the group's first index.
			padId++;
			if(padId == max)
				padId = min;
		}

		if(GameManager.GetInGameState() == GameManager.InGameState.LinkMenu &&
		   SavedGame.Get().menu.linkCurrentMenu == MenuSaveData.Menu.Map)
			switchDrag = false;

		vertical = MasterManager.input.GetAxisRaw("Vertical");
		horizontal = MasterManager.input.GetAxisRaw("Horizontal");
	}

	float w;
	float h;

	/// <summary>
	/// Starts from "use" and overwrites it with the key for the matched action. An action with no
	/// branch keeps "use".
	/// </summary>
	string GetPlayerActionName(Action playerAction, GameObject playerActionObject){
		string actionText = globalLocalization.GetLine("use");
		if(playerAction == Action.OpenChest || playerAction == Action.OpenDoor 
			|| playerAction == Action.OpenDoorFromOtherSide)
			actionText = globalLocalization.GetLine("open");
		
		if(playerAction == Action.OpenSwitch)
			actionText = globalLocalization.GetLine("activate");

		if(playerAction == Action.Save)
			actionText = globalLocalization.GetLine("save");
		
		if(playerAction == Action.Speak)
			actionText = globalLocalization.GetLine("speak");
		
		if(playerAction == Action.Look){
			actionText = globalLocalization.GetLine("look");
			// For Look, the TextLauncher is read from the parent of playerActionObject.
			// "lookClosely" is chosen only when its prerequisite dialog key is non-empty and
			// already present in the saved dialogs.
			TextLauncher text = playerActionObject.transform.parent.gameObject.GetComponent<TextLauncher>();
			if(text == null)
				Debug.Log("No Text Component in "+Utils.GetFullName(playerActionObject));
			
			if(text != null && text.prerequisiteDialogKey != string.Empty && SavedGame.Get().dialogs.ContainsKey(text.prerequisiteDialogKey)){
				actionText = globalLocalization.GetLine("lookClosely");
			}
		}
		
		if(playerAction == Action.Turtle){
			actionText = globalLocalization.GetLine("callTurtle");
		}
		
		if(playerAction == Action.Swim){
			actionText = globalLocalization.GetLine("leaveTurtle");
		}
		
		if(playerAction == Action.LoadLevel){
			// The level name is itself a localization key.
			actionText = globalLocalization.GetLine("loadLevelTo")+" "+globalLocalization.GetLine(playerActionObject.GetComponent<LevelLoader>().levelName);
		}
		
		if(playerAction == Action.ActivateEnergySource){
			// The energy source supplies its own localization key.
			actionText = globalLocalization.GetLine(playerActionObject.GetComponent<EnergySource>().GetActionNameKey());
		}

		return actionText;
	}

	/// <summary>
	/// Stores the chosen mission and sends the link menu back to its main page.
	/// </summary>
	public void SetCurrentMission(int m) {
		SavedGame.Get().menu.linkCurrentMission = m;
		SavedGame.Get().menu.linkCurrentMenu = MenuSaveData.Menu.Main;
	}
}
