/*
 * Handles a collectable item. It gives the item a random starting orientation, optionally spins
 * it, and removes it if it falls below -2000 or is already recorded as taken. When the player
 * touches it, the item spawns a taken-item effect and sounds, then disables and destroys itself.
 * It also records the pickup in the saved game and applies the item's effect by name: money, ammo,
 * upgrades, unlocked items, control assignments or inventory counts. OnEnable reads the same items
 * record, so taken items do not reappear.
 */
using UnityEngine;

public class PickableItem : MonoBehaviour 
{
	public string nameItem;

	public bool rotate;
	public bool inventoryAdd;
	public float dialogPeriod;
	public bool registerDestruction = true;
	public Mesh takenMesh;
	
	public float scaleTaken = 1.0f;
	public float scaleFirstTaken = 1.0f;

	public bool dialogOnce = true;

	void Start()
	{
		if( nameItem.ToLower().Contains("magnetite") && !nameItem.ToLower().Contains("capsule") )
		{
			// Magnetite, except capsules, is also randomly flipped 0 or 180 degrees about z,
			// because the integer Random.Range(0, 2) returns 0 or 1.
			transform.rotation = Quaternion.Euler(0.0f, Random.Range(0, 360), Random.Range(0, 2) * 180.0f);
		}
		else
		{
			transform.rotation = Quaternion.Euler(0.0f, Random.Range(0, 360), 0.0f);
		}
	}
	
