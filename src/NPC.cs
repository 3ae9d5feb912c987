/*
 * Gives a character its dialog: GetStartDialogKey picks a key from npcName and saved-game flags,
 * and Speak plays it. While the character speaks, it turns its mesh toward the player; otherwise
 * it eases back to the rotation recorded in Start. Once per period it randomly sets the animator
 * bools listed in transitions. Init runs from Start and again from Update until a player is found.
 * For "masterJosh", Init and OnEnable move or destroy the object depending on the level and story
 * flags.
 */
using UnityEngine;
using System.Collections.Generic ;

public class NPC : MonoBehaviour 
{
	/// <summary>
	/// An animator bool parameter, and the chance from 0 to 1 that it is set true at each period.
	/// With proba 0.25, about one period in four sets it.
	/// </summary>
	[System.Serializable]
	public class PossibleTransition
	{
		public string transitionParam ;
		public float proba ;
	}

	/// <summary>
	/// Selects the dialog branch; it must match exactly, except for names containing "studentRoot".
	/// </summary>
	public string npcName = "" ;
	public bool enableTrackPlayer = true ;

	public List<PossibleTransition> transitions = new List<PossibleTransition>();
	
	private GameObject player ;
	private bool trackingPlayer = false ;
	private Quaternion initOrientation ;
	private Quaternion goalOrientation  ;
	private Animator animator ;
	public bool enableSpeakAnim = false ;
	/// <summary>
	/// The parent of the SkinnedMeshRenderer; this object is rotated toward the player, not the
	/// NPC's own transform.
	/// </summary>
	private GameObject skinnedMesh ;
	private float lastTransitionTime = 0.0f ;
	/// <summary>
	/// One second between random animator rolls.
	/// </summary>
	private float periodTransitions = 1.0f ;
	/// <summary>
	/// Filled only for "anays". Speak and StopSpeakToPlayer use it only for that name.
	/// </summary>
	private ParticleSystem[] anaisNotes ;

	/// <summary>
	/// Can run many times, and each run resets lastTransitionTime. In a "thiefGuild" level,
	/// masterJosh is moved to the tutorial frame before "tutorialFinished"; he is destroyed while
	/// "tutorialBoToDo" is set without "tutorialBoDone". In "boDungeon" he is destroyed once
	/// "tutorialBoDone" is set.
	/// </summary>
	void Init()
	{
		player = MasterManager.player ;
		animator = GetComponentInChildren<Animator>() ;
		SkinnedMeshRenderer mesh = GetComponentInChildren<SkinnedMeshRenderer>() ;
		if( mesh != null )
		{
			skinnedMesh = mesh.transform.parent.gameObject ;
		}
		lastTransitionTime = Time.time ;
		if(npcName == "anays")
		{
			anaisNotes = GameObject.Find("anaysMusicNotes").GetComponentsInChildren<ParticleSystem>() ;
		}
		else if(npcName == "masterJosh")
		{
			string levelName = Utils.GetCurrentLevel() ;
			if(levelName.Contains("thiefGuild"))
			{
				if(!SavedGame.Get().story.ContainsKey("tutorialFinished"))
				{
					Utils.MoveAtFrame(gameObject, "frame_instructorTuto") ;
				}
				else if(SavedGame.Get().story.ContainsKey("tutorialBoToDo") && !SavedGame.Get().story.ContainsKey("tutorialBoDone"))
				{
					Destroy( gameObject ) ;
				}
			}
			else if(levelName.Contains("boDungeon") && SavedGame.Get().story.ContainsKey("tutorialBoDone"))
			{
				Destroy( gameObject ) ;
			}
		}
	}

	/// <summary>
	/// Records the rest rotation as it stands after Init has run.
	/// </summary>
	void Start()
	{
		Init() ;
		ReInitOrientation() ;
	}

	public void ReInitOrientation()
	{
		initOrientation = transform.rotation ;
	}

	/// <summary>
	/// An empty key means there is nothing to say.
	/// </summary>
	public bool IsSpeakable()
	{
		return GetStartDialogKey() != "" ;
	}

