/*
 * Rebuilds this cliff's mesh from startMesh, with UVs taken from world X and Z, and gives it a
 * fresh collider. Register adds the object to the terrain LayerCake's Cliffs list, and Mold uses
 * that list to hide every other cliff while it rebuilds.
 */
using UnityEngine;

public class AutoCliff : MonoBehaviour {

	public MeshFilter mf;
	public Mesh startMesh;
	public Vector3 uvShift;

	public void Mold(){
		if(GetComponent<MeshCollider>()){
			DestroyImmediate(GetComponent<MeshCollider>());
		}
		foreach(GameObject c in GameObject.FindGameObjectWithTag("terrain").GetComponent<LayerCake>().Cliffs){
			if(c != gameObject)
				c.SetActive(false);
		}
		Mesh m = new Mesh();
		Vector3[] v = startMesh.vertices;
		Vector3[] n = startMesh.normals;
		Vector2[] u = new Vector2[v.Length];
		Color[] col = startMesh.colors;
		Vector3 p;
		Vector3 shif = transform.TransformDirection(uvShift);
		for (int i = 0; i < v.Length; i++) {
			p = transform.TransformPoint(v[i]);
			// After the shift, world X maps across a 1024-unit span: -512 gives 0, 0 gives 0.5 and
			// 512 gives 1. Z maps the same way into V.
			u[i] = new Vector2((p.x+shif.x + 512)/1024, (p.z+shif.z+ 512)/1024);
		}
		m.vertices = v;
		m.normals = n;
		m.uv = u;
		m.subMeshCount = startMesh.subMeshCount;
		// startMesh needs at least two submeshes, and only the first two get triangles.
		m.SetTriangles(startMesh.GetTriangles(0),0);
		m.SetTriangles(startMesh.GetTriangles(1),1);
		// Replaces the normals copied from startMesh with normals computed from the triangles.
		m.RecalculateNormals();
		mf.mesh = m;
		gameObject.AddComponent<MeshCollider>();
		gameObject.isStatic = true;
		foreach(GameObject c in GameObject.FindGameObjectWithTag("terrain").GetComponent<LayerCake>().Cliffs){
			c.SetActive(true);
		}
	}

	public void Register(){
		LayerCake lc = GameObject.FindGameObjectWithTag("terrain").GetComponent<LayerCake>();
		if(lc != null){
			if(!lc.Cliffs.Contains(gameObject)) {lc.Cliffs.Add(gameObject);}
			this.transform.parent = lc.cliffContainer;
		} else {
			print("lc null");
		}
	}
}
