/*
 * Turns a recipe attached to an Item into a plan, a check and a craft. SetPending fills the static
 * InventoryUI dictionaries with a full plan. It seeds this template's quantity, expands required
 * items recursively through templates the player owns, totals metric and currency costs, flags
 * limit overflow and shortfalls, then prunes zero and self entries. QueueRecursively reads that
 * plan to push prerequisite templates, then this one, onto ProductionPipeline.items. HaveStuff
 * checks requirements against player stock minus what other queued templates will use, and
 * CreateItemFromInventory spawns the product and deducts the costs once that check passes.
 */
using UnityEngine;
using UnityScript.Lang;
using System.Collections.Generic;
using System.Text.RegularExpressions;

[System.Serializable]
public class Template : MonoBehaviour
{

	/// <summary>
	/// Each entry pairs with the same index in requireItemCounts, and counts are in charges. The
	/// loops index the counts array by this array's length, so the counts must be at least as long.
	/// </summary>
	public Item[] requireItems;
	public int[] requireItemCounts;
	/// <summary>
	/// Paired by index with requireMetricCounts, in the same way as the item arrays.
	/// </summary>
	public Metric[] requireMetrics;
	public int[] requireMetricCounts;
	/// <summary>
	/// Paired by index with requireCurrencyCounts, in the same way as the item arrays.
	/// </summary>
	public CurrencyType[] requireCurrency;
	public int[] requireCurrencyCounts;
	/// <summary>
	/// When set, a successful craft removes the template item from the inventory and destroys this
	/// GameObject.
	/// </summary>
	public bool oneTimeUse;

	/// <summary>
	/// The Item on the same GameObject, cached in Awake. Its subItem is what this template
	/// produces, and most methods dereference it, so Awake must have run first.
	/// </summary>
	private Item templateItem;
	private static Dictionary<string, int> prereqs;
	/// <summary>
	/// Holds the newly spawned product while CreateItemFromInventory adds it to the inventory, and
	/// is set back to null after a successful add.
	/// </summary>
	public static Item currentItem;

	public virtual void Awake ()
	{
		templateItem = GetComponent (typeof(Item)) as Item;
	}

	/// <summary>
	/// Rebuilds every plan dictionary from scratch, so results from a previously pending template
	/// never mix in. The steps must run in this order: costs and overflow read
	/// pendingTemplatePrereqs after AddPendingPrereqs has filled it, and shortfalls read the cost
	/// totals. RemovePendingListItems runs last because this template's own entry must still be
	/// present while its costs and limit are counted.
	/// </summary>
	public virtual void SetPending() {
		InventoryUI.pendingTemplate = this;
		InventoryUI.pendingTemplatePrereqs = new Dictionary<Template, int>();
		InventoryUI.missingTemplateItems = new Dictionary<Item, int>();
		InventoryUI.pendingTemplateOverflow = new Dictionary<Template, bool>();
		InventoryUI.pendingTemplateMetrics = new Dictionary<Metric, int>();
		InventoryUI.pendingTemplateCurrency = new Dictionary<CurrencyType, int>();
		InventoryUI.havePendingTemplateItems = new Dictionary<Item, int>();
		InventoryUI.missingMetrics = new Dictionary<Metric, int>();
		InventoryUI.missingCurrency = new Dictionary<CurrencyType, int>();

		// Set pending template quantity to pass to AddPendingPrereqs
		InventoryUI.pendingTemplatePrereqs[this] = InventoryUI.pendingTemplateQuantity;
		AddPendingPrereqs();
		CalculateResourceCost();
		CalculateCurrencyCost();
		FindOverflowItems();
		// The warning is written only when this template's own output would exceed its limit. It
		// lists where the player already holds charges of the product, such as "(You have 3
		// charges in inventory, 5 charges in your bank.)", and is set to null when none are held
		// anywhere.
		if(InventoryUI.pendingTemplateOverflow.ContainsKey(this)) {
			List<string> haveCount = new List<string>();
			bool have = false;
			int inventoryCharges = Zigfrak.playerInventory.GetChargesCount(templateItem.subItem.name);
			if(inventoryCharges != 0) {
				haveCount.Add(inventoryCharges +" charges in inventory");
				have = true;
			}
			int equipCharges = Zigfrak.playerInventory.equippedInventory.GetChargesCount(templateItem.subItem.name);
			if(equipCharges != 0) {
				haveCount.Add(equipCharges +" charges already equipped");
				have = true;
			}
			int bankCharges = Zigfrak.game.playerBank.GetChargesCount(templateItem.subItem.name);
			if(bankCharges != 0) {
				haveCount.Add(bankCharges +" charges in your bank");
				have = true;
			}
			if(have) {
				InventoryUI.templateLimitWarning = "(You have "+ string.Join(", ", haveCount.ToArray()) +".)";
			} else {
				InventoryUI.templateLimitWarning = null;
			}
		}
		SetMissingMetrics();
		SetMissingCurrency();
		RemovePendingListItems();
	}

