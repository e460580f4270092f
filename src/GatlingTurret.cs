/*
 * Activatable that adds no behaviour to its base class.
 */
using UnityEngine;
using UnityEngine.Networking;

public class GatlingTurret : Activatable {

 
}
