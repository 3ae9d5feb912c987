/*
 * Runs every menu, HUD element, tutorial prompt, dialog panel, "link" submenu with its map,
 * save-slot list and localization refresh from one MonoBehaviour. Awake fetches child widgets by
 * hierarchy path, builds the resolution list, the save slots and the avatar sprite tables. After
 * that, LateUpdate caches the GameManager state once per frame and calls each Update* routine in a
 * fixed order. Each routine reads SavedGame and the input flags and cross-fades its panel between
 * "FadeIn" and "FadeOut" states. Shared state is the cached game state, the
 * useMouse/useKeyboard/useJoystick flags from the last active controller, menuState/menuStartState
 * for Back navigation, and linkState for the link submenus.
 */
using HighlightingSystem;
using Pathfinding;
using Pathfinding.WindowsStore;
using Rewired;
using Rewired.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PlayerControllerPackage;
using Rewired.UI.ControlMapper;
using System.IO;

/// <summary>
/// Nearly every method reads components that Awake, InitHelp, InitLink, InitDialogUI or InitHUD
/// fetch. If Awake returns early because no input object exists, the object is destroyed before any
/// of those references are set.
/// </summary>
public class UIManager : MonoBehaviour
{
  /// <summary>
  /// Cached instance for Get. Only Get assigns it; Awake leaves it alone.
  /// </summary>
  private static UIManager uiManager = null;

  /// <summary>
  /// menuState is the menu screen now shown. Back branches on it, and UpdateHelpBar hides the back
  /// prompt when it is MainMenu.
  /// </summary>
  private UIManager.MenuState menuState;
  /// <summary>
  /// Set only by MainMenu and InGameMenu. It tells Back which root menu an Options or Load screen
  /// should return to.
  /// </summary>
  private UIManager.MenuState menuStartState;

  public UnityEngine.UI.InputField mailAdress;
  public Animator thanksAnimator;
  public Text thankYouText;

  /// <summary>
  /// The fade screen is a full-screen Image whose colour LateUpdate moves toward fadeGoal every
  /// frame.
  /// </summary>
  [Header("Fade Screen")]
  public GameObject fadeScreen;
  public Color fadeGoal = Color.black;
  /// <summary>
  /// Rate for LateUpdate's colour move, in colour units per second, set to 1/duration by
  /// SetFadeGoal. It stays 0 until SetFadeGoal is first called.
  /// </summary>
  private float fadeSpeed;
  private Image fadeImage;

  public GameObject mainMenu;
  public GameObject inGameMenu;
  public GameObject optionsMenu;
  public GameObject saveMenu;
  public Font font;
  private Animator mainMenuAnimator;
  private Animator inGameMenuAnimator;
  private Animator optionsMenuAnimator;
  private Animator saveMenuAnimator;

  public Text alwaysInfo;

  public Rewired.UI.ControlMapper.ControlMapper controlMapper;

  /// <summary>
  /// These three flags are rewritten each frame by UpdateUseMouse from the last active Rewired
  /// controller, so at most one is true once a controller has been seen. All start true, so checks
  /// such as useKeyboard || useJoystick pass before any input arrives.
  /// </summary>
  [HideInInspector]
  public bool useMouse = true;
  [HideInInspector]
  public bool useKeyboard = true;
  [HideInInspector]
  public bool useJoystick = true;

  /// <summary>
  /// Value of useMouse from the previous frame, copied at the start of UpdateUseMouse before the
  /// flags are refreshed.
  /// </summary>
  [HideInInspector]
  public bool lastUseMouse = true;

  /// <summary>
  /// Screen sizes offered by the resolution dropdown. Dropdown index i maps directly to entry i
  /// here, which SetResolution and OptionsMenu both rely on.
  /// </summary>
  List<Resolution> resolutions = new List<Resolution>();

  /// <summary>
  /// When true, UpdateAutoDefautSelect keeps a selectable highlighted for keyboard and joystick
  /// users. OptionsMenu turns it on and OpenControlMapper turns it off.
  /// </summary>
  public bool autoDefaultSelect;
  public GameObject autoDefaultSelectRoot;
  /// <summary>
  /// When non-null, replaces autoDefaultSelectRoot as the subtree in which a default selectable is
  /// searched.
  /// </summary>
  [HideInInspector]
  public GameObject autoDefaultSelectTempRoot;
  /// <summary>
  /// The fields from here down to savePreviewText are filled in Awake by hierarchy path, so
  /// renaming a child in the menu prefabs breaks Awake.
  /// </summary>
  private GameObject mainMenuInit;
  private GameObject inGameMenuInit;
  private GameObject optionsMenuInit;
  private Slider optionsMenuMusic;
  private Slider optionsMenuSound;
  private Slider optionsMenuCamera;
  private Dropdown optionsMenuLanguage;
  private Dropdown optionsMenuResolution;
  private Dropdown optionsMenuQuality;
  private TextLocalization optionsMenuOceanReflections;
  private Slider optionsMenuVegetationLevel;
  private GameObject saveContainer;
  private Image savePreviewImage;
  private Text savePreviewText;

  [Header("HUD")]
  public GameObject hudMenu;
  public Animator hudMenuAnimator;
  public GameObject life;
  public Animator lifeAnimator;
  /// <summary>
  /// Heart images under life, with the first Image found removed. GetComponentsInChildren lists the
  /// component on the object itself first.
  /// </summary>
  Image[] lifeHearts;
  public GameObject money;
  Text moneyText;
  Animator moneyAnimator;
  /// <summary>
  /// Starts far in the past, so Time.time &gt; lastTimeMoneyUse + delayMoneyUsed holds at launch
  /// and the money counter begins hidden.
  /// </summary>
  float lastTimeMoneyUse = -1000;
  /// <summary>
  /// Seconds the money counter stays visible after the last change. With 3, a change at Time.time
  /// 10 keeps it shown until 13.
  /// </summary>
  public float delayMoneyUsed = 3f;
  public GameObject life2;
  Text life2Text;
  Animator life2Animator;
  public GameObject item;
  Image itemImage;
  Animator itemAnimator;
  Text itemAmmo;
  /// <summary>
  /// Displayed money value. UpdateHUD moves it one unit per frame toward hero.money, so large
  /// changes count up or down visibly.
  /// </summary>
  int hudMoney = 0;

  public Sprite appleSprite;
  public Sprite stoneSprite;
  public Sprite arrowSprite;
  public Sprite grappleSprite;
  public Sprite magneticSprite;
  public Sprite fluteSprite;
  public Sprite bombSprite;
  public Sprite fruitSprite;

  public GameObject itemMenu;
  Animator itemMenuAnimator;
  public GameObject musicMenu;
  Animator musicMenuAnimator;

  public Animator climbAnimator;
  public Image climbForce;

  public GameObject target;

  public Animator savingAnimator;

  public Animator mainQuestMessageAnimator;
  public Animator hasUnreadMessageAnimator;
  public Animator hudZoneAnimator;
  public Animator zoneMessageAnimator;

  public Animator jumpHudAnimator;
  public Animator jumpMessageAnimator;

  public Camera hudOverlayCamera;
  public GameObject overlayTexture;

  float locationTime = 0f;
  /// <summary>
  /// Drives the quest message scrub in UpdateMessageHUD, which plays the animation at questTime/3.
  /// The start value 4 gives 4/3, past the end of the clip, so no message shows at launch.
  /// </summary>
  float questTime = 4f;
  string location = string.Empty;

  /// <summary>
  /// Copies of the GameManager state taken once per frame at the top of LateUpdate. The item and
  /// music menus, help and cursor code read these copies.
  /// </summary>
  GameManager.GameState gameState;
  GameManager.InGameState inGameState;

  public UIManager.MenuState GetMenuState()
  {
    return menuState;
  }

  public void SetLastTimeMoneyUse()
  {
    lastTimeMoneyUse = Time.time;
  }

  /// <summary>
  /// Lazy singleton. It uses the cached instance, otherwise any UIManager in the scene, otherwise
  /// one instantiated from the Resources prefab path.
  /// </summary>
  public static UIManager Get()
  {
    if (!uiManager)
    {
      uiManager = FindObjectOfType(typeof(UIManager)) as UIManager;
      if (!uiManager)
      {
        GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/uiManager"));
        uiManager = go.GetComponent<UIManager>();
      }
    }
    return uiManager;
  }

  /// <summary>
  /// One-second fade toward the given colour.
  /// </summary>
  public void SetFadeGoal(Color goal)
  {
    SetFadeGoal(goal, 1f);
  }

  /// <summary>
  /// Speed is the reciprocal of the duration: 0.5 s gives 2 units per second. Because this is float
  /// division, a duration of 0 gives positive infinity instead of throwing. Only RGB changes at
  /// once and the current alpha is kept, so the tint switches immediately while LateUpdate eases
  /// the alpha.
  /// </summary>
  public void SetFadeGoal(Color goal, float duration)
  {
    fadeGoal = goal;
    fadeSpeed = 1f / duration;
    fadeImage.color = new Color(goal.r, goal.g, goal.b, fadeImage.color.a);
    Debug.Log("Set Fade Color " + goal);
  }

  /// <summary>
  /// Current opacity of the fade image. Callers can poll it to tell when a fade has completed.
  /// </summary>
  public float GetFadeAlpha()
  {
    return fadeImage.color.a;
  }

  /// <summary>
  /// MasterManager.input is required by nearly every per-frame routine. Without it, the object is
  /// destroyed at once and nothing below runs.
  /// </summary>
  void Awake()
  {
    if (MasterManager.input == null)
    {
      DestroyImmediate(gameObject);
      return;
    }

    // Get Components
    mainMenu.SetActive(true);
    // The menu roots are activated first because ShowNone only cross-fades objects active in the
    // hierarchy. Activating them lets ShowNone put each into its FadeOut state.
    optionsMenu.SetActive(true);
    inGameMenu.SetActive(true);
    saveMenu.SetActive(true);

    mainMenuAnimator = mainMenu.GetComponent<Animator>();
    inGameMenuAnimator = inGameMenu.GetComponent<Animator>();
    optionsMenuAnimator = optionsMenu.GetComponent<Animator>();
    saveMenuAnimator = saveMenu.GetComponent<Animator>();
    ShowNone();

    // These Find paths must match the prefab layout. Find returns null for a missing child, and
    // the .gameObject or GetComponent call then throws a NullReferenceException.
    mainMenuInit = mainMenu.transform.Find("buttons/play").gameObject;
    optionsMenuInit = optionsMenu.transform.Find("buttons/controls").gameObject;
    // Closing the Rewired control mapper screen reopens the options menu, so Back from Controls
    // lands on Options.
    controlMapper.ScreenClosedEvent += OptionsMenu;

    inGameMenuInit = inGameMenu.transform.Find("buttons/play").gameObject;
    optionsMenuMusic = optionsMenu.transform.Find("buttons/musicSlider").GetComponent<Slider>();
    optionsMenuSound = optionsMenu.transform.Find("buttons/soundSlider").GetComponent<Slider>();
    optionsMenuCamera = optionsMenu.transform.Find("buttons/cameraSlider").GetComponent<Slider>();
    optionsMenuLanguage = optionsMenu.transform.Find("buttons/languageDropdown").GetComponent<Dropdown>();
    optionsMenuResolution = optionsMenu.transform.Find("buttons/resolutionDropdown").GetComponent<Dropdown>();
    optionsMenuQuality = optionsMenu.transform.Find("buttons/qualityDropdown").GetComponent<Dropdown>();
    optionsMenuOceanReflections = optionsMenu.transform.Find("buttons/oceanReflectionsButton").GetComponentInChildren<TextLocalization>();
    optionsMenuVegetationLevel = optionsMenu.transform.Find("buttons/vegetationSlider").GetComponent<Slider>();

    saveContainer = saveMenu.transform.Find("Scroll View/Viewport/Content").gameObject;
    savePreviewImage = saveMenu.transform.Find("thumbnail").GetComponent<Image>();
    savePreviewText = saveMenu.transform.Find("infos").GetComponent<Text>();
    // Must come after saveContainer is assigned, because the slots are built under it.
    CreateSaveSlotsUI();

    // InitHelp and InitLink fill the references that UpdateHelp and UpdateLink use from the first
    // LateUpdate.
    InitHelp();
    InitLink();

    // Transparent clear colour, so the HUD overlay camera draws over the scene without hiding it.
    hudOverlayCamera.backgroundColor = new Color(1, 1, 1, 0);

    // Each size is compared only with the last kept entry, so a repeat is dropped only when it
    // follows the same width and height. For example, 1920x1080@60 followed by 1920x1080@144 keeps
    // a single 1920x1080.
    foreach (Resolution r in Screen.resolutions)
    {
      if (resolutions.Count == 0)
      {
        resolutions.Add(r);
      } else if (r.width != resolutions.Last().width || r.height != resolutions.Last().height)
      {
        resolutions.Add(r);
      }
    }
    List<Dropdown.OptionData> optionsData = new List<Dropdown.OptionData>();
    for (int i = 0; i < resolutions.Count; i++)
    {
      // Labels read "widthxheight", e.g. "1280x720", in the same order as the resolutions list.
      optionsData.Add(new Dropdown.OptionData("" + resolutions[i].width + "x" + resolutions[i].height));
    }
    optionsMenuResolution.AddOptions(optionsData);
    optionsMenuResolution.RefreshShownValue();

    fadeImage = fadeScreen.GetComponent<Image>();
    // The screen starts covered in fadeGoal (opaque black by default) until a later SetFadeGoal
    // with a transparent goal fades it away.
    fadeImage.color = fadeGoal;

    // InitHUD also loads the avatar sprite tables. Grid, map and preview code look up sprites in
    // them, so it must run before any of those.
    InitDialogUI();
    InitHUD();
    ShowCursor();

    // Pushes the saved language to every registered text and to the control mapper.
    UpdateLocalization();
  }

  /// <summary>
  /// Appends a non-empty address as one line to a text file at a relative path, which resolves
  /// against the process's working directory. Either way it then plays the thanks animation and
  /// clears the field.
  /// </summary>
  public void SaveEmail()
  {
    Debug.Log("save email");
    if (mailAdress.text == string.Empty)
    {
      Debug.Log("Empty Adress");
    } else
    {
      string path = "mails.txt";
      Debug.Log("Save " + mailAdress.text + " to " + path);
      using (StreamWriter sw = new System.IO.StreamWriter(path, true))
      {
        sw.WriteLine(mailAdress.text);
      }
    }
    // Random.Range with int bounds excludes the upper bound, so the index is 0, 1 or 2. An empty
    // field gets a separate fixed message instead.
    string[] messages = new[]{"Merci l'ami!", "Youpi :)", "Merci pour le soutien!"};
    thanksAnimator.Play("fadeIn", 0, 0);
    if (mailAdress.text != string.Empty)
    {
      thankYouText.text = messages[UnityEngine.Random.Range(0, messages.Length)];
    } else
    {
      thankYouText.text = "Adresse Vide... Mais c'est sympa quand même :)";
    }
    mailAdress.text = string.Empty;
  }

  /// <summary>
  /// i indexes hero.missions directly, and an out-of-range value throws. The text is the localized
  /// mission name.
  /// </summary>
  public void SetNewMission(int i)
  {
    mainQuestMessageAnimator.GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine(SavedGame.Get().hero.missions[i].name);
    SafeCrossFade(mainQuestMessageAnimator, "FadeIn", 0.1f);
  }

  /// <summary>
  /// Same text and fade as SetNewMission. The new-versus-updated wording comes from
  /// UpdateMessageHUD.
  /// </summary>
  public void SetUpdatedMission(int i)
  {
    mainQuestMessageAnimator.GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine(SavedGame.Get().hero.missions[i].name);
    SafeCrossFade(mainQuestMessageAnimator, "FadeIn", 0.1f);
  }

  /// <summary>
  /// The record is shown with two decimals under a coloured localized heading. For example, 3.456
  /// becomes "3.46 m".
  /// </summary>
  public void SetNewJumpRecord(float j)
  {
    jumpMessageAnimator.GetComponentInChildren<Text>().text = "<color=\"" + jumpMessageColor + "\">" + MasterManager.Get().globalLocalization.GetLine("newJumpRecord") + "\n</color>" + j.ToString("f2") + " m";
    SafeCrossFade(jumpMessageAnimator, "FadeIn", 0.1f);
  }

  /// <summary>
  /// The zone banner is visible during gameplay except while the link menu is open.
  /// </summary>
  void UpdateZoneHUD()
  {
    if (GameManager.GetGameState() == GameManager.GameState.Game && GameManager.GetInGameState() != GameManager.InGameState.LinkMenu)
    {
      SafeCrossFade(hudZoneAnimator, "FadeIn", 0.1f);
    } else
    {
      if (hudZoneAnimator.gameObject.activeInHierarchy)
      {
        hudZoneAnimator.CrossFade("FadeOut", 0.1f);
      }
    }
  }

  /// <summary>
  /// Same visibility rule as the zone banner, applied to the jump HUD.
  /// </summary>
  void UpdateJumpHUD()
  {
    if (GameManager.GetGameState() == GameManager.GameState.Game && GameManager.GetInGameState() != GameManager.InGameState.LinkMenu)
    {
      SafeCrossFade(jumpHudAnimator, "FadeIn", 0.1f);
    } else
    {
      if (jumpHudAnimator.gameObject.activeInHierarchy)
      {
        jumpHudAnimator.CrossFade("FadeOut", 0.1f);
      }
    }
  }