	/// <summary>
	/// Expands one template's required items for the quantity stored under it in
	/// pendingTemplatePrereqs, which the caller must set first. Charges in the player inventory
	/// cover part of the need, less those already claimed in havePendingTemplateItems, so one stock
	/// is not counted twice. The rest is converted to stacks and either recorded as missing or
	/// handed to the template that makes it, recursing depth first.
	/// </summary>
	void AddPendingPrereqs() {
		for (int i = 0; i < requireItems.Length; i++) {
			Item itemPrereq = requireItems [i];
			int itemPrereqCount = requireItemCounts [i];

			// Multiply by pending template quantity
			itemPrereqCount *= InventoryUI.pendingTemplatePrereqs[this];

			// Take away any versions of the same item we already have submitted
			int havePending = 0;
			if (InventoryUI.havePendingTemplateItems.ContainsKey (itemPrereq)) {
				havePending = InventoryUI.havePendingTemplateItems [itemPrereq];
			}
			// Example: 2 per craft times 3 crafts gives 6. With 10 in the inventory and 7 already
			// claimed, 3 are usable, so itemsNeeded is 3 and 3 remain to be covered. The clamp
			// keeps the result between 0 and the need.
			int itemsNeeded = Mathf.Clamp (Zigfrak.playerInventory.GetChargesCount (itemPrereq.name) - havePending, 0, itemPrereqCount);
			itemPrereqCount -= itemsNeeded;

			// Calculate stacksize for template, round up
			int missingStacks;
			// For stackable items the remainder is divided by stackIndex and rounded up, so a
			// remainder of 5 with stackIndex 4 gives 2. Single items count one per unit.
			if (itemPrereq.stackSize > 1) {
				missingStacks = Mathf.CeilToInt ((itemPrereqCount * 1.0f) / (itemPrereq.stackIndex * 1.0f));
			} else {
				missingStacks = itemPrereqCount;
			}

			// Records the claimed charges so later prerequisites, including those reached through
			// recursion, see less free stock.
			if (itemsNeeded != 0) {
				if (InventoryUI.havePendingTemplateItems.ContainsKey (itemPrereq)) {
					InventoryUI.havePendingTemplateItems [itemPrereq] += itemsNeeded;
				} else {
					InventoryUI.havePendingTemplateItems [itemPrereq] = itemsNeeded;
				}
			}

			// Items the player holds a template for are planned for production rather than
			// reported missing. That template's accumulated count becomes its quantity in the
			// recursive call.
			Template tempItemTemplate = TemplateForItem (itemPrereq);
			// If there's no template for it, insert the count into missingItems
			if (tempItemTemplate == null) {
				if (InventoryUI.missingTemplateItems.ContainsKey (itemPrereq)) {
					InventoryUI.missingTemplateItems [itemPrereq] += missingStacks;
				} else {
					InventoryUI.missingTemplateItems [itemPrereq] = missingStacks;
				}
			} else {
				// Or add it to the pending template list and call its prereqs
				if (InventoryUI.pendingTemplatePrereqs.ContainsKey (tempItemTemplate)) {
					InventoryUI.pendingTemplatePrereqs [tempItemTemplate] += missingStacks;
				} else {
					InventoryUI.pendingTemplatePrereqs [tempItemTemplate] = missingStacks;
				}
				tempItemTemplate.AddPendingPrereqs ();
			}
		}
	}

