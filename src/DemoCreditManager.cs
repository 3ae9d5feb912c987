/*
 * Shows a sequence of credits pages in a UI Text. Fire1 in the Game state advances to the next
 * text asset, and after the last page it leaves for the menu level. UpdateLines parses a page into
 * tagged lines, and UpdateTextUI rebuilds the whole string with rich-text color tags; Update
 * repeats this every frame. Only the last page scrolls: its parent moves up at speed units per
 * second until its top offset passes finalCreditsYOffset, which also returns to the menu. Start
 * begins the ocean theme, and each exit path removes it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class DemoCreditManager : MonoBehaviour {

    Text creditsText;
    RectTransform creditsTextTransform;
    Vector3 creditsZeroPos;

    /// <summary>
    /// Must hold at least one asset, since Start reads text[currentText] with currentText at 0.
    /// </summary>
    public TextAsset[] text;
    int currentText = 0;
    public Color title;
    public Color links;

    float y = Screen.height;

    private Transform credits;

    public float speed = 100;

    struct Line
    {
        public string format;
        public List<string> line;
    }

    List<Line> lines = new List<Line>();

    void UpdateLines(TextAsset text)
    {
        string fullText = text.text;
        List<string> txtLines = new List<string>(fullText.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
        lines.Clear();
        foreach (string txtLine in txtLines)
        {
            string[] split = txtLine.Split(new char[] { '\t' });
            Line newLine;
            newLine.format = split.Length > 1 ? split[0] : string.Empty;
            newLine.line = new List<string>(split);
            // Same format as CreditsManager: a tag, a tab, then the text. A line with no tab is
            // plain text.
            if (split.Length > 1) newLine.line.RemoveAt(0);
            lines.Add(newLine);
        }
        UpdateTextUI();
    }

	// Use this for initialization
	void Start () {
        creditsText = GetComponentInChildren<Text>();
        credits = creditsText.transform.parent;
        // Kept so that each new page starts its parent from the same position.
        creditsZeroPos = credits.position;
        creditsTextTransform = creditsText.GetComponent<RectTransform>();

        MusicManager.Get().AddMusic("oceanTheme", 10);
        UpdateLines(text[currentText]);
    }

    void UpdateTextUI()
    {
        string newText = string.Empty;

        foreach (Line line in lines)
        {
            string txt = line.line[0];
            if (line.format.Contains("title"))
            {
                txt = "<color=\"#" + ColorUtility.ToHtmlStringRGB(title) + "\">" + MasterManager.Get().globalLocalization.GetLine(line.line[0]) + "</color>";
            }
            if (line.format.Contains("localize"))
            {
                txt = MasterManager.Get().globalLocalization.GetLine(line.line[0]);
            }
            if (line.format.Contains("link"))
            {
                // Tags are applied in order and each replaces txt, so a line tagged both title and
                // link shows the link color around its raw, unlocalized text.
                txt = "<color=\"#" + ColorUtility.ToHtmlStringRGB(links) + "\">" + line.line[0] + "</color>";
            }
           
            newText += txt + "\n";
        }

        creditsText.text = newText; 
    }

	// Update is called once per frame
	void Update () {
        UpdateTextUI();

        if(MasterManager.input.GetButtonDown("Fire1") && GameManager.GetGameState() == GameManager.GameState.Game)
        {
            // Advances while pages remain; on the last page the same press removes the music and
            // loads the menu.
            if(currentText < text.Length - 1)
            {
                currentText++;
                UpdateLines(text[currentText]);
                Debug.Log(MasterManager.Get().globalLocalization.GetLine("aGameBy"));
                credits.transform.position = creditsZeroPos;
            }
            else 
            { 
                MusicManager.Get().RemoveMusic("oceanTheme");
                StoryManager.Get().LoadLevel(MasterManager.menuLevel, MasterManager.Get().SetMainMenu, false, false, Color.black);
            }
        }

        if(currentText == text.Length - 1)
        {
            if (GameManager.GetGameState() == GameManager.GameState.Menu)
            {
                return;
            }

            credits.transform.position += Vector3.up * speed * Time.deltaTime;
            // With the default of -2000, the last page ends once the parent's top offset has risen
            // past -2000, and only while the state is Game.
            if (credits.GetComponent<RectTransform>().offsetMax.y > finalCreditsYOffset && GameManager.GetGameState() == GameManager.GameState.Game)
            {
                MusicManager.Get().RemoveMusic("oceanTheme");
                StoryManager.Get().LoadLevel(MasterManager.menuLevel, MasterManager.Get().SetMainMenu, false, false, Color.black);
            }
        }
        else
        {
            y = Screen.height * 0.03f;
        }
    }

    public float finalCreditsYOffset = -2000;
}
