using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.Networking.NetworkSystem;

/// <summary>
/// Adds no synced state of its own to the lobby player.
/// </summary>
public class LobbyPlayerReady : NetworkLobbyPlayer
{
	private void UNetVersion ()
	{
	}

	public override bool OnSerialize (NetworkWriter writer, bool forceAll)
	{
		bool flag = default(bool);
		bool flag2 = base.OnSerialize (writer, forceAll);
		// flag is always false, so this returns whatever the base wrote.
		return flag | flag2;
	}

	public override void OnDeserialize (NetworkReader reader, bool initialState)
	{
		base.OnDeserialize (reader, initialState);
	}
}