	/// <summary>
	/// Sums metric costs over every template in the plan, this one included, each scaled by its
	/// planned quantity: a template needing 5 of a metric planned twice adds 10. Zero products are
	/// skipped, so they create no entries.
	/// </summary>
	void CalculateResourceCost() {
		
		List<Template> templateKeys = new List<Template>(InventoryUI.pendingTemplatePrereqs.Keys);
		foreach (Template template in templateKeys) {
			for (int i = 0; i < template.requireMetrics.Length; i++) {
				Metric metric = template.requireMetrics [i];
				// Multiply by pending template quantity
				int metricCount = template.requireMetricCounts [i] * InventoryUI.pendingTemplatePrereqs [template];

				if (metricCount == 0) {
					continue;
				}

				// Insert the count into pending metric requirements
				if (InventoryUI.pendingTemplateMetrics.ContainsKey (metric)) {
					InventoryUI.pendingTemplateMetrics [metric] += metricCount;
				} else {
					InventoryUI.pendingTemplateMetrics [metric] = metricCount;
				}
			}
		}
	}

	/// <summary>
	/// Same totalling as CalculateResourceCost, applied to currencies.
	/// </summary>
	void CalculateCurrencyCost() {

		List<Template> templateKeys = new List<Template>(InventoryUI.pendingTemplatePrereqs.Keys);
		foreach (Template template in templateKeys) {
			for (int i = 0; i < template.requireCurrency.Length; i++) {
				CurrencyType currency = template.requireCurrency [i];
				// Multiply by pending template quantity
				int currencyCount = template.requireCurrencyCounts [i] * InventoryUI.pendingTemplatePrereqs [template];

				if (currencyCount == 0) {
					continue;
				}

				// Insert the count into pending currency requirements
				if (InventoryUI.pendingTemplateCurrency.ContainsKey (currency)) {
					InventoryUI.pendingTemplateCurrency [currency] += currencyCount;
				} else {
					InventoryUI.pendingTemplateCurrency [currency] = currencyCount;
				}
			}
		}
	}
	
	/// <summary>
	/// Records only shortfalls. With 3 of a metric held and 5 needed, remaining is -2 and 2 is
	/// stored; metrics the player can cover get no entry.
	/// </summary>
	void SetMissingMetrics() {
		List<Metric> metricKeys = new List<Metric>(InventoryUI.pendingTemplateMetrics.Keys);
		foreach (Metric metric in metricKeys) {
			int currentMetricValue = Zigfrak.playerKC.GetMetric (metric);
			int count = InventoryUI.pendingTemplateMetrics [metric];
			int remainingMetrics = currentMetricValue - count;

			if (remainingMetrics < 0) {
				InventoryUI.missingMetrics [metric] = Mathf.Abs(remainingMetrics);
			}
		}
	}

	/// <summary>
	/// Same shortfall rule as SetMissingMetrics, checked against the player's currency balances.
	/// </summary>
	void SetMissingCurrency() {
		List<CurrencyType> currencyKeys = new List<CurrencyType>(InventoryUI.pendingTemplateCurrency.Keys);
		foreach (CurrencyType currency in currencyKeys) {
			int currentCurrencyValue = Zigfrak.playerKC.GetCurrency(currency);
			int count = InventoryUI.pendingTemplateCurrency [currency];
			int remainingCurrency = currentCurrencyValue - count;

			if (remainingCurrency < 0) {
				InventoryUI.missingCurrency [currency] = Mathf.Abs(remainingCurrency);
			}
		}
	}

	/// <summary>
	/// Flags each planned template whose product, at its planned quantity, reaches the limit that
	/// HaveLimitForItem reports on the player inventory. SetPending then checks whether this
	/// template is among them.
	/// </summary>
	void FindOverflowItems() {
		List<Template> templateKeys = new List<Template>(InventoryUI.pendingTemplatePrereqs.Keys);
		foreach (Template template in templateKeys) {
			Item item = template.TemplateItem();
			if (Zigfrak.playerInventory.HaveLimitForItem (item.subItem, InventoryUI.pendingTemplatePrereqs [template], false)) {
				InventoryUI.pendingTemplateOverflow [template] = true;
			}
		}
	}

