/*
 * Tracks a unit's integer metrics (level, experience, score, research and others), currencies,
 * mission history and discovered areas, plus a static per-name kill tally shared by every
 * instance. AddMetric is the central path. It caps research, converts experience into trade
 * credits once the level cap is reached, and handles level-ups when experience passes the
 * threshold. AddKill and AddScore both go through AddMetric. SetMetric and ResetMetric write stats
 * directly and stamp lastUpdate once the first jump has been made. The static squelchConsole flag
 * hides the next status-console gain line and is cleared by the next AddMetric call that reaches
 * the stat update.
 */
using UnityEngine;
using System.Collections.Generic;
[System.Serializable]
public class KillCount : MonoBehaviour
{
	static Dictionary<string, int> namedKills = new Dictionary<string, int>();
	public int xpForLevel = 5000;
	public TakeDamage td;
	public Dictionary<Metric, int> stats = new Dictionary<Metric, int>();
	public Dictionary<Metric, float> lastUpdate = new Dictionary<Metric, float>();
	public Dictionary<string, bool> missionHistory = new Dictionary<string, bool>();
	public Dictionary<string, int> discoveredAreas = new Dictionary<string, int>();
	public List<string> mostRecentAreas = new List<string>();
	public Dictionary<CurrencyType, int> currency = new Dictionary<CurrencyType, int>();
	public static bool squelchConsole;
	public static int levelCap = 10;
	public static int registeredLevelCap = 40;
	public static int metricLimit = 2000000000;
	public virtual int XPForLevel()
	{
		int level = GetMetric(Metric.Level);
		// Also stores the threshold in xpForLevel as a side effect; for example, level 2 gives
		// 25*4 + 400 = 500, and level 3 gives 225 + 600 = 825.
		xpForLevel = 25 * (level * level) + 200 * level;
		int subtract = (xpForLevel % 25);
		return xpForLevel - subtract;
	}
	public virtual void Awake()
	{
		// levelCap is static, so a non-empty hash raises the cap for every KillCount, not just
		// this one.
		if (MasterMenu.hash != string.Empty) levelCap = registeredLevelCap;
		// Level is set before the threshold is computed, so a fresh unit starts needing 25 + 200 =
		// 225 XP.
		SetMetric(Metric.Level, 1);
		xpForLevel = XPForLevel();
		td = (TakeDamage) GetComponent(typeof(TakeDamage));
	}
	public virtual void AddCurrency(CurrencyType currencyType, int amount)
	{
		if (currencyType == CurrencyType.None) 
		{
			Debug.LogError("Tried to add a currency type of 'None'");
			return;
		}
		// A missing entry starts at zero, and the clamp keeps a negative amount from pushing the
		// balance below zero.
		if(!currency.ContainsKey(currencyType)) currency[currencyType] = 0;
		currency[currencyType] = Mathf.Clamp(currency[currencyType] + amount, 0, metricLimit);
	}
	public virtual bool DeductCurrency(CurrencyType currencyType, int amount)
	{
		// Returns false and leaves the balance untouched when the type was never stored or the
		// balance is too small.
		if (!currency.ContainsKey(currencyType) || currency[currencyType] < amount) return false;
		if (amount < 0) return false;
		currency[currencyType] = currency[currencyType] - amount;
		return true;
	}
	public virtual int GetCurrency(object currencyType)
	{
		// The argument must be a boxed CurrencyType; reading an unseen type inserts a zero entry
		// for it.
		if(!currency.ContainsKey((CurrencyType)currencyType)) currency[(CurrencyType)currencyType] = 0;
		return currency[(CurrencyType)currencyType];
	}
	public virtual void AddMetric(Metric metric, int amount)
	{
		int level = GetMetric(Metric.Level);
		// This only warns; the add still proceeds, and SetMetric clamps the player's level to
		// levelCap.
		if (metric == Metric.Level && level + amount >= levelCap) 
		{
			SubtitleConsole.Write("You have reached max level!", Color.red);
			if (MasterMenu.hash == string.Empty)
			{
				SubtitleConsole.Write("Raise the level cap to " + registeredLevelCap + " by purchasing Zigfrak!", Color.green);
				StatusConsole.Write("Raise the level cap to " + registeredLevelCap + " by purchasing Zigfrak!", Color.green);
				StatusConsole.Annoy();
			}
		}

		// Both research metrics saturate at 1000 instead of going through the normal add.
		if (metric == Metric.XenoidResearch && GetMetric(Metric.XenoidResearch) + amount >= 1000)
			SetMetric(metric, 1000);
		else if(metric == Metric.GuardianResearch && GetMetric(Metric.GuardianResearch) + amount >= 1000) SetMetric(metric, 1000);
		else
		{
			// At the cap, score is dropped and experience becomes trade credits; for example, 300
			// XP yields 3000 credits.
			if (level >= levelCap)
			{
				if(metric == Metric.Score) return;
				if (metric == Metric.Experience)
				{
					int newCredits = TradeCreditsForXP(amount);
					AddCurrency(CurrencyType.Trade, newCredits);
					StatusConsole.Write("+" + string.Format(InventoryUI.numberFormat, newCredits) + " Trade Credits (XP Conversion)", Zigfrak.game.green);
					return;
				}
			}
			if(!stats.ContainsKey(metric)) stats[metric] = 0;
			var prev = stats[metric];
			SetMetric(metric, Mathf.Clamp(prev + amount, 0, metricLimit));
			if (!squelchConsole && transform == Zigfrak.player && metric != Metric.Hits && metric != Metric.Score && metric != Metric.Kills)
			{
				// Inserts a space before each interior capital, so XenoidResearch prints as
				// "Xenoid Research".
				string metricName = System.Text.RegularExpressions.Regex.Replace("" + metric, "(\\B[A-Z])", " $1");
				StatusConsole.Write("+" + string.Format(InventoryUI.numberFormat, amount) + " " + metricName);
			}
			squelchConsole = false;
			if (metric == Metric.Experience)
			{
				var exp = GetMetric(Metric.Experience);
				// The test is strict, so experience exactly equal to the threshold does not level
				// up. Example: at level 1 (threshold 225), reaching 300 leaves 75, raises the
				// level to 2 (threshold 500), then re-adds the 75.
				if (exp > xpForLevel)
				{
					var leftover = exp - xpForLevel;
					ResetMetric(Metric.Experience);
					// Level rises and its threshold is recomputed before the leftover is re-added,
					// so the leftover is measured against the new level's threshold.
					AddMetric(Metric.Level, 1);
					xpForLevel = XPForLevel();
					squelchConsole = true;
					// This recursive add can trigger another level-up if the leftover also exceeds
					// the new threshold.
					AddMetric(Metric.Experience, leftover);
					// Refills health and shield to the new level's maximums.
					UpdateHealth();
					// The bonus is 5% of accumulated score, so a score of 1000 gives 50 XP, and
					// the score is then reset to zero.
					float scoreBonus = GetMetric(Metric.Score) * 0.05f;
					int xpGain = (int)scoreBonus;
					if (xpGain > 0)
					{
						squelchConsole = true;
						AddMetric(Metric.Experience, xpGain);
						StatusConsole.Write("+" + string.Format(InventoryUI.numberFormat, xpGain) + " Bonus XP");
					}
					ResetMetric(Metric.Score);
					if (transform == Zigfrak.player)
					{
						if (xpGain > 0 && Camera.main) 
							CombatConsole.Write("+" + TargetAcquireUI.ShortNumber(xpGain) + " Bonus XP", Zigfrak.game.green, transform);
						SubtitleConsole.Write("Congratulations!", Zigfrak.game.green);
						SubtitleConsole.Write("You have reached Level " + GetMetric(Metric.Level), Zigfrak.game.green);
					}
				}
			}
		}
	}
	public virtual void SetMetric(Metric metric, int amount)
	{
		// For the player, a level above the cap is stored as the cap, and experience writes are
		// ignored while at the cap.
		if (this == Zigfrak.playerKC && metric == Metric.Level && amount > levelCap) stats[metric] = levelCap;
		else
		{
			if (this == Zigfrak.playerKC && metric == Metric.Experience && GetMetric(Metric.Level) == levelCap) return;
			stats[metric] = amount;
			// Before the first jump, changes leave lastUpdate untouched, so LastUpdate keeps
			// returning its earlier value or 0.
			if (PositionManager.madeFirstJump) lastUpdate[metric] = Time.time;
		}

	}
	public virtual int GetMetric(Metric metric)
	{
		// Reads an unseen metric as 0 without inserting it.
		if(!stats.ContainsKey(metric)) return 0;
		int val = stats[metric];
		return val;
	}

