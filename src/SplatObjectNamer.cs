/*
 * Renames every PotentialNames object under this transform, using a name list chosen by the colour
 * of a splat map at the object's position. Generate first records all scene object names as taken.
 * It then picks a random name for each object and adds a suffix when forced or when the name is
 * taken. When a name repeats, it appends ordinal descriptors. nameHistory exists only for the
 * duration of one Generate call.
 */
using Boo.Lang;
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class SplatObjectNamer : MonoBehaviour
{
    public Texture2D splatMap;
    public Hashtable nameHistory;
    public float radius;

    public SplatObjectNamer()
    {
        radius = 32000f;
    }

    public virtual void Generate()
    {
        // Every existing scene object name is marked as taken before any renaming, so a picked
        // name that matches one gets a suffix.
        nameHistory = new Hash();
        int num = 0;
        GameObject[] b = (GameObject[]) UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
        int num2 = b.Length;
        while (num < num2)
        {
            nameHistory[b[num].name] = true;
            num++;
        }
        int num3 = 0;
        Component[] componentsInChildren = transform.GetComponentsInChildren(typeof(PotentialNames));
        int num4 = componentsInChildren.Length;
        while (num3 < num4)
        {
            Transform transform = ((PotentialNames) componentsInChildren[num3]).transform;
            // Skips entries whose component has been destroyed.
            bool flag = (bool) componentsInChildren[num3];
            if (flag)
            {
                // World x and z in -radius..radius map to pixel coordinates: with radius 32000 and
                // a 512-pixel map, x = 0 gives (0 + 32000) / 64000 × 512 = 256, and x = -32000
                // gives 0.
                int num5 = (int) (((transform.position.x + this.radius) / (this.radius * 2f)) * this.splatMap.width);
                int num6 = (int) (((transform.position.z + this.radius) / (this.radius * 2f)) * this.splatMap.height);
                Color pixel = this.splatMap.GetPixel(num5, num6);
                string[] blackNames = null;
                // Checks run in turn: useColor red, then a red-dominant pixel, then useColor
                // green, then a green-dominant pixel, then the same for blue. A red-dominant pixel
                // therefore outranks useColor green unless forceColor is set. Ties between
                // channels fall through to blackNames.
                if (((PotentialNames) componentsInChildren[num3]).useColor == UnityEngine.Color.red)
                {
                    blackNames = ((PotentialNames) componentsInChildren[num3]).redNames;
                }
                else if (!((PotentialNames) componentsInChildren[num3]).forceColor && (pixel.r > pixel.b) && (pixel.r > pixel.g))
                {
                    blackNames = ((PotentialNames) componentsInChildren[num3]).redNames;
                }
                else if (((PotentialNames) componentsInChildren[num3]).useColor == UnityEngine.Color.green)
                {
                    blackNames = ((PotentialNames) componentsInChildren[num3]).greenNames;
                }
                else if (!((PotentialNames) componentsInChildren[num3]).forceColor && (pixel.g > pixel.b) && (pixel.g > pixel.r))
                {
                    blackNames = ((PotentialNames) componentsInChildren[num3]).greenNames;
                }
                else if (((PotentialNames) componentsInChildren[num3]).useColor == UnityEngine.Color.blue)
                {
                    blackNames = ((PotentialNames) componentsInChildren[num3]).blueNames;
                }
                else if (!((PotentialNames) componentsInChildren[num3]).forceColor && (pixel.b > pixel.g) && (pixel.b > pixel.r))
                {
                    blackNames = ((PotentialNames) componentsInChildren[num3]).blueNames;
                }
                else
                {
                    blackNames = ((PotentialNames) componentsInChildren[num3]).blackNames;
                }
                int num7 = 0;
                string item = blackNames[UnityEngine.Random.Range(0, blackNames.Length)];
                // A suffix from suffixes, joined by joinString, is added when forceSuffix is set
                // or the picked name is already taken, as long as suffixes is not empty.
                if ((((PotentialNames) componentsInChildren[num3]).forceSuffix || Boo.Lang.Runtime.RuntimeServices.ToBool(nameHistory[item])) && (((PotentialNames) componentsInChildren[num3]).suffixes != null) && (((PotentialNames) componentsInChildren[num3]).suffixes.Length > 0))
                {
                    item = item + (((PotentialNames) componentsInChildren[num3]).joinString + ((PotentialNames) componentsInChildren[num3]).suffixes[UnityEngine.Random.Range(0, ((PotentialNames) componentsInChildren[num3]).suffixes.Length)]);
                }
                // Repeats get ordinals. The first use of a name stores 1. The second use finds 1,
                // renames the earlier object with ordinalDescriptors[0], stores 2 and takes
                // ordinalDescriptors[1]. The third stores 3 and takes ordinalDescriptors[2].
                if (Boo.Lang.Runtime.RuntimeServices.ToBool(nameHistory[item]))
                {
                    if (Boo.Lang.Runtime.RuntimeServices.ToBool(nameHistory[item]))
                    {
                        num7 = Boo.Lang.Runtime.RuntimeServices.UnboxInt32(nameHistory[item]);
                    }
                    if (num7 > 0)
                    {
                        if (num7 == 1)
                        {
                            GameObject obj3 = GameObject.Find(item);
                            if (obj3)
                            {
                                obj3.transform.name = obj3.transform.name + (" " + ((PotentialNames) componentsInChildren[num3]).ordinalDescriptors[0]);
                            }
                        }
                        nameHistory[item] = num7 + 1;
                        item = item + (" " + ((PotentialNames) componentsInChildren[num3]).ordinalDescriptors[num7]);
                    }
                }
                else
                {
                    nameHistory[item] = num7 + 1;
                }
                transform.name = item;
            }
            num3++;
        }
        // The history is dropped, so a later Generate starts again from the scene's current names.
        nameHistory = null;
    }

    public virtual void Main()
    {
    }
}
