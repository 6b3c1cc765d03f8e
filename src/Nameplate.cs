/*
 * Marks a named area on the galaxy map. Awake registers its transform in PositionManager.areaIndex
 * under its lower-cased name. Tick caches the galaxy and map cameras and refreshes screenPos at
 * most every 0.05 seconds. DistanceString formats a distance with a magnitude word.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class Nameplate : MonoBehaviour
{
	private static Camera galaxyCam;
	private static Camera galaxyMapCam;
	public Vector3 screenPos;
	public string factionLabel = string.Empty;
	public NameplateType type;
	public String loadLevelName = string.Empty;
	private float nextUpdate;
	public int level;
	public int zoomLevel;
	public bool drawGizmo;
	public Color gizmoColor = Color.white;
	public Transform spawnPrefab;
	public Transform spawnDecoration;
	public Transform spawnDecoration2;
	public Transform spawnStation;
	public Color[] colors;
	public Sector sector;
	public Mission requireScenario;
	public Mission notAfterMission;
	public Nameplate parentPlate;
	
	public Nameplate()
	{
	}
	
	public virtual void Awake()
	{
		// Removes that control character from the name before the name is used as the index key.
		name = Regex.Replace(name, "\u0019", string.Empty, RegexOptions.Singleline);
		if (!PositionManager.current)
		{
			return;
		}
		if (!collider)
		{
			BoxCollider boxCollider = (BoxCollider)gameObject.AddComponent(typeof(BoxCollider));
			boxCollider.isTrigger = true;
		}
		// A later plate with the same lower-cased name replaces the earlier entry.
		PositionManager.areaIndex[name.ToLower()] = transform;
	}
	
	public virtual float Distance()
	{
		if (galaxyCam == null)
		{
			galaxyCam = Zigfrak.game.galaxyCamera;
		}
		// Returns the world distance to the galaxy camera divided by 10.
		return Vector3.Distance(transform.position, galaxyCam.transform.position) / 10f;
	}
	
	public virtual string DistanceString(float num)
	{
		string text = string.Format("{0:0.00}", num);
		float num2 = default(float);
		// Under 1 is multiplied by 1000 and labelled Million, 1 up to 1000 is kept as Billion, and
		// 1000 or more is divided by 1000 as Trillion: 0.5 gives "500.00 Million" and 2500 gives
		// "2.50 Trillion".
		if (num >= 1f)
		{
			if (!(num < 1000f))
			{
				num2 = num / 1000f;
				text = string.Format("{0:0.00}", num2);
				text = text + " Trillion";
			}
			else
			{
				text = text + " Billion";
			}
		}
		else
		{
			num2 = num * 1000f;
			text = string.Format("{0:0.00}", num2);
			text = text + " Million";
		}
		return text;
	}
	
	public virtual void Tick()
	{
		if (!Zigfrak.game)
		{
			return;
		}
		if (!(Time.time >= nextUpdate))
		{
			return;
		}
		nextUpdate = Time.time + 0.05f;
		if (!galaxyCam)
		{
			galaxyCam = Zigfrak.game.galaxyCamera;
		}
		if (!galaxyCam)
		{
			return;
		}
		if (!galaxyMapCam)
		{
			galaxyMapCam = Zigfrak.game.positionManager.galaxyMapCamera.camera;
		}
		if (!galaxyMapCam)
		{
			return;
		}
		screenPos = galaxyMapCam.WorldToScreenPoint(transform.position);
	}
	
	public virtual void Main()
	{
	}
}
