/*
 * Pickup collected by the player: it hands its mesh to a takenItem effect, plays a sound, disables
 * and destroys itself, and credits the saved game. Flowers count repeats and play their dialog
 * only the first time; paintings are recorded once. Money is added and a notification shown, and
 * when registerDestruction is set a destroy key makes OnEnable remove it on reload.
 */
using UnityEngine;

public class CollectibleItem : MonoBehaviour
{
	public bool registerDestruction = true;

	public enum CollectibleType
	{
		Flower,
		Painting
	}
	public string nameItem;
	public CollectibleType type;
	public int money = 0;
	public float scaleTaken = 1f;
	public float scaleFirstTaken = 1f;
	public Mesh takenMesh;
		
	private void OnTriggerEnter(Collider other)
	{
		// Ignores non-player colliders, and repeat triggers once the first collider has been
		// disabled.
		if (Utils.GetPlayer(other.gameObject) == null ||
		    GetComponent<Collider>().enabled == false)
		{
			return;
		}

		Debug.Log("trigger enter " + other.gameObject.name);
		
		GameObject takenItemGo = Utils.Instantiate(Resources.Load("Prefabs/Utils/takenItem"));
		GameObject go = GetComponentInChildren<MeshRenderer>().gameObject;
		Debug.Log("create takenItem " + go);

		takenItemGo.GetComponent<TakenItem>().SetMesh(go, takenMesh, scaleFirstTaken, scaleTaken, string.Empty);
		Utils.Instantiate("Prefabs/Sounds/magnetiteSound", transform.position, Quaternion.identity);


		// Disabling colliders at once stops a second trigger before Destroy takes effect at the
		// end of the frame.
		foreach (Collider c in GetComponents<Collider>())
		{
			c.enabled = false;
		}
		
		
		Destroy(gameObject);
		if (registerDestruction)
		{
			if (!SavedGame.Get().items.ContainsKey(Utils.GetFullName(gameObject)))
			{
				SavedGame.Get().items.Add(Utils.GetFullName(gameObject), "destroy");
			}
			Debug.Log("Adding destroy key " + Utils.GetFullName(gameObject));
		}

		if (type == CollectibleType.Flower)
		{
			if (!SavedGame.Get().flowers.ContainsKey(nameItem))
			{
				MasterManager.Get().GetComponent<DialogPlayer>().Play(nameItem, true);
				SavedGame.Get().flowers.Add(nameItem, 1);
			}
			else
			{
				SavedGame.Get().flowers[nameItem]++;
			}
		}
		else if (type == CollectibleType.Painting &&
		         !SavedGame.Get().paintings.ContainsKey(nameItem))
		{
			MasterManager.Get().GetComponent<DialogPlayer>().Play(nameItem, true);
			SavedGame.Get().paintings.Add(nameItem, 1);
		}
		
		SavedGame.Get().hero.money += money;
		
		// Format "#" prints nothing for zero, so a zero amount shows only the label.
		NotificationManager.Get().AddNotif(MasterManager.Get().globalLocalization.GetLine("money") + ((money > 0) ? " +" : " ")  + money.ToString("#"));
	}

	private void OnEnable()
	{
		if (SavedGame.Get().items.ContainsKey(Utils.GetFullName(gameObject)))
		{
			Destroy(gameObject);
		}
	}
}