	/// <summary>
	/// Prunes the plan for display. This template is dropped from its own prerequisite list
	/// (matched by name), as are the charges claimed for its own product, and any entry whose count
	/// ended at zero is removed. Keys are copied into a list first because removing from a
	/// Dictionary while enumerating it throws.
	/// </summary>
	void RemovePendingListItems() {
		List<Template> templateKeys = new List<Template>(InventoryUI.pendingTemplatePrereqs.Keys);
		foreach (Template go in templateKeys) {
			if (go.name == this.name || InventoryUI.pendingTemplatePrereqs [go] == 0) {
				InventoryUI.pendingTemplatePrereqs.Remove (go);
			}
		}
		List<Metric> metricKeys = new List<Metric>(InventoryUI.pendingTemplateMetrics.Keys);
		foreach (Metric metric in metricKeys) {
			if (InventoryUI.pendingTemplateMetrics [metric] == 0) {
				InventoryUI.pendingTemplateMetrics.Remove (metric);
			}
		}
		List<CurrencyType> currencyKeys = new List<CurrencyType>(InventoryUI.pendingTemplateCurrency.Keys);
		foreach (CurrencyType currency in currencyKeys) {
			if (InventoryUI.pendingTemplateCurrency [currency] == 0) {
				InventoryUI.pendingTemplateCurrency.Remove (currency);
			}
		}
		List<Item> missingKeys = new List<Item>(InventoryUI.missingTemplateItems.Keys);
		foreach (Item go in missingKeys) {
			if (InventoryUI.missingTemplateItems [go] == 0) {
				InventoryUI.missingTemplateItems.Remove (go);
			}
		}
		List<Item> pendingItemKeys = new List<Item>(InventoryUI.havePendingTemplateItems.Keys);
		foreach (Item item in pendingItemKeys) {
			if (item.name == templateItem.subItem.name || InventoryUI.havePendingTemplateItems [item] == 0) {
				InventoryUI.havePendingTemplateItems.Remove (item);
			}
		}
		List<Metric> missingMetricKeys = new List<Metric>(InventoryUI.missingMetrics.Keys);
		foreach (Metric metric in missingMetricKeys) {
			if (InventoryUI.missingMetrics [metric] == 0) {
				InventoryUI.missingMetrics.Remove (metric);
			}
		}
		List<CurrencyType> missingCurrencyKeys = new List<CurrencyType>(InventoryUI.missingCurrency.Keys);
		foreach (CurrencyType currency in missingCurrencyKeys) {
			if (InventoryUI.missingCurrency [currency] == 0) {
				InventoryUI.missingCurrency.Remove (currency);
			}
		}
	}

	public virtual Item TemplateItem() {
		return templateItem;
	}

	// Returns the first template item found in the player's template inventory
	public static Template TemplateForItem(Item item) {
		Template t = null;

		// Matching is by name: a slot's produced subItem must share the required item's name.
		// Empty slots are skipped, and null is returned when no slot matches.
		foreach (Item slot in Zigfrak.game.playerTemplates.Slots()) {
			if (slot == null) {
				continue;
			}
			if (slot.subItem.name != item.name) {
				continue;
			}

			t = slot.GetComponent (typeof(Template)) as Template;
			break;
		}

		return t;
	}

	// Adds this template and its prereqs to the production pipeline queue
	public virtual void QueueRecursively(int quantity ) {
		// Prerequisites are queued first and depth first, so everything a template needs sits
		// earlier in ProductionPipeline.items than the template itself. Their quantities come from
		// pendingTemplatePrereqs, so SetPending should have run for this plan. A prerequisite
		// absent from it gets 0 copies, but its own prerequisites are still visited.
		for (int i = 0; i < requireItems.Length; i++) {
			Item item = requireItems [i];

			Template template = TemplateForItem (item);
			if (template) {
				int count = 0;
				if (InventoryUI.pendingTemplatePrereqs.ContainsKey (template)) {
					count = InventoryUI.pendingTemplatePrereqs [template];
				}
				template.QueueRecursively (count);
			}
		}

		for (int j = 0; j < quantity; j++) {
			// Add one element at a time to the back of the line
			ProductionPipeline.items.Add (templateItem);
		}
	}

