/*
 * Declares an empty networked behaviour with no members.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class DMMainMenu: NetworkBehaviour{

}
