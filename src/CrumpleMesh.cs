/*
 * Displaces each vertex of this object's mesh every frame by three noise samples, one per axis,
 * taken at the vertex position plus time. Start must create the noise source before Update runs.
 * The first Update caches the original vertices, and every later frame offsets from that cache.
 */
using UnityEngine;
public class CrumpleMesh:MonoBehaviour{
public float scale=1.0f;
public float speed=1.0f;
public bool recalculateNormals=false;
private Vector3[] baseVertices;
private Perlin noise;
public virtual void Start(){noise=new Perlin();}
/// <summary>
/// The cache is filled once, so each frame starts from the undeformed shape and the offsets never
/// build up. The three time values differ only by constants, so the x, y and z offsets sample
/// different parts of the noise and move independently. Bounds are refreshed every frame so culling
/// follows the moved vertices.
/// </summary>
public virtual void Update(){var mesh=((MeshFilter)GetComponent(typeof(MeshFilter))).mesh;if(baseVertices == null)baseVertices=mesh.vertices;var arrayLength=baseVertices.Length;var vertices=new Vector3[arrayLength];var tx=Time.time * speed + 0.1365143f;var ty=Time.time * speed + 1.21688f;var tz=Time.time * speed + 2.5564f;for(var i=0;i<arrayLength;i++){var baseVertex=baseVertices[i];baseVertex.x += noise.Noise(tx + baseVertex.x,tx + baseVertex.y,tx + baseVertex.z) * scale;baseVertex.y += noise.Noise(ty + baseVertex.x,ty + baseVertex.y,ty + baseVertex.z) * scale;baseVertex.z += noise.Noise(tz + baseVertex.x,tz + baseVertex.y,tz + baseVertex.z) * scale;vertices[i]=baseVertex;}mesh.vertices=vertices;if(recalculateNormals)mesh.RecalculateNormals();mesh.RecalculateBounds();}
}
