/*
 * Holds two parallel string arrays: statistic names and their values.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;


public class PartStatistics : MonoBehaviour
{
	public string[] statNames;
	public string[] statValues;
}
