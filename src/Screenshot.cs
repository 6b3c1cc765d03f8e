using System;
using UnityEngine;

/// <summary>
/// The format "hh" is a 12-hour clock, so a capture at 1 pm and one at 1 am on the same day get the
/// same name and the later overwrites the earlier.
/// </summary>
[System.Serializable]
public class
Screenshot:MonoBehaviour{public Screenshot(){}public virtual void
OnKeypress(){string now=DateTime.Now.ToString("yyyyMMdd-hhmmss"
);string defaultFilename=Environment.GetFolderPath(Environment
.SpecialFolder.MyPictures)+"/Zigfrak_"+now+".png";Application
.CaptureScreenshot(defaultFilename);StatusConsole.Write("Saved screenshot: "
+defaultFilename,Color.green);}public virtual void Main(){
}}
