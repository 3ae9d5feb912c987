/*
 * Holds the hero's serializable save state: stats and their maxima, distance and jump records, an
 * item table indexed by ItemName, and a mission table. Missions are found by linear scans on their
 * name, and changes to them also update the menu link in SavedGame.Get() and send notices to
 * UIManager. Enabling an item sets its flag in the items table and adds a key to
 * SavedGame.Get().inventory; the string overload may first spawn a hidden pickup at the player.
 * ControlSaveData holds the three item slots and the music choice.
 */
using UnityEngine;
using System.Security.Cryptography;
using System;

/// <summary>
/// One mission's fixed data (who, avatar, where, reward money) plus its progress flags. A
/// default-constructed Mission has a null name and every flag false.
/// </summary>
[System.Serializable]
public struct Mission
{
	public string name;
	public int money;
	public bool enabled;
	public bool done;
	public bool read;
	public bool advertisedNew;
	public float advertisedNewTime;
	public bool advertisedDone;
	public string avatar;
	public string where;
	public string who;
	public string what;
	public int currentWhat;

	/// <summary>
	/// Resets every progress flag, so calling it on a mission in progress discards that progress.
	/// The parameter order is name, who, avatar, where, money, which differs from the field order:
	/// the call for "theEgg" sets who "zoologicalCenter", avatar "reno", where "eagleIsland" and a
	/// reward of 50.
	/// </summary>
	public void Init( string _name, string _who, string _avatar, string _where, int _money )
	{
		name = _name ;
		money = _money;
		avatar = _avatar;
		enabled = false ;
		done = false ;
		read = false;
		advertisedDone = false ;
		advertisedNew = false ;
		advertisedNewTime = -1.0f;
		who = _who;
		where = _where;
		// The what key is built from the name, e.g. "theEgg" gives "theEggWhat".
		what = _name + "What";
		currentWhat = 0;
	}

	/// <summary>
	/// Debug form of name, enabled, read and done, e.g. "theEgg True False False".
	/// </summary>
	public override string ToString()
	{
		return name + " " + enabled + " " + read + " " + done;
	}
}

[System.Serializable]
public class HeroSaveData : System.ICloneable
{
	/// <summary>
	/// The constructor starts each current value at its maximum: life 5, climb force 13, swim force
	/// 30.
	/// </summary>
	public float life;
	public float lifeMax ;
	public float climbForce;
	public float climbForceMax;
	public float swimForce;
	public float swimForceMax;
	public int money ;			 																// update also in PlayerInventory::InitPlayerInventory and MenuInventory::Update
	public float jumpRecord ;
	public float walkedDistance;
	public float climbedDistance;
	public float swimmedDistance;
	public float sailedDistance;
	public bool swimEnabled;

	/// <summary>
	/// Indexed by (int)ItemName, so every ItemName used with it must be below 14.
	/// </summary>
	public Item[] items = new Item[14] ;					// update also in PlayerInventory::InitPlayerInventory and MenuInventory::Update
	/// <summary>
	/// initMissions fills only slots 0 to 10. The other 19 keep a default Mission with a null name,
	/// so name lookups with a non-null name pass over them.
	/// </summary>
	public Mission[] missions = new Mission[30]; 			// don't update elsewhere!