	/// <summary>
	/// Within each name's branch, the first condition that holds decides the key. Many keys are
	/// returned until the dialogs store holds that same key: "irisStart" is returned until
	/// "irisStart" is present, and then "iris10".
	/// </summary>
	string GetStartDialogKey()
	{
		if( npcName == "reno" )
		{


			// A reno whose parent name contains neither island name gets no key, so it is not
			// speakable.
			if( transform.parent.name.Contains("zephyrIsland"))
			{
				if( !SavedGame.Get().dialogs.ContainsKey("renoHeroHomeStart") )
				{
					return "renoHeroHomeStart";
				}
				else
				{
					return "renoHeroHomeStart2";
				}
			}
			else if( transform.parent.name.Contains("eagleIsland"))
			{
				if( SavedGame.Get().story.ContainsKey("griffonEggFound") )
				{
					return "WellDone" ;
				}
				else
				{
					if( !SavedGame.Get().dialogs.ContainsKey("renoEagleIslandStart") )
					{
						return "renoEagleIslandStart";
					}
					else
					{
						return "renoEagleIsland2" ;
					}
				}
			}
		}
		else if( npcName == "tal" )
		{
			if( !SavedGame.Get().hero.IsMissionComplete("theEgg") )
			{
				return "talBrokenPontoon" ;
			}
			else if( !SavedGame.Get().hero.items[(int)ItemName.Bo].enabled )
			{
				return "talFixedPontoon";
			}
			else if( !SavedGame.Get().dialogs.ContainsKey("talReno4") )
			{
				return "talDefault" ;	
			}
			else if( !SavedGame.Get().dialogs.ContainsKey("talTakening7") )
			{
				return "talSisterAndPackage" ;
			}
			return "talDefault" ;
		}
		else if( npcName == "terry" )
		{
			if( !SavedGame.Get().dialogs.ContainsKey("earthIslandPostIntro") )
			{
				return "earthIslandPostIntro" ;
			}
			else
			{
				return "earthIslandPost" ;
			}
		}
		else if( npcName == "masterJosh" )
		{
			string levelName = Utils.GetCurrentLevel() ;
			// Before "tutorialFinished", this applies in every level, ahead of the level checks.
			if(!SavedGame.Get().story.ContainsKey("tutorialFinished"))
			{
				return "masterJoshFollowBoris" ;
			}
			else if( levelName.Contains("boDungeon") )
			{
				return "masterJoshBoGetOut" ;
			}
			else if( levelName.Contains("waterDungeon") )
			{
				if(!SavedGame.Get().hero.items[(int)ItemName.Fins].enabled)
					return "tutoWaterGetFins1" ;
				else
					return "tutoWaterGetOut1" ;
			}
			else if( levelName.Contains("slingshotDungeon") )
			{
				if(!SavedGame.Get().hero.items[(int)ItemName.Stones].enabled)
					return "tutoSlingshotGetSlingshot1" ;
				else
					return "tutoSlingshotGetOut1" ;
			}
			else if( levelName.Contains("bowDungeon") )
			{
				if(!SavedGame.Get().hero.items[(int)ItemName.Arrow].enabled)
					return "tutoBowGetBow1" ;
				else
					return "tutoBowGetOut1" ;
			}
			else
			{
				if( MasterManager.Get().demoRelease )
				{
					if(!SavedGame.Get().hero.items[(int)ItemName.Bo].enabled)
						return "masterJoshTutorialSelect" ;
					else
						return "masterJoshNoMoreToLearn" ;
				}
				else
				{
					// In the full build, once the contest scene has been seen, any of the six
					// items still missing brings back "masterJoshTutorialSelect". With all six
					// owned, the result is "masterJoshNoMoreToLearn".
					if(!SavedGame.Get().hero.items[(int)ItemName.Bo].enabled)
						return "masterJoshTutorialSelect" ;
					else if( !SavedGame.Get().story.ContainsKey("scene020_globalAqualumsContestSeen"))
						return "masterJoshNoMoreToLearn" ;
					else if(!SavedGame.Get().hero.items[(int)ItemName.Bo].enabled 
						|| !SavedGame.Get().hero.items[(int)ItemName.Fins].enabled 
						|| !SavedGame.Get().hero.items[(int)ItemName.Stones].enabled 
						|| !SavedGame.Get().hero.items[(int)ItemName.Arrow].enabled 
						|| !SavedGame.Get().hero.items[(int)ItemName.Bomb].enabled 
						|| !SavedGame.Get().hero.items[(int)ItemName.Grapple].enabled )
						return "masterJoshTutorialSelect" ;
					else
						return "masterJoshNoMoreToLearn" ;
				}
			}
		}
		else if( npcName == "iris" )
		{
			if( !SavedGame.Get().dialogs.ContainsKey("irisStart") )
			{
				return "irisStart" ;
			}
			else
			{
				return "iris10" ;
			}
		}
		else if( npcName == "lia" )
		{
			if( !SavedGame.Get().hero.IsMissionComplete("theStolenMagnetite") )
			{
				if( !SavedGame.Get().dialogs.ContainsKey("liaThanks") )
				{
					return "liaThanks" ;
				}
				else
				{
					return "liaWorking" ;
				}
			}
			else
			{
				if( !SavedGame.Get().dialogs.ContainsKey("liaBelt1") 
				   && !SavedGame.Get().dialogs.ContainsKey("liaThanksAndBelt") )
				{
					if( !SavedGame.Get().dialogs.ContainsKey("liaThanks") )
					{
						return "liaThanksAndBelt" ;
					}
					else
					{
						return "liaBelt1" ;
					}
				}
				else
				{
					if( !SavedGame.Get().inventory.ContainsKey("silkBelt") )
					{
						return "liaWaitBelt" ;
					}
					else
					{
						return "liaThanksBelt" ;
					}
				}
			}
		}
		else if( npcName == "garance" )
		{
			if( !SavedGame.Get().dialogs.ContainsKey("liaBelt1") 
			   && !SavedGame.Get().dialogs.ContainsKey("liaThanksAndBelt") )
			{
				return "garance1" ;
			}
			else
			{
				if( !SavedGame.Get().inventory.ContainsKey("silkBelt") )
				{
					return "garanceSellBelt" ;
				}
				else
				{
					if( !SavedGame.Get().dialogs.ContainsKey("liaThanksBelt") )
					{
						return "garanceHopeBeltOK" ;
					}
					else
					{
						return "garanceHeard" ;
					}
				}
			}
		}
		else if( npcName == "oldFisherman" )
		{
			// A turtle count of 4 or more counts as done (3 gives false). The two flags choose
			// among four reply pairs.
			bool turtleDone = SavedGame.Get().animals.ContainsKey("turtle") && !(SavedGame.Get().animals["turtle"] < 4) ;
			bool mapDone = SavedGame.Get().story.ContainsKey("pirateArenaMap");
			// Until "oldFisherman1" is in dialogs, that key comes first, whatever the flags say.
			if( (!mapDone && !turtleDone) || !SavedGame.Get().dialogs.ContainsKey("oldFisherman1") )
			{
				if( !SavedGame.Get().dialogs.ContainsKey("oldFisherman1") )
				{
					return "oldFisherman1" ;
				}
				else if( SavedGame.Get().dialogs.ContainsKey("oldFisherman1") )
				{
					return "oldFishermanWaiting" ;
				}
			}
			else if( mapDone && !turtleDone )
			{
				if( !SavedGame.Get().dialogs.ContainsKey("oldFishermanMapOK") )
				{
					return "oldFishermanMapOK" ;
				}
				else
				{
					return "oldFishermanMapOKWaiting" ;
				}
			}
			else if( !mapDone && turtleDone )
			{
				if( !SavedGame.Get().dialogs.ContainsKey("oldFishermanTurtleOK") )
				{
					return "oldFishermanTurtleOK" ;
				}
				else
				{
					return "oldFishermanTurtleOKWaiting" ;
				}
			}
			else
			{
				if( !SavedGame.Get().dialogs.ContainsKey("oldFishermanTurtleMapOK") )
				{
					return "oldFishermanTurtleMapOK" ;
				}
				else
				{
					return "oldFishermanTurtleMapOKWaiting" ;
				}
			}
		}
		else if( npcName == "constructionPanel" )
		{
			return "constructionPanel" ;
		}
		else if( npcName == "rodrig" )
		{
			if( !SavedGame.Get().dialogs.ContainsKey("rodrig0") )
			{
				return "rodrig0" ;
			}
			else
			{
				return "rodrigBack" ;
			}
		}
		else if( npcName == "anays" )
		{
			if(SavedGame.Get().dialogs.ContainsKey("anaysFinal"))
			{
				return "anaysFinalWait" ;
			}
			else if(SavedGame.Get().dialogs.ContainsKey("anaysKey"))
			{
				if(SavedGame.Get().inventory.ContainsKey("anaysRoomKey"))
				{
					return "anaysFinal" ;
				}
				else
				{
					return "anaysKeyWait" ;
				}
			}
			else if(SavedGame.Get().dialogs.ContainsKey("anaysChocolate"))
			{
				if(SavedGame.Get().inventory.ContainsKey("cookies"))
				{
					return "anaysKey" ;
				}
				else
				{
					return "anaysChocolateWait" ;
				}
			}
			else if(SavedGame.Get().dialogs.ContainsKey("anaysDefault"))
			{
				if(SavedGame.Get().inventory.ContainsKey("villaBook"))
				{
					return "anaysChocolate" ;
				}
				else
				{
					return "anaysBookWait" ;
				}
			}
			else
			{
				return "anaysDefault" ;
			}
		}
		else if( npcName == "leonard" )
		{
			if( !SavedGame.Get().dialogs.ContainsKey("leonard1") )
			{
				return "leonard1" ;
			}
			else
			{
				return "leonardBack" ;
			}
		}
		else if( npcName.Contains("studentRoot"))
		{
			// hack a rootX, with X a number -> StudentX
			return "student"+(npcName.Substring("studentRoot".Length));
		}
		else if( npcName == "pianoMan" )
		{
			if( !SavedGame.Get().dialogs.ContainsKey("pianoMan1") )
			{
				return "pianoMan1" ;
			}
			else
			{
				return "pianoManBack" ;
			}
		}
		else if( npcName == "shopMan" )
		{
			return "shopMan1" ;
		}

		return "" ;
	}

