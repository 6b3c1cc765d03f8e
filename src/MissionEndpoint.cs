/*
 * Hands in a completed mission. It builds the reward list and spawns each reward into the player
 * inventory or bank. If a non-starter reward does not fit, every spawned item is rolled back;
 * otherwise the remaining rewards are granted. Only after a full grant does it take the required
 * items, remove the mission, offer any followup and apply the banner, resume and sector effects.
 * Mission history in the player's KillCount drives both reward selection and prerequisite checks,
 * and HavePrereqs reads the same history for followups.
 */
using Boo.Lang.Runtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MissionEndpoint : MonoBehaviour
{
	public Mission[] missions;

	/// <summary>
	/// With no player inventory this returns silently, and for an incomplete mission it only prints
	/// a message; every side effect below happens on the completed path.
	/// </summary>
	public static void HandinMission(Mission mission)
	{
		Inventory inventory = Zigfrak.playerInventory;
		if (!(bool) inventory)
		{
			return;
		}
		if (!mission.IsComplete(inventory))
		{
			StatusConsole.Write("Mission \"" + mission.name + "\" is not yet complete.");
		}
		else
		{
			List<Item> items = new List<Item>();
			List<Inventory> inventories = new List<Inventory>();
			bool admitDeposit = true;
			// Reward items go to the bank when sendRewardToBank is set; currency, research,
			// resources and metrics further down go to the player inventory or KillCount instead.
			Inventory playerInventory = !mission.sendRewardToBank ?  inventory : Zigfrak.game.playerBank;
			KillCount killcount = Zigfrak.playerKC;
			Dictionary<string, bool> missionHistory = killcount.missionHistory;
			// True only for a mission that uses repeatable rewards and already has a history
			// entry, that is, a repeat hand-in; it selects repeatableRewardItems and the
			// experience-only branch below.
			bool flag = mission.useRepeatableRewards && missionHistory.ContainsKey(mission.name);
			bool isFirstTime = flag;
			Item[] missionRewardSet = !isFirstTime ?  mission.rewardItems : mission.repeatableRewardItems;
			List<Item> materializedSet = new List<Item>();
			Item item = null;
			int i;
			if (missionRewardSet != null && missionRewardSet.Length != 0)
			{
				for (IEnumerator enumerator = missionRewardSet.GetEnumerator(); enumerator.MoveNext(); )
				{
					Item element = (Item)enumerator.Current;
					item = element;
					materializedSet.Add(item);
				}
			}
			// Choice rewards are granted only on the non-repeat path and only at indices flagged
			// in rewardChoiceActive, which must be at least as long as rewardChoiceItems.
			if (!isFirstTime && mission.rewardChoiceItems != null && mission.rewardChoiceItems.Length != 0)
			{
				for (i = 0; i < mission.rewardChoiceItems.Length; i++)
				{
					if (!mission.rewardChoiceActive[i])
					{
						continue;
					}
					materializedSet.Add(mission.rewardChoiceItems[i]);
				}
			}
			for (IEnumerator enumerator2 = materializedSet.GetEnumerator(); enumerator2.MoveNext(); )
			{
				Item element2 = (Item)enumerator2.Current;
				item = element2;
				if (item == null)
				{
					continue;
				}
				// Each reward is a fresh spawn from its template's name; null template entries are
				// skipped.
				var spawnedItem = Item.Spawn(item.name);
				spawnedItem.name = item.name;
				if (item.type == ItemType.Mission)
				{
					Mission iMission = spawnedItem.MissionReference();
					// A mission reward loses any prerequisite entry that names the mission being
					// handed in; HavePrereqs and AllowMission skip null entries, so that
					// requirement no longer counts.
					if (iMission.prereqs != null && iMission.prereqs.Length > 0)
					{
						for (int j = 0; j < iMission.prereqs.Length; j++)
						{
							Mission prereq = iMission.prereqs[j];
							if (!(bool) prereq)
							{
								continue;
							}
							if (prereq.name == mission.name)
							{
								iMission.prereqs[j] = null;
							}
						}
					}
				}
				if (spawnedItem.type == ItemType.Container)
				{
					// Containers are locked here and are unlocked and announced below only when
					// every reward was admitted.
					spawnedItem.locked = true;
				}
				if (playerInventory.AddItem(spawnedItem))
				{
					// If Zigfrak.playerInventory no longer matches the cached reference after
					// AddItem, the reference is refreshed, and so is the target unless rewards go
					// to the bank.
					if (inventory != Zigfrak.playerInventory)
					{
						inventory = Zigfrak.playerInventory;
						if (!mission.sendRewardToBank)
						{
							playerInventory = inventory;
						}
					}
					if (mission.sendRewardToBank)
					{
						StatusConsole.Write("Deposited in your bank:", spawnedItem);
					}
					if (spawnedItem.type == ItemType.Mission)
					{
						Mission m = spawnedItem.MissionReference();
						if (m.isMinigame)
						{
							InventoryUI.SetInspectMission(m);
						}
					}
				}
				else if (!spawnedItem.isStarterItem)
				{
					// A starter item that fails to fit does not block the hand-in; any other
					// failure marks the whole grant for rollback.
					admitDeposit = false;
				}
				// Every spawned item, added or not, is recorded at the same index as its target
				// inventory so the rollback can undo each one.
				items.Add(spawnedItem);
				inventories.Add(playerInventory);
			}
			materializedSet.Clear();
			materializedSet = null;
			Item element3 = null;
			if (admitDeposit)
			{
				// Only items whose locked flag is set, such as the containers locked above, are
				// unlocked and announced as received.
				for (IEnumerator enumerator3 = items.GetEnumerator(); enumerator3.MoveNext(); )
				{
					Item element4 = (Item)enumerator3.Current;
					if (!element4.locked)
					{
						continue;
					}
					element4.locked = false;
					StatusConsole.Write("Received:", element4);
				}
			}
			if (admitDeposit && isFirstTime != false)
			{
				// A repeat hand-in gives only experience, as a percentage of XPForLevel: 25 with
				// XPForLevel 2000 gives (int)(25 * 0.01 * 2000) = 500, and a result that truncates
				// to 0 adds nothing.
				int value = (int) (mission.repeatableRewardExperience * 0.01f * killcount.XPForLevel());
				if (value != 0)
				{
					killcount.AddMetric(Metric.Experience, value);
				}
			}
			else if (admitDeposit)
			{
				// First hand-in: currency, research and resources go to the player inventory
				// whatever sendRewardToBank says.
				if (mission.rewardCurrencyAmount > 0)
				{
					inventory.AddCredits(mission.rewardCurrencyAmount, mission.rewardCurrencyType);
				}
				if (mission.rewardResearchAmount > 0)
				{
					inventory.AddResearch(mission.rewardResearchType, mission.rewardResearchAmount, 0);
				}
				i = 0;
				// rewardResourceAmount is indexed in step with rewardResourceType and must be at
				// least as long; the same holds for the metric arrays below.
				while (i < mission.rewardResourceType.Length)
				{
					ResourceType type = mission.rewardResourceType[i];
					int amount = mission.rewardResourceAmount[i];
					inventory.AddResource(type, amount, 0);
					i++;
				}
				i = 0;
				while (i < mission.rewardMetricType.Length)
				{
					Metric metric = mission.rewardMetricType[i];
					int num3 = mission.rewardMetricAmount[i];
					if (metric == Metric.Experience)
					{
						// Experience amounts are percentages of XPForLevel, as on the repeat path;
						// other metrics use the raw amount, and only positive results are added.
						num3 = (int) (mission.rewardMetricAmount[i] * 0.01f * killcount.XPForLevel());
					}
					if (num3 > 0)
					{
						killcount.AddMetric(metric, num3);
					}
					i++;
				}
				// The history entry is written only here; a repeat hand-in already has one.
				missionHistory[mission.name] = true;
			}
			else
			{
				StatusConsole.Write("No space for reward items in inventory, please make room.");
				// Rollback: each recorded item is removed from the inventory it was sent to and
				// recycled, leaving the mission in place for another attempt.
				for (i = 0; i < items.Count; i++)
				{
					Item key = items[i];
					Inventory inventory3 = inventories[i];
					element3 = key;
					inventory3.RemoveItem(key);
					element3.Recycle();
				}
			}
			items.Clear();
			items = null;
			inventories.Clear();
			inventories = null;
			// Nothing below runs after a rollback, so the required items, the mission and its
			// followup stay untouched.
			if (!admitDeposit)
			{
				return;
			}
			// requireItemCounts[i] pairs with requireItems[i]; the loop runs over requireItems, so
			// the counts array must be at least as long.
			if (mission.requireItemCounts.Length > 0)
			{
				for (i = 0; i < mission.requireItems.Length; i++)
				{
					Item item2 = mission.requireItems[i];
					string name = item2.name;
					// Equipped copies of each required item are unequipped before payment, and a
					// starter-item copy is removed from playerStarterItems and destroyed.
					List<Item> list2 = inventory.equippedInventory.GetItems(name);
					if (list2 != null)
					{
						for (IEnumerator enumerator4 = list2.GetEnumerator(); enumerator4.MoveNext(); )
						{
							Item element5 = (Item)enumerator4.Current;
							inventory.Unequip(element5);
						}
					}
					if (item2.isStarterItem)
					{
						Item item5 = Zigfrak.game.playerStarterItems.GetItem(name);
						if ((bool) item5)
						{
							Zigfrak.game.playerStarterItems.RemoveItem(item5);
							UnityEngine.Object.Destroy(item5.gameObject);
						}
					}
					int num5 = mission.requireItemCounts[i];
					if (item2.type == ItemType.Currency)
					{
						// A currency requirement is deducted as credits of the item's
						// currencyType; any other item loses num5 charges by name.
						inventory.DeductCredits(num5, item2.currencyType);
						StatusConsole.Write("You pay " + string.Format(InventoryUI.numberFormat,  num5), item2);
					}
					else
					{
						inventory.ConsumeCharges(num5, name);
					}
				}
			}
			// The mission's items are purged from the starter items and the inventory, then the
			// mission's own item is removed, its object destroyed and, if it was the scenario, the
			// scenario cleared.
			Zigfrak.game.playerStarterItems.PurgeMissionItems(mission.name);
			inventory.PurgeMissionItems(mission.name);
			inventory.RemoveItem(mission.ItemReference());
			UnityEngine.Object.Destroy(mission.gameObject);
			if (Mission.scenario == mission)
			{
				Mission.scenario = null;
			}
			// A followup is offered only if it is repeatable or not yet in history. A repeat
			// checks repeatablePrereqs and a first run checks prereqs; an empty or null list
			// passes.
			if ((bool) mission.followupMission && (mission.followupMission.isRepeatable || !missionHistory.ContainsKey(mission.followupMission.name)))
			{
				bool flag6 = true;
				if (missionHistory.ContainsKey(mission.followupMission.name))
				{
					if (mission.followupMission.repeatablePrereqs != null && mission.followupMission.repeatablePrereqs.Length != 0)
					{
						flag6 = HavePrereqs(mission.followupMission.repeatablePrereqs);
					}
				}
				else if (mission.followupMission.prereqs != null && mission.followupMission.prereqs.Length > 0)
				{
					flag6 = HavePrereqs(mission.followupMission.prereqs);
				}
				if (flag6)
				{
					Mission mission2 = (Mission) UnityEngine.Object.Instantiate(mission.followupMission);
					// Instantiate renames the copy, so the template name is restored for the
					// history and name comparisons.
					mission2.name = mission.followupMission.name;
					if (inventory.AddItem(mission2.ItemReference()))
					{
						InventoryUI.SetInspectMission(mission2);
					}
					else
					{
						Debug.LogError("Failed to add followup mission \"" + mission2.name + "\"");
						UnityEngine.Object.Destroy(mission2.gameObject);
					}
				}
			}
			Zigfrak.Throw(ZigEvent.HandedInMission, mission.gameObject, null);
			Debug.Log("Handed in mission \"" + mission.name + "\" at " + UnityEngine.Time.realtimeSinceStartup);
			// A non-empty completionBanner creates a new GameObject carrying a LocationText with
			// that text.
			if (mission.completionBanner != string.Empty)
			{
				GameObject go = new GameObject();
				LocationText bannerText = null;
				bannerText = go.AddComponent<LocationText>();
				bannerText.text = mission.completionBanner;
			}
			if (Time.timeScale == 0)
			{
				Zigfrak.ResumeGame();
			}
			if (mission.flipSectorToFaction != Faction.None)
			{
				if (mission.flipSectorName == string.Empty)
				{
					Sector.FlipCurrentSector(mission.flipSectorToFaction);
				}
				else
				{
					Sector.FlipNamedSector(mission.flipSectorName, mission.flipSectorToFaction);
				}
			}
		}
	}

	/// <summary>
	/// Returns true unless some non-null prerequisite is missing from mission history; an empty
	/// array, or one holding only nulls, passes.
	/// </summary>
	public static bool HavePrereqs(Mission[] prereqs)
	{
		bool more = true;
		Dictionary<string, bool> missionHistory = Zigfrak.playerKC.missionHistory;
		int i = 0;
		Mission[] ary = prereqs;
		int idx = ary.Length;
		checked
		{
			while (i < idx)
			{
				if (!ary[i])
				{
					i++;
					continue;
				}
				if (!missionHistory.ContainsKey(ary[i].name))
				{
					more = false;
					break;
				}
				i++;
			}
			return more;
		}
	}
}