	/// <summary>
	/// Builds a new-game state: stats at maximum, money and jump record at 0, each configured item
	/// disabled, then the mission table.
	/// </summary>
	public HeroSaveData() 
	{
		lifeMax = 5.0f;
		life = lifeMax ;
		climbForceMax = 13.0f;
		climbForce = climbForceMax ;
		swimForceMax = 30;
		swimForce = swimForceMax ;
		money = 0;
		jumpRecord = 0.0f;

		// The None slot gets only a range. EnableItem(string) falls back to this index for unknown
		// names.
		items[(int)ItemName.None].range = 4.0f ;

		items[(int)ItemName.Bo].power = 2.0f ;
		items[(int)ItemName.Bo].enabled = false;
		items[(int)ItemName.Bo].charge = 1.0f;
		items[(int)ItemName.Bo].controlCharge = 1.0f;
		items[(int)ItemName.Bo].range = 4.0f ;
		items[(int)ItemName.Bo].ammo = -1 ;

		items[(int)ItemName.Arrow].range = 30 ;
		items[(int)ItemName.Arrow].power = 5.0f ;
		items[(int)ItemName.Arrow].enabled = false;
		items[(int)ItemName.Arrow].charge = 0.35f;
		items[(int)ItemName.Arrow].controlCharge = 0.05f ;
		items[(int)ItemName.Arrow].prefab = "Prefabs/Items/arrowRoot" ;
		items[(int)ItemName.Arrow].v0 = 30.0f;
		items[(int)ItemName.Arrow].ammoMax = 100 ;

		items[(int)ItemName.Stones].range = 10 ;
		items[(int)ItemName.Stones].enabled = false ;
		items[(int)ItemName.Stones].charge = 0.35f;
        items[(int)ItemName.Stones].controlCharge = 0.05f ;
		items[(int)ItemName.Stones].ammo = -1 ;
		items[(int)ItemName.Stones].prefab = "Prefabs/Items/slingStoneRoot" ;
		items[(int)ItemName.Stones].v0 = 20.0f ;

		items[(int)ItemName.Grapple].range = 20 ;
		items[(int)ItemName.Grapple].enabled = false ;
		items[(int)ItemName.Grapple].charge = 0.5f;
		items[(int)ItemName.Grapple].ammo = -1 ;

		items[(int)ItemName.Bomb].range = 5 ;
		items[(int)ItemName.Bomb].power = 20.0f ;
		items[(int)ItemName.Bomb].enabled = false;
		items[(int)ItemName.Bomb].charge = 0.35f;
		items[(int)ItemName.Bomb].controlCharge = 0.05f;
		items[(int)ItemName.Bomb].prefab = "Prefabs/Items/bomb" ;
		items[(int)ItemName.Bomb].v0 = 15.0f ;
		items[(int)ItemName.Bomb].ammoMax = 20 ;

		items[(int)ItemName.RegenFruit].range = 20 ;
		items[(int)ItemName.RegenFruit].power = 0.0f ;
		items[(int)ItemName.RegenFruit].enabled = false ;
		items[(int)ItemName.RegenFruit].charge = 0.35f;
		items[(int)ItemName.RegenFruit].controlCharge = 0.05f ;
		items[(int)ItemName.RegenFruit].prefab = "Prefabs/Items/regenFruitProjectile" ;
		items[(int)ItemName.RegenFruit].v0 = 20.0f ;
		items[(int)ItemName.RegenFruit].ammoMax = 20 ;

		items[(int)ItemName.Flute].range = 15 ;
		items[(int)ItemName.Flute].power = 0.0f ;
		items[(int)ItemName.Flute].enabled = false;
		items[(int)ItemName.Flute].charge = 0.5f;
		items[(int)ItemName.Flute].prefab = "" ;
		items[(int)ItemName.Flute].ammo = -1 ;
		items[(int)ItemName.Flute].v0 = 20.0f ;

		items[(int)ItemName.MagneticArrow].range = 70 ;
		items[(int)ItemName.MagneticArrow].power = 5.0f ;
		items[(int)ItemName.MagneticArrow].enabled = false;
		items[(int)ItemName.MagneticArrow].charge = 0.35f ;
		items[(int)ItemName.MagneticArrow].controlCharge = 0.05f ;
		items[(int)ItemName.MagneticArrow].prefab = "Prefabs/Items/magneticArrow" ;
		items[(int)ItemName.MagneticArrow].v0 = 40.0f;
		items[(int)ItemName.MagneticArrow].ammoMax = 100 ;

		items[(int)ItemName.Acid].range = 100 ;
		items[(int)ItemName.Acid].power = 10.0f ;
		items[(int)ItemName.Acid].enabled = false;
		items[(int)ItemName.Acid].charge = 0.35f ;
		items[(int)ItemName.Acid].controlCharge = 0.05f ;
		items[(int)ItemName.Acid].prefab = "Prefabs/Items/magneticArrow2" ;
		items[(int)ItemName.Acid].v0 = 40.0f;
		items[(int)ItemName.Acid].ammoMax = 100 ;

		items[(int)ItemName.ConchShell].range = 0 ;
		items[(int)ItemName.ConchShell].power = 0.0f ;
		items[(int)ItemName.ConchShell].enabled = false;
		items[(int)ItemName.ConchShell].charge = 0.5f;
		items[(int)ItemName.ConchShell].prefab = "" ;
		items[(int)ItemName.ConchShell].v0 = 0.0f;
		items[(int)ItemName.ConchShell].ammoMax = 10 ;

		initMissions() ;
	}

	/// <summary>
	/// MemberwiseClone alone would leave both objects sharing the two arrays, so each array is
	/// cloned. Mission is a struct, so mission entries are copied by value and changing one
	/// object's missions does not affect the other's.
	/// </summary>
	public object Clone()
	{
		HeroSaveData clone = (HeroSaveData)this.MemberwiseClone();
		clone.items = (Item[])items.Clone() ;
		clone.missions = (Mission[])missions.Clone() ;

