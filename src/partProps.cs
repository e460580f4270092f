/*
 * Serializable per-part stats: hit points, mass, armour, thrust and centre-of-mass offsets,
 * pressure values, type, neighbour indices and prefab.
 */
using UnityEngine;
using System;

[Serializable]
public class partProps {

	public string cubeName;

	public float maxHp;

	public float mass;

	public float damageReduction;

	public int thrust;
    public Vector3 thrustOff;

	public Vector3 COMOff;


	public int pressure;
	public int pressureDraw;

	public int type;

	public int[] neighbors;

	public GameObject prefab;
}
