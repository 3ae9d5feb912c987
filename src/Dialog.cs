/*
 * Holds one conversation loaded from tab-separated text as a table from node key to that line's
 * fields, and walks through it one node at a time. LoadFromString fills the table and picks a
 * start node. SetCurrentKey moves to a node, finds the speaker's scene object and rebuilds the
 * answer lists. ParseAnswers reads those lists from the node's own fields or, when the next field
 * is "special", lets SpecialParseAnswers build them from saved-game progress. Next reads the
 * chosen answer's quit flag before moving on. Only SetCurrentKey fills the answer lists, so after
 * LoadFromString alone they keep whatever they held before.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class Dialog
{
	private string currentKey;
	private string firstKey;
	/// <summary>
	/// Scene object of the current speaker, refreshed on every node change; it is null when
	/// GameObject.Find matches nothing.
	/// </summary>
	private GameObject character;
	/// <summary>
	/// Maps a node key to the remaining tab fields of its line: 0 speaker, 1 line key, 2
	/// '|'-separated nexts, 3 quits, 4 actions, 5 conditions, and an optional 6 camera key.
	/// </summary>
	private Dictionary<string, List<string>> dialog = new Dictionary<string, List<string>>();
	/// <summary>
	/// Parallel per-answer lists for the current node, where index i in each list describes the
	/// same answer; ParseAnswers rebuilds them on each node change.
	/// </summary>
	private List<string> answerKeys = new List<string>();
	private List<string> answerNexts = new List<string>();
	private List<string> answerActions = new List<string>();
	private List<string> answerQuits = new List<string>();
	private List<string> answerConditions = new List<string>();
	/// <summary>
	/// Indices of the current node's answers whose condition holds right now.
	/// </summary>
	private List<int> activatedAnswers = new List<int>();

	public void LoadFromString(string dialogString)
	{
		List<string> tmpList = new List<string>( dialogString.Split( new char[] {'\r','\n'}, StringSplitOptions.RemoveEmptyEntries) );	// splits in lines removes empty lines
		tmpList.RemoveAt(0);	// removes title line
		
		foreach( string line in tmpList)
		{
			// The first tab field is the node key and the rest are stored as that node's fields.
			string[] fields = line.Split( '\t' );
			string key = fields[0];
			List<string> rest = new List<string>( fields );
			rest.RemoveAt(0);

			key = key.Replace( " ",string.Empty );	// careful as "this follows" won't work anymore, but this also enables to write "XXX XXX XXX2" hat will never be accessed

			// Strips spaces from the speaker and line key only, so each line needs at least three
			// tab fields here.
			for (int i=0; i<2; i++)
				rest[i] = rest[i].Replace( " ",string.Empty );	// careful as "this follows" won't work anymore, but this also enables to write "XXX XXX XXX2" hat will never be accessed
			
			// Empty keys, such as a line starting with a tab, are skipped without a message, while
			// a duplicate key keeps the first line and logs an error.
			if( !dialog.ContainsKey(key) && key!=string.Empty )
				dialog.Add( key,rest );
			else if (key != string.Empty)
				Debug.LogError( "Dialog key already exists : " + key );
		}
		
		// The start node is the first key the dictionary enumerates; text with no data lines
		// leaves the table empty, and this indexing then throws.
		firstKey = new List<string>(dialog.Keys)[0];
		currentKey = firstKey;
		// Only the speaker object is refreshed here; no answers are parsed.
		UpdateGameObjectCharacter();
	}

	// return all character ids, eg. rodrigPort
	public List<string> GetAllCharacterKeys()
	{
		// Collects each distinct speaker field (field 0) in the order the nodes are enumerated,
		// without the terry remapping that GetCharacter does.
		List<string> l = new List<string>();

		List<string> allKeys = new List<string> (dialog.Keys);
		
		foreach (string key in allKeys) {
			string s = dialog [key] [0];
			if( !l.Contains(s))
				l.Add(s);
		}
		
		
		return l;
	}

	
	public string GetFirstKey()
	{
		return firstKey;
	}
	
	public string GetCurrentKey()
	{
		return currentKey;
	}

	public string GetCharacter()
	{
		if ( dialog.ContainsKey( currentKey ) )
		{
			// For speaker "terry" the name depends on the level: thiefGuild gives eddy,
			// pirateWarehouse gives garry, aqualums gives barry, and any other level keeps terry.
			if (dialog [currentKey] [0] == "terry") {
                string c = Utils.GetCurrentLevel();
                
                if (c == "thiefGuild")
                {
                    return "eddy";
                } else if (c == "pirateWarehouse") {
                    return "garry";
                } else if (c == "aqualums") {
                    return "barry";
                }
                return dialog[currentKey][0];
            } else {
				return dialog[currentKey][0];
            }
        }
		else
			return string.Empty;
	}


	public GameObject GetGameObjectCharacter()
	{
		return character;
	}
	
	public void UpdateGameObjectCharacter()
	{
		// Looks up the object named "dialogId_" plus the speaker, for example "dialogId_eddy" for
		// a terry node in thiefGuild.
		character = GameObject.Find("dialogId_" + GetCharacter());
    }

	public string GetLineKey()
	{
		if ( dialog.ContainsKey(currentKey) )
			return dialog[currentKey][1];
		else
			return string.Empty;
	}
	
	public string GetCameraKey()
	{
        // The camera key is the seventh field, so lines with fewer fields give an empty string.
        if (dialog.ContainsKey(currentKey) && dialog[currentKey].Count >= 7)
            return dialog[currentKey][6];
        else
            return string.Empty;
    }
	
	public void SetCurrentKey( string newKey )
	{
		// An empty or unknown key leaves the node and its answers unchanged, so an answer with an
		// empty next keeps the dialog on its node.
		if( newKey != string.Empty && dialog.ContainsKey( newKey ))
		{
			currentKey = newKey;
			UpdateGameObjectCharacter();
			ParseAnswers();
		}
	}

	private bool HasFlowers()
	{
		// True when some flower type is owned with a positive count and fewer have been sold than
		// owned; for example, rose with 3 owned and 2 sold gives true, and with 3 sold gives
		// false.
		Dictionary<string, int> flowers = SavedGame.Get ().flowers;
		Dictionary<string, int> soldflowers = SavedGame.Get ().soldFlowers;
		List<string> keys = new List<string> (flowers.Keys);
		Debug.Log ("check flowers");
		for (int i = 0; i < keys.Count; i++) {
			if( flowers[keys[i]] > 0 )
				if (!soldflowers.ContainsKey (keys [i]) || soldflowers [keys [i]] < flowers [keys [i]])
					return true;
		}
		Debug.Log ("check flowers : false");
		return false;
	}
	
	private bool GetAnswerCondition( int nb )
	{
		if (nb >= answerConditions.Count )
			return true;
		
		// A condition is a space-separated series of "kind value" pairs that must all hold, for
		// example "story a notItems b". An index past the condition list counts as met.
		string[] getConditions = answerConditions[nb].Split(' ');
		bool stillTrue = true;
		bool isTrue;
		int decal = 0;
		
		// The step is two tokens, except that inventoryEq sets decal so its three tokens, as in
		// "inventoryEq coin 2", are stepped over together. hasFlowers and hasntFlowers take no
		// value but still advance by two.
		for(int i=0; i<getConditions.Length; i+=(2+decal))
		{
			isTrue = false;
			decal = 0;
            // An empty token, as an empty condition string produces, counts as met; an
            // unrecognised kind leaves isTrue false and fails the whole condition.
            if ( getConditions [i] == string.Empty)
                isTrue = true;
            else if (getConditions [i] == "story" )
				isTrue = SavedGame.Get().story.ContainsKey( getConditions[i+1] );
            else if(getConditions[i] == "items" )
				isTrue = SavedGame.Get().items.ContainsKey( getConditions[i+1] );
			else if(getConditions[i] == "notItems" )
				isTrue = !SavedGame.Get().items.ContainsKey( getConditions[i+1] );
			else if(getConditions[i] == "dialog" )
				isTrue = SavedGame.Get().dialogs.ContainsKey( getConditions[i+1] );
			else if(getConditions[i] == "notDialog" )
				isTrue = !SavedGame.Get().dialogs.ContainsKey( getConditions[i+1] );
			else if(getConditions[i] == "inventory" )
				isTrue = SavedGame.Get().inventory.ContainsKey( getConditions[i+1] );
			else if(getConditions[i] == "notInventory" )
				isTrue = !SavedGame.Get().inventory.ContainsKey( getConditions[i+1] );
			else if(getConditions[i] == "hasFlowers" )
				isTrue = HasFlowers();
			else if(getConditions[i] == "hasntFlowers" )
				isTrue = !HasFlowers();
			else if(getConditions[i] == "inventoryEq" )
			{
				isTrue = SavedGame.Get().inventory.ContainsKey( getConditions[i+1] ) &&
						 SavedGame.Get().inventory[getConditions[i+1]] == int.Parse( getConditions[i+2] );
				decal = 1;
			}
			else if(getConditions[i] == "mission" )
				isTrue = SavedGame.Get().hero.IsMissionEnabled( getConditions[i+1] );
			else if(getConditions[i] == "missioncomplete" )
				isTrue = SavedGame.Get().hero.IsMissionComplete( getConditions[i+1] );
			
			stillTrue = stillTrue && isTrue;
		}
		
		return stillTrue;
	}
		
	// parse all \t answers into nexts, keys, actions and condtions
	private void ParseAnswers()
	{
		// Clears all six lists first; the normal branch then replaces quits, actions and
		// conditions outright.
		answerActions.Clear();
		answerNexts.Clear();
		answerKeys.Clear();
		answerQuits.Clear();
		answerConditions.Clear();
		activatedAnswers.Clear();
		
		string[] getNexts = dialog[currentKey][2].Split('|');
        // A lone "special" next hands answer building to SpecialParseAnswers, which fills five
        // lists in step, and activation then runs over answerKeys.
        if (getNexts.Length == 1 && getNexts[0] == "special")
        {
            SpecialParseAnswers();

            for (int i = 0; i < answerKeys.Count; i++)
                if (GetAnswerCondition(i))
                    activatedAnswers.Add(i);
        } else {
            foreach (string next in getNexts)
            {
                // Each next is "nextKey answerKey": "nodeB textB" leads to nodeB and shows text
                // key textB. Entries of three or more words add nothing.
                string[] ss = next.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);   // splits  info into a & b
                if (ss.Length == 1)	// if no "a b", it means no key...
                {
                    // With a single bare next, answerKeys stays empty, so GetAnswersCount returns
                    // 0 while GetAnswerNext(0) still gives the next node.
                    if (getNexts.Length == 1)
                    {  // if only one next, doesn't add key so that it becomes an auto-next
                        answerNexts.Add(ss[0]);
                    }
                    else
                    {	// if multiples next, doesn't add anything so that answers are just nice (one line each)
                        answerNexts.Add(ss[0]);
                        answerKeys.Add(string.Empty);
                    }
                }
                else if (ss.Length == 2)
                {
                    answerNexts.Add(ss[0]);
                    answerKeys.Add(ss[1]);
                }
            }

            // Quits, actions and conditions line up with nexts by '|' position; for example, "X||"
            // makes only the first answer quit.
            answerQuits = new List<string>(dialog[currentKey][3].Split('|'));
            answerActions = new List<string>(dialog[currentKey][4].Split('|'));
            answerConditions = new List<string>(dialog[currentKey][5].Split('|'));

            // Activation runs over the count of nexts, and missing condition entries count as met.
            for (int i = 0; i < getNexts.Length; i++)
                if (GetAnswerCondition(i))
                    activatedAnswers.Add(i);
        }
    }

    /// <summary>
    /// Builds fixed answer sets for particular node keys, adding one entry to each list per answer
    /// so the indices stay aligned. Each block checks its own key, and several could add to the
    /// same lists.
    /// </summary>
    private void SpecialParseAnswers()
    {
        string s = Utils.GetCurrentLevel();
        Debug.Log("current level " + s);
        // Matches any current key containing "earthIslandPost". Each destination except the
        // current level is offered, some only after a mission, story flag, item or earlier dialog;
        // travel answers have no next and quit "X", and their action string carries the level
        // load.
        if (GetCurrentKey().Contains("earthIslandPost"))
        {
            if (s != "thiefGuild")
            {
                answerKeys.Add("thiefGuild");
                answerNexts.Add(string.Empty);
                answerQuits.Add("X");
                answerActions.Add("Money -2 LoadLevelFrom thiefGuild earthShipPost");
                answerConditions.Add(string.Empty);
            }
            if (s != "zephyrIsland")
            {
                answerKeys.Add("zephyrIsland");
                answerNexts.Add(string.Empty);
                answerQuits.Add("X");
                answerActions.Add("Money -2 LoadLevel zephyrIsland");
                answerConditions.Add(string.Empty);
            }
            if (s != "pirateWarehouse" && SavedGame.Get().hero.IsMissionEnabled("theStolenMagnetite"))
            {
                answerKeys.Add("pirateWarehouse");
                answerNexts.Add(string.Empty);
                answerQuits.Add("X");
                answerActions.Add("Money -2 LoadLevel pirateWarehouse");
                answerConditions.Add(string.Empty);
            }
            if (s != "aqualums" && SavedGame.Get().story.ContainsKey("scene020_globalAqualumsContestSeen"))
            {
                answerKeys.Add("aqualums");
                answerNexts.Add(string.Empty);
                answerQuits.Add("X");
                answerActions.Add("Money -2 LoadLevel aqualums");
                answerConditions.Add(string.Empty);
            }
            if (s != "aqualumsVilla" && SavedGame.Get().hero.items[(int)ItemName.Fins].enabled && SavedGame.Get().dialogs.ContainsKey("rodrigRegister8"))
            {
                answerKeys.Add("aqualumsVilla");
                answerNexts.Add(string.Empty);
                answerQuits.Add("X");
                answerActions.Add("Money -2 LoadLevel aqualumsVilla");
                answerConditions.Add(string.Empty);
            }
            if (s != "pirateIsland" && SavedGame.Get().hero.items[(int)ItemName.Slingshot].enabled && SavedGame.Get().dialogs.ContainsKey("rodrigRegister8"))
            {
                answerKeys.Add("pirateIsland");
                answerNexts.Add(string.Empty);
                answerQuits.Add("X");
                answerActions.Add("Money -2 LoadLevel pirateIsland");
                answerConditions.Add(string.Empty);
            }
            // "noWhere" is always last; it goes on to earthIslandPostBye without quitting.
            answerKeys.Add("noWhere");
            answerNexts.Add("earthIslandPostBye");
            answerQuits.Add(string.Empty);
            answerActions.Add(string.Empty);
            answerConditions.Add(string.Empty);
        }
        // Offers only the first tutorial whose item is not yet enabled, in the order bo, fins,
        // slingshot, bow, bomb, grapple. Once all are enabled, only "nothing" remains.
        if (GetCurrentKey( ) == "masterJoshTutorialSelect")
		{
			if( !SavedGame.Get().hero.items[(int)ItemName.Bo].enabled )
			{
				answerKeys.Add("tutorialBo");
                answerNexts.Add( "tutorialBoGo" );
				answerQuits.Add( string.Empty );
				answerActions.Add( "Money -30 Story tutorialBoToDo" );
                answerConditions.Add( string.Empty );
			}
			else if( !SavedGame.Get().hero.items[(int)ItemName.Fins].enabled )
			{
                answerKeys.Add("tutorialFins");
                answerNexts.Add( "tutorialFinsGo" );
				answerQuits.Add( string.Empty );
                answerActions.Add("Money -60 Story tutorialFinsToDo");
                answerConditions.Add( string.Empty );
			}
			else if( !SavedGame.Get().hero.items[(int)ItemName.Slingshot].enabled )
			{
				answerKeys.Add( "tutorialSlingshot" );
				answerNexts.Add( "tutorialSlingshotGo" );
				answerQuits.Add( string.Empty );
				answerActions.Add( "Money -90 Story tutorialSlingshotToDo" );
				answerConditions.Add( string.Empty );
			}
			else if( !SavedGame.Get().hero.items[(int)ItemName.Arrow].enabled )
			{
                answerKeys.Add("tutorialBow");
                answerNexts.Add( "tutorialBowGo" );
				answerQuits.Add( string.Empty );
                answerActions.Add( "Money -120 Story tutorialBowToDo" );
                answerConditions.Add( string.Empty );
			}
			else if( !SavedGame.Get().hero.items[(int)ItemName.Bomb].enabled )
			{
				answerKeys.Add("tutorialBomb");
				answerNexts.Add( "tutorialBombGo" );
				answerQuits.Add( string.Empty );
				answerActions.Add( "Money -150 Story tutorialBombToDo" );
				answerConditions.Add( string.Empty );
			}
			else if( !SavedGame.Get().hero.items[(int)ItemName.Grapple].enabled )
			{
                answerKeys.Add("tutorialGrapple");
                answerNexts.Add( "tutorialGrappleGo" );
				answerQuits.Add( string.Empty );
                answerActions.Add( "Money -90 Story tutorialGrappleToDo" );
                answerConditions.Add( string.Empty );
			}
			
			// "nothing" always follows the single tutorial offered, if any, and quits with no
			// action.
			answerKeys.Add("nothing");
			answerNexts.Add(string.Empty);
			answerQuits.Add("X");
			answerActions.Add(string.Empty);
			answerConditions.Add( string.Empty );
		}

		// Three topics always appear, then topics unlocked by dialogs or story already seen, and
		// goodbye always comes last.
		if (GetCurrentKey( ) == "rodrig4")
		{
			answerKeys.Add("rodrigAnswerPirateLife");
			answerNexts.Add("rodrigPirateLife");
			answerQuits.Add(string.Empty);
			answerActions.Add(string.Empty);
			answerConditions.Add( string.Empty );
			
			answerKeys.Add("rodrigAnswerJob");
			answerNexts.Add("rodrigJob");
			answerQuits.Add(string.Empty);
			answerActions.Add(string.Empty);
			answerConditions.Add( string.Empty );

			answerKeys.Add("rodrigAnswerDrink");
			answerNexts.Add("rodrigDrink");
			answerQuits.Add(string.Empty);
			answerActions.Add(string.Empty);
			answerConditions.Add( string.Empty );
			
			if(SavedGame.Get().dialogs.ContainsKey("rodrigPirateLife") &&
			   SavedGame.Get().story.ContainsKey("scene020_globalAqualumsContestSeen"))
			{
				answerKeys.Add("rodrigAnswerBorrowings");
				answerNexts.Add("rodrigBorrowings");
				answerQuits.Add(string.Empty);
				answerActions.Add(string.Empty);
				answerConditions.Add( string.Empty );
			}

			if(SavedGame.Get().dialogs.ContainsKey("rodrigBorrowings"))
			{
				answerKeys.Add("rodrigAnswerRegister");
				answerNexts.Add("rodrigRegister");
				answerQuits.Add(string.Empty);
				answerActions.Add(string.Empty);
				answerConditions.Add( string.Empty );
			}

			if( SavedGame.Get().dialogs.ContainsKey("rodrigRegister8" ))
			{
				answerKeys.Add("rodrigAnswerStatues");
				answerQuits.Add(string.Empty);
				answerActions.Add(string.Empty);
				answerConditions.Add( string.Empty );

				// The statue topic's next follows progress: once rodrigTwoStatues10 has been seen
				// it goes to rodrigAfterStatues1; otherwise holding 2 flippyStatue gives
				// rodrigTwoStatues1, holding 1 gives rodrigOneStatue1, and holding none gives
				// rodrigStatues1.
				if( SavedGame.Get().dialogs.ContainsKey("rodrigTwoStatues10" ))
					answerNexts.Add( "rodrigAfterStatues1" );
				else if (SavedGame.Get().inventory.ContainsKey( "flippyStatue" ) && SavedGame.Get().inventory [ "flippyStatue" ] == 2)
					answerNexts.Add ("rodrigTwoStatues1");
				else if (SavedGame.Get().inventory.ContainsKey( "flippyStatue" ) && SavedGame.Get().inventory [ "flippyStatue" ] == 1)
					answerNexts.Add ("rodrigOneStatue1");
				else
					answerNexts.Add( "rodrigStatues1" );
			}

			answerKeys.Add("rodrigAnswerMustGo");
			answerNexts.Add("rodrigBye");
			answerQuits.Add(string.Empty);
			answerActions.Add(string.Empty);
			answerConditions.Add( string.Empty );
		}

		// Adds only a next and no key, so, as with a single bare next, there are zero answers; the
		// next depends on whether officePasswordRecoveryOK was seen.
		if (GetCurrentKey () == "officeEntrance") {
			if (SavedGame.Get ().dialogs.ContainsKey ("officePasswordRecoveryOK")) {
				answerNexts.Add ("officeEntranceAlreadyOK");
				answerQuits.Add (string.Empty);
				answerActions.Add (string.Empty);
				answerConditions.Add (string.Empty);

			} else {
				answerNexts.Add ("officeEntrance2");
				answerQuits.Add (string.Empty);
				answerActions.Add (string.Empty);
				answerConditions.Add (string.Empty);
			}
		}
	}

	
	/// <summary>
	/// Counts keyed answers only, so auto-next nodes report 0.
	/// </summary>
	public int GetAnswersCount()
	{
		return answerKeys.Count;
	}
	
	public string GetAnswerKey( int nb )
	{
		// An index past the end gives an empty string instead of throwing, and the getters below
		// do the same.
		if( nb < answerKeys.Count )
			return answerKeys[nb];
		else
			return string.Empty;
	}
	
	public string GetAnswerNext( int nb )
	{
		if( nb < answerNexts.Count )
			return answerNexts[nb];
		else
			return string.Empty;
	}
	
	public string GetAnswerAction( int nb )
	{
		if( nb < answerActions.Count )
			return answerActions[nb];
		else
			return string.Empty;
	}

	public string GetAnswerQuits( int nb )
	{
		if( nb < answerQuits.Count )
			return answerQuits[nb];
		else
			return string.Empty;
	}
	

	/// <summary>
	/// Returns the live list, which the next ParseAnswers clears and refills.
	/// </summary>
	public List<int> GetActivatedAnswerIndices( )
	{
		return activatedAnswers;
	}

	public string GetAction( )
	{
		// Index 0 is the action of the only answer or the first one.
		return GetAction( 0 );
	}
	
	public string GetAction( int n )
	{
		if ( dialog.ContainsKey(currentKey) )
         	return GetAnswerAction(n);
		else
			return string.Empty;
	}
	
	public bool IsLastDialog()
	{
		return IsLastDialog(0);
	}
	
	public bool IsLastDialog( int n )
	{
		// A non-empty quit field, such as "X", marks the answer as ending the dialog.
		if ( dialog.ContainsKey(currentKey) )
			return GetAnswerQuits(n) != string.Empty;
		else
			return true;		// if no dialog, it's because this is a cutscene end dialog
	}
	
	public bool Next(int answer)
	{
		Debug.Log ("Dialog Next " + answer + " " + GetAnswerNext (answer));
		// The quit flag is read before moving, because SetCurrentKey rebuilds answerQuits for the
		// new node. The result is true when the dialog goes on.
		bool r  = !IsLastDialog(answer);
		SetCurrentKey( GetAnswerNext(answer) );
		Debug.Log ("Dialog Next returns : " + r);
		return r;
	}
}