		return clone ;
	}

	/// <summary>
	/// A slot's index here is what EnableMission stores as the menu's current mission link and
	/// passes to UIManager.
	/// </summary>
	private void initMissions()
	{
		missions[0].Init( "heroQuest"               , "lazyHero"                  ,    "lazyHero"      ,    "unknownLocation"        ,  0);
		missions[1].Init( "theEgg"                  , "zoologicalCenter"          ,    "reno"          ,    "eagleIsland"            , 50);
		missions[2].Init( "theBoDojo"               , "masterJosh"                ,    "masterJosh"    ,    "thiefGuild"             ,  0);
		missions[3].Init( "theStolenMagnetite"	   , "god"                  	  	   ,   "god"           ,    "pirateWarehouse"	      , 80) ;
		missions[4].Init( "liasRequest"             , "lia"                       ,    "lia"           ,    "zephyrIsland"           ,  0);
		missions[5].Init( "thePackage"              , "zoologicalCenter"          ,  	 "reno"          ,    "zephyrIsland"           ,  0);
		missions[6].Init( "illAnimals"              , "zoologicalCenter"          ,  	 "reno"          ,    "zephyrIsland"           ,  0);
		missions[7].Init( "collectingFlowers"       , "iris"                      ,  	 "iris"          ,    "allAroundTheWorld"      ,  0);
		missions[8].Init( "thePollutionSource"      , "zoologicalCenter"          ,  	 "reno"          ,    "unknownLocation"        ,  0);
		missions[9].Init( "mickaelsCure"            , "pianoMan"                  ,  	 "pianoMan"      ,    "zephyrIsland"           ,  0);
		missions[10].Init( "houseWork"              , "tal"                       ,  	 "tal"           ,    "zephyrIsland"           ,  0);
	}


	/// <summary>
	/// Acts only on a mission that is not yet enabled, so a repeat call changes nothing. It points
	/// the menu link at that slot and the main menu. "heroQuest" is marked as newly advertised
	/// right here; every other mission is announced through UIManager.SetNewMission.
	/// </summary>
	public void EnableMission( string missionName )
	{
		for( int i = 0 ; i < missions.Length ; ++ i )
		{
			if( missions[i].name == missionName && !missions[i].enabled )
			{
				missions[i].enabled = true ;
				SavedGame.Get().menu.linkCurrentMission = i ;
				SavedGame.Get().menu.linkCurrentMenu = MenuSaveData.Menu.Main;
				if( missionName == "heroQuest" )
				{
					missions[i].advertisedDone = false ;
					missions[i].advertisedNew = true ;
				}
				else
				{
					UIManager.Get().SetNewMission( i ) ;
				}
			}
		}
	}

	/// <summary>
	/// Unlike EnableMission, this runs even if the mission is already enabled. It sets the step to
	/// level, clears advertisedNew and announces the slot again.
	/// </summary>
	public void UpdateMission( string missionName, int level )
	{
		for( int i = 0 ; i < missions.Length ; ++ i )
		{
			if( missions[i].name == missionName  )
			{
				missions[i].enabled = true ;
				missions[i].currentWhat = level ;
				missions[i].advertisedNew = false ;
				UIManager.Get().SetNewMission(i) ; 
			}
		}
	}

	/// <summary>
	/// Counts enabled slots in mi while scanning and returns the m-th one, counting from 0. With
	/// slots 1, 4 and 7 enabled, m = 0 gives missions[1], m = 2 gives missions[7], and m = 3 or a
	/// negative m gives a default Mission. The result is a copy, so editing it leaves the table
	/// unchanged.
	/// </summary>
	public Mission GetEnabledMission( int m )
	{
		int mi = 0 ;
		for( int i = 0 ; i < missions.Length ; ++ i )
		{
			if( missions[i].enabled && m == mi )
			{
				return missions[i] ;
			}
			else if( missions[i].enabled )
			{
				++ mi ;
			}
		}
		return new Mission() ;
	}

	public bool IsMissionEnabled( string missionName )
	{
		for( int i = 0 ; i < missions.Length ; ++ i )
		{
			if( missions[i].name == missionName )
			{
				return missions[i].enabled ;
				
			}
		}
		return false ;
	}

	/// <summary>
	/// Uses the same scan as IsMissionEnabled but reads done; an unknown name gives false.
	/// </summary>
	public bool IsMissionComplete( string missionName )
	{
		for( int i = 0 ; i < missions.Length ; ++ i )
		{
			if( missions[i].name == missionName )
			{
				return missions[i].done ;
			}
		}
		return false ;
	}

