/*
 * Tints the object while the mouse is over it and drags it with the left mouse button, keeping its
 * depth from the main camera fixed.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class DragTransform : MonoBehaviour
{
    public Color mouseOverColor = Color.blue;
    
    private Color originalColor;
    
    public virtual void Start()
    {
        // Saved once here and restored on mouse exit.
        originalColor = renderer.sharedMaterial.color;
    }
    
    public virtual void OnMouseEnter()
    {
        renderer.material.color = mouseOverColor;
    }
    
    public virtual void OnMouseExit()
    {
        renderer.material.color = originalColor;
    }
    
    public virtual IEnumerator OnMouseDown()
    {
        var screenSpace = Camera.main.WorldToScreenPoint(transform.position);
        // The offset keeps the grabbed point under the cursor instead of snapping the object's
        // center to it.
        var offset = (transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x,Input.mousePosition.y,screenSpace.z)));
        // Runs as a coroutine, moving the object once per frame until the left button is released.
        while (Input.GetMouseButton(0))
        {
            var curScreenSpace = new Vector3(Input.mousePosition.x,Input.mousePosition.y,screenSpace.z);

            var curPosition = Camera.main.ScreenToWorldPoint(curScreenSpace) + offset;
            transform.position = curPosition;
            yield return null;
        }
    }
}