	/// <summary>
	/// Decides whether one more craft is affordable and, if not, prints why to StatusConsole.
	/// Available stock is the player's current amount minus what other templates already in
	/// ProductionPipeline.items will consume. Metric and currency shortfalls are collected under
	/// readable names in requireNames, and item shortfalls per Item. Item charges are read from
	/// Zigfrak.playerInventory.
	/// </summary>
	public virtual bool HaveStuff( Inventory inventory ) {
		// The level gate returns before any other check, and a requireLevel of 0 or 1 means there
		// is no level requirement.
		if(templateItem.requireLevel > 1 && Zigfrak.playerKC.GetMetric(Metric.Level) < templateItem.requireLevel) {
			StatusConsole.Write("Requires level "+ templateItem.requireLevel +":", Zigfrak.game.red, templateItem.subItem);
			return false;
		}

		int index;
		string key = null;
		bool haveReqs = true;
		Dictionary<string, int> requireNames = new Dictionary<string, int>();
		Dictionary<string, int> missingNames = new Dictionary<string, int>();
		int requireCount;
		int inInventory;
		int overflowMissing = 0;
		Item obj = null;
		Template t = null;

		int remainingMetric;

		KillCount playerKC = Zigfrak.playerKC;
		Metric metric;
		if (requireMetrics != null && requireMetrics.Length > 0) {
			// Check if player has the required kill count metrics
			for (index = 0; index < requireMetrics.Length; index++) {
				metric = requireMetrics [index];
				inInventory = playerKC.GetMetric (metric);
				requireCount = requireMetricCounts [index];

				// Check if we've already used some of this metric in the production queue
				foreach (Item item in ProductionPipeline.items) {
					if (!item || item.type != ItemType.Template) {
						continue;
					}
					if (item.transform == this.transform) {
						// Don't subtract uses from the current template
						continue;
					}
					t = item.GetComponent (typeof(Template)) as Template;
					for (int j = 0; j < t.requireMetrics.Length; j++) {
						Metric m = t.requireMetrics [j];
						// Requirement slots whose enum value is 0 are skipped.
						if ((int)m == 0) {
							continue;
						}
						if (m != metric) {
							continue;
						}
						// Subtract count needed for item
						inInventory -= t.requireMetricCounts [j];
						break;
					}
				}
				overflowMissing = inInventory - requireCount;
				if (overflowMissing < 0) {
					// Turns the enum name into words by inserting a space before each capital that
					// does not start a word, so GoldCoin becomes Gold Coin.
					key = Regex.Replace (metric + string.Empty, @"(\B[A-Z])", " $1");
					// Stored as a positive count. A metric and a currency that give the same label
					// share one entry, and the later one wins.
					requireNames [key] = overflowMissing * -1;
					haveReqs = false;
				}
			}
		}


		CurrencyType currency;
		if (requireCurrency != null && requireCurrency.Length > 0) {
			// Check if player has the required currency
			for (index = 0; index < requireCurrency.Length; index++) {
				currency = requireCurrency [index];
				inInventory = playerKC.GetCurrency (currency);
				requireCount = requireCurrencyCounts [index];

				// Check if we've already used some of this currency in the production queue
				foreach (Item item in ProductionPipeline.items) {
					if (!item || item.type != ItemType.Template) {
						continue;
					}
					if (item.transform == this.transform) {
						// Don't subtract uses from the current template
						continue;
					}
					t = item.GetComponent (typeof(Template)) as Template;
					for (int j = 0; j < t.requireCurrency.Length; j++) {
						CurrencyType m = t.requireCurrency [j];
						if ((int)m == 0) {
							continue;
						}
						if (m != currency) {
							continue;
						}
						// Subtract count needed for item
						inInventory -= t.requireCurrencyCounts [j];
						break;
					}
				}
				overflowMissing = inInventory - requireCount;
				if (overflowMissing < 0) {
					key = Regex.Replace (currency + string.Empty, @"(\B[A-Z])", " $1");
					requireNames [key] = overflowMissing * -1;
					haveReqs = false;
				}
			}
		}

		bool haveFirst = true;
		Item missingParticularItem = null;
		string missingParticularName = null;
		Dictionary<Item, int> missingParticularItems = new Dictionary<Item, int>();
		// Check if player has the required items
		for (index = 0; index < requireItems.Length; index++) {
			missingParticularItem = requireItems [index];
			requireCount = requireItemCounts [index];
			inInventory = Zigfrak.playerInventory.GetChargesCount (missingParticularItem.name);

			// Check if we've already used some of the same item in the production queue
			foreach (Item item in ProductionPipeline.items) {
				if (!item || item.type != ItemType.Template) {
					continue;
				}
				if (item.transform == this.transform) {
					// Don't subtract uses from the current template
					continue;
				}
				t = item.GetComponent (typeof(Template)) as Template;
				for (int j = 0; j < t.requireItems.Length; j++) {
					Item m = t.requireItems [j];
					if (!m) {
						continue;
					}
					if (m.name != missingParticularItem.name) {
						continue;
					}
					// Subtract count needed for item
					inInventory -= t.requireItemCounts [j];
					break;
				}
			}
			overflowMissing = inInventory - requireCount;
			if (overflowMissing < 0) {
				haveReqs = false;
				missingParticularItems [missingParticularItem] = overflowMissing * -1;
			}
		}

		if (!haveReqs) {
			StatusConsole.Write ("Missing materials for", Zigfrak.game.red, templateItem.subItem);
			foreach (string name in requireNames.Keys) {
				requireCount = requireNames [name];
				string label = name;
				// Labels are pluralised by appending "s" when more than one is missing.
				if (requireCount > 1) {
					label = name + "s";
				}
				StatusConsole.Write (templateItem.subItem.name + ": Requires " + requireCount + " additional " + label, Zigfrak.game.yellow);
			}
			foreach (string name in missingNames.Keys) {
				requireCount = missingNames [name];
				StatusConsole.Write (templateItem.subItem.name + ": Requires " + requireCount + " additional " + name, Zigfrak.game.yellow);
			}
			foreach (Item theItem in missingParticularItems.Keys) {
				// Stackable items are reported in charges, and others as whole items.
				if (theItem.stackSize > 1) {
					StatusConsole.Write (templateItem.subItem.name + ": Requires " + missingParticularItems [theItem] + " more charges of ", Zigfrak.game.yellow, theItem);
				} else {
					StatusConsole.Write (templateItem.subItem.name + ": Requires " + missingParticularItems [theItem] + " additional", Zigfrak.game.yellow, theItem);
				}
			}
		}
		requireNames.Clear ();
		requireNames = null;
		missingNames.Clear ();
		missingNames = null;
		missingParticularItems.Clear ();
		missingParticularItems = null;
		return haveReqs;
	}