	/// <summary>
	/// For "anays", the music-note particles stop while she speaks; StopSpeakToPlayer sets their
	/// rate back to 5.
	/// </summary>
	public void Speak()
	{
		MasterManager.dialogPlayer.Play( GetStartDialogKey() ) ;
		if(npcName == "anays")
		{
			foreach(ParticleSystem p in anaisNotes)
				p.emissionRate = 0.0f ;
		}
	}

	/// <summary>
	/// Turning toward the player and the IsSpeaking bool each depend on their own switch.
	/// </summary>
	public void SpeakToPlayer()
	{
		trackingPlayer = enableTrackPlayer ;
		if( animator != null && enableSpeakAnim )
		{
			animator.SetBool("IsSpeaking", true);
		}
	}

	public void StopSpeakToPlayer()
	{
		trackingPlayer = false ;
		if( animator != null && enableSpeakAnim )
		{
			animator.SetBool("IsSpeaking", false);
		}
		if(npcName == "anays")
		{
			foreach(ParticleSystem p in anaisNotes)
				p.emissionRate = 5.0f ;
		}
	}

	/// <summary>
	/// Leaves five smoke effects stacked at the old spot, 0, 0.36, 0.72, 1.08 and 1.44 units up,
	/// then moves. The rotation is unchanged.
	/// </summary>
	public void TeleportTo( Vector3 pos )
	{
		// begin fx
		for( int i = 0 ; i < 5 ; ++ i )
		{
			Utils.Instantiate( Resources.Load("Prefabs/Effects/Particles/Smoke/zenSmoke"), transform.position + 0.36f * i *  Vector3.up , Quaternion.identity ) ;
		}

		// teleport
		transform.position = pos ;
	}

