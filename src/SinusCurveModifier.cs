/*
 * Waves the mesh's y coordinates with a sine of time plus x+y+z, scaled by scale.
 */
using UnityEngine;
public class SinusCurveModifier:MonoBehaviour{
public float scale=10.0f;
public float speed=1.0f;
private Vector3[] baseHeight;
/// <summary>
/// Offsets are computed from the vertices cached on the first frame, so they do not pile up from
/// frame to frame.
/// </summary>
public virtual void Update(){var mesh=((MeshFilter)GetComponent(typeof(MeshFilter))).mesh;if(baseHeight == null)baseHeight=mesh.vertices;var vertices=new Vector3[baseHeight.Length];for(var i=0;i<vertices.Length;i++){var baseVertex=baseHeight[i];baseVertex.y += Mathf.Sin(Time.time * speed + baseHeight[i].x + baseHeight[i].y + baseHeight[i].z) * scale;vertices[i]=baseVertex;}mesh.vertices=vertices;mesh.RecalculateNormals();}
}