	void Update()
	{
		if( rotate )
		{
			// Spins about world up at 30 degrees per second.
			transform.rotation = Quaternion.Euler(0.0f, Time.deltaTime * 30.0f, 0.0f) * transform.rotation;
		}

		if(transform.position.y < -2000)	{
			Destroy(gameObject);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		// specific case, the player have to see the intro of aqulasm contest
		// (because of music and such story reasons)
		if(nameItem == "flute" && Utils.GetPlayer(other.gameObject) != null && !SavedGame.Get().story.ContainsKey("scene020_globalAqualumsContestSeen"))		{
			MasterManager.dialogPlayer.Play("fluteNo");
			return;
		}

		// basic case : trigger object picked up
		if(Utils.GetPlayer(other.gameObject) != null && GetComponent<Collider>().enabled )
		{
			Debug.Log("trigger enter " + other.gameObject.name);
			
			GameObject go = Utils.Instantiate((GameObject)Resources.Load("Prefabs/Utils/takenItem"));
			MeshRenderer meshRenderer = GetComponentInChildren<MeshRenderer>();
			if(meshRenderer != null)
			{
				Debug.Log("create takenItem " + meshRenderer.gameObject);
				go.GetComponent<TakenItem>().  // mesh
					SetMesh(meshRenderer.gameObject,
					        takenMesh,
					        scaleFirstTaken,
					        scaleTaken,
					        nameItem);
			}
			else
			{
				// A skinned item passes the parent of its skinned renderer's object.
				GameObject skinnedMeshRendererGO = GetComponentInChildren<SkinnedMeshRenderer>().gameObject;
				Debug.Log("create skinned takenItem " + skinnedMeshRendererGO);
				go.GetComponent<TakenItem>().  // skinned mesh
					SetSkinnedMesh(skinnedMeshRendererGO.transform.parent.gameObject,
					               scaleFirstTaken,
					               scaleTaken,
					               nameItem);
			}
			
			// The chime plays only on the first find of this item name. The magnetite sound plays
			// on every pickup.
			if( !SavedGame.Get().story.ContainsKey( nameItem + "Found" ) )
			{
				Utils.Instantiate("Prefabs/Sounds/chimeSound",
				                  transform.position,
				                  Quaternion.identity);
			}

			Utils.Instantiate("Prefabs/Sounds/magnetiteSound",
			                  transform.position,
			                  Quaternion.identity);
			
			// disable ALL colliders
			foreach(Collider c in GetComponents<Collider>())	{
				c.enabled = false;
			}
			
			ParticleSystem ps = GetComponentInChildren<ParticleSystem>();
			if(ps != null)	{
				// The particle system is detached and destroyed after 10 seconds so it outlives
				// the item.
				ps.enableEmission = false;
				ps.transform.parent = null;
				Destroy(ps.gameObject, 10.0f);
			}
			
			// Destroy takes effect at the end of the frame, so the code below still runs with a
			// valid gameObject.
			Destroy(gameObject);					
			if(registerDestruction)			{
				// The destroy marker under the full name makes OnEnable remove this item on a
				// later load.
				if(!SavedGame.Get().items.ContainsKey(Utils.GetFullName(gameObject)))		{
					SavedGame.Get().items.Add(Utils.GetFullName(gameObject),
					                          "destroy");		
				}

				Debug.Log("Adding destroy key " + Utils.GetFullName(gameObject));
			}
			
			if( !SavedGame.Get().story.ContainsKey( nameItem + "Found" ) )
			{
				MasterManager.dialogPlayer.Play( nameItem );
				// The found time is stored as text and parsed back when dialogOnce is false.
				SavedGame.Get().story.Add(nameItem + "Found", "" + SavedGame.Get().playedTime);
				
				if ( nameItem == "bomb" )
				{
					SavedGame.Get().hero.EnableItem( ItemName.Bomb );
					// Together with the bomb branch below, a first bomb ends with 10 ammo, clamped
					// to ammoMax.
					SavedGame.Get().hero.items[(int)ItemName.Bomb].ammo = 9;
				}
			}
			// some item might trigger dialog more tha once but depends on dialogPeriod
			else if(!dialogOnce)			{
				float historyTime = float.Parse(SavedGame.Get().story[nameItem + "Found"]);
				
				// trigger dialog once again!
				if(SavedGame.Get().playedTime > historyTime + dialogPeriod)	{

					SavedGame.Get().dialogs.Remove(nameItem);
					MasterManager.dialogPlayer.Play( nameItem );
					SavedGame.Get().story[nameItem + "Found"] = "" + SavedGame.Get().playedTime;
				}
			}
			
			// The case-insensitive check covers every magnetite variant, capsules included. Money
			// is added only for the exact names below.
			if( nameItem.ToLower().Contains("magnetite") )
			{
				UIManager.Get().SetLastTimeMoneyUse();
			}
			
			if ( nameItem == "magnetite" )
			{
				SavedGame.Get().hero.money += 1;
			}
			
			// A name like map_forest adds the story key forestMap with the value found.
			if ( nameItem.Length >= 4 && nameItem.Substring(0, 4) == "map_")
			{
				string [] splitted = nameItem.Split('_');
				Debug.Log("Story Add " + splitted[1] + "Map");
				SavedGame.Get().story.Add(splitted[1] + "Map", "found");
			}

			if ( nameItem == "blueMagnetite" )
			{
				SavedGame.Get().hero.money += 10;
			}

			if ( nameItem == "redMagnetite" )
			{
				SavedGame.Get().hero.money += 20;
				SavedGame.Get().hero.MissionComplete("theStolenMagnetite");
			}
			
			if ( nameItem == "chocolate" )
			{
				SavedGame.Get().hero.lifeMax += 1;
				SavedGame.Get().hero.life = SavedGame.Get().hero.lifeMax;
			}
			
			if ( nameItem == "regenFruit" )
			{
				SavedGame.Get().hero.items[(int)ItemName.RegenFruit].ammo += 1;
				// Each stackable pickup is clamped to 0 to ammoMax. For example, 48 arrows with a
				// maximum of 50 plus 5 gives 50. The bow and magnetic bow grants below are not
				// clamped.
				SavedGame.Get().hero.items[(int)ItemName.RegenFruit].ammo = Mathf.Clamp(SavedGame.Get().hero.items[(int)ItemName.RegenFruit].ammo, 0, SavedGame.Get().hero.items[(int)ItemName.RegenFruit].ammoMax);
			}
			
			if ( nameItem == "apple" )
			{
				SavedGame.Get().hero.EnableItem( ItemName.Apple );
				SavedGame.Get().hero.items[(int)ItemName.Apple].ammo += 1;
				SavedGame.Get().hero.items[(int)ItemName.Apple].ammo = Mathf.Clamp(SavedGame.Get().hero.items[(int)ItemName.Apple].ammo, 0, SavedGame.Get().hero.items[(int)ItemName.Apple].ammoMax);
			}
			
			if ( nameItem == "arrows" )
			{
				SavedGame.Get().hero.items[(int)ItemName.Arrow].ammo += 5;
				SavedGame.Get().hero.items[(int)ItemName.Arrow].ammo = Mathf.Clamp(SavedGame.Get().hero.items[(int)ItemName.Arrow].ammo, 0, SavedGame.Get().hero.items[(int)ItemName.Arrow].ammoMax);
			}
			
			if ( nameItem == "bomb" )
			{
				SavedGame.Get().hero.items[(int)ItemName.Bomb].ammo += 1;
				SavedGame.Get().hero.items[(int)ItemName.Bomb].ammo = Mathf.Clamp(SavedGame.Get().hero.items[(int)ItemName.Bomb].ammo, 0, SavedGame.Get().hero.items[(int)ItemName.Bomb].ammoMax);
			}
			
			if ( nameItem == "magneticArrow" )
			{
				SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo += 5;
				SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo = Mathf.Clamp(SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo, 0, SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammoMax);
			}
			
			if ( nameItem == "magneticPowder" )
			{
				// Each pickup doubles the climb force maximum and the grapple range, and refills
				// climb force.
				SavedGame.Get().hero.climbForceMax *= 2.0f;
				SavedGame.Get().hero.climbForce = SavedGame.Get().hero.climbForceMax;
				SavedGame.Get().hero.items[(int)ItemName.Grapple].range *= 2.0f;
			}

			if ( nameItem == "bo" )
			{
				SavedGame.Get().hero.EnableItem( ItemName.Bo );
				SavedGame.Get().controls.primary = ItemName.Bo;
			}

			if ( nameItem == "slingshot" )
			{
				SavedGame.Get().hero.EnableItem( ItemName.Stones );
				SavedGame.Get().controls.secondary = ItemName.Stones;
			}

			if ( nameItem == "bow" )
			{
				SavedGame.Get().hero.EnableItem( ItemName.Arrow );
				SavedGame.Get().controls.secondary = ItemName.Arrow;
				SavedGame.Get().hero.items[(int)ItemName.Arrow].ammo += 50;
			}
			
			if ( nameItem == "magneticBow" )
			{
				SavedGame.Get().hero.EnableItem( ItemName.MagneticArrow );
				SavedGame.Get().controls.secondary = ItemName.MagneticArrow;
				SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo += 100;
			}
			
			if ( nameItem == "grapple" )
			{
				SavedGame.Get().hero.EnableItem( ItemName.Grapple );
				SavedGame.Get().controls.secondary = ItemName.Grapple;
				// This sets the range to 40 outright, so magnetic powder doubling done before the
				// grapple is found is replaced.
				SavedGame.Get().hero.items[(int)ItemName.Grapple].range = 40.0f;
			}
			
			if ( nameItem == "flute" )
			{
				SavedGame.Get().hero.EnableItem( ItemName.Flute );
				SavedGame.Get().inventory["musicLia"] = 1;
			}
			
			if ( nameItem == "fins" )
			{
				SavedGame.Get().hero.EnableItem( ItemName.Fins );
			}

			if ( nameItem == "magneticGauntlet" )
			{
				SavedGame.Get().hero.EnableItem( ItemName.MagneticGauntlet );
			}
			
			if ( nameItem == "link" )
			{
				SavedGame.Get().inventory.Add("link", 1);
			}

			if ( nameItem == "griffonEgg" )
			{
				SavedGame.Get().inventory.Add("griffonEgg", 1);
			}
			
			if ( nameItem == "captainKey" )
			{
				SavedGame.Get().inventory.Add("captainKey", 1);
			}
			
			if ( nameItem == "captainKey2" )
			{
				SavedGame.Get().inventory.Add("captainKey2", 1);
			}
			
			if ( nameItem == "robotKey" )
			{
				SavedGame.Get().inventory.Add("robotKey", 1);
			}
			
			if ( nameItem == "robotKey2" )
			{
				SavedGame.Get().inventory.Add("robotKey2", 1);
			}
			
			if ( nameItem == "guardKey" )
			{
				SavedGame.Get().inventory.Add("guardKey", 1);
			}

			if ( nameItem == "magnetiteCapsule" )
			{
				// The count starts at 1 on the first pickup and increments after that.
				if(!SavedGame.Get().inventory.ContainsKey(nameItem))
				{
					SavedGame.Get().inventory[nameItem] = 1;
				}
				else
				{
					SavedGame.Get().inventory[nameItem] += 1;
				}
			}
			
			// These names, or any item with inventoryAdd set, are counted in the inventory the
			// same way.
			if( nameItem == "villaBook" || nameItem == "villaKey" ||
			   nameItem == "cookies" || inventoryAdd )
			{
				if(!SavedGame.Get().inventory.ContainsKey(nameItem))
				{
					SavedGame.Get().inventory[nameItem] = 1;
				}
				else
				{
					SavedGame.Get().inventory[nameItem] += 1;
				}
			}
		}
	}

	void OnEnable()
	{
		if( SavedGame.Get().items.ContainsKey( Utils.GetFullName(gameObject) ) )
		{
			Destroy(gameObject);
		}
	}
	
	void OnDestroy()
	{
	}
}