	void Update () 
	{
		// Runs on every frame outside dialog, so tracking and IsSpeaking are cleared continuously.
		if(GameManager.GetInGameState() != GameManager.InGameState.Dialog)	// sécurité pour remettre le PNJ à sa place initiale (au cas où)
		{
			StopSpeakToPlayer() ;
		}
		// Retries Init while no player was found, and skips the frame if one is still missing.
		if(player == null)
		{
			Init() ;
		}
		if(player == null)
		{
		  	return ;
		}
		if( trackingPlayer )
		{
			Vector3 toPlayer = player.transform.position - transform.position ;
			// Removing the vertical part keeps the turn to a yaw.
			toPlayer = new Vector3(toPlayer.x, 0.0f, toPlayer.z).normalized ;
			goalOrientation.SetLookRotation( toPlayer ) ;
		}
		else
		{
			goalOrientation = initOrientation ;
		}

		if(skinnedMesh != null)
		{				
			// Covers 10% of the remaining angle each frame, so the turn eases in.
			skinnedMesh.transform.rotation = Quaternion.Slerp( skinnedMesh.transform.rotation, goalOrientation, 0.1f ) ;
		}
		if( animator != null)
		{
			// At each period, every transition is reset to false, then set true if its roll r is
			// at most proba. Several can be true at once.
			if( Time.time > lastTransitionTime + periodTransitions )
			{
				foreach( PossibleTransition t in transitions )
				{
					float r = Random.Range( 0.0f, 1.0f ) ;
					animator.SetBool( t.transitionParam, false );
					if( r <= t.proba )
					{
						animator.SetBool( t.transitionParam, true );
					}
				}
				lastTransitionTime = Time.time ;
			}
		}
	}
	
	/// <summary>
	/// Reads the level from the root object's name. "tutoBoEnd" is checked before "tutoShield", so
	/// the disappear frame takes priority.
	/// </summary>
	void OnEnable()
	{
		if(npcName == "masterJosh")
		{
			string levelName = transform.root.name ;
			if(levelName.Contains("boDungeon"))
			{
				if(SavedGame.Get().dialogs.ContainsKey("tutoBoEnd"))
				{
					Utils.MoveAtFrame(gameObject, "frameJoshDisappear") ;
				}
				else if(SavedGame.Get().dialogs.ContainsKey("tutoShield"))
				{
					Utils.MoveAtFrame(gameObject, "frameJoshBo") ;
				}
			}
		}
	}
}
