/*
 * Writes the current slot to Zigfrak.plist in the user's Documents folder. SaveGame.exporting is
 * set while SaveInSlot and the Set calls run, with a fresh exportedPrefs table. Added to it are
 * the player name, each shipyard key from 0 to 24 that exists in PlayerPrefs, and the galaxy as an
 * int.
 */
using System;
using System.Collections;
using UnityEngine;

[System.Serializable]
public class Export:MonoBehaviour{public Export(){}public virtual
void OnKeypress(){Save();}public static void Save(){int
slot=Zigfrak.currentSlot;SaveGame.exportedPrefs=new Hashtable(
);SaveGame.exporting=true;SaveGame.SaveInSlot(slot);string
nameKey="player."+slot+".name";SaveGame.SetString(nameKey,Zigfrak.playerName
);for(int it=0;it<25;it++){string
name="player."+slot+".shipyard."+it;if(PlayerPrefs.HasKey(name)){string
value=PlayerPrefs.GetString(name);SaveGame.SetString(name,value);}}string
galaxyKey="player."+slot+".galaxy";SaveGame.SetInt(galaxyKey,(int)Zigfrak.currentGalaxy);
// The table is written only after exporting is switched off, and is cleared and set to null
// whether or not the write succeeds.
SaveGame.exporting=false;string fileName=Environment.GetFolderPath
(Environment.SpecialFolder.MyDocuments)
+"/Zigfrak.plist";if(PropertyListSerializer.SavePlistToFile(fileName,SaveGame.exportedPrefs))
{StatusConsole.Write("Successful export to: "+fileName,Color.
green);}else{StatusConsole.Write("Failed export to: "+fileName,
Color.red);}SaveGame.exportedPrefs.Clear();SaveGame.exportedPrefs=null;
}public virtual void Main(){}}
