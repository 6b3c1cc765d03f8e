/*
 * Replaces the current slot with plist data, read from the given TextAsset if there is one,
 * otherwise from Zigfrak.plist in Documents. Load dims the view, fills SaveGame.importedPrefs,
 * then wipes PlayerPrefs and copies the 25 shipyard names across. It loads the slot with ship
 * index 0 and saves it back to PlayerPrefs. After that it restores the location, name and galaxy
 * keys, saves the toolbar and loads scene 1. Any read failure goes through Fail.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

[System.Serializable] public class Import:MonoBehaviour{public
TextAsset textAsset;public Import(){}public virtual void
OnKeypress(){StartCoroutine(Load(textAsset));}public static IEnumerator
Load(TextAsset asset){if(SaveGame.importing){yield break;}
if(MusicBox.current){MusicBox.current.fade=true;}SaveGame.importing=
true;InventoryUI.drawCommands=false;Zigfrak.ResumeGame();
// Blur, a black fade at alpha 0.5, the hidden GUI and the loading bar are all set up before the
// first yield, so they show while the file is read.
BlurEffect blur=Zigfrak.game.mainCamera.GetComponent<BlurEffect
>();blur.enabled=true;FadeInOut fader=Zigfrak.game.mainCamera
.GetComponent<FadeInOut>();fader.color=Color.black;fader.alpha=
0.5f;SubtitleConsole.Clear();Zigfrak.hideGUI=true;PlaceboLoadingBar.
Show();yield return null;string filename=Environment.
GetFolderPath(Environment.SpecialFolder.MyDocuments)+"/Zigfrak.plist"
;SaveGame.importedPrefs=new Hashtable();if(asset){if(PropertyListSerializer.
LoadPlistFromText(UnitySucksAtXML(asset),SaveGame.importedPrefs
)){StatusConsole.Write("Successful import from: "+asset.name,
Color.green);}else{StatusConsole.Write("Failed import from: "
+asset.name,Color.red);Fail();yield break;}}else{if(File.Exists(filename))
{if(PropertyListSerializer.LoadPlistFromFile(filename,SaveGame.importedPrefs
)){StatusConsole.Write("Successful import from: "+filename,Color.
green);}else{StatusConsole.Write("Failed import from: "+filename,
Color.red);Fail();yield break;}}else{StatusConsole.Write("Import failed."
,Color.red);StatusConsole.Write("File does not exist: "+filename
,Color.red);Fail();yield break;}}int slot=Zigfrak.currentSlot;if(Zigfrak.playerKC
){Zigfrak.playerKC.missionHistory.Clear();}string version=PlayerPrefs
.GetString(MasterMenu.versionKey);string majorVersion=PlayerPrefs.
GetString(MasterMenu.majorVersionKey);PlayerPrefs.DeleteAll();
// DeleteAll removes every key, so the version strings read just before are written back, and so
// are the serial and hash when they are not empty.
if(MasterMenu.serial!=string.Empty){PlayerPrefs.SetString(MasterMenu.
sKey,MasterMenu.serial);}if(MasterMenu.hash!=string.Empty){
PlayerPrefs.SetString(MasterMenu.hKey,MasterMenu.hash);}PlayerPrefs.
SetString(MasterMenu.versionKey,version);PlayerPrefs.SetString
(MasterMenu.majorVersionKey,majorVersion);for(int it=0;it<25;
it++){string shipNameKey="player."+slot+".shipyard."+it;if(SaveGame.
HasKey(shipNameKey)){string shipName=SaveGame.GetString(shipNameKey
);PlayerPrefs.SetString(shipNameKey,shipName);}else{if(PlayerPrefs.
HasKey(shipNameKey)){PlayerPrefs.DeleteKey(shipNameKey);}}}
// The slot loads with importing on, so it reads from the import table. Importing is switched off
// for SaveInSlot so the loaded state goes into PlayerPrefs. It is then switched on again to read
// the three keys below.
Mission.scenario=null;SaveGame.LoadFromSlotWithShipIndex(slot
,0);SaveGame.importing=false;SaveGame.SaveInSlot(slot);SaveGame.
importing=true;string locationKey="player."+slot+".location";
// Location, name and galaxy are copied straight from the import table into PlayerPrefs.
PlayerPrefs.SetString(locationKey,SaveGame.GetString(locationKey
));string nameKey="player."+slot+".name";PlayerPrefs.SetString(
nameKey,SaveGame.GetString(nameKey));string galaxyKey="player."
+slot+".galaxy";PlayerPrefs.SetInt(galaxyKey,SaveGame.GetInt(galaxyKey
));SaveGame.importing=false;CommandToolbar.current.Save();SaveGame.
importedPrefs.Clear();SaveGame.importedPrefs=null;AsyncOperation
async=Application.LoadLevelAsync(1);yield return async;}
// A failed import leaves the saves as they were: importing is switched off again, or every later
// read would go to the empty import table, and the game comes back from the loading screen.
static void Fail(){SaveGame.importing=false;PlaceboLoadingBar.Hide();Zigfrak.ResumeGame();}public
static string UnitySucksAtXML(TextAsset asset){MemoryStream
stream=new MemoryStream(asset.bytes);StreamReader reader=new
StreamReader(stream,true);string xml=reader.ReadToEnd();reader.Close();
// UnitySucksAtXML returns the asset's bytes as text, with StreamReader picking the encoding from
// any byte order mark.
stream.Close();return xml;}public virtual void Main(){}}
