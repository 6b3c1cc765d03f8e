/*
 * Periodically offers one mission drawn from three mission sets, choosing which sets apply from
 * the colour of a splat-map pixel at the player's galaxy position. A coroutine wakes every
 * interval seconds and calls _SlowUpdate, which checks timing and game-state guards. OfferMission
 * then builds a candidate list through AllowMission and picks one at random. The pick is either
 * auto-accepted into the player inventory or left as InventoryUI's pending mission, and
 * lastMission and missionInstance carry state between offers.
 */
using Boo.Lang.Runtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MissionSelector : MonoBehaviour
{
	public Texture2D splatMap;

	public Mission[] redSet;

	public Mission[] greenSet;

	public Mission[] blueSet;

	public float interval = 180f;

	/// <summary>
	/// Time.time after which the next offer may be made; SetNextOffering resets it.
	/// </summary>
	private float nextOffering;

	public int minLevel = 10;

	/// <summary>
	/// Half-width of the galaxy in sector coordinates, used to map a position onto the splat map.
	/// </summary>
	private float galaxyRadius = 32000f;

	private Mission lastMission;

	public bool permitDuringScenario;

	public bool permitWhileDisabled;

	public bool autoAccept;

	/// <summary>
	/// Candidate list, cleared and reused on each offer.
	/// </summary>
	private List<Mission> missions;

	/// <summary>
	/// The auto-accepted mission copy; while it still exists, no further offers are made.
	/// </summary>
	private Mission missionInstance;

	public bool requirePlayer;

	public bool onlyOnce;

	public virtual void OnEnable()
	{
		this.SetNextOffering();
		base.StartCoroutine(this.SlowUpdate());
	}

	private void SetNextOffering()
	{
		nextOffering = Time.time + interval;
	}

	private IEnumerator SlowUpdate()
	{
		while (true)
		{
			// interval is read on each pass, so a change affects the next wait.
			yield return new WaitForSeconds(interval);
			_SlowUpdate();
		}
	}

	public virtual void _SlowUpdate()
	{
		if (!Zigfrak.game || !(Time.time >= nextOffering))
		{
			return;
		}
		// The timer is reset before the remaining guards, so a blocked offer waits a full interval
		// before the next try.
		this.SetNextOffering();
		if (requirePlayer && transform.parent != Zigfrak.player)
		{
			return;
		}
		if ((bool) missionInstance)
		{
			return;
		}
		if (!Zigfrak.player || Zigfrak.playerKC.GetMetric(Metric.Level) < minLevel
			|| (!permitWhileDisabled && (Zigfrak.playerTD.IsUnitDisabled() || Zigfrak.playerTD.InCombat()))
			|| Zigfrak.game.positionManager.IsJumping()
			|| InventoryUI.GetPendingMission() != null
			|| (!permitDuringScenario && Mission.scenario != null)
			|| Zigfrak.playerDock.dockingState == DockingState.Docked
			|| SiegeSpawner.currentOffering != null)
		{
			return;
		}
		OfferMission();
	}

	public virtual void OfferMission()
	{
		Color pixel = default(Color);
		if ((bool) splatMap)
		{
			// Maps x from [-galaxyRadius, galaxyRadius] onto [0, width]: x = 0 on a 512-wide map
			// gives 32000 / 64000 * 512 = 256. z maps onto rows the same way.
			float num = (Zigfrak.game.positionManager.galaxySector.x + galaxyRadius) / (galaxyRadius * 2f) * (float) splatMap.width;
			float num2 = (Zigfrak.game.positionManager.galaxySector.z + galaxyRadius) / (galaxyRadius * 2f) * (float) splatMap.height;
			pixel = checked(splatMap.GetPixel((int) num, (int) num2));
		}
		else
		{
			// Without a splat map all three channels exceed 0.5, so every set is considered.
			pixel = Color.white;
		}
		if (missions != null)
		{
			missions.Clear();
		}
		else
		{
			missions = new List<Mission>();
		}
		checked
		{
			// Each channel above 0.5 enables its set. A mission listed in more than one enabled
			// set is added once per set, which raises its odds.
			if (!(pixel.r <= 0.5f))
			{
				int i = 0;
				Mission[] ary = redSet;
				int num4 = ary.Length;
				while (i < num4)
				{
					// Unless permitDuringScenario is set, the previous offer is skipped by name.
					if (!permitDuringScenario && (bool) lastMission && ary[i].name == lastMission.name)
					{
						i++;
						continue;
					}
					if (!AllowMission(ary[i]))
					{
						i++;
						continue;
					}
					missions.Add(ary[i]);
					i++;
				}
			}
			if (!(pixel.g <= 0.5f))
			{
				int j = 0;
				Mission[] ary2 = greenSet;
				int num5 = ary2.Length;
				while (j < num5)
				{
					if (!permitDuringScenario && (bool) lastMission && ary2[j].name == lastMission.name)
					{
						j++;
						continue;
					}
					if (!AllowMission(ary2[j]))
					{
						j++;
						continue;
					}
					missions.Add(ary2[j]);
					j++;
				}
			}
			if (!(pixel.b <= 0.5f))
			{
				int k = 0;
				Mission[] ary3 = blueSet;
				int num6 = ary3.Length;
				while (k < num6)
				{
					if (!permitDuringScenario && (bool) lastMission && ary3[k].name == lastMission.name)
					{
						k++;
						continue;
					}
					if (!AllowMission(ary3[k]))
					{
						k++;
						continue;
					}
					missions.Add(ary3[k]);
					k++;
				}
			}
			if (missions.Count == 0)
			{
				return;
			}
			// Uniform pick; the int overload excludes missions.Count.
			int index = UnityEngine.Random.Range(0, missions.Count);
			Mission mission = missions[index];
			// If the pick is the running scenario, nothing is offered and lastMission stays
			// unchanged.
			if (!((bool) Mission.scenario && Mission.scenario.name == mission.name))
			{
				lastMission = mission;
				if (autoAccept)
				{
					// The copy gets the template name back, which the name checks in AllowMission
					// and the hand-in history rely on.
					missionInstance = (Mission) Instantiate(mission);
					missionInstance.name = mission.name;
					Item item = missionInstance.ItemReference();
					if (Zigfrak.playerInventory.AddItem(item))
					{
						InventoryUI.SetInspectMission(missionInstance);
						if (onlyOnce)
						{
							// With onlyOnce, the selector's GameObject is destroyed once an offer
							// is accepted or made pending.
							Destroy(gameObject);
						}
					}
					else
					{
						// On failure the copy is destroyed and missionInstance is cleared so later
						// offers are not blocked.
						Destroy(item.gameObject);
						missionInstance = null;
					}
				}
				else
				{
					InventoryUI.SetPendingMission(mission);
					if (onlyOnce)
					{
						Destroy(gameObject);
					}
				}
			}
		}
	}

	/// <summary>
	/// Rejects a mission already in the player inventory by name, a non-repeatable one already in
	/// history, or one with a non-null prerequisite missing from history. Otherwise it needs a
	/// suitable ship, must not be unfinished, must be in its required area, and with
	/// requiresRegistration needs a non-empty MasterMenu.hash.
	/// </summary>
	public static bool AllowMission(Mission mission)
	{
		KillCount playerKC = Zigfrak.playerKC;
		IEnumerator enumerator = Zigfrak.playerInventory.missions.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				Mission element = (Mission)enumerator.Current;
				if (!element)
				{
					continue;
				}
				if (element.name == mission.name)
				{
					return default(bool);
				}
			}
		}
		finally
		{
			(enumerator as System.IDisposable)?.Dispose();
		}
		bool result;
		if (!mission.isRepeatable && playerKC.missionHistory.ContainsKey(mission.name))
		{
			result = false;
		}
		else
		{
			if (mission.prereqs != null && mission.prereqs.Length > 0)
			{
				Mission[] prereqs = mission.prereqs;
				foreach (Mission mission2 in prereqs)
				{
					if (!mission2)
					{
						continue;
					}
					if (!playerKC.missionHistory.ContainsKey(mission2.name))
					{
						return default(bool);
					}
				}
			}
			result = ((mission.IsShipAppropriate(Zigfrak.playerUnit) && !mission.isUnfinished && (!mission.requiresRegistration || !(MasterMenu.hash == string.Empty)) && mission.InRequiredArea()) ? true : false);
		}
		return result;
	}
}