	public virtual bool ResetMetric(Metric metric)
	{
		stats[metric] = 0;
		if (PositionManager.madeFirstJump) lastUpdate[metric] = Time.time;
		return true;
	}

	public virtual bool AddScore(int amount)
	{
		AddMetric(Metric.Score, amount);
		return true;
	}

	public virtual float LastUpdate(Metric metric)
	{
		if(!lastUpdate.ContainsKey(metric)) return 0;
		float val = lastUpdate[metric];
		return val;
	}

	public static int HealthForLevel(int health, int level, bool isPlayer)
	{
		// The multiplier moves from sqrt(level) toward level as level approaches 500. Example:
		// base 100 at level 4 gives lerp(2, 4, 0.008) = 2.016, which becomes 201 and rounds down
		// to 200 for a player. A non-player gets 201 * 0.75 = 150.
		var multiplier = Mathf.Lerp(Mathf.Sqrt(level), level, level / 500f);
		int value = (int) (health * multiplier);
		if (!isPlayer) value = (int) (value * 0.75f);
		value = value - (value % 25);
		// The result is rounded down to a multiple of 25, with a floor of 10.
		if (value < 10) value = 10;
		return value;
	}

	public virtual void UpdateHealth()
	{
		xpForLevel = XPForLevel();
		if (td)
		{
			var level = GetMetric(Metric.Level);
			var isPlayer = transform == Zigfrak.player;
			int health = HealthForLevel((int)td.baseHealth, level, isPlayer);
			td.maxHealth = health;
			td.health = health;
			// Units with a shield port take their shield from the mounted shield's capacity, or
			// zero if none is mounted; units without a port scale baseShield like health.
			if (td.hasShieldPort)
			{
				if (td.hasShield)
				{
					td.maxShield = td.hasShield.ShieldCapacity();
					td.shield = td.maxShield;
				}
				else
				{
					td.maxShield = 0;
					td.shield = 0;
				}
			}
			else
			{
				int shield = HealthForLevel((int)td.baseShield, level, isPlayer);
				td.maxShield = shield;
				td.shield = shield;
			}
		}
		else Debug.LogError("BUG: Unable to update health for " + transform.name);
	}