	/// <summary>
	/// The !done check makes completion happen once, so the reward is paid only once. Completing
	/// "theEgg" adds 50 to money the first time and nothing after that. It also forces enabled and
	/// read on, without EnableMission's announcement.
	/// </summary>
	public void MissionComplete( string missionName )
	{
		Debug.Log( "mission complete! " + missionName) ;
		for( int i = 0 ; i < missions.Length ; ++ i )
		{
			if( missions[i].name == missionName && !missions[i].done )
			{
				missions[i].enabled = true ;
				missions[i].done = true ;
				missions[i].read = true ;
				if( missions[i].money > 0 )
				{
					money += missions[i].money ;
				}
			}
		}
	}

	/// <summary>
	/// Returns true as soon as one enabled mission has read false. MissionComplete sets read, so
	/// missions completed there are not counted.
	/// </summary>
	public bool HasUnreadMission()
	{
		for( int i = 0 ; i < missions.Length ; ++ i )
		{
			if( missions[i].enabled && !missions[i].read )
			{
				return true ;
			}
		}
		return false ;
	}

	/// <summary>
	/// Maps the text to an ItemName; "slingshot" maps to Stones, and any other unmatched text
	/// leaves None. If the item is not yet enabled and a player exists, it spawns "Prefabs/Items/"
	/// + text + "Item" at the player (e.g. "bo" loads "Prefabs/Items/boItem"). It then calls the
	/// ItemName overload either way.
	/// </summary>
	public void EnableItem( string itemString )
	{
		ItemName itemName = ItemName.None ;
		if( itemString == "bo" )
		{
			itemName = ItemName.Bo ;
		}
		if( itemString == "slingshot" )
		{
			itemName = ItemName.Stones ;
		}
		if( itemString == "arrow" )
		{
			itemName = ItemName.Arrow ;
		}
		if( itemString == "grapple" )
		{
			itemName = ItemName.Grapple ;
		}
		if( itemString == "regenFruit" )
		{
			itemName = ItemName.RegenFruit ;
		}
		if( itemString == "flute" )
		{
			itemName = ItemName.Flute ;
		}
		if( itemString == "magneticArrow" )
		{
			itemName = ItemName.MagneticArrow ;
		}
		if( itemString == "bomb" )
		{
			itemName = ItemName.Bomb ;
		}
		if( itemString == "conchShell" )
		{
			itemName = ItemName.ConchShell ;
		}
		if( itemString == "magneticGauntlet" )
		{
			itemName = ItemName.MagneticGauntlet ;
		}
		if( itemString == "fins" )
		{
			itemName = ItemName.Fins ;
		}

		if( !items[(int)itemName].enabled )
		{
			GameObject player = MasterManager.player ;
			if( player )
			{
				GameObject newItem = Utils.Instantiate( "Prefabs/Items/"+itemString+"Item", player.transform.position, Quaternion.identity ) ;
				if( newItem )
				{
					// The spawned pickup is made invisible and its non-trigger colliders are
					// turned off, so only its triggers stay active.
					newItem.GetComponent<PickableItem>().registerDestruction = false ;
					newItem.GetComponentInChildren<MeshRenderer>().enabled = false ;
					Collider[] cs = newItem.GetComponentsInChildren<Collider>() ;
					foreach( Collider c in cs )
					{
						if( !c.isTrigger )
						{
							c.enabled = false ;
						}
					}
				}
			}
		}

		EnableItem( itemName );
	}
	/// <summary>
	/// Spawns the same hidden pickup as EnableItem(string) when the inventory lacks the music name,
	/// then sets that entry to 1 whether or not it already existed.
	/// </summary>
	public void EnableMusic( string musicString )
	{
		MusicName musicName = MusicName.DayNight ;
		if( musicString == "musicDayNight" )
		{
			musicName = MusicName.DayNight ;
		}

		if( !SavedGame.Get().inventory.ContainsKey( musicString ) )
		{
			GameObject player = MasterManager.player ;
			if( player )
			{
				GameObject newItem = Utils.Instantiate( "Prefabs/Items/"+musicString+"Item", player.transform.position, Quaternion.identity ) ;
				if( newItem )
				{
					newItem.GetComponent<PickableItem>().registerDestruction = false ;
					newItem.GetComponentInChildren<MeshRenderer>().enabled = false ;
					Collider[] cs = newItem.GetComponentsInChildren<Collider>() ;
					foreach( Collider c in cs )
					{
						if( !c.isTrigger )
						{
							c.enabled = false ;
						}
					}
				}
			}
		}

        SavedGame.Get().inventory[musicString] = 1;
	}