	/// <summary>
	/// Crafts one product into the given inventory. It refuses when the product has a positive
	/// itemLimit that is already reached there, or when HaveStuff fails (which prints the reasons).
	/// The product is added before any cost is taken, so a failed add recycles the spawned item and
	/// leaves the player's metrics, currency and charges untouched.
	/// </summary>
	public virtual bool CreateItemFromInventory( Inventory inventory ) {
		if (templateItem.subItem.itemLimit > 0 && inventory.HaveLimitForItem (templateItem.subItem)) {
			return false;
		} else if (!HaveStuff (Zigfrak.playerInventory)) {
			return false;
		}

		KillCount playerKC = Zigfrak.playerKC;
		Item createdItem = Item.Spawn (templateItem.subItem.name);
		currentItem = createdItem;
		if (!inventory.AddItem (createdItem)) {
			// Couldn't add created item to inventory
			createdItem.Recycle ();
			StatusConsole.Write ("Unable to add item to inventory:", Zigfrak.game.yellow, templateItem.subItem);
			return false;
		}
		currentItem = null;
		templateItem.SetLastUsedTime();
		
		int index = 0;
		Metric metric;
		string name = null;
		if (requireMetrics != null && requireMetrics.Length > 0) {
			for (index = 0; index < requireMetrics.Length; index++) {
				metric = requireMetrics [index];
				// Metrics are reduced by writing back the current value minus the cost, while
				// currency goes through DeductCurrency. Each deduction is logged under its
				// readable name.
				playerKC.SetMetric (metric, playerKC.GetMetric (metric) - requireMetricCounts [index]);
				name = Regex.Replace (metric + string.Empty, @"(\B[A-Z])", " $1");
				StatusConsole.Write ("Used " + requireMetricCounts [index] + " " + name);
			}
		}

		CurrencyType currency;
		if (requireCurrency != null && requireCurrency.Length > 0) {
			for (index = 0; index < requireCurrency.Length; index++) {
				currency = requireCurrency [index];
				playerKC.DeductCurrency (currency, requireCurrencyCounts [index]);
				name = Regex.Replace (currency + string.Empty, @"(\B[A-Z])", " $1");
				StatusConsole.Write ("Used " + requireCurrencyCounts [index] + " " + name);
			}
		}

		Item announceItem = null;
		int stacksConsumed = 0;
		for (index = 0; index < requireItems.Length; index++) {
			announceItem = requireItems [index];
			stacksConsumed = requireItemCounts [index];
			// Ingredient charges are taken from the player inventory whichever inventory received
			// the product.
			Zigfrak.playerInventory.ConsumeCharges (stacksConsumed, announceItem.name);
			StatusConsole.Write ("Used " + stacksConsumed, announceItem);
		}
		// Destroying the GameObject also removes this Template, so the recipe cannot be used
		// again.
		if (oneTimeUse) {
			inventory.RemoveItem (templateItem);
			UnityEngine.Object.Destroy (gameObject);
		}
		
		return true;
	}

	public virtual void Main () {
		
	}
	
}
