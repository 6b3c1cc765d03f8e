/*
 * Builds a grid mesh from the grey values of a heightmap texture at Start. It adds a MeshFilter
 * and a MeshRenderer, then fills in vertices, UVs, tangents and two triangles per grid cell.
 */
using UnityEngine;
public class HeightmapGenerator:MonoBehaviour{
public Texture2D heightMap;
public Material material=null;
public Vector3 size=new Vector3(200,30,200);
public virtual void Start(){GenerateHeightmap();}
/// <summary>
/// Width and height are capped at 255, so there are at most 65025 vertices. Vertex (x, y) is stored
/// at y*w+x. For a 256-pixel-wide map, w is 255 and each x step spans 200/254 units. Each tangent
/// runs between the left and right neighbour pixels. Each cell adds two triangles from its corners
/// at y*w+x, (y+1)*w+x and y*w+x+1.
/// </summary>
public virtual void GenerateHeightmap(){this.gameObject.AddComponent(typeof(MeshFilter));this.gameObject.AddComponent("MeshRenderer");if(material)this.renderer.material=material;else this.renderer.material.color=Color.white;var mesh=((MeshFilter)GetComponent(typeof(MeshFilter))).mesh;var w=Mathf.Min(255,heightMap.width);var h=Mathf.Min(255,heightMap.height);var y=0;var x=0;var v=new Vector3[h * w];var uv=new Vector2[h * w];var tangents=new Vector4[h * w];var uvScale=new Vector2(1.0f / (w - 1),1.0f / (h - 1));var scale=new Vector3(size.x / (w - 1),size.y,size.z / (h - 1));for(y=0;y<h;y++){for(x=0;x<w;x++){var gray=heightMap.GetPixel(x,y).grayscale;var v0=new Vector3(x,gray,y);v[y * w + x]=Vector3.Scale(scale,v0);uv[y * w + x]=Vector2.Scale(new Vector2(x,y),uvScale);var v1=new Vector3(x - 1,heightMap.GetPixel(x - 1,y).grayscale,y);var v2=new Vector3(x + 1,heightMap.GetPixel(x + 1,y).grayscale,y);var vt=Vector3.Scale(scale,v2 - v1).normalized;tangents[y * w + x]=new Vector4(vt.x,vt.y,vt.z,-1.0f);}}mesh.vertices=v;mesh.uv=uv;var triangles=new int[(h - 1) * (w - 1) * 6];var index=0;y=0;for(y=0;y<(h - 1);y++){x=0;for(x=0;x<(w - 1);x++){triangles[index++]=y * w + x;triangles[index++]=(y + 1) * w + x;triangles[index++]=y * w + x + 1;triangles[index++]=(y + 1) * w + x;triangles[index++]=(y + 1) * w + x + 1;triangles[index++]=y * w + x + 1;}}mesh.triangles=triangles;mesh.RecalculateNormals();mesh.tangents=tangents;}
}
