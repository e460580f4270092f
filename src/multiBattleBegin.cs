/*
 * Starts a networked session in one of three modes (client to a typed address, local host capped
 * at one connection, or server capped at 64), then polls until the network is up before hiding
 * menus and flipping the multiplayer buttons. Each start method launches whenConnectedDone, which
 * runs connectingStatus to animate a label and stops it on success or after about 100 polls.
 * Message ids 101, 102, 106 and 107 are routed to syncPos and syncRot handlers. toHangar tears the
 * network down, reloads scene 0 and keeps this object alive just long enough to restore the last
 * saved ship.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Linq;
using UnityEngine.UI;

public class multiBattleBegin : NetworkBehaviour {
	public string IPTarget;
	/// <summary>
	/// Shared across instances; set by connect2IP and localSingle, but host() leaves it as it was.
	/// </summary>
	public static NetworkClient thisClient;
	public GameObject SuicideButton;
	public GameObject[] multiplayerButtons;
	public GameObject disconnectButton;
	public GameObject attemptingConnectionButton;
	public GameObject sandboxMenus;
	public GameObject toHangarButton;

	private void Awake() {
		gameObject.SetActive(true);

	}

	private void Start() {

	}
	public void submitIP(string IP) {
		IPTarget = IP;
	}

	/// <summary>
	/// The coroutine's first poll runs at once, before StartClient is called, so that pass only
	/// counts one tick and waits.
	/// </summary>
	public void connect2IP() {
		if(!NetworkManager.singleton.isNetworkActive) {
			PlayerPrefs.SetString("lastIP", IPTarget);
			NetworkManager.singleton.networkAddress = IPTarget;
			StartCoroutine("whenConnectedDone", "client");

			thisClient = NetworkManager.singleton.StartClient();
			thisClient.RegisterHandler(101, syncPos.OnShipPositionMsgServ2Client);
			thisClient.RegisterHandler(102, syncPos.OnShipPositionMsgClient2Serv);
			thisClient.RegisterHandler(106, syncRot.OnShipRotationMsgServ2Client);
			thisClient.RegisterHandler(107, syncRot.OnShipRotationMsgClient2Serv);
		}
	}

	private void beginClient() {
		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
		menus.mainMenu.SetActive(false);
		toggleMultiplayerOptions();
	}

	public void localSingle() {
		if(!NetworkManager.singleton.isNetworkActive) {
			StartCoroutine("whenConnectedDone", "single");
			thisClient = NetworkManager.singleton.StartHost();

		}
	}

	private void beginSingle() {
		// Limits the local host to a single connection so nobody else can join.
		NetworkManager.singleton.maxConnections = 1;
		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
		menus.mainMenu.SetActive(false);
		toggleMultiplayerOptions();
	}

	public void host() {
		if(!NetworkManager.singleton.isNetworkActive) {
            StartCoroutine("whenConnectedDone", "host");
            NetworkManager.singleton.StartServer();
            NetworkServer.RegisterHandler(101, syncPos.OnShipPositionMsgServ2Client);
            NetworkServer.RegisterHandler(102, syncPos.OnShipPositionMsgClient2Serv);
            NetworkServer.RegisterHandler(106, syncRot.OnShipRotationMsgServ2Client);
            NetworkServer.RegisterHandler(107, syncRot.OnShipRotationMsgClient2Serv);
		}
	}

	private void beginHost() {
        NetworkManager.singleton.maxConnections = 64;
		toggleMultiplayerOptions();
	}

	/// <summary>
	/// Polls every 0.1 s, so the loop gives up after about 101 ticks, roughly ten seconds. An
	/// active network that is not yet ready just keeps looping. On timeout a client or single
	/// session is stopped, while a host is left running.
	/// </summary>
	IEnumerator whenConnectedDone(string gameType) {
		StartCoroutine("connectingStatus");
		int timeout = 0;
		while(true) {
			timeout++;
			if(NetworkManager.singleton.isNetworkActive && timeout <= 100) {
				switch(gameType) {
					case "host":
						// Host and single both succeed once the server side is active.
						if(NetworkServer.active) {
							print("host started");
							beginHost();
							attemptingConnectionButton.SetActive(false);
							StopCoroutine("connectingStatus");
							yield break;
						}
						break;

					case "single":
						if(NetworkServer.active) {
							print("single player started");
							beginSingle();
							attemptingConnectionButton.SetActive(false);
							StopCoroutine("connectingStatus");
							yield break;
						}
						break;

					case "client":
						if(NetworkManager.singleton.IsClientConnected()) {
							print("connected to server");
							beginClient();
							attemptingConnectionButton.SetActive(false);
							StopCoroutine("connectingStatus");
							yield break;
						}
						break;
				}
			} else if(timeout > 100) {
				print("broke");
				attemptingConnectionButton.SetActive(false);
				StopCoroutine("connectingStatus");
				switch(gameType) {
					case "client":
						NetworkManager.singleton.StopClient();
						break;
					case "single":
						NetworkManager.singleton.StopHost();
						break;
					case "host":
						break;
				}
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Cycles "Connecting" through one, two and three dots every 0.5 s until stopped. Child 2 of
	/// the button must carry a Text component.
	/// </summary>
	IEnumerator connectingStatus() {
		attemptingConnectionButton.SetActive(true);
		string tickTock = "Connecting";
		attemptingConnectionButton.transform.GetChild(2).GetComponent<Text>().text = tickTock;
		while(true) {
			switch(tickTock) {
				case "Connecting":
					tickTock = "Connecting.";
					break;
				case "Connecting.":
					tickTock = "Connecting..";
					break;
				case "Connecting..":
					tickTock = "Connecting...";
					break;
				case "Connecting...":
					tickTock = "Connecting";
					break;
			}
			attemptingConnectionButton.transform.GetChild(2).GetComponent<Text>().text = tickTock;
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// The sandbox menus and hangar button take the opposite of the first button's current state
	/// before the buttons flip. They therefore end up matching the buttons' new state: if the
	/// buttons were active, all of them end up inactive.
	/// </summary>
	private void toggleMultiplayerOptions() {
		sandboxMenus.SetActive(!multiplayerButtons[0].activeSelf);
		toHangarButton.SetActive(!multiplayerButtons[0].activeSelf);
		for(int i = 0; i < multiplayerButtons.Count(); i++) {
			multiplayerButtons[i].SetActive(!multiplayerButtons[i].activeSelf);
		}

	}

	/// <summary>
	/// StopHost is used for every mode, covering host, single and client sessions.
	/// </summary>
	public void disconnect() {
		toggleMultiplayerOptions();
		NetworkManager.singleton.StopHost();

	}

	/// <summary>
	/// The ship node is destroyed before its owning bottle so both are cleared while the reference
	/// is still reachable.
	/// </summary>
	public void toHangar() {
		NetworkManager.singleton.StopHost();

		if (localPlayer.localBottle != null && localPlayer.localBottle.GetComponent<localPlayer>().savedAirship != null) {
			Destroy(localPlayer.localBottle.GetComponent<localPlayer>().savedAirship.shipNode);
			Destroy(localPlayer.localBottle.gameObject);
		} else if (localPlayer.localBottle != null) {
			Destroy(localPlayer.localBottle.gameObject);
		}

		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;

		NetworkManager.Shutdown();
		Destroy(NetworkManager.singleton);
		// Clearing dontDestroyOnLoad first stops the network object from surviving the scene load.
		GameObject.FindGameObjectWithTag("network").GetComponent<NetworkManager>().dontDestroyOnLoad = false;
		Destroy(GameObject.FindGameObjectWithTag("network"));
		
		SceneManager.LoadScene(0);
		// Keeps this object across the reload so loadLastShip can finish in the new scene.
		DontDestroyOnLoad(this.gameObject);
		StartCoroutine(loadLastShip());
	}
	
	IEnumerator loadLastShip () {
		// Waits one frame so the loaded scene's garage object exists before it is read.
		yield return true;
		Dropdown dd = garage.garageObj.GetComponent<garage>().nameLoader.GetComponent<Dropdown>();
		dd.captionText.text = PlayerPrefs.GetString("lastShip");
		garage.garageObj.GetComponent<garage>().hardLoad(false);
		// Ends as the index of the first option whose text matches the saved ship name, or as the
		// option count when none does, which leaves the dropdown's choice as it is.
		int selected = 0;
		foreach(Dropdown.OptionData o in dd.options) {
			if (o.text == dd.captionText.text) {
				break;
			}
			selected++;
		}
		if (selected < dd.options.Count) {
			dd.value = selected;
			dd.captionText.text = dd.options[selected].text;
		}
		// Removes this object once the ship is restored, ending the carry-over from the old scene.
		Destroy(gameObject);
	}
}