	/// <summary>
	/// Sets the flag, then adds the item's inventory key. Some key names differ from the enum:
	/// Arrow adds "bow" and MagneticArrow adds "magneticBow". None and Acid add no key. Each
	/// ContainsKey check keeps Add from running for a key that is already present.
	/// </summary>
	public void EnableItem( ItemName i )
	{
		items[(int)i].enabled = true ;
		Debug.Log("Enable Item "+i) ;
		if( i == ItemName.Bo && !SavedGame.Get().inventory.ContainsKey( "bo" ) )
		{	
			SavedGame.Get().inventory.Add( "bo" , 1 ) ;
		}
		if( i == ItemName.Arrow && !SavedGame.Get().inventory.ContainsKey( "bow" ) )
		{	
			SavedGame.Get().inventory.Add( "bow" , 1 ) ;
		}
		if( i == ItemName.Stones && !SavedGame.Get().inventory.ContainsKey( "slingshot" ) )
		{	
			SavedGame.Get().inventory.Add( "slingshot" , 1 ) ;
		}
		if( i == ItemName.Grapple && !SavedGame.Get().inventory.ContainsKey( "grapple" ) )
		{	
			SavedGame.Get().inventory.Add( "grapple" , 1 ) ;
		}
		if( i == ItemName.RegenFruit && !SavedGame.Get().inventory.ContainsKey( "regenFruit" ) )
		{	
			SavedGame.Get().inventory.Add( "regenFruit" , 1 ) ;
			// Only on the first grant does the regen fruit bring 4 ammo, and it goes to the hero
			// held by SavedGame.Get().
			SavedGame.Get().hero.items[(int)ItemName.RegenFruit].ammo += 4 ;
		}
		if( i == ItemName.Bomb && !SavedGame.Get().inventory.ContainsKey( "bomb" ) )
		{	
			SavedGame.Get().inventory.Add( "bomb" , 1 ) ;
		}
		if( i == ItemName.Flute && !SavedGame.Get().inventory.ContainsKey( "flute" ) )
		{	
			SavedGame.Get().inventory.Add( "flute" , 1 ) ;
		}
		if( i == ItemName.MagneticArrow && !SavedGame.Get().inventory.ContainsKey( "magneticBow" ) )
		{	
			SavedGame.Get().inventory.Add( "magneticBow" , 1 ) ;
		}
		if( i == ItemName.Apple && !SavedGame.Get().inventory.ContainsKey( "apple" ) )
		{	
			SavedGame.Get().inventory.Add( "apple" , 1 ) ;
		}
		if( i == ItemName.ConchShell && !SavedGame.Get().inventory.ContainsKey( "conchShell" ) )
		{	
			SavedGame.Get().inventory.Add( "conchShell" , 1 ) ;
		}
		if( i == ItemName.Fins && !SavedGame.Get().inventory.ContainsKey( "fins" ) )
		{	
			SavedGame.Get().inventory.Add( "fins" , 1 ) ;
		}
		if( i == ItemName.MagneticGauntlet && !SavedGame.Get().inventory.ContainsKey( "magneticGauntlet" ) )
		{	
			SavedGame.Get().inventory.Add( "magneticGauntlet" , 1 ) ;
		}

		if(MasterManager.playerControl != null)
		{
			MasterManager.playerControl.HideHeldItem( i ) ;	// @brief update graphical item IF the character is already initialized - otherwise will be corrected at Init
			MasterManager.playerControl.UpdateGlobalAlpha() ;
		}
	}

	/// <summary>
	/// Debug form; a new game gives "5/5 13/13 0".
	/// </summary>
	public override string ToString()
	{
		return "" + life + "/" + lifeMax + " " + climbForce + "/" + climbForceMax + " " + money ;
	}
}

/// <summary>
/// Stores the equipped item in each of three slots and the chosen music. A new instance has no
/// items equipped and music set to Lia.
/// </summary>
[System.Serializable]
public class ControlSaveData
{
	public ItemName primary    ;
	public ItemName secondary  ;
	public ItemName tertiary   ;
	public MusicName music   ;

	public ControlSaveData() 
	{
		primary = ItemName.None ;
		secondary = ItemName.None ;
		tertiary = ItemName.None ;
		music = MusicName.Lia;
	}
	
	/// <summary>
	/// Every field is an enum, so MemberwiseClone gives a fully independent copy.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
}
