/*
 * Reads a fixed set of input axes and buttons once per frame through MasterManager.input and
 * caches them, so the rest of the game reads values through the getter methods. Each input group
 * can be switched off through flags, in which case its cached values are forced to zero or false
 * on the next Update. Get finds the tagged instance or creates it from a prefab.
 */
using UnityEngine;

public class ControlManager : MonoBehaviour
{

    /// <summary>
    /// Values cached by the last Update; getters return these rather than querying input, so
    /// callers see what was read when this component last updated.
    /// </summary>
    private float horizontal, vertical, horizontalRaw, verticalRaw, horizontal2, vertical2;
    private bool  jump, jumpDown, jumpUp;
    private bool  action1, action1Down, action1Up;
    private bool  action2, action2Down, action2Up;
    private bool  action3, action3Down, action3Up;
    private bool  menu, menuDown, menuUp;

    /// <summary>
    /// One switch per input group; Awake turns all of them on. A disabled group reads as zero or
    /// false, not as its last value.
    /// </summary>
    public ControlManagerFlags flags;

    public struct ControlManagerFlags
    {
        public bool enableHorizontal;
        public bool enableVertical;
        public bool enableDirection2;
        public bool enableJump;
        public bool enableAction1;
        public bool enableAction2;
        public bool enableAction3;
        public bool enableMenu;
    }

    /// <summary>
    /// Switches every group off; cached values read as zero or false from the next Update, not at
    /// once.
    /// </summary>
    public void DisableAll()
    {
        flags.enableHorizontal = false;
        flags.enableVertical = false;
        flags.enableDirection2 = false;
        flags.enableJump = false;
        flags.enableAction1 = false;
        flags.enableAction2 = false;
        flags.enableAction3 = false;
        flags.enableMenu = false;
    }

    public void EnableAll()
    {
        flags.enableHorizontal = true;
        flags.enableVertical = true;
        flags.enableDirection2 = true;
        flags.enableJump = true;
        flags.enableAction1 = true;
        flags.enableAction2 = true;
        flags.enableAction3 = true;
        flags.enableMenu = true;
    }


    /// <summary>
    /// Searches for the object tagged ControlManager on every call and, if none exists,
    /// instantiates the controlManager prefab from Resources. The component is taken from that
    /// object, so the prefab must carry both the tag and a ControlManager for later calls to find
    /// it.
    /// </summary>
    public static ControlManager Get()
    {
        GameObject go = GameObject.FindGameObjectWithTag("ControlManager");

        if(go == null)
        {
            go = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/controlManager"));
        }

        return go.GetComponent<ControlManager>();
    }

    /// <summary>
    /// Clears every cached value and enables every group, so input flows from the first Update.
    /// </summary>
    private void Awake()
    {
        horizontal = vertical = horizontalRaw = verticalRaw = horizontal2 = vertical2 = 0;
        jump = jumpDown = jumpUp = false;
        action1 = action1Down = action1Up = false;
        action2 = action2Down = action2Up = false;
        action3 = action3Down = action3Up = false;
        menu = menuDown = menuUp = false;

        EnableAll();
    }
	/// <summary>
	/// Each group reads its inputs only while enabled: Horizontal and Vertical give smoothed and
	/// raw values, and each button records its held, pressed and released states.
	/// </summary>
	private void Update ()
    {
        if (flags.enableHorizontal)
        {
            horizontal = MasterManager.input.GetAxis("Horizontal");
            horizontalRaw = MasterManager.input.GetAxisRaw("Horizontal");
        }
        else
        {
            horizontal = horizontalRaw = 0;
        }

        if (flags.enableVertical)
        {
            vertical = MasterManager.input.GetAxis("Vertical");
            verticalRaw = MasterManager.input.GetAxisRaw("Vertical");
        }
        else
        {
            vertical = verticalRaw = 0;
        }

        if (flags.enableDirection2)
        {
            horizontal2 = MasterManager.input.GetAxis("Mouse X");
            vertical2 = MasterManager.input.GetAxis("Mouse Y");
        }
        else
        {
            horizontal2 = vertical2 = 0;
        }

        if (flags.enableJump)
        {
            jump = MasterManager.input.GetButton("Jump");
            jumpDown = MasterManager.input.GetButtonDown("Jump");
            jumpUp = MasterManager.input.GetButtonUp("Jump");
        }
        else
        {
            jump = jumpDown = jumpUp = false;
        }

        if (flags.enableAction1)
        {
            action1 = MasterManager.input.GetButton("Fire1");
            action1Down = MasterManager.input.GetButtonDown("Fire1");
            action1Up = MasterManager.input.GetButtonUp("Fire1");
        }
        else
        {
            action1 = action1Down = action1Up = false;
        }

        if (flags.enableAction2)
        {
            action2 = MasterManager.input.GetButton("Fire2");
            action2Down = MasterManager.input.GetButtonDown("Fire2");
            action2Up = MasterManager.input.GetButtonUp("Fire2");
        }
        else
        {
            action2 = action2Down = action2Up = false;
        }

        if (flags.enableAction3)
        {
            action3 = MasterManager.input.GetButton("Fire3");
            action3Down = MasterManager.input.GetButtonDown("Fire3");
            action3Up = MasterManager.input.GetButtonUp("Fire3");
        }
        else
        {
            action3 = action3Down = action3Up = false;
        }

        if (flags.enableMenu)
        {
            menu = MasterManager.input.GetButton("UIMenu");
            menuDown = MasterManager.input.GetButtonDown("UIMenu");
            menuUp = MasterManager.input.GetButtonUp("UIMenu");
        }
        else
        {
            menu = menuDown = menuUp = false;
        }
    }

    public float GetHorizontal()
    {
        return horizontal;
    }

    public float GetHorizontalRaw()
    {
        return horizontalRaw;
    }

    public float GetVertical()
    {
        return vertical;
    }

    public float GetVerticalRaw()
    {
        return verticalRaw;
    }

    /// <summary>
    /// The second direction pair is read from the Mouse X and Mouse Y axes.
    /// </summary>
    public float GetHorizontal2()
    {
        return horizontal2;
    }

    public float GetVertical2()
    {
        return vertical2;
    }

    /// <summary>
    /// Button states as returned by MasterManager.input's GetButton, GetButtonDown and GetButtonUp
    /// for Jump in the last Update.
    /// </summary>
    public bool GetJumpButton()
    {
        return jump;
    }

    public bool GetJumpButtonDown()
    {
        return jumpDown;
    }

    public bool GetJumpButtonUp()
    {
        return jumpUp;
    }

    public bool GetAction1Button()
    {
        return action1;
    }

    public bool GetAction1ButtonDown()
    {
        return action1Down;
    }

    public bool GetAction1ButtonUp()
    {
        return action1Up;
    }

    public bool GetAction2Button()
    {
        return action2;
    }

    public bool GetAction2ButtonDown()
    {
        return action2Down;
    }

    public bool GetAction2ButtonUp()
    {
        return action2Up;
    }

    public bool GetAction3Button()
    {
        return action3;
    }

    public bool GetAction3ButtonDown()
    {
        return action3Down;
    }

    public bool GetAction3ButtonUp()
    {
        return action3Up;
    }

    public bool GetMenuButton()
    {
        return menu;
    }

    public bool GetMenuUp()
    {
        return menuUp;
    }

    public bool GetMenuDown()
    {
        return menuDown;
    }
}
