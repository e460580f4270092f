/*
 * Holds one networked snapshot of a player: a position relative to a platform object and a world
 * rotation. Its two timestamp fields are turned into delays with
 * NetworkTransport.GetRemoteDelayTimeMS.
 */
using UnityEngine;
using UnityEngine.Networking;

public class BattlePlayerSync : MonoBehaviour
{
	[SerializeField]
	public class PlayerState{
		public Vector3 relativePosition = Vector3.zero;
		public GameObject relativePlatform;
		public Quaternion worldRotation = Quaternion.identity;

		public int timeFromClient;
		public int timeFromServer;

		public void setServerTime(GameObject player){
			byte error;
			// The result overwrites timeFromClient, so afterwards the field holds a delay in
			// milliseconds, not a timestamp.
			timeFromClient = NetworkTransport.GetRemoteDelayTimeMS(
				NetworkServer.serverHostId, player.GetComponent<NetworkIdentity>().clientAuthorityOwner.connectionId, timeFromClient, out error);
		}
		public void setClientTime(){
			byte error;
			timeFromServer = NetworkTransport.GetRemoteDelayTimeMS(
				NetworkManager.singleton.client.connection.hostId, NetworkManager.singleton.client.connection.connectionId, timeFromServer, out error);
		}

		public float getClient2ClientDelay(){
			setClientTime ();
			// Adds both legs and converts to seconds, e.g. 40 ms plus 30 ms gives 0.07.
			return(timeFromClient+timeFromServer)/1000f;
		}

		public float getServ2ClientDelay(GameObject player){
			setServerTime (player);
			return (timeFromClient)/1000f;
		}
	}
}
