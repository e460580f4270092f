/*
 * Tracks the state of a networked match: team sets of ships and living players, a rolling
 * scoreboard per player, capture beacons and the clock. Awake publishes the instance through
 * static fields. Start then sets up by game mode, and setting matchStarted to true runs
 * StartUpOperations, which builds the ship sets and scoreboard rows that later methods read. On
 * the server in dm mode, Update advances the clock, refreshes each team's victoryReason flags and
 * calls TryToEnd, which starts or cancels a 30-second early end. In mode none, key presses spawn
 * test ships.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Networking;


public class GMData : MonoBehaviour {

	public List<GameObject> allAirships;
	/// <summary>
	/// Indexed by team 0 or 1. It stays null until StartUpOperations runs for dm or sand, which is
	/// why ChangeShipTeam and CheckCPContests test it.
	/// </summary>
	public HashSet<shipManager>[] shipManagers;
	/// <summary>
	/// Indexed by team. listAsDead ends the match when a team's set becomes empty.
	/// </summary>
	public HashSet<GameObject>[] livingPlayers;
	public bool matchover;
	public float matchTime;

	/// <summary>
	/// Setting true runs StartUpOperations every time, even when the value was already true.
	/// Setting false only stores the value.
	/// </summary>
	public bool matchStarted{
		get{return _matchStarted;} 
		set{
			_matchStarted = value;
			if(value){
				StartUpOperations();
			}
		}
	}
	private bool _matchStarted;

	public Transform ScoreboardContainer;
	public GameObject ScoreboardPlayerPrefab;
	[SerializeField]
	public Color blueTeamColor;
	[SerializeField]
	public Color redTeamColor;
	public ScoreboardPlayer[] AllScoreboardEntries;
	/// <summary>
	/// One list per scoreboard position. AddScoreboardEntry folds entries older than 30 seconds
	/// into a single summary at index 0.
	/// </summary>
	public List<ScoreboardEntry>[] scoreBoard;

	public static GameObject  GMDataContainer;
	public static GMData GMDataScript;
	public Text gameTimeText;
	public float matchLength = 600f;
	private bool serverMode;
	public GameModesData.GameModes  GameMode;
	public int matchSize = -1;

	private spawnManager spm;
	/// <summary>
	/// Cycles through spawn points 1 to 3. The C key uses point 0 instead.
	/// </summary>
	private int pointToSpawnAt = 1;
	public LayerCake lc;

	public CaptureBeacon[] captureBeacons;

	[SerializeField]
	private VictoryReason[] victoryReason = new VictoryReason[2];
	/// <summary>
	/// Holds -1 while no team meets a victory condition.
	/// </summary>
	private int winner = -1;
	private float cpCheckTime = 180f; //set to 3 minutes to start capture points

	private float cpRadius = 150f;
	private Vector3 flatten = new Vector3(1,0,1); // used for distance comparisons

	/// <summary>
	/// ChangeShipTeam sets this flag. DisabledCheck clears it on the server after recomputing the
	/// destruction flags.
	/// </summary>
	public bool checkForDisabled;

	private bool quickEnding;
	private float quickEndTimer;

	/// <summary>
	/// The bit values 2 and 4 let a team hold both reasons at once.
	/// </summary>
	public enum VictoryReason{
		none = 0,
		destruction = 1<<1,
		capture = 1<<2
	}
	[System.Serializable]
	public struct CaptureBeacon{
		public Vector3 position;
		public int owner;
		public SpriteRenderer sprite;
	}

	/// <summary>
	/// Records one event, or after compaction the sum of older events. A player's displayed totals
	/// are sums over the whole list.
	/// </summary>
	public struct ScoreboardEntry{
		public GameObject target;
		public float shipDamageDealt;
		public float shipDamageRepaired;
		public int playerKill;
		public float teamShipDamage;
		public int teamKill;
		public float timeStamp;
    }

	/// <summary>
	/// Awake runs before any Start, so the static fields and both living-player sets exist early.
	/// </summary>
	private void Awake(){
		GMDataContainer = gameObject;
		GMDataScript = this;
		livingPlayers = new HashSet<GameObject>[2];
		livingPlayers[0] = new HashSet<GameObject>();
		livingPlayers[1] = new HashSet<GameObject>();
	}

	void Start () {
		serverMode = NetworkServer.active;
		// Only clients build the terrain from lc.
		if(NetworkClient.active && lc != null){
			lc.FullBuild();
		}
		spm = GameObject.FindGameObjectWithTag("spawnMan").GetComponent<spawnManager>();
		if(!serverMode & DMManager.mainMenu != null){
			DMManager.mainMenu.GetComponent<DMManager>().configureForBattle();
		}
		// Mode none hides the HUD and starts the match at once. StartUpOperations has no case for
		// none, so only the syncPlayerPos flag gets set.
		if(GameMode == GameModesData.GameModes.none){
			UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.none;
			matchStarted = true;
			if(QuestManager.qm != null){
				QuestManager.qm.SetActiveQuest(1);
				QuestManager.qm.AdvanceQuest(1, 0);
			}
		} else if(GameMode == GameModesData.GameModes.dm){
			// matchSize sizes the scoreboard arrays. It is taken from the player count only on the
			// server; elsewhere the field keeps whatever value it already has.
			if(serverMode){
				GMDataScript.matchSize = NetworkManager.singleton.numPlayers;
			}
			UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.none;
		}
	}
	/// <summary>
	/// scp indexes the scoreboard row, and type picks the stat: 0 adds f as damage, 1 adds -f as
	/// repairs (so a negative f raises the total), 2 is a kill, 3 is team damage, and 4, 5 or any
	/// other value add an empty record.
	/// </summary>
	public void AddScoreboardEntry(GameObject sender, int scp, GameObject target, int type, float f = 0f){
		if(sender == null || target == null){
			return;
		}
		ScoreboardEntry se;
		se = new ScoreboardEntry();
		se.timeStamp = Time.fixedTime;
		se.target = target;
		switch (type){
			//ship damage
			case 0:
				se.shipDamageDealt += f;
				break;
			//ship repairs
			case 1:
				se.shipDamageRepaired += -f;
				break;
			//player kills
			case 2:
				// An enemy target counts toward playerKill and a teammate toward teamKill. Killing
				// oneself counts as neither.
				if(sender.GetComponent<playerHP>().team != target.GetComponent<playerHP>().team){
					if(sender != target){
						se.playerKill += 1;
					}
				} else {
					if(sender != target){
						se.teamKill += 1;
					}
				}
				break;
			//team damage
			case 3:
				// target is already non-null here. Team damage is therefore counted only on the
				// server, and only while the target ship's teamSwapTimer is below zero.
				if (target == null || serverMode && target.transform.root.GetComponent<shipManager>().teamSwapTimer < 0f){
					se.teamShipDamage += f;
				}
				break;
			//disengage
			case 4:
				break;
			//quit
			case 5:
				break;
			default:
				break;
		}
		scoreBoard[scp].Add(se);
		//Compiling stats to get accurate information
		float dam = 0f;
		float rep = 0f;
		int kil = 0;
		int tKil = 0;
		float tDam = 0f;
		int i = -1;
		int i2 = -1;
		se = new ScoreboardEntry();
		// One pass over the row: entries older than 30 seconds are summed into se, i2 records the
		// index of the first recent entry, and dam through tDam total every entry.
		foreach(ScoreboardEntry se2 in scoreBoard[scp]){
			i += 1;
			if(Time.fixedTime - se2.timeStamp > 30f){
				se.shipDamageDealt += se2.shipDamageDealt;
				se.shipDamageRepaired += se2.shipDamageRepaired;
				se.playerKill += se2.playerKill;
				se.teamShipDamage += se2.teamShipDamage;
				se.teamKill += se2.teamKill;
			}else if(i2 == -1){
				i2 = i;
			}
			dam += se2.shipDamageDealt;
			rep += se2.shipDamageRepaired;
			kil += se2.playerKill;
			tKil += se2.teamKill;
			tDam += se2.teamShipDamage;
		}
		// Example: entries aged 50, 40 and 5 seconds give i2 = 2, so the first two become one
		// summary with the oldest timestamp. When every entry is old, i2 stays -1; when the first
		// entry is recent, i2 is 0. Neither case compacts.
		if(i2 > 0){
			se.timeStamp = scoreBoard[scp][0].timeStamp;
			scoreBoard[scp].RemoveRange(0,i2);
			scoreBoard[scp].Insert(0,se);
		}
		//updating display
		if(!serverMode | GameMode == GameModesData.GameModes.sand){
			AllScoreboardEntries[scp].shipDamage.text = ((int)dam).ToString();
			AllScoreboardEntries[scp].shipRepair.text = ((int)rep).ToString();
			AllScoreboardEntries[scp].kills.text = kil.ToString();
		} 
		//server correction
		if(serverMode & GameMode == GameModesData.GameModes.dm && tKil * 400 + tDam - 500f > dam + rep + kil * 400){
			sender.GetComponent<NetworkIdentity>().connectionToClient.Disconnect();
			print("kicked " + sender.GetComponent<playerHP>().alias + " for griefing");
		}
    }

	public void StartUpOperations(){
		if(playercontrol.localPC != null){
			playercontrol.localPC.GetComponent<syncPlayerPos>().matchStarted = true;
		}
		switch (GameMode) {
		case GameModesData.GameModes.dm:
			// A server running with no client hides the HUD canvas.
			if(NetworkServer.active & !NetworkClient.active){
				UI_HUDManager.HUDCanvas.gameObject.SetActive(false);
			}
			if(ChatManager.chatManager != null){
				ChatManager.chatManager.AddMessage("Capture all points or disable all enemies to win. Points unlock at 3:00.", null, Color.white, FontStyle.Italic,false);
			}
			// Sorts allAirships into team sets by each shipManager's team, which must be 0 or 1.
			shipManagers = new HashSet<shipManager>[2];
			shipManagers[0] = new HashSet<shipManager>();
			shipManagers[1] = new HashSet<shipManager>();
			shipManager sm;
			foreach(GameObject ob in allAirships){
				sm = ob.GetComponent<shipManager>();
				shipManagers[sm.team].Add(sm);
			}
			// Creates matchSize rows, each with a UI entry parented under ScoreboardContainer.
			AllScoreboardEntries = new ScoreboardPlayer[matchSize];
			scoreBoard = new List<ScoreboardEntry>[matchSize];
			for(int i = 0; i < scoreBoard.Length;i++){
				AllScoreboardEntries[i] = Instantiate(ScoreboardPlayerPrefab).GetComponent<ScoreboardPlayer>();
				AllScoreboardEntries[i].transform.SetParent(ScoreboardContainer,false);
				scoreBoard[i] = new List<ScoreboardEntry>();
			}
			foreach(GameObject ob in GameObject.FindGameObjectsWithTag("Player")){
				if(ob.GetComponent<commands>() != null){
					int pos = ob.GetComponent<commands>().scoreboardPosition;
					// Rows are tinted by team. Blue rows move to the top of the container and red
					// rows to the bottom. Positions outside the array are only logged.
					if(pos > -1 & pos < AllScoreboardEntries.Length){
						if(ob.GetComponent<playerHP>().team == 0){
							AllScoreboardEntries[pos].bg.color = blueTeamColor;
							AllScoreboardEntries[pos].transform.SetAsFirstSibling();
						} else if (ob.GetComponent<playerHP>().team == 1){
							AllScoreboardEntries[pos].bg.color = redTeamColor;
							AllScoreboardEntries[pos].transform.SetAsLastSibling();
						}
						AllScoreboardEntries[pos].name.text = ob.GetComponent<playerHP>().alias;
					} else {
						print("assigned out of bounds entry at " + pos);
					}
				}
			}
			break;
		case GameModesData.GameModes.sand:
			shipManagers = new HashSet<shipManager>[2];
			shipManagers[0] = new HashSet<shipManager>();
			shipManagers[1] = new HashSet<shipManager>();
			// Sand mode has a single row, and each player's scoreboardPosition indexes it
			// directly, so that position must be 0.
			scoreBoard = new List<ScoreboardEntry>[1];
			AllScoreboardEntries = new ScoreboardPlayer[1];
			for(int i = 0; i < scoreBoard.Length;i++){
				AllScoreboardEntries[i] = Instantiate(ScoreboardPlayerPrefab).GetComponent<ScoreboardPlayer>();
				AllScoreboardEntries[i].transform.SetParent(ScoreboardContainer,false);
				scoreBoard[i] = new List<ScoreboardEntry>();
			}
			foreach(GameObject ob in GameObject.FindGameObjectsWithTag("Player")){
				if(ob.GetComponent<commands>() != null){
					AllScoreboardEntries[ob.GetComponent<commands>().scoreboardPosition].name.text = ob.GetComponent<playerHP>().alias;
				}
			}
			break;
		}
	}

	/// <summary>
	/// The client side of an early end. s = true starts a 30-second countdown, shown green if w is
	/// the local player's team and red otherwise; this requires playercontrol.localPC. s = false
	/// clears the countdown and restores white text.
	/// </summary>
	public void ToggleEarlyEndTimer(bool s, int w){
		if(s){
			quickEnding = true;
			quickEndTimer = 30f;
			if(w == playercontrol.localPC.GetComponent<playerHP>().team){
				gameTimeText.color = new Color(0f,1f,0f);
			} else {
				gameTimeText.color = new Color(1f,0f,0f);
			}
		} else {
			quickEnding = false;
			quickEndTimer = 0f;
			gameTimeText.color = new Color(1f,1f,1f);
		}
	}

	public void listAsDead(GameObject deadPlayer){
		serverMode = NetworkServer.active;//fixing itself because its fun
		livingPlayers[deadPlayer.GetComponent<playerHP>().team].Remove(deadPlayer);
		// Runs only on the server, after the match has started and before it is over. When a
		// team's last living player is removed, the deathmatch ends for the other team: 1 - team,
		// so team 0 dying gives 1.
		if(livingPlayers[deadPlayer.GetComponent<playerHP>().team].Count == 0 & !matchover & matchStarted & serverMode){
			DMTeamManager.DMTM.GetComponent<DMTeamManager>().endDeathmatch(1-deadPlayer.GetComponent<playerHP>().team);
		}
    }

	public void listAsAlive(GameObject alivePlayer){
		livingPlayers[alivePlayer.GetComponent<playerHP>().team].Add(alivePlayer);
    }
	/// <summary>
	/// Returns at once whenever a local player controller exists. Otherwise it removes the ship,
	/// counts the remaining ships per team, and ends the match for the opposite team of the first
	/// team with none. Example: counts {0, 3} end it with winner 1.
	/// </summary>
	public void RemoveShip(GameObject ship){
		if(playercontrol.localPC != null){
			return;
		}
		allAirships.Remove(ship);
		shipManagers[1].Remove(ship.GetComponent<shipManager>());
		shipManagers[0].Remove(ship.GetComponent<shipManager>());
		int[] vss = new int[2];
		foreach(GameObject ob in allAirships){
			vss[ob.GetComponent<shipManager>().team] += 1;
		}
		int t = 0;
		foreach(int v in vss){
			if(v <= 0){
				DMTeamManager.DMTM.GetComponent<DMTeamManager>().endDeathmatch(1-t);
				break;
			}
			t++;
		}
	}

	private void StartQuickEnd(int w){
		// True unless an early end is already running for the current winner, so a new winner
		// restarts it. The server counts up from 0, while clients count down from 30.
		if((quickEnding & w != winner)||!quickEnding){
			quickEnding = true;
			quickEndTimer = 0f;
			commands.cmds.CallRpcStartEarlyEnd(w);
		}
	}

	/// <summary>
	/// Does nothing before the team sets exist. A team other than 0 or 1 is stored on the ship but
	/// leaves set membership unchanged. Every call flags a destruction recheck.
	/// </summary>
	public void ChangeShipTeam(shipManager ship, int team){
		if(shipManagers != null){
			ship.team = team;
			if(team == 0){
				shipManagers[1].Remove(ship);
				shipManagers[0].Add(ship);
			} else if (team == 1){
				shipManagers[0].Remove(ship);
				shipManagers[1].Add(ship);
			}
			checkForDisabled = true;
		}
	}

	void Update(){
		// Mode none is a sandbox. Z spawns a random aiShips file, N spawns a team-1 copy of the
		// local ship file and M a team-0 copy. A point is skipped when any collider lies within 30
		// units of it.
		if(GameMode == GameModesData.GameModes.none){
			if(checkForDisabled){
				UI_HUDManager.HUDCanvas.RedrawVictoryHUD();
			}
			if(Input.GetKeyDown(KeyCode.Z)){
				// The counter advances before use, so the first press uses point 2; 3 wraps back
				// to 1.
				pointToSpawnAt += 1;
				if(pointToSpawnAt > 3){
					pointToSpawnAt = 1;
				}
				if(!Physics.CheckSphere(spm.spawnPoints[pointToSpawnAt].transform.position,30f)){
					GameObject go = AirshipGenerator.FileToShip(
						AirshipGenerator.TextToSave(
							aiShips[Random.Range(0,aiShips.Length)].bytes),
							spm.spawnPoints[pointToSpawnAt].transform.position,1,true);
					go.GetComponent<shipManager>().team = 1;
				}
			}
			//key for spawning enemies
			if(Input.GetKeyDown(KeyCode.N)){
				pointToSpawnAt += 1;
				if(pointToSpawnAt > 3){
					pointToSpawnAt = 1;
				}
				if(!Physics.CheckSphere(spm.spawnPoints[pointToSpawnAt].transform.position,30f)){
					GameObject go = AirshipGenerator.FileToShip(localPlayer.localBottle.shipFile,spm.spawnPoints[pointToSpawnAt].transform.position,1,true);
					go.GetComponent<shipManager>().team = 1;
				}
			}
			//key for spawning allies
			if(Input.GetKeyDown(KeyCode.M)){
				pointToSpawnAt += 1;
				if(pointToSpawnAt > 3){
					pointToSpawnAt = 1;
				}
				if(!Physics.CheckSphere(spm.spawnPoints[pointToSpawnAt].transform.position,30f)){
					GameObject go = AirshipGenerator.FileToShip(localPlayer.localBottle.shipFile,spm.spawnPoints[pointToSpawnAt].transform.position,0,true);
					go.GetComponent<shipManager>().team = 0;
				}
			}
			//key for spawning and moving main ship to spawner 0
			if(Input.GetKeyDown(KeyCode.C)){
				pointToSpawnAt += 1;
				if(pointToSpawnAt > 3){
					pointToSpawnAt = 1;
				}
				// If the local ship file has objects and point 0 is clear, C spawns that ship at
				// point 0. ChangeShipTeam then updates the team sets, and the player moves beside
				// the control station. C still advances pointToSpawnAt.
				if(!Physics.CheckSphere(spm.spawnPoints[0].transform.position,30f) && localPlayer.localBottle.shipFile.objID.Length > 0){
					GameObject go = AirshipGenerator.FileToShip(localPlayer.localBottle.shipFile,spm.spawnPoints[0].transform.position,0,false);
					ChangeShipTeam(go.GetComponent<shipManager>(),0);
					playercontrol.localPC.GetComponent<playercontrol>().activePlatform = null;
					playercontrol.localPC.GetComponent<playercontrol>().homeShip = go;
					if(go.GetComponent<shipProps>().controlStation != null){
						playercontrol.localPC.transform.position = go.GetComponent<shipProps>().controlStation.transform.TransformPoint(new Vector3(0f,0.9f,0.9f));
					}
				}
			}
		}
		// Server and clients each run their own clock and beacon checks, but only the server
		// decides the outcome.
		if(GameMode == GameModesData.GameModes.dm && !matchover){
			if(serverMode){
				if(checkForDisabled){
					DisabledCheck();
				}
				matchTime += Time.deltaTime;
				if(matchTime >= cpCheckTime){
					// Pushes the next check one second later, so contests run about once a second
					// from the 180-second mark on.
					cpCheckTime += 1;
					CheckCPContests();
				}
				if(quickEnding){
					quickEndTimer += Time.deltaTime;
					// The server ends the match for winner once its early end has run for more
					// than 30 seconds.
					if(quickEndTimer > 30f){
						matchover = true;
						DMTeamManager.DMTM.GetComponent<DMTeamManager>().endDeathmatch(winner);
					}
				}
				TryToEnd();
			} else {
				// Clients redraw the HUD without clearing the flag, so they redraw every frame
				// once the flag is set.
				if(checkForDisabled){
					UI_HUDManager.HUDCanvas.RedrawVictoryHUD();
				}
				matchTime += Time.deltaTime;
				if(matchTime >= cpCheckTime){
					cpCheckTime += 1;
					CheckCPContests();
				}
				if(quickEnding){
					quickEndTimer -= Time.deltaTime;
					// Shown as minutes:seconds; for example, 125 seconds displays as 2:05.
					gameTimeText.text = ((int)quickEndTimer / 60).ToString("D") + ":" + ((int)quickEndTimer % 60).ToString("D2");
				} else {
					gameTimeText.text = ((int)matchTime / 60).ToString("D") + ":" + ((int)matchTime % 60).ToString("D2");
				}
			}
		}
    }

	bool CPContains(Vector3 cp, Vector3 point){
		// flatten zeroes Y, so only horizontal distance counts. A ship 500 units straight above a
		// beacon is still inside the 150-unit radius.
		return Vector3.Scale(cp - point,flatten).magnitude < cpRadius;
    }
	void CheckCPContests(){
		CaptureBeacon cb;
		int total = 0;
		int tot0 = 0;
		int tot1 = 0;
		for(int i = 0 ; i < captureBeacons.Length;i++){
			cb = captureBeacons[i];
			bool[] conflict = new bool[2];
			for(int t = 0; t < 2; t++){
				if(shipManagers != null){
					foreach(shipManager sm in shipManagers[t]){
						// A ship contests a beacon when it is non-null, its netPosition is in
						// range, and its state has neither the disabled nor the dead bit.
						if(sm != null && CPContains(cb.position,sm.GetComponent<syncPos>().netPosition) & (sm.shipState & (shipManager.ShipState.disabled | shipManager.ShipState.dead)) <= 0){
							conflict[t] = true;
						}
						total += 1;
					}
				}
			}
			// Both teams present make the beacon neutral (-1), and a single team takes it. With
			// neither team present, owner and color stay unchanged, so a point stays held after
			// its ships leave.
			if(conflict[0] & conflict[1]){
				captureBeacons[i].sprite.color = new Color(1f,1f,1f);
				captureBeacons[i].owner = -1;
			} else if (conflict[0]){
				captureBeacons[i].sprite.color = Color.Lerp(blueTeamColor,Color.white,0.2f);
				captureBeacons[i].owner = 0;
			} else if (conflict[1]){
				captureBeacons[i].sprite.color = redTeamColor;
				captureBeacons[i].owner = 1;
			}
			if(captureBeacons[i].owner == 0){
				tot0 += 1;
			} else if (captureBeacons[i].owner == 1){
				tot1 += 1;
			}
		}
		// Capture victory needs exactly four beacons held by one team. Any other count clears the
		// flag.
		if(tot1 == 4){
			victoryReason[1] |= VictoryReason.capture;
		} else {
			victoryReason[1] &= ~VictoryReason.capture;
		}
		if(tot0 == 4){
			victoryReason[0] |= VictoryReason.capture;
		} else {
			victoryReason[0] &= ~VictoryReason.capture;
		}
    }

	void DisabledCheck(){
		// teamDisabled stays true only if every team-0 ship is disabled, dead or null, and an empty
		// set counts. That gives team 1 the destruction flag.
		bool teamDisabled = true;
		bool enemyDisabled = true;
		// Stops at the first ship that is neither disabled nor dead. Null entries are skipped.
		foreach (shipManager sm in shipManagers[0]){
			if(sm == null){continue;}
			if((sm.shipState & (shipManager.ShipState.disabled | shipManager.ShipState.dead) ) <= 0){
				teamDisabled = false;
				break;
			}
		}
		foreach (shipManager sm in shipManagers[1]){
			if(sm == null){continue;}
			if((sm.shipState & (shipManager.ShipState.disabled | shipManager.ShipState.dead) ) <= 0){
				enemyDisabled = false;
				break;
			}
		}
		if(teamDisabled){
			victoryReason[1] |= VictoryReason.destruction;
		} else {
			victoryReason[1] &= ~VictoryReason.destruction;
		}
		if(enemyDisabled){
			victoryReason[0] |= VictoryReason.destruction;
		} else {
			victoryReason[0] &= ~VictoryReason.destruction;
		}
		checkForDisabled = false;
    }

	void TryToEnd(){
		// No winner is decided in the first 10 seconds of match time.
		if(matchTime > 10f){
			int w = -1;
			// Destruction names a winner only when exactly one team has the flag. Capture then
			// overrides it, and team 1's capture is checked last, so it takes precedence.
			if( ((victoryReason[0] & VictoryReason.destruction) > 0) ^ ((victoryReason[1] & VictoryReason.destruction) > 0)){
				if((victoryReason[0] & VictoryReason.destruction) > 0){
					w = 0;
				} else {
					w = 1;
				}
			}
			if((victoryReason[0] & VictoryReason.capture) > 0){
				w = 0;
			}
			if((victoryReason[1] & VictoryReason.capture) > 0){
				w = 1;
			}
			// This acts only when the winner changes. A change back to -1 cancels a running early
			// end. StartQuickEnd still sees the old winner, so a new one restarts the countdown.
			if(w != winner){
				if(w != -1){
					StartQuickEnd(w);
				} else if(quickEnding){
					commands.cmds.CallRpcEndEarlyEnd();
					quickEnding = false;
					quickEndTimer = 0f;
				}
				winner = w;
			}
			// Once time runs out with no early end running, the match ends with -1 as the winner.
			// A running early end holds this off until it finishes.
			if(matchTime > matchLength & !quickEnding){
				matchover = true;
				DMTeamManager.DMTM.GetComponent<DMTeamManager>().endDeathmatch(-1);
			}
		}
	}

	/// <summary>
	/// The ship save files the Z key picks from at random.
	/// </summary>
	public TextAsset[] aiShips;
}
