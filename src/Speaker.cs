/*
 * Shows queued sentences one at a time in a speech bubble above the object. AddSentence and
 * ReplaceSentence fill a first-in-first-out list. Start builds a holder with bubble and text
 * children. Each LateUpdate turns the holder toward the active camera, sizes it by distance and
 * shows the first sentence in its colour until its time runs out. The holder shrinks to nothing
 * when the list is empty or the main camera is 50 units or more away, and its children are
 * disabled once it is nearly invisible.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Speaker : MonoBehaviour
{

    public GUISkin skin;

    public Vector3 localOffset;

    [HideInInspector]
    List<Sentence> sentences = new List<Sentence>();

	public Color textColor = Color.white;
	public bool limitSize = true;
	public float maxSize = 1;
	public bool faceCamera = true;

	public GameObject bubble;
	GameObject text;
	GameObject global;
	TextMesh textMesh;


	class Sentence
	{
		public string words;
		public float time;
		public Color color;

		/// <summary>
		/// Default display time is 0.15 s per character, so 20 characters stay 3 s. It is static,
		/// so every speaker shares it.
		/// </summary>
		public static float timePerLetter = 0.15f;

		public Sentence(string w)
		{
			words = w;
			time = timePerLetter * w.Length;
			color = Color.white;
		}

		public Sentence(string w, Color c)
		{
			words = w;
			time = timePerLetter * w.Length;
			color = c;
		}

		public Sentence(string w, Color c, float t)
		{
			words = w;
			time = t;
			color = c;
		}
	}

	public void AddSentence(string s, Color c, float t)
	{
		sentences.Add(new Sentence(s,c,t));
	}
	public void AddSentence(string s, Color c)
	{
		sentences.Add(new Sentence(s,c));
	}

	public void AddSentence(string s)
	{
		// Uses this speaker's textColor instead of the Sentence default of white.
		sentences.Add(new Sentence(s,textColor));
	}

	public void ReplaceSentence(string s)
	{
		// Clearing drops the sentence on display too, so the new one shows immediately.
		sentences.Clear();
		sentences.Add(new Sentence(s,textColor));
	}
	public void ReplaceSentence(string s, Color c)
	{
		sentences.Clear();
		sentences.Add(new Sentence(s,c));
	}

	public int GetSentencesCount()
	{
		return sentences.Count();
	}





	void Start()
	{
		global = new GameObject("globalText");
		global.transform.parent = transform;
		// Starts at zero scale so the bubble grows in when the first sentence arrives.
		global.transform.localScale = Vector3.zero;
		global.transform.localPosition = localOffset;
		global.transform.localRotation = Quaternion.identity;


		// Until this line the field holds the prefab; afterward it holds the spawned instance.
		bubble = Utils.Instantiate(bubble);
		bubble.transform.parent = global.transform;
		bubble.transform.localScale = new Vector3(2f,1f,1f);
		bubble.transform.localPosition = new Vector3(0f,0f,0f);
		bubble.transform.localRotation = Quaternion.identity;
		

		text = Utils.Instantiate("Prefabs/Utils/dialogText");
		text.transform.parent = global.transform;
		text.transform.localPosition = new Vector3(0f,0.65f,0.05f);
		text.transform.localScale = new Vector3(0.04f,0.04f,0.04f);
		text.transform.localRotation = Quaternion.identity;
		textMesh = text.GetComponentInChildren<TextMesh>();
	}

	void LateUpdate()
	{

		global.transform.localPosition = localOffset;

		float scaleFactor = 1;

		GameObject activeCamera = Utils.GetActiveCamera();
        if (activeCamera != null)
        {

            if (faceCamera)
            {
                // Keeps the holder's own height, so it turns only about the vertical axis.
                global.transform.LookAt(new Vector3(activeCamera.transform.position.x, global.transform.position.y, activeCamera.transform.position.z));
            }

			float distance = Vector3.Distance(activeCamera.transform.position, global.transform.position);
			// Size grows linearly with distance and is 1 at 4 units. At 8 units it would be 2, but
			// with limitSize and the default maxSize it is capped at 1.
			scaleFactor = distance/4f;

			if(limitSize)
			{
				scaleFactor = Mathf.Clamp(scaleFactor,0,maxSize);
			}
            
        }

		// Facing uses the active camera from Utils, but this range check uses
		// MasterManager.mainCamera.
		if(sentences.Count>0 && Vector3.Distance(transform.position, MasterManager.mainCamera.transform.position) < 50)
		{
			
			global.transform.localScale = Vector3.Lerp(global.transform.localScale, Vector3.one * scaleFactor, 10 * Time.deltaTime);

			Sentence s = sentences[0];
			Color32 c = (Color32) s.color;
			// The Color32 bytes form an RRGGBBAA hex code for the rich-text colour tag, so opaque
			// white gives ffffffff.
			string colorCode = c.r.ToString("x2")+c.g.ToString("x2")+c.b.ToString("x2")+c.a.ToString("x2");
			textMesh.text = "<color=\"#" + colorCode + "\">"+s.words+"</color>";
			// Bubble width is 0.25 per character, so 8 characters give 2, the width Start sets.
			bubble.transform.localScale = new Vector3 (0.25f*s.words.Length,1f,1f);

			// Time runs down only while the sentence is displayed, so queued sentences keep their
			// full duration.
			s.time -= Time.deltaTime;

			if(s.time < 0)
			{
				sentences.RemoveAt(0);
			}
		}
		else
		{
			// Eases toward zero at 10 × deltaTime per frame instead of vanishing at once.
			global.transform.localScale = Vector3.Lerp(global.transform.localScale, Vector3.zero, 10 * Time.deltaTime);
		}

		// Children toggle around a 0.01 scale threshold; at exactly 0.01 neither branch runs.
		if (global.transform.localScale.x < 0.01f && bubble.activeSelf)
		{
			bubble.SetActive(false);
			text.SetActive(false);
		} 
		else if (global.transform.localScale.x > 0.01f && !bubble.activeSelf)
		{
			bubble.SetActive(true);
			text.SetActive(true);
		}
	}
}
