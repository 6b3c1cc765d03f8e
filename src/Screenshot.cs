/*
 * Captures the screen to a PNG in the Pictures folder, named with the local time as
 * yyyyMMdd-HHmmss, and reports the path. Two presses in the same second use the same name.
 */
using System;
using UnityEngine;

[System.Serializable]
public class
Screenshot:MonoBehaviour{public Screenshot(){}public virtual void
OnKeypress(){string now=DateTime.Now.ToString("yyyyMMdd-HHmmss"
);string defaultFilename=Environment.GetFolderPath(Environment
.SpecialFolder.MyPictures)+"/Zigfrak_"+now+".png";Application
.CaptureScreenshot(defaultFilename);StatusConsole.Write("Saved screenshot: "
+defaultFilename,Color.green);}public virtual void Main(){
}}