	public virtual int AddKill(int xp, bool involvedPlayer, string unitName)
	{
		AddMetric(Metric.Kills, 1);
		// The flag hides the experience gain line that follows; if xp is not positive, the flag
		// stays set for whichever AddMetric call runs next.
		squelchConsole = true;
		if (xp > 0)
		{
			// Difficulty 0 scales XP by 0.75 and difficulty 2 by 1.25, so 100 XP becomes 75 or
			// 125; any other value leaves it unchanged.
			switch (Options.difficulty)
			{
				case 0:
					xp = (int) (xp * 0.75f);
					break;
				case 2:
					xp = (int) (xp * 1.25f);
					break;
				default:
					break;
			}

			AddMetric(Metric.Experience, xp);
		}
		int kc = 0;
		// The tally is counted per unit name only for kills involving the player; otherwise the
		// method returns 0.
		if (involvedPlayer)
		{
			if (namedKills.ContainsKey(unitName)) kc = namedKills[unitName];
			kc = kc + 1;
			namedKills[unitName] = kc;
		}
		if(involvedPlayer && Camera.main && xp > 0) CombatConsole.Write("+" + TargetAcquireUI.ShortNumber(xp) + " XP", transform);
		return kc;
	}
	
	/// <summary>
	/// Each point of XP is worth ten trade credits.
	/// </summary>
	public static int TradeCreditsForXP(int xp)
	{
		return xp * 10;
	}
}
