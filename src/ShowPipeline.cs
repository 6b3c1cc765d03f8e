/*
 * Toggles the pipeline panel, unhides the GUI when it opens, and scrolls the panel back to the
 * top.
 */
using UnityEngine;

[System.Serializable]
public class ShowPipeline : MonoBehaviour {
	
	//==============================//
	
	public void OnKeypress() {
		InventoryUI.drawPipeline = !InventoryUI.drawPipeline;
		if (InventoryUI.drawPipeline)
			Zigfrak.hideGUI = false;
		InventoryUI.pipelineScrollPosition.y = 0.0f;
	}
}
