/*
 * Scatters prefab instances across a square grid, sized by radius and sampled from a splat
 * texture, then attaches child stations, planets and moons to each one. Generate walks the grid,
 * keeps each cell with a probability equal to the splat pixel's grayscale, and finds a station set
 * by matching the faction pixel against colors. SpawnPotentialPlanets then recurses through
 * PotentialPlanets components, raising the zoom level by one per depth. Every station, planet and
 * moon holder ends up parented directly under the star. The stationIndex and x fields are counters
 * shared across calls and used only in holder names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class GalaxyMaker : MonoBehaviour {
	/// <summary>
	/// Its grayscale at each grid point is the spawn probability, and zero-gray pixels are skipped
	/// outright.
	/// </summary>
	public Texture2D splatMap;
	public Texture2D densityMap;
	public Transform[] redSet;
	public Transform[] greenSet;
	public Transform[] blueSet;
	public float radius = 4000;
	public float spacing = 0.05f;
	public int zoomLevel;
	public float thickness = 0.05f;
	public bool isDebris;
	/// <summary>
	/// Running suffix for planet and moon holder names; Generate never resets it, and its local x
	/// shadows it.
	/// </summary>
	private int x;
	public StationaryUnitSpawner stationSpawner;
	public int stationIndex;
	public float stationChance = 0.05f;
	public Texture2D factionMap;
	/// <summary>
	/// Parallel to stationSets: a faction pixel equal to colors[z] selects stationSets[z], so
	/// stationSets needs at least as many entries.
	/// </summary>
	public Color[] colors;
	public PlanetSet[] stationSets;
	public virtual void Generate() {
		stationIndex = 0;
		// With radius 4000 and spacing 0.05 the step is 200, so x and y start at -3800 and step
		// toward 4000.
		var increment = radius * spacing;
		var n = 0;
		var x = -radius + increment;
		while (x < radius) {
			// Maps world x into a pixel column, e.g. x = -3800 with width 256 gives (200/8000)*256
			// = 6.4, truncated to 6.
			var i = (int)((x + radius)/((radius*2))*(splatMap.width));
			var j = (int)((x + radius)/((radius*2))*(factionMap.width));

			for (var y = -radius + increment; y < radius; y += increment) {
				var k = (int)((y + radius)/((radius*2))*(splatMap.height));
				var FromColor = splatMap.GetPixel(i, k);
				if (FromColor.grayscale == 0)
					continue;
				var l = (int)((y + radius)/((radius*2))*(factionMap.height));
				var factionColor = factionMap.GetPixel(j, l);
				PlanetSet stationSet = null;
				
				// The last matching color wins; with no match stationSet stays null and no station
				// is spawned.
				for (var z = 0; z < colors.Length; z++) {
					var color = colors[z];
					if (color==factionColor) stationSet = stationSets[z];
				}
				var probability = 0f;
				Transform[] instanceSet = null;
				instanceSet = redSet;
				probability = FromColor.grayscale;
                    
				
				if (instanceSet.Length == 0) {
					continue;
				}
				
				// A pixel of grayscale 0.3 passes here about 30% of the time.
				if (Random.value > probability) {
					continue;
				}
				var instancePrefab = instanceSet[Random.Range(0, instanceSet.Length)];
				// Vertical spread is ±radius*thickness/2, e.g. ±100 for the defaults, and
				// horizontal jitter is ±increment/3, about ±66.7.
				var k2 = Random.Range(-radius * (thickness / 2), radius * (thickness / 2));
				var h2 = Random.Range(-increment / 3, increment / 3);
				var i2 = Random.Range(-increment / 3, increment / 3);
				var Instance = (Transform) Instantiate(instancePrefab, Vector3.zero, Quaternion.identity);
				Instance.name = instancePrefab.name + " " + n;
				Instance.parent = this.transform;
				Instance.localPosition = new Vector3(Mathf.Floor(x + h2), Mathf.Floor(k2), Mathf.Floor(y + i2));
				Nameplate nameplate;
				float val;
				if (isDebris) {
					// Debris gets a scale between 0.25x and 2.5x and random X and Z Euler angles,
					// keeping its Y angle.
					Instance.localScale *= Random.Range(0.25f, 2.5f);
					var angle = Random.value * 360;
					var localAngles = Instance.rotation;
					localAngles.eulerAngles = new Vector3(angle, localAngles.eulerAngles.y, localAngles.eulerAngles.z);
					Instance.rotation = localAngles;
					angle = Random.value * 360;
					localAngles = Instance.rotation;
					localAngles.eulerAngles = new Vector3(localAngles.eulerAngles.x, localAngles.eulerAngles.y, angle);
					Instance.rotation = localAngles;
				}
				nameplate = (Nameplate) Instance.GetComponent(typeof(Nameplate));
				if (nameplate) {
					nameplate.type = NameplateType.Star;
					// About 5% of stars show at zoomLevel, 7.5% at zoomLevel+1 and the remaining
					// 87.5% at zoomLevel+2.
					val = Random.value;
					if (val >= 0.95f)
						nameplate.zoomLevel = zoomLevel;
					else if (val >= 0.875f)
						nameplate.zoomLevel = zoomLevel + 1;
					else
						nameplate.zoomLevel = zoomLevel + 2;
				}
				// Top-level call: the instance is both the parent and the star, and its planets
				// start at zoom level 4.
				SpawnPotentialPlanets(((Transform) Instance), 4, ((Transform)Instance), stationSet);
				n++;
			}
			x += increment;
		}
		
	}
	/// <summary>
	/// Nameplate is read without a null check whenever a station or planet is made, so any instance
	/// with PotentialPlanets must carry one.
	/// </summary>
	public virtual void SpawnPotentialPlanets(Transform instance, int zoomLevel, Transform star, PlanetSet stationSet) {
		Nameplate nameplate = ((Nameplate) instance.GetComponent(typeof(Nameplate)));
		float nameplateRadius;
		PotentialPlanets potential = ((PotentialPlanets) instance.GetComponent(typeof(PotentialPlanets)));
		if (potential) {
			if (potential.decorations != null && potential.decorations.Length > 0 && Random.value < potential.decorationChance) {
				nameplate = ((Nameplate) instance.GetComponent(typeof(Nameplate)));
				nameplate.spawnDecoration = potential.decorations[Random.Range(0, potential.decorations.Length)];
			}
			Transform station;
			GameObject holder;
			Vector2 angle;
			Nameplate plateInstance;
			PotentialNames names;
			PotentialNames namesComponent;
			// The station roll happens at every depth, before the zoom-level cutoff below.
			if (stationSet && stationSet.planets.Length>0 && Random.value < stationChance) {
				stationIndex++;
				station = stationSet.planets[Random.Range(0, stationSet.planets.Length)];
				holder = new GameObject();
				holder.transform.parent = instance;
				holder.transform.localPosition = Vector3.zero;
				holder.name = station.name + " " + stationIndex;
				holder.layer = instance.gameObject.layer;
				// Station offset distance depends on the parent's type: 0.35 around stars, 0.035
				// around planets, 0.005 otherwise.
				if (nameplate.type == NameplateType.Star)
					nameplateRadius = 0.35f;
				else if (nameplate.type == NameplateType.Planet)
					nameplateRadius = 0.035f;
				else
					nameplateRadius = 0.005f;
                    
				// Two values in [0,1] normalized give a direction in the first quadrant; the two
				// coin flips mirror it into any quadrant.
				angle = new Vector2(Random.value, Random.value);
				angle.Normalize();
				angle *= nameplateRadius;
				if (Random.value >= 0.5f)
					angle.x = angle.x * -1;
				if (Random.value >= 0.5f)
					angle.y = angle.y * -1;
				holder.transform.localPosition = new Vector3(angle.x, holder.transform.localPosition.y, angle.y);
				if (nameplate.type == NameplateType.Star) {
					var val = Random.value * 0.25f - 0.125f;
					holder.transform.localPosition = new Vector3(holder.transform.localPosition.x, val, holder.transform.localPosition.z);
				} else {
					var val2 = Random.value * 0.025f - 0.0125f;
					holder.transform.localPosition = new Vector3(holder.transform.localPosition.x, val2, holder.transform.localPosition.z);
				}
				// Setting parent keeps the world position, so the offset computed relative to the
				// instance survives the move under the star.
				holder.transform.parent = star;
				plateInstance = ((Nameplate) holder.AddComponent(typeof(Nameplate)));
				plateInstance.type = NameplateType.Station;
				plateInstance.spawnStation = station;
				plateInstance.loadLevelName = nameplate.loadLevelName;
				plateInstance.zoomLevel = zoomLevel;
				plateInstance.parentPlate = nameplate;
				// Arrays are assigned by reference, so the holder shares the set's name lists.
				names = ((PotentialNames) stationSet.GetComponent(typeof(PotentialNames)));
				if (names) {
					namesComponent = ((PotentialNames) holder.AddComponent(typeof(PotentialNames)));
					namesComponent.redNames = names.redNames;
					namesComponent.greenNames = names.greenNames;
					namesComponent.blueNames = names.blueNames;
					namesComponent.blackNames = names.blackNames;
					namesComponent.suffixes = names.suffixes;
					namesComponent.ordinalDescriptors = names.ordinalDescriptors;
					namesComponent.joinString = names.joinString;
					namesComponent.forceSuffix = names.forceSuffix;
					namesComponent.forceColor = names.forceColor;
					namesComponent.useColor = names.useColor;
				}
			}
			// Planets are made at zoom levels 4 and 5 only; a call at 6 can still add a decoration
			// or a station before returning here.
			if (zoomLevel >= 6) return;
			if (potential.maxPlanets == 0) return;
			// Floored float range: minPlanets 2 and maxPlanets 4 draw from [2,5], e.g. 3.7 becomes
			// 3 planets.
			var count = Random.Range(potential.minPlanets * 1.0f, potential.maxPlanets * 1.0f + 1);
			count = Mathf.Floor(count);
			for (var i = 0; i < count; i++) {
				x++;
				// iPrime runs from 0 up to below 1, picking planet sets in order: with 3 planets
				// and 2 sets the indices are 0, 0 and 1. It also spreads orbit radius from 0.5 to
				// 1.5 around stars, giving 0.5, 0.833 and 1.167.
				var iPrime = (i * 1.0f) / (count * 1.0f);
				var f = Mathf.Lerp(0.0f, potential.planetSets.Length, iPrime);
				var planetSet = potential.planetSets[(int)f];
				var planet = planetSet.planets[Random.Range(0, planetSet.planets.Length)];
				holder = new GameObject();
				holder.transform.parent = instance;
				holder.transform.localPosition = Vector3.zero;
				holder.name = planet.name + " " + x;
				holder.layer = instance.gameObject.layer;

				if (nameplate.type == NameplateType.Star)
					nameplateRadius = Mathf.Lerp(0.5f, 1.5f, iPrime);
				else
					nameplateRadius = Mathf.Lerp(0.05f, 0.15f, iPrime);
				angle = new Vector2(Random.value, Random.value);
				angle.Normalize();
				angle *= nameplateRadius;
				if (Random.value >= 0.5f)
					angle.x = angle.x * -1;
				if (Random.value >= 0.5f)
					angle.y = angle.y * -1;
				var angle0 = angle.x;
				var Holder = holder.transform.localPosition;
				var num4 = angle0;
				Holder.x = num4;
				holder.transform.localPosition = Holder;
				var angle1 = angle.y;
				var Holder1 = holder.transform.localPosition;
				var num5 = angle1;
				Holder1.z = num5;
				holder.transform.localPosition = Holder1;
				// Only direct children of the star get the wider ±0.25 height spread; moons get
				// ±0.025.
				if (instance == star) {
					var val = Random.value * 0.5f - 0.25f;
					var Holder2 = holder.transform.localPosition;
					var num6 = val;
					Holder2.y = num6;
					holder.transform.localPosition = Holder2;
				} else {
					var val2 = Random.value * 0.05f - 0.025f;
					var Holder3 = holder.transform.localPosition;
					var num7 = val2;
					Holder3.y = num7;
					holder.transform.localPosition = Holder3;
				}
				holder.transform.parent = star;
				plateInstance = ((Nameplate) holder.AddComponent(typeof(Nameplate)));
				if (nameplate.type == NameplateType.Star)
					plateInstance.type = NameplateType.Planet;
				else
					plateInstance.type = NameplateType.Moon;
				plateInstance.loadLevelName = nameplate.loadLevelName;
				plateInstance.zoomLevel = zoomLevel;
				plateInstance.spawnPrefab = planet;
				plateInstance.parentPlate = nameplate;
				names = ((PotentialNames) planetSet.GetComponent(typeof(PotentialNames)));
				if (names) {
					namesComponent = ((PotentialNames) holder.AddComponent(typeof(PotentialNames)));
					namesComponent.redNames = names.redNames;
					namesComponent.greenNames = names.greenNames;
					namesComponent.blueNames = names.blueNames;
					namesComponent.blackNames = names.blackNames;
					namesComponent.suffixes = names.suffixes;
					namesComponent.ordinalDescriptors = names.ordinalDescriptors;
					namesComponent.joinString = names.joinString;
					namesComponent.forceSuffix = names.forceSuffix;
					namesComponent.forceColor = names.forceColor;
					namesComponent.useColor = names.useColor;
				}
				// One color per shared material, in order: white where the material has no _Color,
				// otherwise its color with each RGB channel shifted by up to ±0.075 and alpha
				// kept.
				var colorList = new List<Color>();
				foreach (var d in planet.renderer.sharedMaterials) {
					if (!d.HasProperty("_Color")) {
						colorList.Add(Color.white);
						continue;
					}
					var newColor = new Color();
					newColor.r = d.color.r + (Random.value * 0.15f - 0.075f);
					newColor.g = d.color.g + (Random.value * 0.15f - 0.075f);
					newColor.b = d.color.b + (Random.value * 0.15f - 0.075f);
					newColor.a = d.color.a;
					colorList.Add(newColor);
				}
				plateInstance.colors = colorList.ToArray();
				// Copying the planet set's PotentialPlanets onto the holder is what lets the
				// recursive call give it moons; without it that call does nothing.
				var planetPotential = ((PotentialPlanets) planetSet.GetComponent(typeof(PotentialPlanets)));
				if (planetPotential) {
					var planetPotentialComponent = ((PotentialPlanets) holder.AddComponent(typeof(PotentialPlanets)));
					planetPotentialComponent.minPlanets = planetPotential.minPlanets;
					planetPotentialComponent.maxPlanets = planetPotential.maxPlanets;
					planetPotentialComponent.planetSets = planetPotential.planetSets;
					planetPotentialComponent.decorations = planetPotential.decorations;
					planetPotentialComponent.decorationChance = planetPotential.decorationChance;
				}
				// The same star is passed down, so moons and their stations are also parented
				// directly under the star.
				SpawnPotentialPlanets(holder.transform, zoomLevel + 1, star, stationSet);
			}
		}
	}
}
