using System;
using UnityEngine;

/// <summary>
/// Name lists for a generated body. SplatObjectNamer picks the list by the splat map colour under
/// the body (or useColor), then adds a suffix or an ordinal when asked or when the name is taken.
/// </summary>
[Serializable]
public class PotentialNames : MonoBehaviour
{
	public string[] redNames;
	public string[] greenNames;
	public string[] blueNames;
	public string[] blackNames;
	public string[] suffixes;
	public string[] ordinalDescriptors; // index n names the n-th repeat of a name
	public string joinString = string.Empty; // between a name and its suffix
	public bool forceSuffix;
	public bool forceColor; // ignore the splat map and use useColor only
	public Color useColor;
}