  /// <summary>
  /// The HUD shows only in Play, WeaponMenu, FluteMenu or Dialog with no cutscene playing.
  /// Otherwise it fades out and the method returns before touching any HUD value.
  /// </summary>
  void UpdateHUD()
  {
    GameManager.GameState gameState = GameManager.GetGameState();
    GameManager.InGameState inGameState = GameManager.GetInGameState();

    if (gameState == GameManager.GameState.Game &&
        (inGameState == GameManager.InGameState.Play ||
          inGameState == GameManager.InGameState.WeaponMenu ||
          inGameState == GameManager.InGameState.FluteMenu ||
          inGameState == GameManager.InGameState.Dialog)
        && !CutSceneManager.Get().IsAnythingPlaying())
    {
      SafeCrossFade(hudMenuAnimator, "FadeIn", 0.1f);
    } else
    {
      if (hudMenuAnimator.gameObject.activeInHierarchy)
      {
        hudMenuAnimator.CrossFade("FadeOut", 0.1f);
      }
      return;
    }

    // The numeric life readout shows only while life is below the maximum and fades out slowly
    // (0.5 s) once life is full.
    life2Text.text = SavedGame.Get().hero.life + "/" + SavedGame.Get().hero.lifeMax;
    if (SavedGame.Get().hero.life < SavedGame.Get().hero.lifeMax)
    {
      SafeCrossFade(life2Animator, "FadeIn", 0.1f);
    } else
    {
      life2Animator.CrossFade("FadeOut", 0.5f);
    }

    // The counter stays up for delayMoneyUsed seconds after the last recorded use.
    // SetLastTimeMoneyUse and the stepping below both refresh that time.
    if (Time.time > lastTimeMoneyUse + delayMoneyUsed)
    {
      if (moneyAnimator.gameObject.activeInHierarchy)
      {
        moneyAnimator.CrossFade("FadeOut", 0.5f);
      }
    } else
    {
      SafeCrossFade(moneyAnimator, "FadeIn", 0.1f);
    }
    // The text is written before stepping, so it shows last frame's value. Each step resets the
    // visibility timer, so going from 50 to 40 takes ten frames and the counter stays up
    // throughout.
    moneyText.text = "" + hudMoney;
    if (hudMoney > SavedGame.Get().hero.money)
    {
      hudMoney--;
      lastTimeMoneyUse = Time.time;
    }
    if (hudMoney < SavedGame.Get().hero.money)
    {
      hudMoney++;
      lastTimeMoneyUse = Time.time;
    }

    // The equipped-item slot shows whenever a secondary item is set.
    if (SavedGame.Get().controls.secondary != ItemName.None)
    {
      SafeCrossFade(itemAnimator, "FadeIn", 0.1f);
    }else
    {
      itemAnimator.CrossFade("FadeOut", 0.1f);
    }

    // Independent ifs choose the sprite and ammo text. Stones, Grapple and Flute show no count.
    // Both magnetic arrow variants share the MagneticArrow ammo entry. An item not listed keeps
    // the previous sprite and text.
    if (SavedGame.Get().controls.secondary == ItemName.Stones)
    {
      itemImage.sprite = stoneSprite;
      itemAmmo.text = string.Empty;
    }
    if (SavedGame.Get().controls.secondary == ItemName.Arrow)
    {
      itemImage.sprite = arrowSprite;
      itemAmmo.text = "" + SavedGame.Get().hero.items[(int)ItemName.Arrow].ammo;
    }
    if (SavedGame.Get().controls.secondary == ItemName.Bomb)
    {
      itemImage.sprite = bombSprite;
      itemAmmo.text = "" + SavedGame.Get().hero.items[(int)ItemName.Bomb].ammo;
    }
    if (SavedGame.Get().controls.secondary == ItemName.Grapple)
    {
      itemImage.sprite = grappleSprite;
      itemAmmo.text = string.Empty;
    }
    if (SavedGame.Get().controls.secondary == ItemName.RegenFruit)
    {
      itemImage.sprite = fruitSprite;
      itemAmmo.text = "" + SavedGame.Get().hero.items[(int)ItemName.RegenFruit].ammo;
    }
    if (SavedGame.Get().controls.secondary == ItemName.Flute)
    {
      itemImage.sprite = fluteSprite;
      itemAmmo.text = string.Empty;
    }
    if (SavedGame.Get().controls.secondary == ItemName.MagneticArrow || SavedGame.Get().controls.secondary == ItemName.MagneticArrow2)
    {
      itemImage.sprite = magneticSprite;
      itemAmmo.text = "" + SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo;
    }

    // Fill is the current-to-maximum ratio: 30 of 120 gives 0.25. The gauge fades in whenever the
    // value is below the maximum.
    climbForce.fillAmount = SavedGame.Get().hero.climbForce / SavedGame.Get().hero.climbForceMax;
    if (SavedGame.Get().hero.climbForce < SavedGame.Get().hero.climbForceMax)
    {
      SafeCrossFade(climbAnimator, "FadeIn", 0.1f);
    } else
    {
      if (climbAnimator.gameObject.activeInHierarchy)
      {
        climbAnimator.CrossFade("FadeOut", 0.3f);
      }
    }

    // Aiming reticle. t holds per-item times since the fire button went down, and both t and
    // hero.items are indexed by the selected item's enum value k.
    if (MasterManager.playerControl != null && MasterManager.playerControl.showTarget == true)
    {
      float[] t = MasterManager.playerControl.GetTimeSinceDown();
      int k = (int)MasterManager.playerControl.selectedItem;
      // All reticle variants are hidden first, then only the one matching the selected item is
      // enabled.
      Transform anim = target.transform.Find("targetAnim");
      for (int i = 0; i < anim.childCount; i++)
      {
        anim.GetChild(i).gameObject.SetActive(false);
      }

      Transform targetType = null;
      if (MasterManager.playerControl.selectedItem == ItemName.Arrow)
      {
        targetType = anim.Find("targetBow");
      }
      if (MasterManager.playerControl.selectedItem == ItemName.Bomb)
      {
        targetType = anim.Find("targetBomb");
      }
      if (MasterManager.playerControl.selectedItem == ItemName.Stones)
      {
        targetType = anim.Find("targetStone");
      }
      if (MasterManager.playerControl.selectedItem == ItemName.MagneticArrow || MasterManager.playerControl.selectedItem == ItemName.MagneticArrow2)
      {
        targetType = anim.Find("targetMagneticBow");
      }
      if (MasterManager.playerControl.selectedItem == ItemName.Grapple)
      {
        targetType = anim.Find("targetGrapple");
      }
      if (MasterManager.playerControl.selectedItem == ItemName.RegenFruit)
      {
        targetType = anim.Find("targetFruit");
      }
      if (targetType != null)
      {
        targetType.gameObject.SetActive(true);
      }
      int a = SavedGame.Get().hero.items[k].ammo;
      // An ammo value of -1 is shown as blank. Any other value is printed.
      target.GetComponentInChildren<Text>().text = a == -1 ? string.Empty : "" + a;

      // f is charge progress clamped to 0..1, and the scale shrinks from 3 at f=0 to 1 at f=1.
      // Half charged (f=0.5) gives scale 2.
      float f = Mathf.Clamp(t[k] / SavedGame.Get().hero.items[k].charge, 0f, 1f);
      float scale = 1 + (1 - f) * 2;
      target.transform.localScale = scale * Vector3.one;

      Vector3 v = MasterManager.playerControl.GetCurrentTargetPosition();
      Vector3 p = MasterManager.mainCamera.GetComponent<Camera>().WorldToScreenPoint(v);

      // A negative z from WorldToScreenPoint means the aim point is behind the camera. The method
      // returns before recolouring, so the reticle keeps its previous colour and alpha.
      if (p.z < 0)
      {
        return;
      }
      float x = p.x;
      float y = Screen.height - p.y;
      float s = 0.1f * Screen.width;

      // Red by default, which covers a distance of 0 or less. White while within the item's range.
      // Orange at or beyond range. With range 20: d=10 is white, d=20 is orange.
      Color c = new Color(1, 0, 0);
      float d = MasterManager.playerControl.weaponDistance;
      if (d > 0 && d < SavedGame.Get().hero.items[k].range)
      {
        c = new Color(1, 1, 1);
      }
      if (d >= SavedGame.Get().hero.items[k].range)
      {
        c = new Color(1, 0.5f, 0);
      }
      targetType.GetComponent<Image>().color = c;
      // The reticle is fully opaque only when fully charged (f exactly 1). Otherwise it is drawn
      // at quarter opacity.
      target.GetComponent<CanvasGroup>().alpha = f == 1 ? 1 : 0.25f;
    } else
    {
      target.GetComponent<CanvasGroup>().alpha = 0;
    }
  }

  /// <summary>
  /// Leaves the Button component enabled and shows or hides every child according to b. It then
  /// forces the "spirals" child back on, so that child shows even when b is false.
  /// </summary>
  void SetActiveItemButton(GameObject go, bool b)
  {
    go.GetComponent<Button>().enabled = true;
    for (int i = 0; i < go.transform.childCount; i++)
    {
      go.transform.GetChild(i).gameObject.SetActive(b);
    }
    go.transform.Find("spirals").gameObject.SetActive(true);
  }

