/*
 * Lobby player whose serialize and deserialize overrides only call NetworkLobbyPlayer, so it syncs
 * exactly what the base class does.
 */
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.Networking.NetworkSystem;

public class LobbyPlayerReady : NetworkLobbyPlayer
{
	private void UNetVersion ()
	{
	}

	public override bool OnSerialize (NetworkWriter writer, bool forceAll)
	{
		return base.OnSerialize (writer, forceAll);
	}

	public override void OnDeserialize (NetworkReader reader, bool initialState)
	{
		base.OnDeserialize (reader, initialState);
	}
}
