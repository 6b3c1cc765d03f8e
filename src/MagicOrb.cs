/*
 * Shows awakeString on Awake, revealString half a second before waitTime ends, then a random quote
 * from strings. If spawnItem is set, a new copy goes to the player's inventory and is recycled if
 * AddItem refuses it. The orb then destroys itself.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class MagicOrb : MonoBehaviour // Message then reveals another message
{
	public Color awakeColor;
	public string awakeString;
	public float waitTime;
	public Color revealColor;
	public string revealString;
	public Color stringColor;
	public string[] strings;
	private float revealTime;
	private float destroyTime;
	public Item spawnItem;
	public MagicOrb()
	{
		this.awakeColor = Color.gray;
		this.waitTime = 3.5f;
		this.revealColor = Color.gray;
		this.stringColor = Color.white;
	}

	public virtual void Awake()
	{
		SubtitleConsole.Clear();
		SubtitleConsole.Write(this.awakeString, this.awakeColor);
		this.destroyTime = Time.time + this.waitTime;
		// With waitTime 3.5 at time 10, the reveal shows at 13.0 and the quote at 13.5.
		this.revealTime = this.destroyTime - 0.5f;
	}

	public virtual void Update()
	{
		if (this.revealTime != 0 && !(Time.time <= this.revealTime))
		{
			// Zero marks the reveal as shown, so it shows only once.
			this.revealTime = 0;
			SubtitleConsole.Clear();
			SubtitleConsole.Write(this.revealString, this.revealColor);
		}
		if (!(Time.time >= this.destroyTime))
		{
			return;
		}
		string outputString = this.strings[UnityEngine.Random.Range(0, this.strings.Length)];
		SubtitleConsole.Write("\"" + outputString + "\"", this.stringColor);
		if ((bool)this.spawnItem)
		{
			Item itemInst = Item.Spawn(this.spawnItem.name);
			if (!Zigfrak.playerInventory.AddItem(itemInst))
			{
				itemInst.Recycle();
			}
		}
		UnityEngine.Object.Destroy(this.gameObject);
	}

	public virtual void Main()
	{
	}

}
