/*
 * Scrolls credits text up the screen with immediate-mode GUI and loads the menu level when the
 * last line has passed the top or Fire1 is pressed in game. Start parses the asset once into
 * tagged lines, Update lowers the shared y offset, and OnGUI draws each line from that offset and
 * checks for the end. Both per-frame methods stop early in the Menu state.
 */
using UnityEngine;
using System.Collections.Generic;

public class CreditsManager : MonoBehaviour {

    public TextAsset text;
    public GUISkin skin;

    float y = Screen.height;

    struct Line
    {
        public string format;
        public List<string> line;
    }

    List<Line> lines = new List<Line>();

	// Use this for initialization
	void Start () {
        string fullText = text.text;
        // Splitting on CR and LF with empty entries removed accepts either line ending and drops
        // blank lines, so they never leave gaps in the credits.
        List<string> txtLines = new List<string>(fullText.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
        foreach(string txtLine in txtLines)
        {
            string[] split = txtLine.Split(new char[] { '\t' });
            Line newLine;
            newLine.format = split.Length > 1 ? split[0] : string.Empty;
            newLine.line = new List<string>(split);
            // Removing the tag leaves the text at index 0, which OnGUI reads. A line with no tab
            // is plain text.
            if (split.Length > 1) newLine.line.RemoveAt(0);
            lines.Add(newLine);
        }
	}
	
	// Update is called once per frame
	void Update () {
        if (GameManager.GetGameState() == GameManager.GameState.Menu)
        {
            return;
        }

        // The speed is a tenth of the screen height per second, so at a height of 1080 y falls by
        // 108 each second.
        y -= 0.1f*Screen.height*Time.deltaTime;
        if(MasterManager.input.GetButtonDown("Fire1") && GameManager.GetGameState() == GameManager.GameState.Game)
        {
            StoryManager.Get().LoadLevel(MasterManager.menuLevel, MasterManager.Get().SetMainMenu, false, false, Color.black);
        }
	}

    void OnGUI()
    {
        if (GameManager.GetGameState() == GameManager.GameState.Menu)
        {
            return;
        }

        float w = Screen.width;
        float h = Screen.height;
        int count = 0;

        GUI.skin = skin;
        GUI.depth = 15;

        float lastTextScale = MasterManager.fontFactor * h;
        GUIStyle style = skin.GetStyle("credits");
        style.fontSize = (int)(32.0f * lastTextScale);

        foreach(Line line in lines)
        {
            string txt = line.line[0];
            style.normal.textColor = Color.white;
            if(line.format.Contains("title"))
            {
                style.normal.textColor = Color.yellow;
                txt = MasterManager.Get().globalLocalization.GetLine(line.line[0]);
            }
            if (line.format.Contains("link"))
            {
                style.normal.textColor = Color.cyan;
            }
            Utils.OutlinedLabel(new Rect(0, y + count * h * 0.05f, w, h * 0.05f), txt, style);
            count++;
        }

        // Each line is 5 percent of the height tall, so the block ends at y plus lines.Count times
        // 0.05h; with 40 lines and h of 1000 this fires once y is below -2000. The load is skipped
        // while the state is Loading.
        if(y + lines.Count*h*0.05f < 0 && GameManager.GetGameState() != GameManager.GameState.Loading)
        {
            StoryManager.Get().LoadLevel(MasterManager.menuLevel, MasterManager.Get().SetMainMenu, false, false, Color.black);
        }
    }
}