  /// <summary>
  /// Radial weapon menu. It refreshes ammo counts and locked states each frame, then maps a
  /// direction to a highlighted button.
  /// </summary>
  void UpdateItemMenuHUD()
  {
    if (gameState == GameManager.GameState.Game && inGameState == GameManager.InGameState.WeaponMenu)
    {
      SafeCrossFade(itemMenuAnimator, "FadeIn", 0.1f);
      itemMenu.transform.Find("button (1)").GetComponentInChildren<Text>(true).text = "" + SavedGame.Get().hero.items[(int)ItemName.RegenFruit].ammo;
      itemMenu.transform.Find("button (4)").GetComponentInChildren<Text>(true).text = "" + SavedGame.Get().hero.items[(int)ItemName.Apple].ammo;
      itemMenu.transform.Find("button (5)").GetComponentInChildren<Text>(true).text = "" + SavedGame.Get().hero.items[(int)ItemName.Arrow].ammo;
      itemMenu.transform.Find("button (6)").GetComponentInChildren<Text>(true).text = "" + SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo;
      itemMenu.transform.Find("button (7)").GetComponentInChildren<Text>(true).text = "" + SavedGame.Get().hero.items[(int)ItemName.Bomb].ammo;
      SetActiveItemButton(itemMenu.transform.Find("button").gameObject, SavedGame.Get().hero.items[(int)ItemName.Slingshot].enabled);
      SetActiveItemButton(itemMenu.transform.Find("button (1)").gameObject, SavedGame.Get().hero.items[(int)ItemName.RegenFruit].enabled);
      SetActiveItemButton(itemMenu.transform.Find("button (2)").gameObject, SavedGame.Get().hero.items[(int)ItemName.Flute].enabled);
      SetActiveItemButton(itemMenu.transform.Find("button (3)").gameObject, SavedGame.Get().hero.items[(int)ItemName.Grapple].enabled);
      SetActiveItemButton(itemMenu.transform.Find("button (4)").gameObject, SavedGame.Get().hero.items[(int)ItemName.Apple].enabled);
      SetActiveItemButton(itemMenu.transform.Find("button (5)").gameObject, SavedGame.Get().hero.items[(int)ItemName.Arrow].enabled);
      SetActiveItemButton(itemMenu.transform.Find("button (6)").gameObject, SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].enabled);
      SetActiveItemButton(itemMenu.transform.Find("button (7)").gameObject, SavedGame.Get().hero.items[(int)ItemName.Bomb].enabled);
      // Requiring frameSinceInGameStateStart > 0 keeps a cancel press from the frame the menu
      // opened from closing it straight away.
      if (MasterManager.input.GetButtonDown("UICancel") && GameManager.frameSinceInGameStateStart > 0)
      {
        GameManager.SetPlayInGameState();
      }
      if (MasterManager.input.GetButtonDown("HackBack") && GameManager.frameSinceInGameStateStart > 0)
      {
        GameManager.SetPlayInGameState();
      }

      // The stick direction is used unless the mouse is active. In that case the vector is the
      // cursor's pixel offset from screen centre, so the 0.4 threshold below is met by almost any
      // mouse offset but needs a real stick tilt.
      Vector2 v = new Vector2(MasterManager.input.GetAxis("Horizontal"), MasterManager.input.GetAxis("Vertical"));
      if (useMouse)
      {
        v = new Vector2(Input.mousePosition.x - Screen.width / 2f, Input.mousePosition.y - Screen.height / 2f);
      }
      // Atan2 gives -180..180 degrees with 0 pointing right and 90 pointing up.
      float angle = Mathf.Atan2(v.y, v.x) / Mathf.PI * 180;
      if (v.magnitude > 0.4f)
      {
        itemMenu.transform.Find("centralArrow").rotation = Quaternion.Euler(Vector3.forward * angle);
        // Eight 45° sectors centred on multiples of 45, each spanning centre ±22.5 with the lower
        // bound inclusive. 0 selects button (2), 45 (5), 90 "button", 135 (4), -45 (6), -90 (1),
        // -135 (7). Anything left over, 157.5..180 or -180..-157.5, selects (3). For example, 100°
        // falls in 67.5..112.5 and selects "button".
        float a = 22.5f;
        if (angle < 0 + a && angle >= 0 - a)
        {
          EventSystem.current.SetSelectedGameObject(itemMenu.transform.Find("button (2)").gameObject);
        } else
        {
          if (angle < 45 + a && angle >= 45 - a)
          {
            EventSystem.current.SetSelectedGameObject(itemMenu.transform.Find("button (5)").gameObject);
          } else
          {
            if (angle < 90 + a && angle >= 90 - a)
            {
              EventSystem.current.SetSelectedGameObject(itemMenu.transform.Find("button").gameObject);
            } else
            {
              if (angle < 90 + 45 + a && angle >= 90 + 45 - a)
              {
                EventSystem.current.SetSelectedGameObject(itemMenu.transform.Find("button (4)").gameObject);
              } else
              {
                if (angle < -45 + a && angle >= -45 - a)
                {
                  EventSystem.current.SetSelectedGameObject(itemMenu.transform.Find("button (6)").gameObject);
                } else
                {
                  if (angle < -90 + a && angle >= -90 - a)
                  {
                    EventSystem.current.SetSelectedGameObject(itemMenu.transform.Find("button (1)").gameObject);
                  } else
                  {
                    if (angle < -90 - 45 + a && angle >= -90 - 45 - a)
                    {
                      EventSystem.current.SetSelectedGameObject(itemMenu.transform.Find("button (7)").gameObject);
                    } else
                    {
                      EventSystem.current.SetSelectedGameObject(itemMenu.transform.Find("button (3)").gameObject);
                    }
                  }
                }
              }
            }
          }
        }
        // With the mouse, a Fire1 press picks the item of the sector under the cursor directly.
        // The sector-to-item order here mirrors the button order above: flute, arrow, slingshot,
        // apple, magnetic arrow, regen fruit, bomb, and grapple for the remainder.
        if (useMouse)
        {
          if (MasterManager.input.GetButtonDown("Fire1"))
          {
            if (angle < 0 + a && angle >= 0 - a)
            {
              SelectItem((int)ItemName.Flute);
            } else
            {
              if (angle < 45 + a && angle >= 45 - a)
              {
                SelectItem((int)ItemName.Arrow);
              } else
              {
                if (angle < 90 + a && angle >= 90 - a)
                {
                  SelectItem((int)ItemName.Slingshot);
                } else
                {
                  if (angle < 90 + 45 + a && angle >= 90 + 45 - a)
                  {
                    SelectItem((int)ItemName.Apple);
                  } else
                  {
                    if (angle < -45 + a && angle >= -45 - a)
                    {
                      SelectItem((int)ItemName.MagneticArrow);
                    } else
                    {
                      if (angle < -90 + a && angle >= -90 - a)
                      {
                        SelectItem((int)ItemName.RegenFruit);
                      } else
                      {
                        if (angle < -90 - 45 + a && angle >= -90 - 45 - a)
                        {
                          SelectItem((int)ItemName.Bomb);
                        } else
                        {
                          SelectItem((int)ItemName.Grapple);
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
    } else
    {
      if (itemMenuAnimator.gameObject.activeInHierarchy)
      {
        itemMenuAnimator.CrossFade("FadeOut", 0.1f);
      }
    }
  }

  /// <summary>
  /// Four-way flute menu. Buttons are shown or locked by inventory keys, and the same direction
  /// logic as the weapon menu applies.
  /// </summary>
  void UpdateMusicMenuHUD()
  {
    if (gameState == GameManager.GameState.Game && inGameState == GameManager.InGameState.FluteMenu)
    {
      SafeCrossFade(musicMenuAnimator, "FadeIn", 0.1f);
      SetActiveItemButton(musicMenu.transform.Find("buttonLia").gameObject, SavedGame.Get().inventory.ContainsKey("musicLia"));
      SetActiveItemButton(musicMenu.transform.Find("buttonGrow").gameObject, SavedGame.Get().inventory.ContainsKey("musicGrow"));
      SetActiveItemButton(musicMenu.transform.Find("buttonHidden").gameObject, SavedGame.Get().inventory.ContainsKey("musicHidden"));
      SetActiveItemButton(musicMenu.transform.Find("buttonDay").gameObject, SavedGame.Get().inventory.ContainsKey("musicDayNight"));
      if (MasterManager.input.GetButtonDown("UICancel") && GameManager.frameSinceInGameStateStart > 0)
      {
        GameManager.SetPlayInGameState();
      }
      if (MasterManager.input.GetButtonDown("HackBack") && GameManager.frameSinceInGameStateStart > 0)
      {
        GameManager.SetPlayInGameState();
      }

      Vector2 v = new Vector2(MasterManager.input.GetAxis("Horizontal"), MasterManager.input.GetAxis("Vertical"));
      if (useMouse)
      {
        v = new Vector2(Input.mousePosition.x - Screen.width / 2f, Input.mousePosition.y - Screen.height / 2f);
      }
      float angle = Mathf.Atan2(v.y, v.x) / Mathf.PI * 180;
      if (v.magnitude > 0.4f)
      {
        musicMenu.transform.Find("centralArrow").rotation = Quaternion.Euler(Vector3.forward * angle);
        // Sectors are 90° wide (±45): 0 is Grow, 90 is Lia, -90 is Hidden. The rest, 135..180 and
        // -180..-135, is DayNight, so 180° picks DayNight.
        float a = 45;
        if (angle < 0 + a && angle >= 0 - a)
        {
          EventSystem.current.SetSelectedGameObject(musicMenu.transform.Find("buttonGrow").gameObject);
        } else
        {
          if (angle < 90 + a && angle >= 90 - a)
          {
            EventSystem.current.SetSelectedGameObject(musicMenu.transform.Find("buttonLia").gameObject);
          } else
          {
            if (angle < -90 + a && angle >= -90 - a)
            {
              EventSystem.current.SetSelectedGameObject(musicMenu.transform.Find("buttonHidden").gameObject);
            } else
            {
              EventSystem.current.SetSelectedGameObject(musicMenu.transform.Find("buttonDay").gameObject);
            }
          }
        }
        // With the mouse, Fire1 picks the tune in the same sector order as the highlight above.
        if (useMouse)
        {
          if (MasterManager.input.GetButtonDown("Fire1"))
          {
            if (angle < 0 + a && angle >= 0 - a)
            {
              SelectMusicItem((int)MusicName.Grow);
            } else
            {
              if (angle < 90 + a && angle >= 90 - a)
              {
                SelectMusicItem((int)MusicName.Lia);
              } else
              {
                if (angle < -90 + a && angle >= -90 - a)
                {
                  SelectMusicItem((int)MusicName.Hidden);
                } else
                {
                  SelectMusicItem((int)MusicName.DayNight);
                }
              }
            }
          }
        }
      }
    } else
    {
      if (musicMenuAnimator.gameObject.activeInHierarchy)
      {
        musicMenuAnimator.CrossFade("FadeOut", 0.1f);
      }
    }
  }

  public void SetAlwaysInfo(string t)
  {
    alwaysInfo.text = t;
  }

  /// <summary>
  /// Fades out whichever of the four menu panels is active, then activates a and fades it in. A
  /// null argument just hides them all.
  /// </summary>
  void ShowOnly(Animator a)
  {
    if (mainMenuAnimator.gameObject.activeInHierarchy)
    {
      mainMenuAnimator.CrossFade("FadeOut", 0.1f);
    }
    if (optionsMenuAnimator.gameObject.activeInHierarchy)
    {
      optionsMenuAnimator.CrossFade("FadeOut", 0.1f);
    }
    if (saveMenuAnimator.gameObject.activeInHierarchy)
    {
      saveMenuAnimator.CrossFade("FadeOut", 0.1f);
    }
    if (inGameMenuAnimator.gameObject.activeInHierarchy)
    {
      inGameMenuAnimator.CrossFade("FadeOut", 0.1f);
    }
    if (a != null)
    {
      a.gameObject.SetActive(true);
      a.CrossFade("FadeIn", 0.1f);
    }
  }

  void ShowNone()
  {
    ShowOnly(null);
  }

  /// <summary>
  /// Hides the menu panels, closes the control mapper and any modal panel, and sets the game state
  /// through GameManager.SetGameGameState.
  /// </summary>
  public void CloseAllMenus()
  {
    Debug.Log("Close All Menus");
    ShowNone();
    controlMapper.Close(true);
    ModalPanel.Instance().ClosePanel();
    GameManager.SetGameGameState();
  }

  /// <summary>
  /// Both menu-state fields are set, so Options or Load opened from here return here on Back.
  /// Clearing the selection lets UpdateAutoDefautSelect pick a fresh default for non-mouse input.
  /// </summary>
  public void MainMenu()
  {
    ShowOnly(mainMenuAnimator);
    GameManager.SetMenuGameState();
    menuState = UIManager.MenuState.MainMenu;
    menuStartState = UIManager.MenuState.MainMenu;
    EventSystem.current.SetSelectedGameObject(null);
  }

  /// <summary>
  /// Same as MainMenu but rooted at the in-game menu. Back from this state closes all menus.
  /// </summary>
  public void InGameMenu()
  {
    ShowOnly(inGameMenuAnimator);
    GameManager.SetMenuGameState();
    menuState = UIManager.MenuState.InGameMenu;
    menuStartState = UIManager.MenuState.InGameMenu;
    EventSystem.current.SetSelectedGameObject(null);
  }

  /// <summary>
  /// Activates the object if it is itself inactive, then cross-fades only when it is active in the
  /// hierarchy, because an inactive parent still blocks the Animator. Layer 0 and time offset 0 are
  /// passed.
  /// </summary>
  public void SafeCrossFade(Animator a, string anim, float time)
  {
    if (!a.gameObject.activeSelf)
    {
      a.gameObject.SetActive(true);
    }
    if (a.gameObject.activeInHierarchy)
    {
      a.CrossFade(anim, time, 0, 0);
    }
  }

  /// <summary>
  /// Controls closes the mapper, whose close event reopens Options. Options and LoadMenu return to
  /// the root recorded in menuStartState. InGameMenu closes everything. MainMenu and SaveMenu do
  /// nothing.
  /// </summary>
  public void Back()
  {
    Debug.Log("Back");
    if (menuState == UIManager.MenuState.Controls)
    {
      if (controlMapper.isOpen)
      {
        controlMapper.Close(true);
      }
    } else
    {
      if (menuState == UIManager.MenuState.Options)
      {
        if (menuStartState == UIManager.MenuState.MainMenu)
        {
          MainMenu();
        } else
        {
          InGameMenu();
        }
      } else
      {
        if (menuState == UIManager.MenuState.InGameMenu)
        {
          CloseAllMenus();
        } else
        {
          if (menuState == UIManager.MenuState.LoadMenu)
          {
            if (menuStartState == UIManager.MenuState.MainMenu)
            {
              MainMenu();
            } else
            {
              InGameMenu();
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Loads every widget from saved settings each time the screen opens. PlayerPrefs returns 0 for
  /// keys never written. Setting .value on a Slider or Dropdown runs its onValueChanged listeners
  /// if any are wired.
  /// </summary>
  public void OptionsMenu()
  {

    ShowOnly(optionsMenuAnimator);
    autoDefaultSelect = true;
    menuState = UIManager.MenuState.Options;
    optionsMenuMusic.value = PlayerPrefs.GetFloat("MasterMusicVolume");
    optionsMenuSound.value = PlayerPrefs.GetFloat("MasterSoundVolume");
    optionsMenuCamera.value = PlayerPrefs.GetFloat("CameraSensitivity");
    optionsMenuQuality.value = QualitySettings.GetQualityLevel();
    optionsMenuOceanReflections.SetText(PlayerPrefs.GetInt("oceanReflections") == 0 ? "no" : "yes");
    optionsMenuVegetationLevel.value = PlayerPrefs.GetInt("vegetationLevel");
    // The stored language number is the reverse of the dropdown index: stored 0 shows dropdown 1,
    // any other stored value shows dropdown 0. SetLanguage applies the same swap when writing.
    int l = PlayerPrefs.GetInt("Language");
    if (l == 0)
    {
      optionsMenuLanguage.value = 1;
    } else
    {
      optionsMenuLanguage.value = 0;
    }
    // Selects the entry matching the current screen size. Later matches overwrite earlier ones,
    // and with no match the dropdown keeps its previous value.
    for (int i = 0; i < resolutions.Count; i++)
    {
      if (resolutions[i].width == Screen.currentResolution.width)
      {
        if (resolutions[i].height == Screen.currentResolution.height)
        {
          optionsMenuResolution.value = i;
        }
      }
    }
  }

  /// <summary>
  /// Auto-selection is switched off so UpdateAutoDefautSelect does not pull focus away from the
  /// control mapper's own widgets.
  /// </summary>
  public void OpenControlMapper()
  {
    ShowNone();
    autoDefaultSelect = false;
    controlMapper.Open();
    menuState = UIManager.MenuState.Controls;
  }

  /// <summary>
  /// Reuses the save panel with a load title. Unlike Save, it leaves the game state unchanged.
  /// </summary>
  public void Load()
  {
    ShowOnly(saveMenuAnimator);
    menuState = UIManager.MenuState.LoadMenu;
    saveMenu.transform.Find("title").GetComponent<Text>().text = MasterManager.Get().globalLocalization.GetLine("loadTitle");
  }

  /// <summary>
  /// Same panel as Load with the save title, and it also switches the game state to Menu.
  /// </summary>
  public void Save()
  {
    ShowOnly(saveMenuAnimator);
    GameManager.SetMenuGameState();
    menuState = UIManager.MenuState.SaveMenu;
    saveMenu.transform.Find("title").GetComponent<Text>().text = MasterManager.Get().globalLocalization.GetLine("saveTitle");
  }

  /// <summary>
  /// Starts a new game: closes the menus, resets player data, creates and saves a new slot, then
  /// loads the first level with a 2-second white fade.
  /// </summary>
  public void Play()
  {
    CloseAllMenus();
    Debug.Log("PLAY  !");
    StoryManager.Get().InitPlayerData();

    SaveLoadManager.Get().CreateAndSaveNewSlot(false);

    StoryManager.Get().LoadLevel(MasterManager.firstLevel, null, true, true, Color.white, 2f);
  }

  /// <summary>
  /// Opens a fixed web address in the system browser.
  /// </summary>
  public void Website()
  {
    Application.OpenURL("http://www.studio.example/");
  }

  public void Quit()
  {
    Application.Quit();
  }

  /// <summary>
  /// Loads the menu level and passes MasterManager's SetMainMenu as the second argument, with a
  /// near-instant black fade.
  /// </summary>
  public void BackToMainMenu()
  {
    StoryManager.Get().LoadLevel(MasterManager.menuLevel, MasterManager.Get().SetMainMenu, false, false, Color.black, 0.01f);
  }

  /// <summary>
  /// Each setter writes its key and calls PlayerPrefs.Save, so the value persists at once.
  /// OptionsMenu reads these same keys back.
  /// </summary>
  public void SetMusicVolume(float f)
  {
    Debug.Log("Set Music volume to " + f);
    PlayerPrefs.SetFloat("MasterMusicVolume", f);
    PlayerPrefs.Save();
  }

  public void SetSoundVolume(float f)
  {
    Debug.Log("Set SFX volume to " + f);
    PlayerPrefs.SetFloat("MasterSoundVolume", f);
    PlayerPrefs.Save();
  }

  public void SetCameraSensivity(float f)
  {
    Debug.Log("Set Camera sensivity to " + f);
    PlayerPrefs.SetFloat("CameraSensitivity", f);
    PlayerPrefs.Save();
  }

  /// <summary>
  /// Dropdown 0 is stored as 1 and dropdown 1 as 0. Any other index writes nothing but still saves
  /// and refreshes localization. UpdateLocalization uses the stored number as an index into
  /// languages.
  /// </summary>
  public void SetLanguage(int i)
  {
    if (i == 0)
    {
      PlayerPrefs.SetInt("Language", 1);
    } else
    {
      if (i == 1)
      {
        PlayerPrefs.SetInt("Language", 0);
      }
    }
    PlayerPrefs.Save();
    UpdateLocalization();
  }

  /// <summary>
  /// The level is applied through QualitySettings only. OptionsMenu reads it back from
  /// QualitySettings rather than PlayerPrefs.
  /// </summary>
  public void SetQuality(int i)
  {
    Debug.Log("Set Quality " + i);
    QualitySettings.SetQualityLevel(i);
    PlayerPrefs.Save();
    Debug.Log("End Quality " + i);
  }

  public void SwitchOceanReflections()
  {
    Debug.Log("Set Reflection ");
    // 1 minus the stored value flips between 0 and 1. An unset key reads 0 and becomes 1. The
    // button label and the first Water found are then refreshed.
    PlayerPrefs.SetInt("oceanReflections", 1 - PlayerPrefs.GetInt("oceanReflections"));
    PlayerPrefs.Save();
    optionsMenuOceanReflections.SetText(PlayerPrefs.GetInt("oceanReflections") == 0 ? "no" : "yes");
    Water w = FindObjectOfType<Water>();
    if (w != null)
    {
      w.UpdateWaterMode();
    }
  }

  /// <summary>
  /// i is a dropdown index into resolutions, and the new size is applied in full-screen mode.
  /// </summary>
  public void SetResolution(int i)
  {
    Debug.Log("Set res " + resolutions[i].width + "x" + resolutions[i].height);
    Screen.SetResolution(resolutions[i].width, resolutions[i].height, true);
    PlayerPrefs.Save();
  }

  public void SetVegetationLevel(float i)
  {
    Debug.Log("Set Vegetation ");
    // The slider value is truncated to an int, so 2.7 is stored as 2. Every LoadingZone in the
    // scene then re-checks its vegetation.
    PlayerPrefs.SetInt("vegetationLevel", (int)i);
    PlayerPrefs.Save();
    LoadingZone[] zones = FindObjectsOfType<LoadingZone>();
    foreach (LoadingZone z in zones)
    {
      z.CheckVegetationUpdate();
    }
  }

  void ShowCursor()
  {
    Cursor.visible = true;
    Cursor.lockState = CursorLockMode.None;
  }

  void ShowNoCursor()
  {
    Cursor.visible = false;
    Cursor.lockState = CursorLockMode.Locked;
  }

  /// <summary>
  /// In menus the cursor follows mouse use. While loading it is hidden. In the weapon, flute and
  /// link menus, or in a dialog offering answers, it again follows mouse use. In all other gameplay
  /// it is hidden and locked.
  /// </summary>
  void UpdateCursorVisibility()
  {
    if (gameState == GameManager.GameState.Menu)
    {
      if (useMouse)
      {
        ShowCursor();
      } else
      {
        ShowNoCursor();
      }
      return;
    }
    if (gameState == GameManager.GameState.Loading)
    {
      ShowNoCursor();
      return;
    }

    if (inGameState == GameManager.InGameState.WeaponMenu || inGameState == GameManager.InGameState.FluteMenu || inGameState == GameManager.InGameState.LinkMenu ||
        (inGameState == GameManager.InGameState.Dialog && MasterManager.dialogPlayer.IsProposingAnswers()))
    {
      if (useMouse)
      {
        ShowCursor();
      } else
      {
        ShowNoCursor();
      }
      return;
    }
    ShowNoCursor();
  }

  /// <summary>
  /// If no controller has been active yet, the three flags keep their previous values.
  /// </summary>
  void UpdateUseMouse(){
    Controller lac = MasterManager.input.controllers.GetLastActiveController();
    lastUseMouse = useMouse;
    if (lac != null){
      useKeyboard = lac.type == ControllerType.Keyboard;
      useMouse = lac.type == ControllerType.Mouse;
      useJoystick = lac.type == ControllerType.Joystick;
    }
  }

  /// <summary>
  /// During loading, and in gameplay outside the dialog, flute, link and weapon menus, the
  /// selection is cleared every frame so gameplay buttons do not activate UI.
  /// </summary>
  void UpdateAutoDefautSelect()
  {
    if (GameManager.GetGameState() == GameManager.GameState.Loading ||
      (GameManager.GetGameState() == GameManager.GameState.Game && 
       GameManager.GetInGameState() != GameManager.InGameState.Dialog &&
       GameManager.GetInGameState() != GameManager.InGameState.FluteMenu && 
       GameManager.GetInGameState() != GameManager.InGameState.LinkMenu && 
       GameManager.GetInGameState() != GameManager.InGameState.WeaponMenu))
    {
      EventSystem.current.SetSelectedGameObject(null);
      return;
    }
    if (!autoDefaultSelect)
    {
      return;
    }

    // With the mouse, any selection is cleared except an input field, so hovering drives
    // highlighting and a text field keeps its focus while typing.
    if (useMouse && EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() == null)
    {
      EventSystem.current.SetSelectedGameObject(null);
    }

    if (!useMouse)
    {
      GameObject currentSelected = EventSystem.current.currentSelectedGameObject;
      GameObject newRoot = autoDefaultSelectRoot;
      if (autoDefaultSelectTempRoot != null)
      {
        newRoot = autoDefaultSelectTempRoot;
      }
      // A new default is chosen only when the current selection is missing, inactive, not
      // interactable, or outside the active root subtree.
      if (currentSelected == null || !currentSelected.activeInHierarchy ||
          !currentSelected.GetComponentInChildren<Selectable>().IsInteractable() ||
          !currentSelected.transform.IsChildOf(newRoot.transform))
      {
        Selectable[] s = newRoot.GetComponentsInChildren<Selectable>();
        // The loop runs from last to first and selects each interactable non-InputField in turn.
        // The final call comes from the lowest index, so the first such selectable in hierarchy
        // order ends up selected.
        for (int i = s.Length - 1; i >= 0; i--)
        {
          if (s[i].IsInteractable()){
            if ((s[i] as InputField) == null)
            {
              EventSystem.current.SetSelectedGameObject(s[i].gameObject);
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Runs after all Update calls, so it sees this frame's game state changes before drawing the UI.
  /// </summary>
  void LateUpdate()
  {
    // Execute once every frame (not every pass)
    gameState = GameManager.GetGameState();
    inGameState = GameManager.GetInGameState();

    // While in menus the save slot labels are refreshed every frame, which also rebuilds the slots
    // when the save count changes.
    if (gameState == GameManager.GameState.Menu)
    {
      FillSaveSlotsUI();
    }

    // UpdateUseMouse must come first, because the cursor, selection and help routines after it
    // read the flags it sets.
    UpdateUseMouse();
    UpdateCursorVisibility();
    UpdateAutoDefautSelect();
    UpdateHUD();
    UpdateZoneHUD();
    UpdateJumpHUD();
    UpdateItemMenuHUD();
    UpdateMusicMenuHUD();
    UpdateHelp();
    UpdateLink();
    UpdateMessageHUD();

    // The saving indicator follows SaveLoadManager's isSaving flag.
    if (SaveLoadManager.Get().isSaving)
    {
      SafeCrossFade(savingAnimator, "FadeIn", 0.1f);
    } else
    {
      savingAnimator.CrossFade("FadeOut", 0.1f);
    }

    // Moves the fade colour by fadeSpeed × deltaTime per frame. At speed 1 and 60 fps that is
    // about 0.0167 per frame, so a full fade takes one second.
    fadeImage.color = Utils.MoveTowardsColor(fadeImage.color, fadeGoal, fadeSpeed * Time.deltaTime);
  }

  /// <summary>
  /// The apple is eaten on the spot rather than equipped. It needs at least one apple and missing
  /// life, restores one life clamped to lifeMax, and uses one apple. The menu stays open.
  /// </summary>
  public void SelectItem(int i)
  {
    if (i == (int)ItemName.Apple){
      if (SavedGame.Get().hero.items[(int)ItemName.Apple].ammo > 0 && SavedGame.Get().hero.life < SavedGame.Get().hero.lifeMax){
        Utils.Instantiate("Prefabs/Sounds/appleSound");
        SavedGame.Get().hero.life = Mathf.Clamp(SavedGame.Get().hero.life + 1, 0, SavedGame.Get().hero.lifeMax);
        SavedGame.Get().hero.items[i].ammo--;
      }
    }else{
      // Any other item is equipped only if enabled. The old secondary item gets ActionNo first,
      // the new one is stored, and play resumes. A disabled item does nothing.
      if (SavedGame.Get().hero.items[i].enabled)
      {
        MasterManager.playerControl.ActionNo(SavedGame.Get().controls.secondary);
        SavedGame.Get().controls.secondary = (ItemName)i;
        GameManager.SetPlayInGameState();
      }
    }
  }

  /// <summary>
  /// Stores the chosen tune without checking ownership and returns to play. Ownership only affects
  /// the button visuals in UpdateMusicMenuHUD.
  /// </summary>
  public void SelectMusicItem(int i)
  {
    SavedGame.Get().controls.music = (MusicName)i;
    Debug.Log ("Changing music to " + SavedGame.Get().controls.music);

    GameManager.SetPlayInGameState();
  }

  // Dialog UI

  [Header("Dialogs")]
  public GameObject dialogUI;
  public GameObject dialogPanel;
  public Text characterName;
  public Text dialogLine;
  public Image avatar;
  public GameObject answerPrefab;
  public GameObject answerAnchor;
  RectTransform dialogPanelRect;
  /// <summary>
  /// Number of answer rows, equal to answerAnchor's child count. SetAnswerNb and the three lists
  /// below are sized by it.
  /// </summary>
  int maxAnswer;
  /// <summary>
  /// Panel height captured at init. SetAnswerNb grows the panel from this base.
  /// </summary>
  float defaultDialogPanelSize;
  List<Text> answerTexts;
  List<Text> answerMoneyTexts;
  List<GameObject> answerMoneyGameObjects;

  /// <summary>
  /// SetAnswerNb(0) runs before dialogPanelRect is set, so here it only hides the rows and skips
  /// the resize. Each answer child must contain "label", "money" and "money/labelMoney", and the
  /// three lists are index-aligned with those children.
  /// </summary>
  public void InitDialogUI()
  {
    maxAnswer = answerAnchor.transform.childCount;
    SetAnswerNb(0);
    dialogPanelRect = dialogPanel.GetComponent<RectTransform>();
    defaultDialogPanelSize = dialogPanelRect.rect.height;
    dialogUI.SetActive(true);
    dialogPanel.SetActive(true);
    answerTexts = new List<Text>();
    answerMoneyTexts = new List<Text>();
    answerMoneyGameObjects = new List<GameObject>();
    for (int i = 0; i < maxAnswer; i++)
    {
      answerTexts.Add(answerAnchor.transform.GetChild(i).Find("label").GetComponent<Text>());
      answerMoneyGameObjects.Add(answerAnchor.transform.GetChild(i).Find("money").gameObject);
      answerMoneyTexts.Add(answerAnchor.transform.GetChild(i).Find("money/labelMoney").GetComponent<Text>());
    }
  }

  /// <summary>
  /// The panel fades in through SafeCrossFade, and its parent is kept active so the Animator can
  /// run.
  /// </summary>
  public void ShowDialogPanel()
  {
    SafeCrossFade(dialogPanel.GetComponent<Animator>(), "FadeIn", 0.1f);
    dialogUI.SetActive(true);
  }

  public void CloseDialogPanel()
  {
    if (dialogPanel.GetComponent<Animator>().isActiveAndEnabled)
    {
      dialogPanel.GetComponent<Animator>().CrossFade("FadeOut", 0.1f);
    }
  }

  /// <summary>
  /// Shows the first n answer rows and hides the rest. Called with n larger than the row count, it
  /// just shows them all.
  /// </summary>
  public void SetAnswerNb(int n)
  {
    for (int i = 0; i < maxAnswer; i++)
    {
      if (i < n)
      {
        answerAnchor.transform.GetChild(i).gameObject.SetActive(true);
      } else
      {
        answerAnchor.transform.GetChild(i).gameObject.SetActive(false);
      }
    }
    if (dialogPanelRect != null)
    {
      // Two answers fit in the base height, and each extra answer adds 65 plus a fixed 25. So n=4
      // targets base+155 and n=0..2 targets base+25.
      n -= 2;
      if (n < 0)
      {
        n = 0;
      }
      // Vector2.Lerp clamps t to 0..1. With t = 10 × deltaTime (about 0.167 at 60 fps), the top
      // edge eases toward the target, so it reaches it only if this is called every frame.
      dialogPanelRect.offsetMax = Vector2.Lerp(dialogPanelRect.offsetMax, new Vector2(dialogPanelRect.offsetMax.x, dialogPanelRect.offsetMin.y + defaultDialogPanelSize + n * 65 + 25), 10 * Time.deltaTime);
    }
  }

  /// <summary>
  /// Forwards the clicked row index to the dialog player.
  /// </summary>
  public void Answer(int i)
  {
    Debug.Log("Choose Answer " + i);
    MasterManager.dialogPlayer.SelectAnswer(i);
    return;
  }

  /// <summary>
  /// Fills row i. For the "apple" check it appends the current and maximum apple count and blocks
  /// purchase when full. A price the hero cannot afford is shown in red. A positive price reveals
  /// the money badge and keeps the HUD money counter visible.
  /// </summary>
  public void SetAnswer(int i, string text, int money, string check)
  {
    bool canBuyApple = true;
    answerTexts[i].text = text;
    if (check == "apple")
    {
      answerTexts[i].text += " [ " + SavedGame.Get().hero.items[(int)ItemName.Apple].ammo + " / " + SavedGame.Get().hero.items[(int)ItemName.Apple].ammoMax + " ]";
      canBuyApple = SavedGame.Get().hero.items[(int)ItemName.Apple].ammo < SavedGame.Get().hero.items[(int)ItemName.Apple].ammoMax;
    }

    answerMoneyTexts[i].text = money <= SavedGame.Get().hero.money ? "" + money : "<color=\"#ff0000\">" + money + "</color>";
    if (money > 0)
    {
      answerMoneyGameObjects[i].SetActive(true);
      SetLastTimeMoneyUse();
    } else
    {
      answerMoneyGameObjects[i].SetActive(false);
    }

    // The row is clickable only when affordable and, for apples, not full. With a price of 10 and
    // 8 coins it is red and disabled.
    answerTexts[i].GetComponentInParent<Button>().interactable = money <= SavedGame.Get().hero.money && canBuyApple;
  }

  // Help UI

  [Header("Help")]
  public GameObject help;
  public Animator helpBarAnimator;
  /// <summary>
  /// Key for the centre tutorial prompt. SetHelp stores it and UpdateHelp turns it into text and an
  /// icon each frame.
  /// </summary>
  string helpKey;
  Animator helpAnimator;
  Text helpText;
  Image helpImage;
  /// <summary>
  /// Screen position of the prompt when no world object anchors it, captured in InitHelp.
  /// </summary>
  Vector3 helpBasePos;

  string leftHelpKey;
  public Animator leftHelpAnimator;
  string rightHelpKey;
  public Animator rightHelpAnimator;

  public Sprite mouseSprite;
  public Sprite lmbSprite;
  public Sprite rmbSprite;
  public Sprite mmbSprite;

  [Header("Infos")]
  public GameObject info;
  string infoKey;
  Animator infoAnimator;
  Text infoText;
  Image infoImage;

  /// <summary>
  /// Seconds left on the cutscene-skip hint. UpdateHelp sets it to 2 on a skip press and counts it
  /// down to 0.
  /// </summary>
  float timeBeforeCutSceneHelpDisappears;

  public bool IsCutSceneHelpVisible()
  {
    return timeBeforeCutSceneHelpDisappears > 0;
  }

  /// <summary>
  /// Rich-text wrappers put around every control name in prompts.
  /// </summary>
  public string commandPre = "<color=\"#ff8000\">";
  public string commandPost = "</color>";
  /// <summary>
  /// Suffixes stripped from the end of Rewired element names, so "Left Stick X" becomes "Left
  /// Stick" and the X/Y pair reads the same.
  /// </summary>
  string[] simplifyableStrings = {
    " X", " Y", " Horizontal", " Vertical", " +", " -"
  };

  public void SetHelp(string helpLabel)
  {
    helpKey = helpLabel;
  }

  public void SetLeftHelp(string helpLabel)
  {
    leftHelpKey = helpLabel;
  }

  public void SetRightHelp(string helpLabel)
  {
    rightHelpKey = helpLabel;
  }

  public void SetInfo(string infoLabel)
  {
    infoKey = infoLabel;
  }

  /// <summary>
  /// Clearing also hides the icon, because SetHelp only re-enables it when a prompt is drawn again.
  /// </summary>
  public void ClearHelp()
  {
    helpKey = string.Empty;
    helpImage.gameObject.SetActive(false);
  }

  public void ClearLeftHelp()
  {
    leftHelpKey = string.Empty;
  }

  public void ClearRightHelp()
  {
    rightHelpKey = string.Empty;
  }

  public void ClearInfo()
  {
    infoKey = string.Empty;
    infoImage.gameObject.SetActive(false);
  }

  /// <summary>
  /// Fetches the prompt widgets and records the prompt's default position. It also hides the three
  /// rows of the left side panel until UpdateSideHelp fills them.
  /// </summary>
  void InitHelp()
  {
    helpAnimator = help.GetComponent<Animator>();
    helpText = help.GetComponentInChildren<Text>();
    helpImage = help.transform.Find("image").GetComponentInChildren<Image>();
    helpBasePos = helpText.rectTransform.parent.position;
    ClearHelp();

    infoAnimator = info.GetComponent<Animator>();
    infoText = info.GetComponentInChildren<Text>();
    infoImage = info.transform.Find("image").GetComponentInChildren<Image>();
    info.transform.parent.gameObject.SetActive(true);

    leftHelpAnimator.transform.GetChild(0).gameObject.SetActive(false);
    leftHelpAnimator.transform.GetChild(1).gameObject.SetActive(false);
    leftHelpAnimator.transform.GetChild(2).gameObject.SetActive(false);
  }

  /// <summary>
  /// Chooses the verb for the context prompt. It starts from "use", and later matching branches
  /// overwrite it. A Look action becomes "lookClosely" once the TextLauncher's prerequisite dialog
  /// has been seen. LoadLevel and ActivateEnergySource take their key from the target object's
  /// component.
  /// </summary>
  string GetPlayerActionName(Action playerAction, GameObject playerActionObject)
  {
    string actionName = MasterManager.Get().globalLocalization.GetLine("use");
    if (playerAction == Action.OpenChest || playerAction == Action.OpenDoor || playerAction == Action.OpenDoorFromOtherSide)
    {
      actionName = MasterManager.Get().globalLocalization.GetLine("open");
    }
    if (playerAction == Action.OpenSwitch)
    {
      actionName = MasterManager.Get().globalLocalization.GetLine("activate");
    }
    if (playerAction == Action.Save)
    {
      actionName = MasterManager.Get().globalLocalization.GetLine("save");
    }
    if (playerAction == Action.Speak)
    {
      actionName = MasterManager.Get().globalLocalization.GetLine("speak");
    }
    if (playerAction == Action.Look)
    {
      actionName = MasterManager.Get().globalLocalization.GetLine("look");
      TextLauncher tl = playerActionObject.transform.parent.gameObject.GetComponent<TextLauncher>();
      if (tl == null)
      {
        Debug.Log("No Text Component in " + Utils.GetFullName(playerActionObject));
      }
      if (tl != null && tl.prerequisiteDialogKey != string.Empty && SavedGame.Get().dialogs.ContainsKey(tl.prerequisiteDialogKey))
      {
        actionName = MasterManager.Get().globalLocalization.GetLine("lookClosely");
      }
    }
    if (playerAction == Action.Turtle)
    {
      actionName = MasterManager.Get().globalLocalization.GetLine("callTurtle");
    }
    if (playerAction == Action.Swim)
    {
      actionName = MasterManager.Get().globalLocalization.GetLine("leaveTurtle");
    }
    if (playerAction == Action.LoadLevel)
    {
      actionName = MasterManager.Get().globalLocalization.GetLine("loadLevelTo") + " " + MasterManager.Get().globalLocalization.GetLine(playerActionObject.GetComponent<LevelLoader>().levelName);
    }
    if (playerAction == Action.ActivateEnergySource)
    {
      actionName = MasterManager.Get().globalLocalization.GetLine(playerActionObject.GetComponent<EnergySource>().GetActionNameKey());
    }
    return actionName;
  }

  /// <summary>
  /// A pending player action takes priority over tutorial keys. The action prompt is placed over
  /// the target object, otherwise at the default position.
  /// </summary>
  void UpdateHelp()
  {
    if (MasterManager.playerControl != null && MasterManager.playerControl.action != Action.None)
    {
      SetHelp("Fire1", string.Empty, GetPlayerActionName(MasterManager.playerControl.action, MasterManager.playerControl.actionObject), helpImage, helpText, false);
      if (MasterManager.playerControl.actionObject != null)
      {
        Vector3 p = MasterManager.playerControl.actionObject.transform.position;
        // Anchor search order: an NPC's "uiAnchor" sibling, or one unit above; a TextLauncher's
        // anchor or its transform; a LevelLoader's own "uiAnchor" child; a Chest's "uiAnchor"
        // sibling; else the parent's and then the object's own "uiAnchor". If none is found, the
        // object's position is used.
        if (MasterManager.playerControl.actionObject.GetComponentInParent<NPC>() != null)
        {
          Transform t = MasterManager.playerControl.actionObject.transform.parent.Find("uiAnchor");
          if (t != null)
          {
            p = t.position;
          } else
          {
            p += Vector3.up;
          }
        } else
        {
          TextLauncher tl = MasterManager.playerControl.actionObject.GetComponentInParent<TextLauncher>();
          if (tl != null)
          {
            if (tl.anchor != null)
            {
              p = tl.anchor.position;
            } else
            {
              p = tl.transform.position;
            }
          } else
          {
            LevelLoader loader = MasterManager.playerControl.actionObject.GetComponentInParent<LevelLoader>();
            if (loader != null)
            {
              Transform t = MasterManager.playerControl.actionObject.transform.Find("uiAnchor");
              if (t != null)
              {
                p = t.position;
              }
            } else
            {
              Chest c = MasterManager.playerControl.actionObject.GetComponentInParent<Chest>();
              if (c != null)
              {
                Transform t = MasterManager.playerControl.actionObject.transform.parent.Find("uiAnchor");
                if (t != null)
                {
                  p = t.position;
                }
              } else
              {
                Transform t = MasterManager.playerControl.actionObject.transform.parent.Find("uiAnchor");
                if (t != null)
                {
                  p = t.position;
                } else
                {
                  t = MasterManager.playerControl.actionObject.transform.Find("uiAnchor");
                  if (t != null)
                  {
                    p = t.position;
                  }
                }
              }
            }
          }
        }
        // Converts to screen pixels and drops depth, so the prompt tracks the object in screen
        // space.
        Vector2 pos = MasterManager.mainCamera.GetComponent<Camera>().WorldToScreenPoint(p);
        helpText.rectTransform.parent.position = new Vector3(pos.x, pos.y, 0);
      } else
      {
        helpText.rectTransform.parent.position = helpBasePos;
      }
    }else{
      // Tutorial keys are checked in order and the first match wins. When no key matches, the link
      // and apple hints appear until their story flags are set. Failing all of these, the text is
      // blanked and the position left alone.
      bool hideBasePosAfter = true;
      if (helpKey == "move"){
        SetHelp("Horizontal", "Vertical", "helpMove", helpImage, helpText);
      } else {
        if (helpKey == "jump") {
          SetHelp("Jump", string.Empty, "helpJump", helpImage, helpText);
        } else {
          if (helpKey == "crouch") {
            SetHelp("Crouch", string.Empty, "helpCrouch", helpImage, helpText);
          } else {
            // The look hint is suppressed once dialog "intro002" has been seen or while a cutscene
            // plays.
            if (helpKey == "look" && !SavedGame.Get().dialogs.ContainsKey("intro002") && !CutSceneManager.Get().IsAnythingPlaying()) {
              SetHelp("Mouse X", "Mouse Y", "helpLook", helpImage, helpText);
            } else {
              if (helpKey == "action") {
                SetHelp("Fire1", string.Empty, "activate", helpImage, helpText);
              } else {
                // The climb-down hint needs the Magnetite item. Without it the chain falls through
                // to the later checks.
                if (helpKey == "climbDown" && SavedGame.Get().hero.items[(int)ItemName.Magnetite].enabled) {
                  SetHelp("Crouch", string.Empty, "helpClimbDown", helpImage, helpText);
                } else {
                  if (helpKey == "climbFall") {
                    SetHelp("Crouch", string.Empty, "helpClimbFall", helpImage, helpText);
                  } else {
                    if (helpKey == "attack") {
                      SetHelp("Fire1", string.Empty, "helpAttack", helpImage, helpText);
                    }else {
                      if (helpKey == "megaAttack") {
                        // The text is already localized and coloured here, so localization is
                        // turned off for this call.
                        SetHelp("Fire1", string.Empty, commandPre + "[ " + MasterManager.Get().globalLocalization.GetLine("helpHold") + " ] " + commandPost +
                          MasterManager.Get().globalLocalization.GetLine("helpMegaAttack"), helpImage, helpText, false);
                      }else {
                        if (helpKey == "shield") {
                          SetHelp("Block", string.Empty, "helpBlock", helpImage, helpText);
                        } else {
                          if (SavedGame.Get().inventory.ContainsKey("link") && !SavedGame.Get().story.ContainsKey("linkUsed")) {
                            SetHelp("Inventory", string.Empty, "helpLink", helpImage, helpText);
                          } else {
                            if (SavedGame.Get().inventory.ContainsKey("apple") && !SavedGame.Get().story.ContainsKey("itemMenuOpened")) {
                              SetHelp("Item Menu", string.Empty, "helpApple", helpImage, helpText);
                            } else {
                              helpText.text = string.Empty;
                              hideBasePosAfter = false;
                            }
                          }
                        }
                      }
                    }
                  }
                }
              }
            
            }
          }
        }
      }
      if (hideBasePosAfter)
      {
        helpText.rectTransform.parent.position = helpBasePos;
      }
    }

    // Visible only during Play with non-empty text. Both branches keep the object active, so
    // hiding is left to the FadeOut state.
    if (gameState == GameManager.GameState.Game && inGameState == GameManager.InGameState.Play && helpText.text != string.Empty)
    {
      help.SetActive(true);
      SafeCrossFade(helpAnimator, "FadeIn", 0.1f);
    } else
    {
      if (help.gameObject.activeInHierarchy)
      {
        helpAnimator.CrossFade("FadeOut", 0.1f);
      }
      help.SetActive(true);
    }

    // Info
    if (MasterManager.input.GetButtonDown("Fire1") && MasterManager.cutSceneManager.IsPlaying() && GameManager.GetGameState() == GameManager.GameState.Game && CutSceneManager.Get().IsCurrentSceneEscapable())
    {
      timeBeforeCutSceneHelpDisappears = 2;
    } else
    {
      if (!MasterManager.cutSceneManager.IsPlaying())
      {
        timeBeforeCutSceneHelpDisappears = 0;
      }
    }
    timeBeforeCutSceneHelpDisappears -= Time.deltaTime;
    if (timeBeforeCutSceneHelpDisappears < 0)
    {
      timeBeforeCutSceneHelpDisappears = 0;
    }
    if (timeBeforeCutSceneHelpDisappears > 0)
    {
      SetHelp("Fire1", string.Empty, "helpSkipSequence", infoImage, infoText);
      if (infoAnimator.isActiveAndEnabled)
      {
        SafeCrossFade(infoAnimator, "FadeIn", 0.1f);
      }
      info.SetActive(true);
    } else
    {
      if (infoAnimator.isActiveAndEnabled)
      {
        infoAnimator.CrossFade("FadeOut", 0.1f);
      }
      info.SetActive(true);
    }

    UpdateHelpBar();
    UpdateSideHelp();
  }

  /// <summary>
  /// The left panel fills three rows for "tutoBo" and fades in during Play whenever its key is
  /// non-empty. The right panel fills up to four rows by item key but is shown only on the link
  /// menu's inventory page.
  /// </summary>
  void UpdateSideHelp()
  {
    if (leftHelpKey == "tutoBo")
    {
      SetHelp("Fire1", string.Empty, "helpAttack", leftHelpAnimator.transform.GetChild(0).Find("image").GetComponent<Image>(), leftHelpAnimator.transform.GetChild(0).Find("text").GetComponent<Text>());
      string holdText = commandPre + "[ " + MasterManager.Get().globalLocalization.GetLine("helpHold") + " ] " + commandPost + MasterManager.Get().globalLocalization.GetLine("helpMegaAttack");
      SetHelp("Fire1", string.Empty, holdText, leftHelpAnimator.transform.GetChild(1).Find("image").GetComponent<Image>(), leftHelpAnimator.transform.GetChild(1).Find("text").GetComponent<Text>(), false);
      SetHelp("Block", string.Empty, "helpBlock", leftHelpAnimator.transform.GetChild(2).Find("image").GetComponent<Image>(), leftHelpAnimator.transform.GetChild(2).Find("text").GetComponent<Text>());

      leftHelpAnimator.transform.GetChild(0).gameObject.SetActive(true);
      leftHelpAnimator.transform.GetChild(1).gameObject.SetActive(true);
      leftHelpAnimator.transform.GetChild(2).gameObject.SetActive(true);
    }
    if (gameState == GameManager.GameState.Game && inGameState == GameManager.InGameState.Play && leftHelpKey != string.Empty)
    {
      SafeCrossFade(leftHelpAnimator, "FadeIn", 0.1f);
      help.SetActive(true);
    } else
    {
      if (leftHelpAnimator.gameObject.activeInHierarchy)
      {
        leftHelpAnimator.CrossFade("FadeOut", 0.1f);
      }
      help.SetActive(true);
    }

    if (rightHelpKey == "apple")
    {
      // Rows 0–3 of the right panel are enabled to match the number of lines each key needs, and
      // unused rows are hidden.
      SetHelp(string.Empty, string.Empty, "helpManual", rightHelpAnimator.transform.GetChild(0).Find("image").GetComponent<Image>(), rightHelpAnimator.transform.GetChild(0).Find("text").GetComponent<Text>());
      SetHelp("Item Menu", string.Empty, "helpWeaponSelectionMenu", rightHelpAnimator.transform.GetChild(1).Find("image").GetComponent<Image>(), rightHelpAnimator.transform.GetChild(1).Find("text").GetComponent<Text>());
      rightHelpAnimator.transform.GetChild(0).gameObject.SetActive(true);
      rightHelpAnimator.transform.GetChild(1).gameObject.SetActive(true);
      rightHelpAnimator.transform.GetChild(2).gameObject.SetActive(false);
      rightHelpAnimator.transform.GetChild(3).gameObject.SetActive(false);
    } else
    {
      if (rightHelpKey == "regenFruit")
      {
        SetHelp(string.Empty, string.Empty, "helpManual", rightHelpAnimator.transform.GetChild(0).Find("image").GetComponent<Image>(), rightHelpAnimator.transform.GetChild(0).Find("text").GetComponent<Text>());
        SetHelp("Item Menu", string.Empty, "helpWeaponSelectionMenu", rightHelpAnimator.transform.GetChild(1).Find("image").GetComponent<Image>(), rightHelpAnimator.transform.GetChild(1).Find("text").GetComponent<Text>());
        string aimText = commandPre + "[ " + MasterManager.Get().globalLocalization.GetLine("helpHold") + " ] " + commandPost + MasterManager.Get().globalLocalization.GetLine("helpAim");
        SetHelp("Fire2", string.Empty, aimText, rightHelpAnimator.transform.GetChild(2).Find("image").GetComponent<Image>(), rightHelpAnimator.transform.GetChild(2).Find("text").GetComponent<Text>(), false);
        rightHelpAnimator.transform.GetChild(0).gameObject.SetActive(true);
        rightHelpAnimator.transform.GetChild(1).gameObject.SetActive(true);
        rightHelpAnimator.transform.GetChild(2).gameObject.SetActive(true);
        rightHelpAnimator.transform.GetChild(3).gameObject.SetActive(false);
      } else
      {
        if (rightHelpKey == "bo")
        {
          SetHelp(string.Empty, string.Empty, "helpManual", rightHelpAnimator.transform.GetChild(0).Find("image").GetComponent<Image>(), rightHelpAnimator.transform.GetChild(0).Find("text").GetComponent<Text>());
          SetHelp("Fire1", string.Empty, "helpAttack", rightHelpAnimator.transform.GetChild(1).Find("image").GetComponent<Image>(), rightHelpAnimator.transform.GetChild(1).Find("text").GetComponent<Text>());
          string holdText = commandPre + "[ " + MasterManager.Get().globalLocalization.GetLine("helpHold") + " ] " + commandPost + MasterManager.Get().globalLocalization.GetLine("helpMegaAttack");
          SetHelp("Fire1", string.Empty, holdText, rightHelpAnimator.transform.GetChild(2).Find("image").GetComponent<Image>(), rightHelpAnimator.transform.GetChild(2).Find("text").GetComponent<Text>(), false);
          rightHelpAnimator.transform.GetChild(0).gameObject.SetActive(true);
          rightHelpAnimator.transform.GetChild(1).gameObject.SetActive(true);
          rightHelpAnimator.transform.GetChild(2).gameObject.SetActive(true);
          rightHelpAnimator.transform.GetChild(3).gameObject.SetActive(false);
        } else
        {
          if (rightHelpKey == "magneticGauntlet")
          {
            SetHelp(string.Empty, string.Empty, "helpManual", rightHelpAnimator.transform.GetChild(0).Find("image").GetComponent<Image>(), rightHelpAnimator.transform.GetChild(0).Find("text").GetComponent<Text>());
            SetHelp("Jump", string.Empty, "helpClimbUp", rightHelpAnimator.transform.GetChild(1).Find("image").GetComponent<Image>(), rightHelpAnimator.transform.GetChild(1).Find("text").GetComponent<Text>());
            SetHelp("Crouch", string.Empty, "helpClimbDown", rightHelpAnimator.transform.GetChild(2).Find("image").GetComponent<Image>(), rightHelpAnimator.transform.GetChild(2).Find("text").GetComponent<Text>());
            SetHelp("Crouch", string.Empty, "helpClimbFall", rightHelpAnimator.transform.GetChild(3).Find("image").GetComponent<Image>(), rightHelpAnimator.transform.GetChild(3).Find("text").GetComponent<Text>());
            rightHelpAnimator.transform.GetChild(0).gameObject.SetActive(true);
            rightHelpAnimator.transform.GetChild(1).gameObject.SetActive(true);
            rightHelpAnimator.transform.GetChild(2).gameObject.SetActive(true);
            rightHelpAnimator.transform.GetChild(3).gameObject.SetActive(true);
          }
        }
      }
    }
    if (gameState == GameManager.GameState.Game && inGameState == GameManager.InGameState.LinkMenu && linkState == UIManager.LinkState.Inventory && rightHelpKey != string.Empty)
    {
      SafeCrossFade(rightHelpAnimator, "FadeIn", 0.1f);
      help.SetActive(true);
    } else
    {
      if (rightHelpAnimator.gameObject.activeInHierarchy)
      {
        rightHelpAnimator.CrossFade("FadeOut", 0.1f);
      }
      help.SetActive(true);
    }
  }

  /// <summary>
  /// Select, back and item-menu-back prompts for keyboard or joystick. With the mouse this method
  /// changes nothing, so the bar keeps its last state.
  /// </summary>
  void UpdateWeaponMenuHelpBar()
  {
    if (useKeyboard || useJoystick)
    {
      SetHelp("UISubmit", string.Empty, "helpMenuSelect", helpBarAnimator.transform.Find("bar/help/image").GetComponent<Image>(), helpBarAnimator.transform.Find("bar/help/text").GetComponent<Text>());
      SetHelp("UICancel", string.Empty, "helpMenuBack", helpBarAnimator.transform.Find("bar/help2/image").GetComponent<Image>(), helpBarAnimator.transform.Find("bar/help2/text").GetComponent<Text>());
      helpBarAnimator.transform.Find("bar/help3").gameObject.SetActive(true);
      SetHelp("Item Menu", string.Empty, "helpMenuBack", helpBarAnimator.transform.Find("bar/help3/image").GetComponent<Image>(), helpBarAnimator.transform.Find("bar/help3/text").GetComponent<Text>());
      helpBarAnimator.transform.Find("bar/help4").gameObject.SetActive(false);
      SafeCrossFade(helpBarAnimator, "FadeIn", 0.1f);
    }
  }

  /// <summary>
  /// Prompts depend on the link page: Main gets select and back, Map gets zoom in, zoom out and
  /// back, other pages get back only. Mouse users get the scroll-wheel and HackBack bindings. With
  /// no known device the bar fades out.
  /// </summary>
  void UpdateLinkMenuHelpBar()
  {
    if (useKeyboard || useJoystick)
    {
      if (linkState == UIManager.LinkState.Main)
      {
        SetHelp("UISubmit", string.Empty, "helpMenuSelect", helpBarAnimator.transform.Find("bar/help/image").GetComponent<Image>(), helpBarAnimator.transform.Find("bar/help/text").GetComponent<Text>());
        SetHelp("UICancel", string.Empty, "helpMenuBack", helpBarAnimator.transform.Find("bar/help2/image").GetComponent<Image>(), helpBarAnimator.transform.Find("bar/help2/text").GetComponent<Text>());
        helpBarAnimator.transform.Find("bar/help2").gameObject.SetActive(true);
        helpBarAnimator.transform.Find("bar/help3").gameObject.SetActive(false);
        helpBarAnimator.transform.Find("bar/help4").gameObject.SetActive(false);
        SafeCrossFade(helpBarAnimator, "FadeIn", 0.1f);
      } else
      {
        if (linkState == UIManager.LinkState.Map)
        {
          SetHelp("UIZoomIn", string.Empty, "helpMapZoomIn", helpBarAnimator.transform.Find("bar/help/image").GetComponent<Image>(), helpBarAnimator.transform.Find("bar/help/text").GetComponent<Text>());
          SetHelp("UIZoomOut", string.Empty, "helpMapZoomOut", helpBarAnimator.transform.Find("bar/help2/image").GetComponent<Image>(), helpBarAnimator.transform.Find("bar/help2/text").GetComponent<Text>());
          SetHelp("UICancel", string.Empty, "helpMenuBack", helpBarAnimator.transform.Find("bar/help3/image").GetComponent<Image>(), helpBarAnimator.transform.Find("bar/help3/text").GetComponent<Text>());
          helpBarAnimator.transform.Find("bar/help2").gameObject.SetActive(true);
          helpBarAnimator.transform.Find("bar/help3").gameObject.SetActive(true);
          helpBarAnimator.transform.Find("bar/help4").gameObject.SetActive(false);
          SafeCrossFade(helpBarAnimator, "FadeIn", 0.1f);
        } else
        {
          SetHelp("UICancel", string.Empty, "helpMenuBack", helpBarAnimator.transform.Find("bar/help/image").GetComponent<Image>(), helpBarAnimator.transform.Find("bar/help/text").GetComponent<Text>());
          helpBarAnimator.transform.Find("bar/help2").gameObject.SetActive(false);
          helpBarAnimator.transform.Find("bar/help3").gameObject.SetActive(false);
          helpBarAnimator.transform.Find("bar/help4").gameObject.SetActive(false);
          SafeCrossFade(helpBarAnimator, "FadeIn", 0.1f);
        }
      }
    } else
    {
      if (useMouse)
      {
        if (linkState == UIManager.LinkState.Map)
        {
          SetHelp("Mouse ScrollWheel", string.Empty, "helpMapZoom", helpBarAnimator.transform.Find("bar/help/image").GetComponent<Image>(), helpBarAnimator.transform.Find("bar/help/text").GetComponent<Text>());
          SetHelp("HackBack", string.Empty, "helpMenuBack", helpBarAnimator.transform.Find("bar/help2/image").GetComponent<Image>(), helpBarAnimator.transform.Find("bar/help2/text").GetComponent<Text>());
          helpBarAnimator.transform.Find("bar/help2").gameObject.SetActive(true);
          helpBarAnimator.transform.Find("bar/help3").gameObject.SetActive(false);
          helpBarAnimator.transform.Find("bar/help4").gameObject.SetActive(false);
          SafeCrossFade(helpBarAnimator, "FadeIn", 0.1f);
        } else
        {
          SetHelp("HackBack", string.Empty, "helpMenuBack", helpBarAnimator.transform.Find("bar/help/image").GetComponent<Image>(), helpBarAnimator.transform.Find("bar/help/text").GetComponent<Text>());
          helpBarAnimator.transform.Find("bar/help2").gameObject.SetActive(false);
          helpBarAnimator.transform.Find("bar/help3").gameObject.SetActive(false);
          helpBarAnimator.transform.Find("bar/help4").gameObject.SetActive(false);
          SafeCrossFade(helpBarAnimator, "FadeIn", 0.1f);
        }
      } else
      {
        helpBarAnimator.CrossFade("FadeOut", 0.1f);
      }
    }
  }

  /// <summary>
  /// In gameplay, the link and weapon menus get their own bars and every other state hides the bar.
  /// In menus with keyboard or joystick, select is shown plus back except on the main menu. Mouse
  /// use in menus falls through to the final fade-out.
  /// </summary>
  void UpdateHelpBar()
  {
    if (GameManager.GetGameState() == GameManager.GameState.Game)
    {
      if (GameManager.GetInGameState() == GameManager.InGameState.LinkMenu)
      {
        UpdateLinkMenuHelpBar();
        return;
      }
      if (GameManager.GetInGameState() == GameManager.InGameState.WeaponMenu)
      {
        UpdateWeaponMenuHelpBar();
        return;
      }
      if (helpBarAnimator.gameObject.activeInHierarchy)
      {
        helpBarAnimator.CrossFade("FadeOut", 0.1f);
      }
      return;
    }
    if (GameManager.GetGameState() == GameManager.GameState.Menu)
    {
      if (useKeyboard || useJoystick)
      {
        SetHelp("UISubmit", string.Empty, "helpMenuSelect", helpBarAnimator.transform.Find("bar/help/image").GetComponent<Image>(), helpBarAnimator.transform.Find("bar/help/text").GetComponent<Text>());
        if (menuState == UIManager.MenuState.MainMenu)
        {
          helpBarAnimator.transform.Find("bar/help2").gameObject.SetActive(false);
          helpBarAnimator.transform.Find("bar/help3").gameObject.SetActive(false);
        } else
        {
          SetHelp("UICancel", string.Empty, "helpMenuBack", helpBarAnimator.transform.Find("bar/help2/image").GetComponent<Image>(), helpBarAnimator.transform.Find("bar/help2/text").GetComponent<Text>());
          helpBarAnimator.transform.Find("bar/help2").gameObject.SetActive(true);
          helpBarAnimator.transform.Find("bar/help3").gameObject.SetActive(false);
        }
        helpBarAnimator.transform.Find("bar/help4").gameObject.SetActive(false);
        SafeCrossFade(helpBarAnimator, "FadeIn", 0.1f);
        return;
      }
    }

    if (helpBarAnimator.gameObject.activeInHierarchy)
    {
      helpBarAnimator.CrossFade("FadeOut", 0.1f);
    }
  }

  /// <summary>
  /// Builds the command label, sets the (optionally localized) text and picks an icon. Mouse
  /// bindings are checked from specific to generic, so "left mouse button" wins before the plain
  /// "mouse" match. A binding such as Space gives the coloured "Space " label followed by the line.
  /// </summary>
  void SetHelp(string command1, string command2, string textLine, Image image, Text text, bool localize = true)
  {
    string command = string.Empty;
    if (command2 == string.Empty)
    {
      command = AllCommands(command1);
    } else
    {
      command = AllCommandsDouble(command1, command2);
    }
    string lower = command.ToLower();
    
    if (!image.gameObject.activeSelf)
    {
      image.gameObject.SetActive(true);
    }
    text.text = textLine;
    if (localize)
    {
      text.text = MasterManager.Get().globalLocalization.GetLine(textLine);
    }
    if (lower.Contains("left mouse button"))
    {
      image.sprite = lmbSprite;
    } else
    {
      if (lower.Contains("right mouse button"))
      {
        image.sprite = rmbSprite;
      } else
      {
        if (lower.Contains("mouse wheel"))
        {
          image.sprite = mmbSprite;
        } else
        {
          if (lower.Contains("mouse"))
          {
            image.sprite = mouseSprite;
          } else
          {
            // When the label contains all of W, A, S, D, Z and Q each followed by a space, it is
            // replaced by a fixed "W A S D | Z Q S D" prefix covering both layouts.
            if (lower.Contains("q ") && lower.Contains("d ") && lower.Contains("z ") && lower.Contains("s ") && lower.Contains("a ") && lower.Contains("w "))
            {
              image.gameObject.SetActive(false);
              text.text = commandPre + "W A S D" + commandPost + " | " + commandPre + "Z Q S D" + commandPost + " " + text.text;
            }else{
              image.gameObject.SetActive(false);
              text.text = command + text.text;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Joystick labels when the joystick is active, otherwise the combined keyboard and mouse labels.
  /// </summary>
  string AllCommands(string actionName)
  {
    if (useJoystick)
    {
      return AllCommandsJoystick(actionName);
    }
    return AllCommandsMouseKeyboard(actionName);
  }

  string AllCommandsDouble(string actionName, string actionName2)
  {
    if (useJoystick)
    {
      return AllCommandsDoubleJoystick(actionName, actionName2);
    }
    return AllCommandsDoubleMouseKeyboard(actionName, actionName2);
  }

  string AllCommandsJoystick(string actionName)
  {
    return commandPre + AllCommandsLabel(actionName, ControllerType.Joystick) + commandPost;
  }

  /// <summary>
  /// Two actions are joined unless their labels are identical. "Left Stick X" and "Left Stick Y"
  /// both simplify to "Left Stick ", so a move prompt shows the stick once.
  /// </summary>
  string AllCommandsDoubleJoystick(string actionName, string actionName2)
  {
    string c = AllCommandsLabel(actionName, ControllerType.Joystick);
    string c2 = AllCommandsLabel(actionName2, ControllerType.Joystick);
    if (c != c2)
    {
      c += c2;
    }
    return commandPre + c + commandPost;
  }

  /// <summary>
  /// Keyboard and mouse bindings are joined with " or ", each coloured. If only one exists, it
  /// alone is coloured. With neither, the wrappers enclose an empty string.
  /// </summary>
  string AllCommandsMouseKeyboard(string actionName)
  {
    string command = AllCommandsLabel(actionName, ControllerType.Keyboard);
    string command2 = AllCommandsLabel(actionName, ControllerType.Mouse);
    string c = command;
    if (command2 != string.Empty && c != string.Empty)
    {
      c = commandPre + c + commandPost + " or " + commandPre + command2 + commandPost;
    } else if (command2 != string.Empty)
    {
      c = commandPre + command2 + commandPost;
    } else
    {
      c = commandPre + c + commandPost;
    }
    return c;
  }

  /// <summary>
  /// Same as the single version, but each device first merges the two actions' labels, keeping one
  /// copy when they match.
  /// </summary>
  string AllCommandsDoubleMouseKeyboard(string actionName, string actionName2)
  {
    string command = AllCommandsLabel(actionName, ControllerType.Keyboard);
    string command2 = AllCommandsLabel(actionName2, ControllerType.Keyboard);
    if (command != command2)
    {
      command += command2;
    }
    string command3 = AllCommandsLabel(actionName, ControllerType.Mouse);
    string command4 = AllCommandsLabel(actionName2, ControllerType.Mouse);
    if (command3 != command4)
    {
      command3 += command4;
    }
    string c = command;
    if (command3 != string.Empty && c != string.Empty)
    {
      c = commandPre + c + commandPost + " or " + commandPre + command3 + commandPost;
    } else if (command3 != string.Empty)
    {
      c = commandPre + command3 + commandPost;
    } else
    {
      c = commandPre + c + commandPost;
    }
    return c;
  }

  /// <summary>
  /// Concatenates every element mapped to the action on that controller type. Each name is followed
  /// by a space, so the result has a trailing space, and it is empty when nothing is bound.
  /// </summary>
  string AllCommandsLabel(string actionName, ControllerType t)
  {
    string command = string.Empty;
    foreach (ActionElementMap aem in MasterManager.input.controllers.maps.ElementMapsWithAction(t, actionName, true))
    {
      command += SimplifyNameAndRename(aem.elementIdentifierName) + " ";
    }
    return command;
  }

  /// <summary>
  /// Each suffix is tested once in list order, case-insensitively, and removed when it ends the
  /// name. Full trigger and shoulder names then become short labels, e.g. "Left Trigger" becomes
  /// "LT".
  /// </summary>
  string SimplifyNameAndRename(string s)
  {
    for (int i = 0; i < simplifyableStrings.Length; i++)
    {
      if (s.Length >= simplifyableStrings[i].Length)
      {
        string t = s.Substring(s.Length - simplifyableStrings[i].Length, simplifyableStrings[i].Length);

        if (t.ToLower() == simplifyableStrings[i].ToLower())
        {
          s = s.Substring(0, s.Length - simplifyableStrings[i].Length);
        }
      }
    }
    if (s.CompareTo("Left Trigger") == 0)
    {
      s = "LT";
    } else
    {
      if (s.CompareTo("Right Trigger") == 0)
      {
        s = "RT";
      } else
      {
        if (s.CompareTo("Left Shoulder") == 0)
        {
          s = "LB";
        } else
        {
          if (s.CompareTo("Right Shoulder") == 0)
          {
            s = "RB";
          }
        }
      }
    }
    return s;
  }

  // Link UI
  [Header("Link")]
  public GameObject linkMenu;
  Animator linkMenuAnimator;
  public GameObject mainMessageIcon;

  public Animator linkMainAnimator;
  public Animator linkMissionsAnimator;
  public Animator linkMapAnimator;
  public Animator linkAnimalsAnimator;
  public Animator linkFlowersAnimator;
  public Animator linkPaintingsAnimator;
  public Animator linkInventoryAnimator;

  public Animator linkMainHelpAnimator;

  public GameObject inventoryItemPrefab;
  public GameObject animalItemPrefab;
  public GameObject flowerItemPrefab;
  public GameObject paintingItemPrefab;
  public GameObject missionItemPrefab;
  public Transform inventoryGridLayout;
  public Transform animalGridLayout;
  public Transform flowerGridLayout;
  public Transform paintingGridLayout;
  public Transform missionGridLayout;
  GameObject flowersButton;
  GameObject paintingsButton;
  GameObject animalsButton;

  public Camera linkCamera;
  public ParticleSystem heroMaskParticles;
  public Camera avatarCamera;

  public GameObject mapPOIPrefab;

  /// <summary>
  /// Page of the link menu. UpdateLink branches on it each frame, and the help bars and right side
  /// panel read it.
  /// </summary>
  public enum LinkState
  {
    Main, Inventory, Messages, Map, Animals, Flowers, Paintings
  };

  /// <summary>
  /// Screens tracked by menuState. Empty is not assigned anywhere in this class.
  /// </summary>
  public enum MenuState
  {
    MainMenu, InGameMenu, SaveMenu, LoadMenu, Options, Controls, Empty
  };

  public LinkState linkState;

  /// <summary>
  /// Render textures are sized from the screen at this moment: full screen for the link background,
  /// and a square of screen height for the avatar view. The MapCamera must sit on this same object.
  /// Ground and legend slots are collected in child order.
  /// </summary>
  void InitLink()
  {
    linkMenu.gameObject.SetActive(true);
    linkMenuAnimator = linkMenu.GetComponent<Animator>();
    linkState = LinkState.Main;
    UnsetMainHelp();

    linkCamera.targetTexture = new RenderTexture(Screen.width, Screen.height, 16);
    linkCamera.backgroundColor = new Color(1, 1, 1, 1);
    linkMenu.transform.Find("background").GetComponent<RawImage>().texture = linkCamera.targetTexture;

    avatarCamera.targetTexture = new RenderTexture(Screen.height, Screen.height, 16, RenderTextureFormat.ARGB32);
    avatarCamera.backgroundColor = new Color(0, 0, 0, 0);
    linkMenu.transform.Find("main/backgroundAvatar").GetComponent<RawImage>().texture = avatarCamera.targetTexture;

    map = GetComponent<MapCamera>();
    mapCamera = map.GetCamera();
    Transform trans = linkMapAnimator.transform.Find("ground");
    for (int i = 0; i < trans.childCount; i++)
    {
      grounds.Add(trans.GetChild(i));
    }
    groundAvatar = linkMapAnimator.transform.Find("groundAvatar").GetComponent<RectTransform>();
    Transform transLegend = linkMapAnimator.transform.Find("legend");
    for (int i = 0; i < transLegend.childCount; i++)
    {
      legends.Add(transLegend.GetChild(i));
    }

    // The first Image, the one on linkLife itself, is dropped, leaving only the heart images.
    List<Image> lx = new List<Image>(linkLife.GetComponentsInChildren<Image>());
    lx.RemoveAt(0);
    linkLifeHearts = lx.ToArray();
    Debug.Log("Init Life Heart Link " + linkLifeHearts.Length);

    flowersButton = linkMenu.transform.Find("main/buttons/flowers").gameObject;
    animalsButton = linkMenu.transform.Find("main/buttons/animals").gameObject;
    paintingsButton = linkMenu.transform.Find("main/buttons/paintings").gameObject;
  }

  void HideLinkMenu()
  {
    if (linkMenuAnimator.gameObject.activeInHierarchy)
    {
      linkMenuAnimator.CrossFade("FadeOut", 0.1f);
    }
  }

  void ShowLinkMenu()
  {
    SafeCrossFade(linkMenuAnimator, "FadeIn", 0.1f);
  }

  /// <summary>
  /// Yellow heading with the localized page name, followed by the text under key l + "Help".
  /// </summary>
  public void SetMainHelp(string l)
  {
    string t = "<color=\"#ffff00\">" + MasterManager.Get().globalLocalization.GetLine("linkTitleHelp") + " - " + MasterManager.Get().globalLocalization.GetLine(l) + "</color>\n" + MasterManager.Get().globalLocalization.GetLine(l + "Help");
    linkMainHelpAnimator.GetComponentInChildren<Text>().text = t;
    SafeCrossFade(linkMainHelpAnimator, "FadeIn", 0.15f);
  }

  public void UnsetMainHelp()
  {
    linkMainHelpAnimator.CrossFade("FadeOut", 0.15f);
  }

  /// <summary>
  /// Back from the main page leaves the link menu and resumes play. From any other page it returns
  /// to the main page.
  /// </summary>
  void LinkBack()
  {
    Debug.Log("Link Back");
    if (linkState == LinkState.Main)
    {
      GameManager.SetPlayInGameState();
      return;
    } else
    {
      SetLinkMainState();
    }
  }

  public void SetLinkMainState()
  {
    linkState = LinkState.Main;
    LinkShowOnly(linkMainAnimator);
  }

  /// <summary>
  /// Each page setter records the state, shows its panel, and restores the previous selection and
  /// its preview when one exists (index not -1).
  /// </summary>
  public void SetLinkMessageState()
  {
    linkState = LinkState.Messages;
    LinkShowOnly(linkMissionsAnimator);
    if (missionsSelectedItem != -1)
    {
      UpdateLinkMissionsPreview(missionsSelectedItem);
      EventSystem.current.SetSelectedGameObject(missionGridLayout.GetChild(missionsSelectedItem).gameObject);
    }
  }

  public void SetLinkInventoryState()
  {
    linkState = LinkState.Inventory;
    LinkShowOnly(linkInventoryAnimator);
    if (inventorySelectedItem != -1)
    {
      UpdateLinkInventoryPreview(inventorySelectedItem);
      EventSystem.current.SetSelectedGameObject(inventoryGridLayout.GetChild(inventorySelectedItem).gameObject);
    }
  }

  public void SetLinkMapState()
  {
    linkState = LinkState.Map;
    LinkShowOnly(linkMapAnimator);
  }

  public void SetLinkAnimalsState()
  {
    linkState = LinkState.Animals;
    LinkShowOnly(linkAnimalsAnimator);
    if (animalsSelectedItem != -1)
    {
      UpdateLinkAnimalsPreview(animalsSelectedItem);
      EventSystem.current.SetSelectedGameObject(animalGridLayout.GetChild(animalsSelectedItem).gameObject);
    }
  }

  public void SetLinkFlowersState()
  {
    linkState = LinkState.Flowers;
    LinkShowOnly(linkFlowersAnimator);
    if (flowersSelectedItem != -1)
    {
      UpdateLinkFlowersPreview(flowersSelectedItem);
      EventSystem.current.SetSelectedGameObject(flowerGridLayout.GetChild(flowersSelectedItem).gameObject);
    }
  }

  public void SetLinkPaintingsState()
  {
    linkState = LinkState.Paintings;
    LinkShowOnly(linkPaintingsAnimator);
    if (paintingsSelectedItem != -1)
    {
      UpdateLinkPaintingsPreview(paintingsSelectedItem);
      EventSystem.current.SetSelectedGameObject(paintingGridLayout.GetChild(paintingsSelectedItem).gameObject);
    }
  }

  /// <summary>
  /// Fades out every active link page, then activates a and fades it in.
  /// </summary>
  void LinkShowOnly(Animator a)
  {
    if (linkMissionsAnimator.gameObject.activeInHierarchy)
    {
      linkMissionsAnimator.CrossFade("FadeOut", 0.1f);
    }
    if (linkMapAnimator.gameObject.activeInHierarchy)
    {
      linkMapAnimator.CrossFade("FadeOut", 0.1f);
    }
    if (linkAnimalsAnimator.gameObject.activeInHierarchy)
    {
      linkAnimalsAnimator.CrossFade("FadeOut", 0.1f);
    }
    if (linkFlowersAnimator.gameObject.activeInHierarchy)
    {
      linkFlowersAnimator.CrossFade("FadeOut", 0.1f);
    }
    if (linkPaintingsAnimator.gameObject.activeInHierarchy)
    {
      linkPaintingsAnimator.CrossFade("FadeOut", 0.1f);
    }
    if (linkInventoryAnimator.gameObject.activeInHierarchy)
    {
      linkInventoryAnimator.CrossFade("FadeOut", 0.1f);
    }
    if (linkMainAnimator.gameObject.activeInHierarchy)
    {
      linkMainAnimator.CrossFade("FadeOut", 0.1f);
    }
    if (a != null)
    {
      a.gameObject.SetActive(true);
      a.CrossFade("FadeIn", 0.1f);
    }
  }

  void LinkShowNone()
  {
    ShowOnly(null);
  }

  /// <summary>
  /// Selected index per link page, with -1 meaning nothing selected yet. Each index refers to a
  /// child position in that page's grid.
  /// </summary>
  int inventorySelectedItem = -1;
  int animalsSelectedItem = -1;
  int flowersSelectedItem = -1;
  int paintingsSelectedItem = -1;
  int missionsSelectedItem = -1;

  /// <summary>
  /// Keys are listed in the dictionary's enumeration order, the same order
  /// UpdateGridLayoutWithDictionnary used to build the grid, so index i matches grid child i. The
  /// chosen item also sets the right-hand help panel.
  /// </summary>
  void UpdateLinkInventoryPreview(int i)
  {
    List<string> keys = new List<string>(SavedGame.Get().inventory.Keys);
    ScrollRect sr = inventoryGridLayout.GetComponentInParent<ScrollRect>();
    inventorySelectedItem = i;
    sr.transform.parent.Find("image").GetComponent<Image>().sprite = Get().GetAvatarSprite(keys[i]);
    SafeCrossFade(sr.transform.parent.Find("image").GetComponent<Animator>(), "FadeIn", 0.1f);
    sr.transform.parent.Find("label").GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine(keys[i] + "InventoryName");
    SafeCrossFade(sr.transform.parent.Find("label").GetComponent<Animator>(), "FadeIn", 0.1f);
    sr.transform.parent.Find("desc").GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine(keys[i] + "InventoryDesc");
    SafeCrossFade(sr.transform.parent.Find("desc").GetComponent<Animator>(), "FadeIn", 0.1f);

    if (keys[i] == "apple")
    {
      SetRightHelp("apple");
    } else
    {
      if (keys[i] == "regenFruit" || keys[i] == "bow" || keys[i] == "slingshot" || keys[i] == "magneticBow" || keys[i] == "bomb" || keys[i] == "grapple")
      {
        SetRightHelp("regenFruit");
      } else
      if (keys[i] == "bo")
      {
        SetRightHelp("bo");
      } else
      if (keys[i] == "magneticGauntlet")
      {
        SetRightHelp("magneticGauntlet");
      } else
      {
        ClearRightHelp();
      }
    }
  }

  /// <summary>
  /// i counts enabled missions only, and validIndex maps it back to the array index. With missions
  /// 0 and 2 enabled, i=1 shows mission 2. Viewing a mission marks it read.
  /// </summary>
  void UpdateLinkMissionsPreview(int i)
  {
    Mission[] ms = SavedGame.Get().hero.missions;
    List<int> validIndex = new List<int>();
    for (int j = 0; j < ms.Length; j++)
    {
      if (ms[j].enabled)
      {
        validIndex.Add(j);
      }
    }
    ScrollRect sr = missionGridLayout.GetComponentInParent<ScrollRect>();
    missionsSelectedItem = i;
    ms[validIndex[missionsSelectedItem]].read = true;
    string name = MasterManager.Get().globalLocalization.GetLine(ms[validIndex[missionsSelectedItem]].name);
    string who = MasterManager.Get().globalLocalization.GetLine(ms[validIndex[missionsSelectedItem]].who);
    string where = MasterManager.Get().globalLocalization.GetLine(ms[validIndex[missionsSelectedItem]].where);
    // The description key is the mission's what key followed by the currentWhat number, so each
    // mission step has its own text.
    string what = MasterManager.Get().globalLocalization.GetLine(ms[validIndex[missionsSelectedItem]].what + ms[validIndex[missionsSelectedItem]].currentWhat);
    int money = ms[validIndex[missionsSelectedItem]].money;
    sr.transform.parent.Find("image").GetComponent<Image>().sprite = Get().GetAvatarSprite(ms[validIndex[missionsSelectedItem]].avatar);
    SafeCrossFade(sr.transform.parent.Find("image").GetComponent<Animator>(), "FadeIn", 0.1f);
    sr.transform.parent.Find("label").GetComponentInChildren<Text>().text = ms[validIndex[missionsSelectedItem]].done ? "<color=\"" + doneQuestColor + "\">" + name + "</color>" : "<color=\"" + newQuestColor + "\">" + name + "</color>";
    SafeCrossFade(sr.transform.parent.Find("label").GetComponent<Animator>(), "FadeIn", 0.1f);
    sr.transform.parent.Find("desc").GetComponentInChildren<Text>().text = what;
    SafeCrossFade(sr.transform.parent.Find("desc").GetComponent<Animator>(), "FadeIn", 0.1f);
    sr.transform.parent.Find("where").GetComponentInChildren<Text>().text = where;
    SafeCrossFade(sr.transform.parent.Find("where").GetComponent<Animator>(), "FadeIn", 0.1f);
    sr.transform.parent.Find("who").GetComponentInChildren<Text>().text = who;
    SafeCrossFade(sr.transform.parent.Find("who").GetComponent<Animator>(), "FadeIn", 0.1f);
    sr.transform.parent.Find("howMuch").GetComponentInChildren<Text>().text = money == 0 ? string.Empty : "" + money;
    // A reward of 0 leaves the amount blank and fades the row out.
    SafeCrossFade(sr.transform.parent.Find("howMuch").GetComponent<Animator>(), money == 0 ? "FadeOut" : "FadeIn", 0.1f);
    SafeCrossFade(sr.transform.parent.Find("background").GetComponent<Animator>(), "FadeIn", 0.1f);
  }

  void UpdateLinkAnimalsPreview(int i)
  {
    List<string> keys = new List<string>(SavedGame.Get().animals.Keys);
    ScrollRect sr = animalGridLayout.GetComponentInParent<ScrollRect>();
    animalsSelectedItem = i;
    sr.transform.parent.Find("image").GetComponent<Image>().sprite = Get().GetAvatarSprite(keys[i]);
    SafeCrossFade(sr.transform.parent.Find("image").GetComponent<Animator>(), "FadeIn", 0.1f);
    sr.transform.parent.Find("label").GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine(keys[i]);
    SafeCrossFade(sr.transform.parent.Find("label").GetComponent<Animator>(), "FadeIn", 0.1f);
    sr.transform.parent.Find("desc").GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine(keys[i] + "AnimalDesc");
    SafeCrossFade(sr.transform.parent.Find("desc").GetComponent<Animator>(), "FadeIn", 0.1f);
  }

  void UpdateLinkFlowersPreview(int i)
  {
    List<string> keys = new List<string>(SavedGame.Get().flowers.Keys);
    ScrollRect sr = flowerGridLayout.GetComponentInParent<ScrollRect>();
    flowersSelectedItem = i;
    sr.transform.parent.Find("image").GetComponent<Image>().sprite = Get().GetAvatarSprite(keys[i]);
    SafeCrossFade(sr.transform.parent.Find("image").GetComponent<Animator>(), "FadeIn", 0.1f);
    sr.transform.parent.Find("label").GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine(keys[i]);
    SafeCrossFade(sr.transform.parent.Find("label").GetComponent<Animator>(), "FadeIn", 0.1f);
    Debug.Log("keys[i] " + keys[i]);
    // "Collected" is the total minus any sold; with 12 gathered and 5 sold it shows 7. The text
    // lists total, current, price and description.
    int f = SavedGame.Get().flowers[keys[i]];
    if (SavedGame.Get().soldFlowers.ContainsKey(keys[i])){
      f = SavedGame.Get().flowers[keys[i]] - SavedGame.Get().soldFlowers[keys[i]];
    }
    sr.transform.parent.Find("desc").GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine("flowerTotalCollected") + " " + SavedGame.Get().flowers[keys[i]] + "\n" + MasterManager.Get().globalLocalization.GetLine("flowerCollected") + " " + f + "\n" + MasterManager.Get().globalLocalization.GetLine("flowerPrice") + " " + MasterManager.flowerPrices[keys[i]] + "\n\n" + MasterManager.Get().globalLocalization.GetLine(keys[i] + "FlowerDesc");
    SafeCrossFade(sr.transform.parent.Find("desc").GetComponent<Animator>(), "FadeIn", 0.1f);
  }

  void UpdateLinkPaintingsPreview(int i)
  {
    List<string> keys = new List<string>(SavedGame.Get().paintings.Keys);
    ScrollRect sr = paintingGridLayout.GetComponentInParent<ScrollRect>();
    paintingsSelectedItem = i;
    sr.transform.parent.Find("image").GetComponent<Image>().sprite = Get().GetAvatarSprite(keys[i]);
    sr.transform.parent.Find("image").GetComponent<Animator>().CrossFade("FadeIn", 0.1f);
    sr.transform.parent.Find("label").GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine(keys[i]);
    sr.transform.parent.Find("label").GetComponent<Animator>().CrossFade("FadeIn", 0.1f);
    sr.transform.parent.Find("desc").GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine(keys[i] + "PaintingDesc");
    sr.transform.parent.Find("desc").GetComponent<Animator>().CrossFade("FadeIn", 0.1f);
  }

  /// <summary>
  /// Keeps one grid child per dictionary key. Surplus children are destroyed from the end and
  /// missing ones instantiated. With 5 children and 3 keys, children 4 and 3 are destroyed and 0–2
  /// reused.
  /// </summary>
  void UpdateGridLayoutWithDictionnary(System.Collections.Generic.Dictionary<string, int> data, Transform gridLayout, GameObject prefab, System.Action<int> updateSelection)
  {
    ScrollRect sr = gridLayout.GetComponentInParent<ScrollRect>();
    LayoutGroup lg = gridLayout.GetComponent<LayoutGroup>();
    List<string> keys = new List<string>(data.Keys);
    int n = gridLayout.childCount;
    if (keys.Count < n)
    {
      for (int i = n - 1; i >= keys.Count; i--)
      {
        Destroy(gridLayout.GetChild(i).gameObject);
      }
    }
    for (int i = 0; i < keys.Count; i++)
    {
      Transform tr;
      if (i < n)
      {
        tr = gridLayout.GetChild(i);
      } else
      {
        GameObject go = Instantiate(prefab);
        go.transform.SetParent(gridLayout);
        tr = go.transform;
        go.transform.localScale = Vector3.one;
        // The loop index is copied into ii so each click handler keeps its own value rather than
        // the shared loop variable.
        int ii = i;
        Button b = go.GetComponent<Button>();
        b.onClick.AddListener(() =>
        {
          updateSelection(ii);
        });
        // Joypad selection and pointer hover both call the page's preview method with the row
        // index, so focus alone updates the preview.
        TriggerEventJoypad tej = go.AddComponent<TriggerEventJoypad>();
        tej.info = i;
        tej.select += updateSelection;
        tej.pointerEnter += updateSelection;
      }
      tr.Find("avatar").GetComponent<Image>().sprite = Get().GetAvatarSprite(keys[i]);
      // The count is shown only when above 1. A single item shows no number.
      if (data[keys[i]] > 1)
      {
        tr.Find("label").GetComponent<Text>().text = "" + data[keys[i]];
      } else
      {
        tr.Find("label").GetComponent<Text>().text = string.Empty;
      }
    }
    // Forces layout now so the child rectangles are current before
    // CenterScrollViewToSelectedElement measures them.
    Canvas.ForceUpdateCanvases();
  }

  /// <summary>
  /// Same reuse scheme as the dictionary grid, over enabled missions in array order, matching the
  /// indices used by UpdateLinkMissionsPreview.
  /// </summary>
  void UpdateGridLayoutWithMissions()
  {
    ScrollRect sr = missionGridLayout.GetComponentInParent<ScrollRect>();
    LayoutGroup lg = missionGridLayout.GetComponent<LayoutGroup>();
    Mission[] ms = SavedGame.Get().hero.missions;
    List<int> validIndex = new List<int>();
    for (int j = 0; j < ms.Length; j++)
    {
      if (ms[j].enabled)
      {
        validIndex.Add(j);
      }
    }
    int n = missionGridLayout.childCount;
    if (validIndex.Count < n)
    {
      for (int i = n - 1; i >= validIndex.Count; i--)
      {
        Destroy(missionGridLayout.GetChild(i).gameObject);
      }
    }
    for (int i = 0; i < validIndex.Count; i++)
    {
      Transform tr;
      if (i < n)
      {
        tr = missionGridLayout.GetChild(i);
      } else
      {
        GameObject go = Instantiate(missionItemPrefab);
        go.transform.SetParent(missionGridLayout);
        tr = go.transform;
        go.transform.localScale = Vector3.one;
        int ii = i;
        Button b = go.GetComponent<Button>();
        b.onClick.AddListener(() =>
        {
          UpdateLinkMissionsPreview(ii);
        });
        TriggerEventJoypad tej = go.AddComponent<TriggerEventJoypad>();
        tej.info = i;
        tej.select += UpdateLinkMissionsPreview;
        tej.pointerEnter += UpdateLinkMissionsPreview;
      }
      string name = MasterManager.Get().globalLocalization.GetLine(ms[validIndex[i]].name);
      string who = MasterManager.Get().globalLocalization.GetLine(ms[validIndex[i]].name + "Who");
      string where = MasterManager.Get().globalLocalization.GetLine(ms[validIndex[i]].name + "Where");
      string what = MasterManager.Get().globalLocalization.GetLine(ms[validIndex[i]].name + "What");
      tr.Find("avatar").GetComponent<Image>().sprite = Get().GetAvatarSprite(ms[validIndex[i]].avatar);
      tr.Find("avatar").gameObject.SetActive(false);
      // The unread marker shows until the mission is viewed, and the done marker once it is
      // completed.
      tr.Find("message").gameObject.SetActive(!ms[validIndex[i]].read);
      tr.Find("notdone").gameObject.SetActive(false);
      tr.Find("done").gameObject.SetActive(ms[validIndex[i]].done);
      tr.Find("text").GetComponent<Text>().text = ms[validIndex[i]].done ? "<color=\"" + doneQuestColor + "\">" + name + "</color>" : "<color=\"" + newQuestColor + "\">" + name + "</color>";
      tr.Find("label").GetComponent<Text>().text = ms[validIndex[i]].done ? "<color=\"#00ff00\">V</color>" : "<color=\"#ff0000\">X</color>";
      tr.Find("label").gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Scrolls by 0.1 of the normalized range per frame until the selected child's bottom and top lie
  /// within the viewport. GetWorldCorners returns bottom-left first and top-left second. This
  /// happens for joystick or mouse input only.
  /// </summary>
  void CenterScrollViewToSelectedElement(ScrollRect sr, int selectedElement)
  {
    LayoutGroup lg = sr.GetComponentInChildren<LayoutGroup>();
    if (selectedElement >= 0)
    {
      if (useJoystick || useMouse)
      {
        Vector3[] childCorners = new Vector3[4];
        Vector3[] viewPortCorners = new Vector3[4];
        lg.transform.GetChild(selectedElement).GetComponent<RectTransform>().GetWorldCorners(childCorners);
        sr.transform.Find("Viewport").GetComponent<RectTransform>().GetWorldCorners(viewPortCorners);

        if (childCorners[0].y < viewPortCorners[0].y)
        {
          sr.verticalNormalizedPosition -= 0.1f;
        } else
        {
          if (childCorners[1].y > viewPortCorners[1].y)
          {
            sr.verticalNormalizedPosition += 0.1f;
          }
        }
      }
    }
  }

  /// <summary>
  /// The collection buttons are toggled every frame in any state, appearing once the matching
  /// collection is non-empty.
  /// </summary>
  void UpdateLink()
  {
    if (SavedGame.Get().flowers.Count > 0 && flowersButton.activeSelf == false)
    {
      flowersButton.SetActive(true);
    } else
    {
      if (SavedGame.Get().flowers.Count == 0 && flowersButton.activeSelf == true)
      {
        flowersButton.SetActive(false);
      }
    }
    if (SavedGame.Get().animals.Count > 0 && animalsButton.activeSelf == false)
    {
      animalsButton.SetActive(true);
    } else
    {
      if (SavedGame.Get().animals.Count == 0 && animalsButton.activeSelf == true)
      {
        animalsButton.SetActive(false);
      }
    }
    if (SavedGame.Get().paintings.Count > 0 && paintingsButton.activeSelf == false)
    {
      paintingsButton.SetActive(true);
    } else
    {
      if (SavedGame.Get().paintings.Count == 0 && paintingsButton.activeSelf == true)
      {
        paintingsButton.SetActive(false);
      }
    }

    // Outside the link menu, the panel is faded and nothing else is updated.
    if (GameManager.GetGameState() != GameManager.GameState.Game || GameManager.GetInGameState() != GameManager.InGameState.LinkMenu)
    {
      HideLinkMenu();
      return;
    }

    // ONLY do this in Link Menu State
    ShowLinkMenu();
    // On the main page the page is reasserted each frame. Both cameras are rendered manually here,
    // and hero mask particles are emitted only on the main page.
    if (linkState == LinkState.Main)
    {
      SetLinkMainState();
    }
    linkCamera.Render();
    if (linkState == LinkState.Main)
    {
      heroMaskParticles.emissionRate = 100;
    } else
    {
      heroMaskParticles.emissionRate = 0;
    }
    avatarCamera.Render();

    if (linkState == LinkState.Inventory)
    {
      UpdateGridLayoutWithDictionnary(SavedGame.Get().inventory, inventoryGridLayout, inventoryItemPrefab, UpdateLinkInventoryPreview);
      CenterScrollViewToSelectedElement(inventoryGridLayout.GetComponentInParent<ScrollRect>(), inventorySelectedItem);
    } else
    {
      if (linkState == LinkState.Animals)
      {
        ScrollRect sr = animalGridLayout.GetComponentInParent<ScrollRect>();
        // Empty collections show a localized "nothing" message instead of the grid.
        if (SavedGame.Get().animals.Keys.Count == 0)
        {
          sr.transform.parent.Find("nothing").GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine("noAnimals");
          SafeCrossFade(sr.transform.parent.Find("nothing").GetComponent<Animator>(), "FadeIn", 0.1f);
          sr.GetComponent<Animator>().CrossFade("FadeOut", 0.1f);
        } else
        {
          sr.transform.parent.Find("nothing").GetComponent<Animator>().CrossFade("FadeOut", 0.1f);
          SafeCrossFade(sr.GetComponent<Animator>(), "FadeIn", 0.1f);
          UpdateGridLayoutWithDictionnary(SavedGame.Get().animals, animalGridLayout, animalItemPrefab, UpdateLinkAnimalsPreview);
          CenterScrollViewToSelectedElement(animalGridLayout.GetComponentInParent<ScrollRect>(), animalsSelectedItem);
        }
      } else
      {
        if (linkState == LinkState.Flowers)
        {
          ScrollRect sr = flowerGridLayout.GetComponentInParent<ScrollRect>();
          if (SavedGame.Get().flowers.Keys.Count == 0)
          {
            sr.transform.parent.Find("nothing").GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine("noFlowers");
            SafeCrossFade(sr.transform.parent.Find("nothing").GetComponent<Animator>(), "FadeIn", 0.1f);
            sr.GetComponent<Animator>().CrossFade("FadeOut", 0.1f);
          } else
          {
            sr.transform.parent.Find("nothing").GetComponent<Animator>().CrossFade("FadeOut", 0.1f);
            SafeCrossFade(sr.GetComponent<Animator>(), "FadeIn", 0.1f);
            UpdateGridLayoutWithDictionnary(SavedGame.Get().flowers, flowerGridLayout, flowerItemPrefab, UpdateLinkFlowersPreview);
            CenterScrollViewToSelectedElement(flowerGridLayout.GetComponentInParent<ScrollRect>(), flowersSelectedItem);
          }
        } else
        {
          if (linkState == LinkState.Paintings)
          {
            ScrollRect sr = paintingGridLayout.GetComponentInParent<ScrollRect>();
            if (SavedGame.Get().paintings.Keys.Count == 0)
            {
              sr.transform.parent.Find("nothing").GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine("noPaintings");
              SafeCrossFade(sr.transform.parent.Find("nothing").GetComponent<Animator>(), "FadeIn", 0.1f);
              sr.GetComponent<Animator>().CrossFade("FadeOut", 0.1f);
            } else
            {
              sr.transform.parent.Find("nothing").GetComponent<Animator>().CrossFade("FadeOut", 0.1f);
              SafeCrossFade(sr.GetComponent<Animator>(), "FadeIn", 0.1f);
              UpdateGridLayoutWithDictionnary(SavedGame.Get().paintings, paintingGridLayout, paintingItemPrefab, UpdateLinkPaintingsPreview);
              CenterScrollViewToSelectedElement(paintingGridLayout.GetComponentInParent<ScrollRect>(), paintingsSelectedItem);
            }
          } else
          {
            if (linkState == LinkState.Messages)
            {
              UpdateGridLayoutWithMissions();
              CenterScrollViewToSelectedElement(missionGridLayout.GetComponentInParent<ScrollRect>(), missionsSelectedItem);
            } else
            {
              if (linkState == LinkState.Map)
              {
                UpdateLinkMap();
              } else
              {
                if (linkState == LinkState.Main)
                {
                  // Hearts below lifeMax are shown, opaque when below life and half transparent
                  // otherwise. With life 3, max 5 and 8 images, 0–2 are white, 3–4 faded and 5–7
                  // hidden.
                  for (int i = 0; i < linkLifeHearts.Length; i++)
                  {
                    if (i < SavedGame.Get().hero.lifeMax)
                    {
                      linkLifeHearts[i].gameObject.SetActive(true);
                      if (i < SavedGame.Get().hero.life)
                      {
                        linkLifeHearts[i].color = Color.white;
                      } else
                      {
                        linkLifeHearts[i].color = new Color(1, 1, 1, 0.5f);
                      }
                    } else
                    {
                      linkLifeHearts[i].gameObject.SetActive(false);
                    }
                  }
                  linkLifeHeartText.text = "" + SavedGame.Get().hero.life + "/" + SavedGame.Get().hero.lifeMax;
                  linkMoneyText2.text = "" + SavedGame.Get().hero.money;
                  linkMoneyText.text = "" + SavedGame.Get().hero.money;

                  linkStatsText.text = MasterManager.Get().globalLocalization.GetLine("linkWelcome") + "\n\n";

                  // The jump record panel appears once the record reaches 5 m.
                  if (SavedGame.Get().hero.jumpRecord >= 5 && linkJump.activeSelf == false)
                  {
                    linkJump.SetActive(true);
                  } else
                  {
                    if (SavedGame.Get().hero.jumpRecord < 5 && linkJump.activeSelf == true)
                    {
                      linkJump.SetActive(false);
                    }
                  }
                  linkJumpText.text = MasterManager.Get().globalLocalization.GetLine("jumpRecord") + "\n" + SavedGame.Get().hero.jumpRecord.ToString("f2") + " m";

                  linkWalkText.text = MasterManager.Get().globalLocalization.GetLine("walkDistance") + "\n" + SavedGame.Get().hero.walkedDistance.ToString("f1") + " m";

                  linkClimbText.text = MasterManager.Get().globalLocalization.GetLine("climbDistance") + "\n" + SavedGame.Get().hero.climbedDistance.ToString("f1") + " m";

                  if (SavedGame.Get().hero.items[(int)ItemName.Swim].enabled && linkSwimmed.activeSelf == false)
                  {
                    linkSwimmed.SetActive(true);
                  } else
                  {
                    if (!SavedGame.Get().hero.items[(int)ItemName.Swim].enabled && linkSwimmed.activeSelf == true)
                    {
                      linkSwimmed.SetActive(false);
                    }
                  }
                  linkSwimmedText.text = MasterManager.Get().globalLocalization.GetLine("swimDistance") + "\n" + SavedGame.Get().hero.swimmedDistance.ToString("f1") + " m";

                  if (SavedGame.Get().hero.items[(int)ItemName.Boat].enabled && linkSailed.activeSelf == false)
                  {
                    linkSailed.SetActive(true);
                  } else
                  {
                    if (!SavedGame.Get().hero.items[(int)ItemName.Boat].enabled && linkSailed.activeSelf == true)
                    {
                      linkSailed.SetActive(false);
                    }
                  }
                  linkSailedText.text = MasterManager.Get().globalLocalization.GetLine("sailDistance") + "\n" + SavedGame.Get().hero.sailedDistance.ToString("f1") + " m";

                  linkItemMenu.transform.Find("regenFruit").GetComponentInChildren<Text>().text = "" + SavedGame.Get().hero.items[(int)ItemName.RegenFruit].ammo;
                  linkItemMenu.transform.Find("apple").GetComponentInChildren<Text>().text = "" + SavedGame.Get().hero.items[(int)ItemName.Apple].ammo;
                  linkItemMenu.transform.Find("arrow").GetComponentInChildren<Text>().text = "" + SavedGame.Get().hero.items[(int)ItemName.Arrow].ammo;
                  linkItemMenu.transform.Find("magneticArrow").GetComponentInChildren<Text>().text = "" + SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].ammo;
                  linkItemMenu.transform.Find("bomb").GetComponentInChildren<Text>().text = "" + SavedGame.Get().hero.items[(int)ItemName.Bomb].ammo;

                  linkItemMenu.transform.Find("slingshot").gameObject.SetActive(SavedGame.Get().hero.items[(int)ItemName.Slingshot].enabled);
                  linkItemMenu.transform.Find("regenFruit").gameObject.SetActive(SavedGame.Get().hero.items[(int)ItemName.RegenFruit].enabled);
                  linkItemMenu.transform.Find("flute").gameObject.SetActive(SavedGame.Get().hero.items[(int)ItemName.Flute].enabled);
                  linkItemMenu.transform.Find("grapple").gameObject.SetActive(SavedGame.Get().hero.items[(int)ItemName.Grapple].enabled);
                  linkItemMenu.transform.Find("apple").gameObject.SetActive(SavedGame.Get().hero.items[(int)ItemName.Apple].enabled);
                  linkItemMenu.transform.Find("arrow").gameObject.SetActive(SavedGame.Get().hero.items[(int)ItemName.Arrow].enabled);
                  linkItemMenu.transform.Find("magneticArrow").gameObject.SetActive(SavedGame.Get().hero.items[(int)ItemName.MagneticArrow].enabled);
                  linkItemMenu.transform.Find("bomb").gameObject.SetActive(SavedGame.Get().hero.items[(int)ItemName.Bomb].enabled);

                  mainMessageIcon.SetActive(SavedGame.Get().hero.HasUnreadMission());
                }
              }
            }
          }
        }
      }
    }
    // Back input is read after the page update, so the page drawn this frame still reflects the
    // state before the back step.
    if (MasterManager.input.GetButtonDown("HackBack") || MasterManager.input.GetButtonDown("UICancel"))
    {
      Debug.Log("LINK BAAAAAAAAAAAAAAAAAAAACK");
      LinkBack();
    }
  }

  // MAP CODE

  public Color animalColor;
  public Color flowerColor;
  public Color paintingColor;
  public Color npcColor;
  public Color actionColor;
  public Color avatarColor;

  public GameObject linkLife;
  Image[] linkLifeHearts;
  public Text linkMoneyText;
  public Text linkLifeHeartText;
  public Text linkMoneyText2;
  public Transform linkItemMenu;
  public Text linkStatsText;
  public GameObject linkJump;
  public Text linkJumpText;
  public GameObject linkWalk;
  public Text linkWalkText;
  public GameObject linkClimb;
  public Text linkClimbText;
  public GameObject linkSwimmed;
  public Text linkSwimmedText;
  public GameObject linkSailed;
  public Text linkSailedText;

  /// <summary>
  /// Pool of map markers. GetPOI grows it on demand, and UpdateLinkMap hides every entry at the
  /// start of each frame.
  /// </summary>
  List<GameObject> mapPOIs = new List<GameObject>();
  public RawImage linkMapRawImage;
  MapCamera map;
  Camera mapCamera;
  List<Transform> grounds = new List<Transform>();
  RectTransform groundAvatar;
  List<Transform> legends = new List<Transform>();

  /// <summary>
  /// Half-widths of marker boxes, in RectTransform offset units: level outlines, generic markers,
  /// the hero outline and NPCs.
  /// </summary>
  public float levelSize = 65;
  public float defautSize = 30;
  public float avatarSize = 50;
  public float npcSize = 40;

  GameObject AddMapPOI()
  {
    GameObject n = Instantiate(mapPOIPrefab);
    mapPOIs.Add(n);
    n.transform.SetParent(linkMapAnimator.transform.Find("map"));
    return n;
  }

  /// <summary>
  /// Grows the pool until index n exists, then activates that marker.
  /// </summary>
  GameObject GetPOI(int n)
  {
    while (mapPOIs.Count <= n)
    {
      AddMapPOI();
    }
    mapPOIs[n].SetActive(true);
    return mapPOIs[n];
  }

  /// <summary>
  /// Maps a world point to the map image. The map texture is cropped to a centred vertical band of
  /// height r (screen height over width), so viewport y is rescaled into that band. At 1920x1080,
  /// r=0.5625: viewport y 0.5 stays 0.5 and 0.21875 becomes 0.
  /// </summary>
  void SetPOIPos(Vector3 pos3D, GameObject poi, string image, string text, Color c, float size)
  {
    float r = (float)Screen.height / (float)Screen.width;
    Vector3 pos2D = mapCamera.WorldToViewportPoint(pos3D);
    float y = ((pos2D.y - (0.5f - r / 2f)) / r);
    Image im = poi.GetComponent<Image>();
    im.sprite = Get().GetAvatarSprite(image);
    im.color = c;
    RectTransform t = poi.GetComponent<RectTransform>();
    t.localScale = Vector3.one;
    t.anchorMin = new Vector2(pos2D.x, y);
    t.anchorMax = new Vector2(pos2D.x, y);
    // Offsets of ±size around a point anchor give a box 2×size wide centred on the marker.
    t.offsetMin = -Vector2.one * size;
    t.offsetMax = Vector2.one * size;
    t.rotation = Quaternion.identity;
    if (text == string.Empty)
    {
      poi.transform.Find("background").gameObject.SetActive(false);
    } else
    {
      poi.transform.Find("background").gameObject.SetActive(true);
      poi.GetComponentInChildren<Text>().text = text;
    }
  }

  /// <summary>
  /// Overloads fill in the default size, white colour and empty label.
  /// </summary>
  void SetPOIPos(Vector3 position3D, GameObject poi, string image, string text, Color c)
  {
    SetPOIPos(position3D, poi, image, text, c, defautSize);
  }

  void SetPOIPos(Vector3 position3D, GameObject poi, string image)
  {
    SetPOIPos(position3D, poi, image, string.Empty, Color.white);
  }

  void SetPOIPos(Vector3 position3D, GameObject poi, string image, Color c)
  {
    SetPOIPos(position3D, poi, image, string.Empty, c);
  }

  void SetPOIPos(Vector3 position3D, GameObject poi, string image, string t)
  {
    SetPOIPos(position3D, poi, image, t, Color.white);
  }

  /// <summary>
  /// Binds the map texture lazily and crops it to the screen aspect. Holding Fire1 pans by mouse
  /// delta scaled by zoom: delta 5 at orthographic size 100 on a 1000-pixel-high screen moves
  /// 5/1000×100×20 = 10 units.
  /// </summary>
  void UpdateLinkMap()
  {
    float r = (float)Screen.height / (float)Screen.width;
    if (linkMapRawImage.texture == null)
    {
      linkMapRawImage.texture = GetComponent<MapCamera>().GetCamera().targetTexture;
      linkMapRawImage.uvRect = new Rect(0, (1 - r) / 2f, 1, r);
    }
    if (mapCamera == null)
    {
      mapCamera = map.GetCamera();
    }

    if (MasterManager.input.GetButton("Fire1"))
    {
      Vector3 move = new Vector3(MasterManager.input.GetAxis("Mouse X"), 0, MasterManager.input.GetAxis("Mouse Y"));
      move = move / (float)Screen.height * mapCamera.orthographicSize * 2f * 10f;
      mapCamera.transform.position -= move;
    }

    if (MasterManager.input.GetButtonDown("Item Menu"))
    {
      map.ChangeMapFloor();
    }

    // In local view the stick also pans, and the camera is clamped to within 500 units of the
    // player on x and z.
    if (GetComponent<MapCamera>().localView)
    {
      linkMapAnimator.transform.Find("title").GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine(Utils.GetCurrentLevel());
      Vector3 move = new Vector3(MasterManager.input.GetAxis("Horizontal"), 0, MasterManager.input.GetAxis("Vertical"));
      move = move / (float)Screen.height * mapCamera.orthographicSize * 2f * 10f;
      mapCamera.transform.position += move;

      float x = Mathf.Clamp(mapCamera.transform.position.x, MasterManager.player.transform.position.x - 500f, MasterManager.player.transform.position.x + 500f);
      float z = Mathf.Clamp(mapCamera.transform.position.z, MasterManager.player.transform.position.z - 500f, MasterManager.player.transform.position.z + 500f);
      mapCamera.transform.position = new Vector3(x, mapCamera.transform.position.y, z);
    } else
    {
      linkMapAnimator.transform.Find("title").GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine("worldMap");
    }

    map.Render();

    // Local markers appear when the level's map is owned or the level needs no map. Every marker
    // and floor widget is hidden first, so only this frame's entries remain visible.
    string l = Utils.GetCurrentLevel();
    bool map1 = SavedGame.Get().story.ContainsKey(l + "Map");
    bool map2 = Utils.CurrentLevelNeedsMap();
    int n = 0;
    Transform nothings = linkMapAnimator.transform.Find("nothing");
    for (int i = 0; i < mapPOIs.Count; i++)
    {
      mapPOIs[i].SetActive(false);
    }
    for (int i = 0; i < grounds.Count; i++)
    {
      grounds[i].gameObject.SetActive(false);
    }
    groundAvatar.gameObject.SetActive(false);
    if (map.localView && (map1 || !map2))
    {
      nothings.gameObject.SetActive(false);
      // Each tagged group is filtered to the current level and floor. Animals, flowers and
      // paintings also need their detector item, and ill animals are drawn black.
      foreach (GameObject g in GameObject.FindGameObjectsWithTag("NPC"))
      {
        if (!Utils.IsInLevel(g, l) || !map.IsInCurrentFloor(g.transform.position))
        {
          continue;
        }
        SetPOIPos(g.transform.position, GetPOI(n), "hudMapNPC", string.Empty, npcColor, npcSize);
        n++;
      }
      foreach (GameObject g in GameObject.FindGameObjectsWithTag("MapPoint"))
      {
        if (!Utils.IsInLevel(g, l) || !map.IsInCurrentFloor(g.transform.position))
        {
          continue;
        }
        string gName = g.GetComponent<MapPoint>().mapName;
        if (SavedGame.Get().story.ContainsKey(gName + "Map"))
        {
          SetPOIPos(g.transform.position, GetPOI(n), "hudMapPin", MasterManager.Get().globalLocalization.GetLine(g.GetComponent<MapPoint>().nameKey));
          n++;
        }
      }
      foreach (GameObject g in GameObject.FindGameObjectsWithTag("LevelLoader"))
      {
        if (!Utils.IsInLevel(g, l) || !map.IsInCurrentFloor(g.transform.position))
        {
          continue;
        }
        SetPOIPos(g.transform.position, GetPOI(n), "hudMapEntrance", MasterManager.Get().globalLocalization.GetLine("loadLevelTo") + " " + MasterManager.Get().globalLocalization.GetLine(g.GetComponent<LevelLoader>().levelName));
        n++;
      }
      if (SavedGame.Get().inventory.ContainsKey("animalDetector"))
      {
        foreach (GameObject g in GameObject.FindGameObjectsWithTag("Animal"))
        {
          if (!Utils.IsInLevel(g, l) || !map.IsInCurrentFloor(g.transform.position))
          {
            continue;
          }
          IllAnimal ip = g.GetComponent<IllAnimal>();
          if (ip != null && ip.isIll)
          {
            SetPOIPos(g.transform.position, GetPOI(n), "hudMapAnimal", Color.black);
          } else
          {
            SetPOIPos(g.transform.position, GetPOI(n), "hudMapAnimal", animalColor);
          }
          n++;
        }
      }
      if (SavedGame.Get().inventory.ContainsKey("flowerDetector"))
      {
        foreach (GameObject g in GameObject.FindGameObjectsWithTag("Flower"))
        {
          if (!Utils.IsInLevel(g, l) || !map.IsInCurrentFloor(g.transform.position))
          {
            continue;
          }
          SetPOIPos(g.transform.position, GetPOI(n), "hudMapFlower", flowerColor);
          n++;
        }
      }
      if (SavedGame.Get().inventory.ContainsKey("paintingDetector"))
      {
        foreach (GameObject g in GameObject.FindGameObjectsWithTag("Painting"))
        {
          if (!Utils.IsInLevel(g, l) || !map.IsInCurrentFloor(g.transform.position))
          {
            continue;
          }
          SetPOIPos(g.transform.position, GetPOI(n), "hudMapPainting", paintingColor);
          n++;
        }
      }
      foreach (GameObject g in GameObject.FindGameObjectsWithTag("SavePoint"))
      {
        if (!Utils.IsInLevel(g, l) || !map.IsInCurrentFloor(g.transform.position))
        {
          continue;
        }
        SetPOIPos(g.transform.position, GetPOI(n), "hudMapAction", actionColor);
        n++;
      }
      // Buildings with several floors list them, highlight the current one in orange, and attach
      // the hero icon to the player's floor. The ground slots must number at least the floor
      // count.
      int floors = map.GetFloorsTotal();
      if (floors > 1) {
        for (int i = 0; i < floors; i++)
        {
          grounds[i].gameObject.SetActive(true);
          grounds[i].GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine(GetComponent<MapCamera>().GetMapFloorName(i));
          if (i == map.GetFloor())
          {
            grounds[i].GetComponentInChildren<Image>().color = new Color(0.8f, 0.4f, 0f, 1f);
          } else
          {
            grounds[i].GetComponentInChildren<Image>().color = new Color(0, 0, 0, 0.65f);
          }
          if (map.IsInFloor(MasterManager.player.transform.position, i))
          {
            groundAvatar.SetParent(grounds[i].GetComponent<RectTransform>());
            groundAvatar.anchorMin = Vector3.zero;
            groundAvatar.anchorMax = new Vector3(0.5f, 1f);
            groundAvatar.offsetMin = Vector3.zero;
            groundAvatar.offsetMax = Vector3.zero;
            groundAvatar.gameObject.SetActive(true);
          }
        }
      }
    } else
    {
      // In local view without a map a "missing map" note shows. The world view draws outlines of
      // visited or mapped levels at levelSize.
      if (map.localView)
      {
        nothings.gameObject.SetActive(true);
        nothings.GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine("missingMap");
      } else
      {
        nothings.gameObject.SetActive(false);
        foreach (GameObject g in GameObject.FindGameObjectsWithTag("LoadingZone"))
        {
          string gName = g.GetComponent<LoadingZone>().levelName;
          if (SavedGame.Get().story.ContainsKey(gName + "Visited") || SavedGame.Get().story.ContainsKey(gName + "Map"))
          {
            SetPOIPos(g.transform.position, GetPOI(n), "hudMap_" + gName + "Outline", MasterManager.Get().globalLocalization.GetLine(gName), Color.white, levelSize);
            n++;
          }
        }
      }
    }
    // Shifts the hero by one period of 2×size on each axis that lies outside ±size. With size
    // 1000, x=1200 becomes -800.
    Vector3 heroPosition = MasterManager.player.transform.position;
    if (heroPosition.x < -TeleportUtils.size)
    {
      heroPosition.x += 2 * TeleportUtils.size;
    }
    if (heroPosition.x > TeleportUtils.size)
    {
      heroPosition.x -= 2 * TeleportUtils.size;
    }
    if (heroPosition.z < -TeleportUtils.size)
    {
      heroPosition.z += 2 * TeleportUtils.size;
    }
    if (heroPosition.z > TeleportUtils.size)
    {
      heroPosition.z -= 2 * TeleportUtils.size;
    }
    // The hero icons are half transparent when the player is on another floor.
    if (map.IsInCurrentFloor(MasterManager.player.transform.position))
    {
      avatarColor = Color.white;
    } else
    {
      avatarColor = new Color(1, 1, 1, 0.5f);
    }
    SetPOIPos(heroPosition, GetPOI(n), "hudMapView", string.Empty, avatarColor, 150);
    // The view-cone icon is rotated by the negative camera yaw, so it turns with the main camera's
    // heading.
    GetPOI(n).GetComponent<RectTransform>().rotation = Quaternion.Euler(0, 0, -MasterManager.mainCamera.transform.rotation.eulerAngles.y);
    n++;
    SetPOIPos(heroPosition, GetPOI(n), "hudMapAvatarOutline", string.Empty, avatarColor, avatarSize);
    // Zoom factor is 1000 over the orthographic size, so size 500 reads "2.0 X".
    float zoom = 1000f / mapCamera.GetComponent<Camera>().orthographicSize;
    linkMapAnimator.transform.Find("zoom").GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine("zoom") + " " + zoom.ToString("f1") + " X";

    int w = Screen.width;
    int h = Screen.height;
    float diameter = StripesManager.stripeLengthFactor * h + 0.01f * w;

    // Parallel arrays of 12 legend entries. Entries with an item requirement appear only when that
    // detector is in the inventory. Visible entries are packed into the first legend slots and the
    // rest hidden, so there must be at least as many legend children as visible entries.
    string[] texts = new[]{
      "mapHeroIcon", "mapPOIIcon", "mapNPCIcon", "mapActionIcon", "mapMagnetiteIcon", "mapChestIcon", "mapGuardIcon", "mapRobotIcon", "mapAnimalIcon", "mapFlowerIcon", "mapPaintingIcon", "mapEntranceExit"
      };
    string[] images = new[]{
      "hudMapAvatarOutline", "hudMapPin", "hudMapNPC", "hudMapAction", string.Empty, string.Empty, string.Empty, string.Empty, "hudMapAnimal", "hudMapFlower", string.Empty, "hudMapEntrance"
    };
    string[] items = new[]{
      string.Empty, string.Empty, string.Empty, string.Empty, "magnetiteDetector", "chestDetector", "guardDetector", "robotDetector", "animalDetector", "flowerDetector", "paintingDetector", string.Empty
    };
    Color[] cols = new[]{ avatarColor, Color.white, npcColor, actionColor, Color.white, Color.white, Color.white, Color.white, animalColor, flowerColor, Color.white, Color.white };
    int m = 0;
    for (int i = 0; i < texts.Length; i++)
    {
      if (items[i] == string.Empty || SavedGame.Get().inventory.ContainsKey(items[i]))
      {
        legends[m].gameObject.SetActive(true);
        legends[m].Find("image").GetComponent<Image>().sprite = Get().GetAvatarSprite(images[i]);
        legends[m].Find("image").GetComponent<Image>().color = cols[i];
        legends[m].GetComponentInChildren<Text>().text = MasterManager.Get().globalLocalization.GetLine(texts[i]);
        m++;
      }
    }
    for (int i = m; i < legends.Count; i++)
    {
      legends[i].gameObject.SetActive(false);
    }
  }

  // Save and Load From HUD
  [Header("Localization Settings")]
  public Rewired.UI.ControlMapper.LanguageData[] languages;

  /// <summary>
  /// Replaced by the number of saves each time CreateSaveSlotsUI runs.
  /// </summary>
  int nbSaveSlots = 10;
  [Header("Save Settings")]
  public ColorBlock buttonColorBlock;
  public GameObject uiSlotPrefab;
  List<SaveDisplayData> saves = new List<SaveDisplayData>();
  string saveExtension = ".sav";

  bool isSaving = false;

  /// <summary>
  /// Display data for one slot. The constructor marks it empty with placeholder text.
  /// </summary>
  class SaveDisplayData
  {
    public bool empty;
    public string name;
    public float playedTime;
    public string place;
    public Vector3 position;
    public Texture2D screenshot;
    public Sprite sprite;

    public SaveDisplayData()
    {
      empty = true;
      name = "-";
      playedTime = 0;
      place = "-";
      position = Vector3.zero;
      screenshot = null;
    }

    public override string ToString()
    {
      return name + "\n" + playedTime + "\n" + position;
    }
  }

  /// <summary>
  /// Slot label: localized level name followed by formatted play time.
  /// </summary>
  string GetSaveName(SavedGame d)
  {
    return MasterManager.Get().globalLocalization.GetLine(d.level) + " " + Utils.FormatSeconds(d.playedTime);
  }

  SaveDisplayData GetSaveDisplayData()
  {
    return new SaveDisplayData()
    {
      empty = false,
      name = "Rock",
      playedTime = SavedGame.Get().playedTime,
      place = SavedGame.Get().level,
      position = SavedGame.Get().playerPosition
    };
  }

  /// <summary>
  /// The slot index is the clicked object's sibling index. A play time of 0 counts as an empty
  /// slot.
  /// </summary>
  void SaveEmptyCheckFromPointerClick(PointerEventData data)
  {
    Debug.Log(Utils.GetFullName(data.pointerPress));
    int i = data.pointerPress.transform.GetSiblingIndex(); 
    if (saves[i].playedTime == 0)
    {
      SaveNoCheck(i);
    } else
    {
      SaveModalCheck(i);
    }
  }

  void SaveEmptyCheckFromSubmit(BaseEventData data)
  {
    int i = data.selectedObject.transform.GetSiblingIndex();
    if (saves[i].playedTime == 0)
    {
      SaveNoCheck(i);
    } else
    {
      SaveModalCheck(i);
    }
  }

  void SaveEmptyCheck(int i)
  {
    Debug.Log(i);
    if (saves[i].playedTime == 0)
    {
      SaveNoCheck(i);
    } else
    {
      SaveModalCheck(i);
    }
  }

  void SaveModalCheck(int s)
  {
    SaveNoCheck(s);
  }

  void SaveNoCheck(int s)
  {
  }

  /// <summary>
  /// Closes the menus and has SaveLoadManager load slot i. Each slot button's click calls this.
  /// </summary>
  void SaveNew(int i)
  {
    CloseAllMenus();
    SaveLoadManager a = SaveLoadManager.Get();
    a.LoadSlot(i);
  }

  /// <summary>
  /// Rebuilds one slot per save. The container is (n-1)×60+45 tall and slot i spans 45 units
  /// starting i×60 below the top. With 3 saves the height is 165 and the slots sit at 120–165,
  /// 60–105 and 0–45.
  /// </summary>
  void CreateSaveSlotsUI()
  {
    List<Transform> destroy = new List<Transform>();
    for (int i = 0; i < saveContainer.transform.childCount; i++)
    {
      destroy.Add(saveContainer.transform.GetChild(i));
    }
    for (int i = 0; i < destroy.Count; i++)
    {
      Destroy(destroy[i].gameObject);
    }

    List<SavedGame> dummyDatas = SaveLoadManager.Get().GetSaves();
    nbSaveSlots = dummyDatas.Count;
    RectTransform rt = saveContainer.GetComponent<RectTransform>();
    rt.offsetMin = new Vector2(rt.offsetMin.x, 0);
    rt.offsetMax = new Vector2(rt.offsetMax.x, (nbSaveSlots - 1) * 60 + 45);
    for (int i = 0; i < nbSaveSlots; i++)
    {
      // Copied per iteration so each click handler loads its own slot.
      int ii = i;
      GameObject obj = Instantiate(uiSlotPrefab);
      obj.name = "slot" + i;
      RectTransform uiSlotrt = obj.GetComponent<RectTransform>();
      obj.transform.SetParent(saveContainer.transform);
      Image img = obj.GetComponent<Image>();
      Button but = obj.GetComponent<Button>();
      but.colors = buttonColorBlock;
    
      uiSlotrt.anchorMin = new Vector2(0.0f, 0.0f);
      uiSlotrt.anchorMax = new Vector2(1.0f, 0.0f);
      uiSlotrt.offsetMin = new Vector2(0.0f, (nbSaveSlots - 1) * 60 + 45 - i * 60 - 45);
      uiSlotrt.offsetMax = new Vector2(0.0f, (nbSaveSlots - 1) * 60 + 45 - i * 60);
      uiSlotrt.localScale = Vector3.one;

      but.onClick.AddListener(() =>
      {
        SaveNew(ii);
      });
      TriggerEventJoypad tej = obj.AddComponent<TriggerEventJoypad>();
      tej.info = i;
      tej.select += UpdateSavePreview;
      tej.pointerEnter += UpdateSavePreview;

      GameObject textObj = obj.transform.Find("label").gameObject;
      RectTransform rtext = textObj.GetComponent<RectTransform>();
      Text text = textObj.GetComponent<Text>();
      text.alignment = TextAnchor.MiddleCenter;
      text.font = font;
      text.fontSize = 30;
      rtext.anchorMin = new Vector2(0f, 0f);
      rtext.anchorMax = new Vector2(1f, 1f);
      rtext.offsetMin = new Vector2(0.0f, 0.0f);
      rtext.offsetMax = new Vector2(0.0f, 0.0f);
      rtext.localScale = Vector3.one;
    }
    saveMenu.GetComponent<CanvasGroup>().interactable = true;
    saveMenu.GetComponent<CanvasGroup>().interactable = false;
    Canvas.ForceUpdateCanvases();
  }

  /// <summary>
  /// Rebuilds the slots when the save count no longer matches the child count. Labels are numbered
  /// from 1, and a null save is labelled unreadable.
  /// </summary>
  void FillSaveSlotsUI()
  {
    List<SavedGame> dummyDatas = SaveLoadManager.Get().GetSaves();
    if (dummyDatas.Count != saveContainer.transform.childCount)
    {
      CreateSaveSlotsUI();
    }
    for (int i = 0; i < nbSaveSlots; i++)
    {
      Transform tr = saveContainer.transform.GetChild(i);
      if (i >= dummyDatas.Count)
      {
        return;
      }
      Text l = tr.GetComponentInChildren<Text>();
      if (dummyDatas[i] == null)
      {
        l.text = "" + (i + 1) + " - Unreadable Save";
      } else
      {
        l.text = "" + (i + 1) + " - " + GetSaveName(dummyDatas[i]);
      }
    }
  }

  /// <summary>
  /// Indices beyond the known saves are ignored. Slots with no play time clear the preview and make
  /// the image transparent.
  /// </summary>
  public void UpdateSavePreview(int i)
  {
    if (i >= saves.Count)
    {
      return;
    }
    if (saves[i].playedTime > 0)
    {
      savePreviewText.text = "Youpalala" + saves[i].playedTime;
      savePreviewImage.sprite = saves[i].sprite;
      savePreviewImage.color = Color.white;
    } else
    {
      savePreviewText.text = string.Empty;
      savePreviewImage.sprite = null;
      savePreviewImage.color = new Color(0, 0, 0, 0);
    }
  }

  // Localization Code
  public GameObject localizationRoot;
  /// <summary>
  /// Texts refreshed by UpdateLocalization, registered one at a time through AddTextLocalization.
  /// </summary>
  List<TextLocalization> textLocalizations = new List<TextLocalization>();
  Localization localization;
  Text[] texts;
  Dropdown[] dropdowns;

  public void AddTextLocalization(TextLocalization t)
  {
    textLocalizations.Add(t);
  }

  /// <summary>
  /// Caches the global localization on first use and does nothing while it is unavailable.
  /// Otherwise it refreshes every registered text and switches the control mapper to the stored
  /// language.
  /// </summary>
  public void UpdateLocalization()
  {
    if (localization == null){
      localization = MasterManager.Get().globalLocalization;
    }
    if(localization == null){
      return;
    }
    for (int i = 0; i < textLocalizations.Count; i++)
    {
      textLocalizations[i].UpdateLocalization();
    }
    controlMapper.language = languages[PlayerPrefs.GetInt("Language")];
  }

  /// <summary>
  /// Rich-text colour values inserted into quest, zone and jump messages.
  /// </summary>
  public string doneQuestColor = "#6ACA61";
  public string newQuestColor = "#9360CA";
  public string zoneMessageColor = "4B97FF";
  public string jumpMessageColor = "4B97FF";

  /// <summary>
  /// Avatar textures and sprites keyed by asset name plus aliases. The aliases are added with Add,
  /// so a loaded asset already using one of those names makes initialization throw.
  /// </summary>
  Dictionary<string, Texture2D> avatars = new Dictionary<string, Texture2D>();
  Dictionary<string, Sprite> avatarSprites = new Dictionary<string, Sprite>();

  /// <summary>
  /// Loads every texture under the Resources folder, then maps extra names onto existing entries.
  /// These lookups require the assets named "terry" and "codeKey".
  /// </summary>
  void InitAvatarList()
  {
    var textures = Resources.LoadAll("Textures/Avatars");
    foreach (var tex in textures)
    {
      avatars.Add(tex.name, (Texture2D)tex);
    }
    avatars.Add("eddy", avatars["terry"]);
    avatars.Add("garry", avatars["terry"]);
    avatars.Add("barry", avatars["terry"]);
    avatars.Add("jerry", avatars["terry"]);
    avatars.Add("collectionRoomKey", avatars["codeKey"]);
    avatars.Add("anaysRoomKey", avatars["codeKey"]);
    avatars.Add("pirateIslandKey", avatars["codeKey"]);
  }

  /// <summary>
  /// Same scheme for sprites. Several names share one sprite, and the source sprites must exist or
  /// the lookup throws.
  /// </summary>
  void InitAvatarSpriteList()
  {
    var sprites = Resources.LoadAll<Sprite>("Textures/NewAvatars");
    for (int i = 0; i < sprites.Length; i++)
    {
      avatarSprites.Add(sprites[i].name, sprites[i]);
    }
    avatarSprites.Add("eddy", avatarSprites["terry"]);
    avatarSprites.Add("garry", avatarSprites["terry"]);
    avatarSprites.Add("barry", avatarSprites["terry"]);
    avatarSprites.Add("jerry", avatarSprites["terry"]);
    avatarSprites.Add("boris", avatarSprites["eagle"]);
    avatarSprites.Add("collectionRoomKey", avatarSprites["codeKey"]);
    avatarSprites.Add("anaysRoomKey", avatarSprites["codeKey"]);
    avatarSprites.Add("pirateIslandKey", avatarSprites["codeKey"]);
    Debug.Log("Avatar Sprite LIST " + avatarSprites.Count);
  }

  /// <summary>
  /// Unknown names fall back to the "book" entry when they contain "book" (any case), and to
  /// "missingAvatar" otherwise.
  /// </summary>
  public Texture2D GetAvatar(string n)
  {
    if (avatars == null)
    {
      return null;
    }
    if (avatars.ContainsKey(n))
    {
      return avatars[n];
    } else
    {
      if (n.ToLower().Contains("book"))
      {
        return avatars["book"];
      }
      return avatars["missingAvatar"];
    }
  }

  /// <summary>
  /// Sprite counterpart of GetAvatar with the same fallbacks. Grids, previews, map markers and
  /// legends all use it.
  /// </summary>
  public Sprite GetAvatarSprite(string n)
  {
    if (avatarSprites == null)
    {
      return null;
    }
    if (avatarSprites.ContainsKey(n))
    {
      return avatarSprites[n];
    } else
    {
      if (n.ToLower().Contains("book"))
      {
        return avatarSprites["book"];
      }
      return avatarSprites["missingAvatar"];
    }
  }

  /// <summary>
  /// Caches HUD widgets and loads the avatar tables. Zone and jump animators start at the end of
  /// their states, so messages begin hidden and the first SetLocation is accepted once that state's
  /// normalized time has passed 1.
  /// </summary>
  void InitHUD()
  {
    List<Image> lx = new List<Image>(life.GetComponentsInChildren<Image>());
    lx.RemoveAt(0);
    lifeHearts = lx.ToArray();

    moneyText = money.GetComponentInChildren<Text>();
    moneyAnimator = money.GetComponent<Animator>();

    itemImage = item.transform.Find("image").GetComponentInChildren<Image>();
    itemAmmo = item.GetComponentInChildren<Text>();
    itemAnimator = item.GetComponent<Animator>();

    life2Text = life2.GetComponentInChildren<Text>();
    life2Animator = life2.GetComponentInChildren<Animator>();

    hudMenu.SetActive(true);
    itemMenuAnimator = itemMenu.GetComponent<Animator>();
    musicMenuAnimator = musicMenu.GetComponent<Animator>();
    InitAvatarList();
    InitAvatarSpriteList();
    hudZoneAnimator.Play("FadeOut", 0, 1);
    zoneMessageAnimator.Play("FadeIn", 0, 1);
    jumpHudAnimator.Play("FadeOut", 0, 1);
    jumpMessageAnimator.Play("FadeIn", 0, 1);
  }

  /// <summary>
  /// The unread badge shows when an enabled, unread mission was announced at least 2 seconds of
  /// played time ago.
  /// </summary>
  void UpdateMessageHUD()
  {
    Mission[] ms = SavedGame.Get().hero.missions;
    bool unread = false;
    for (int j = 0; j < ms.Length; j++)
    {
      if (ms[j].enabled && !ms[j].read && ms[j].advertisedNew && SavedGame.Get().playedTime > ms[j].advertisedNewTime + 2)
      {
        unread = true;
      }
    }
    if (unread)
    {
      SetHelp("Inventory", string.Empty, "newQuest", hasUnreadMessageAnimator.transform.Find("image").GetComponentInChildren<Image>(), hasUnreadMessageAnimator.GetComponentInChildren<Text>());
      SafeCrossFade(hasUnreadMessageAnimator, "FadeIn", 0.1f);
    } else
    {
      if (hasUnreadMessageAnimator.gameObject.activeInHierarchy)
      {
        hasUnreadMessageAnimator.CrossFade("FadeOut", 0.1f);
      }
    }

    UpdateZoneMessage();
    UpdateJumpRecordMessage();

    // The quest message animator is stopped and scrubbed manually to questTime/3. A message runs
    // for 3 seconds of questTime and pauses whenever playerQuestPause returns true.
    mainQuestMessageAnimator.speed = 0;
    if (mainQuestMessageAnimator.gameObject.activeInHierarchy)
    {
      mainQuestMessageAnimator.Play("FadeIn", 0, questTime / 3f);
    }
    if (MasterManager.playerQuestPause())
    {
      return;
    }
    questTime += Time.deltaTime;
    bool deleteAfter = false;
    // Completed missions are announced before new ones, one per frame, and only after the current
    // message has finished. Setting j to the array length ends the loop, and the early return
    // postpones the new-mission pass to a later frame.
    for (int j = 0; j < ms.Length; j++)
    {
      if (ms[j].enabled && ms[j].done && !ms[j].advertisedDone && mainQuestMessageAnimator.gameObject.activeInHierarchy)
      {
        if (mainQuestMessageAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1.0f)
        {
          Debug.Log("Finished Quest " + ms[j].name);
          mainQuestMessageAnimator.GetComponentInChildren<Text>().text = "<color=\"" + doneQuestColor + "\">" + MasterManager.Get().globalLocalization.GetLine("finishedQuest") + "</color>\n" + MasterManager.Get().globalLocalization.GetLine(SavedGame.Get().hero.missions[j].name);
          questTime = 0;
          mainQuestMessageAnimator.Play("FadeIn", 0, 0);
          ms[j].advertisedDone = true;
          ms[j].advertisedNew = true;
          ms[j].read = true;
          j = ms.Length;
          deleteAfter = true;
        }
      }
    }
    if (deleteAfter)
    {
      return;
    }
    for (int j = 0; j < ms.Length; j++)
    {
      if (ms[j].enabled && !ms[j].read && !ms[j].advertisedNew && mainQuestMessageAnimator.gameObject.activeInHierarchy)
      {
        if (mainQuestMessageAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1.0f)
        {
          Debug.Log("Appear Quest " + ms[j].name + " " + Time.time + " " + ms.Length + " " + j + " " + Time.frameCount + " " + mainQuestMessageAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime.ToString("f3"));
          // currentWhat 0 means a new quest; any later step is announced as updated. The
          // announcement time feeds the 2-second delay before the unread badge.
          if (ms[j].currentWhat == 0)
          {
            mainQuestMessageAnimator.GetComponentInChildren<Text>().text = "<color=\"" + newQuestColor + "\">" + MasterManager.Get().globalLocalization.GetLine("newQuest") + "</color>\n" + MasterManager.Get().globalLocalization.GetLine(SavedGame.Get().hero.missions[j].name);
          } else
          {
            mainQuestMessageAnimator.GetComponentInChildren<Text>().text = "<color=\"" + newQuestColor + "\">" + MasterManager.Get().globalLocalization.GetLine("updatedQuest") + "</color>\n" + MasterManager.Get().globalLocalization.GetLine(SavedGame.Get().hero.missions[j].name);
          }
          questTime = 0;
          mainQuestMessageAnimator.Play("FadeIn", 0, 0);
          ms[j].advertisedNew = true;
          ms[j].advertisedNewTime = SavedGame.Get().playedTime;
          j = ms.Length;
        }
      }
    }
  }

  /// <summary>
  /// The location is shown only when the previous zone message has finished. A call made while one
  /// is still playing is dropped.
  /// </summary>
  public void SetLocation(string l)
  {
    if (zoneMessageAnimator.gameObject.activeInHierarchy)
    {
      if (zoneMessageAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1.0f)
      {
        zoneMessageAnimator.GetComponentInChildren<Text>().text = "<color=\"" + zoneMessageColor + "\">" + l + "</color>";
        zoneMessageAnimator.Play("FadeIn", 0, 0);
        Debug.Log("Play Zone Set Location");
      }
    }
  }

  /// <summary>
  /// Speed 0 freezes the zone message outside gameplay or in the link menu, so it resumes where it
  /// stopped.
  /// </summary>
  void UpdateZoneMessage()
  {
    if (GameManager.GetGameState() == GameManager.GameState.Game && GameManager.GetInGameState() != GameManager.InGameState.LinkMenu)
    {
      zoneMessageAnimator.speed = 1;
    } else
    {
      zoneMessageAnimator.speed = 0;
    }
  }

  /// <summary>
  /// Same freeze rule for the jump record message.
  /// </summary>
  void UpdateJumpRecordMessage()
  {
    if (GameManager.GetGameState() == GameManager.GameState.Game && GameManager.GetInGameState() != GameManager.InGameState.LinkMenu)
    {
      jumpMessageAnimator.speed = 1;
    } else
    {
      jumpMessageAnimator.speed = 0;
    }
  }
}
