/*
 * Plays a sprite-sheet animation by moving and scaling the material's main texture each frame. It
 * pauses while a Beam on the same object has no target, and because time only advances when not
 * paused, playback resumes where it stopped.
 */
using UnityEngine;

[System.Serializable]
public class AnimatedTexture : MonoBehaviour
{
    public int colCount = 4;
    public int rowCount = 4;
    public int rowNumber = 0;
    public int colNumber = 0;
    public int totalCells = 4;
    public int fps = 10;
    public Vector2 offset;
    public int materialIndex = 0;
    public bool reverse = false;
    
    Beam beam;
    private float time;
    
    public virtual void Awake()
    {
        beam = GetComponent<Beam>();
    }
    
    public virtual void Update()
    {
        if ((beam) && (!beam.target))
        {
            return;
        }
        time += Time.deltaTime;
        SetSpriteAnimation(colCount, rowCount, rowNumber, colNumber, totalCells, fps);
    }
    
    public virtual void SetSpriteAnimation(int colCount, int rowCount, int rowNumber, int colNumber, int totalCells, int fps)
    {
        // The frame number wraps over totalCells: at fps 10 and time 1.35, 13 % 4 gives cell 1, or
        // cell 2 when reversed.
        var index = (int)(time * fps);
        index = (int)(index % totalCells);
        if (reverse)
        {
            index = (int)(totalCells - 1 - index);
        }
        var size = new Vector2(1f / colCount, 1f / rowCount);
        var uIndex = (int)(index % colCount);
        var vIndex = (int)(index / colCount);
        // UV origin is bottom-left, so rows count down from the top: with four rows and four
        // columns, cell 5 sits in column 1, row 1, at v = 1 - 0.25 - 0.25 = 0.5.
        offset = new Vector2((uIndex + colNumber) * size.x, 1f - size.y - (vIndex + rowNumber) * size.y);
        renderer.materials[materialIndex].SetTextureOffset("_MainTex", offset);
        renderer.materials[materialIndex].SetTextureScale("_MainTex", size);
    }
}
