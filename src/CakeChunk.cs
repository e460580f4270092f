/*
 * Holds data for one chunk: wall and floor index lists, a renderer, a position and four object
 * references. It has no behaviour.
 */
using UnityEngine;
using System.Collections.Generic;

public class CakeChunk : MonoBehaviour {

	public List<List<int>> walls;
	public List<List<int>> floors;
	public Renderer r;
	public Vector3 worldPos;
	public GameObject grass;
	public GameObject trees;
	public GameObject rocks;
	public GameObject clouds;

	void Start () {
		
	}

}
