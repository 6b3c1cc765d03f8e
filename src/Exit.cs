/*
 * Saves the current slot, resumes the game and loads scene 1 asynchronously; EscapeToMain sets
 * exiting first so later presses do nothing, then hides the GUI and shows the loading bar a frame
 * apart.
 */
using System;
using System.Collections;
using UnityEngine;

[System.Serializable] public class Exit:MonoBehaviour{private
bool exiting;private AsyncOperation async;public Exit(){}
public virtual void OnKeypress(){if(exiting){return;}SaveGame.
SaveInSlot(Zigfrak.currentSlot);Zigfrak.ResumeGame();StartCoroutine(EscapeToMain());
}public virtual IEnumerator EscapeToMain(){exiting=true;Zigfrak.
hideGUI=true;yield return null;PlaceboLoadingBar.Show(
);yield return null;async=Application.LoadLevelAsync(1);
yield return async;}public virtual void Main(){}}
