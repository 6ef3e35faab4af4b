/*
 * Runs a team arena match from map selection through loading, a start countdown, live play and a
 * post-game stats screen, then back to the lobby. SetMap, called locally or from a host map
 * message, sizes the per-team arrays and starts a loading monitor; the monitor's initialize
 * callback collects the control points and enters WaitForStart, after which Update dispatches on
 * State. While the match runs, a scoring pass about once a second credits control points from
 * avatar positions, totals kills and voxel points per team, and tests the time and point limits.
 * The host, or the local game in single-player mode, decides teams, start time and match end, and
 * network messages carry those decisions to clients, which mirror scores and stats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.Audio;
using Prilerel.GameObjects;
using Prilerel.Helpers;
using Prilerel.Maps;
using Prilerel.MiniMapBase;
using Prilerel.Network;
using Prilerel.Network.NetworkMessages;
using Prilerel.Primitive;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using XenoSquad.ClassSystem;
using XenoSquad.GameObjects;
using XenoSquad.GameObjects.Player;
using XenoSquad.Network.NetMessages;
using XenoSquad.Networking.NetMessages;
using XenoSquad.Screens;
using XenoSquad.Screens.Monitors;

namespace XenoSquad
{
	/// <summary>
	/// Game controller for the arena mode; authoritative decisions run only when IsHostManager or
	/// single-player mode is set.
	/// </summary>
	public class ArenaController : GameController
	{
		public MapInfo MapInfo { get; private set; }
		public MapSetup Map { get; private set; }
		public VictoryCondition VictoryConditions { get; private set; }
		public float MatchMaxTime { get; private set; }
		/// <summary>
		/// Reads the length of _teams, which SetMap allocates and ResetController sets back to
		/// null.
		/// </summary>
		public override int TeamCount { get { return _teams.Length; } }
		public float[] TeamScore { get { return _teamScore; } }
		public bool MatchOver{ get { return _matchOver; } }

		#region Members

		/// <summary>
		/// Created by SetMap; StartGame only proceeds while it is non-null.
		/// </summary>
		private LoadingMonitor _loadingMonitor;
		/// <summary>
		/// Set once SetMap has run; it gates the end of the countdown and incoming team sync
		/// messages.
		/// </summary>
		private bool _mapSet;
		/// <summary>
		/// Request flag that JoinGame keeps retrying each frame until StartGame succeeds.
		/// </summary>
		private bool _startGame;
		/// <summary>
		/// Keeps UpdateDisplayStats from ending the game more than once.
		/// </summary>
		private bool _isEnding;
		private readonly List<ControlPoint> _controlPoints = new List<ControlPoint>(10);
		private readonly List<FloatingDisplay> _displayPoints = new List<FloatingDisplay>(20);
		/// <summary>
		/// Player lists per team, indexed by TeamId.
		/// </summary>
		private List<PrilerelPlayer>[] _teams;
		/// <summary>
		/// Kill and voxel points per team, recomputed from stats on every check rather than
		/// accumulated.
		/// </summary>
		private float[] _runningTotals;
		/// <summary>
		/// Control point points per team, accumulated across scoring passes.
		/// </summary>
		private float[] _controlPointScore;
		/// <summary>
		/// Control and running totals combined; clients overwrite the first two entries from
		/// SYNCH_SCORES messages.
		/// </summary>
		private float[] _teamScore;
		private BattleStatsScreen _statsScreen;
		/// <summary>
		/// Time of the last scoring pass; UpdateRunning measures real elapsed time from it.
		/// </summary>
		protected DateTime _lastGameOverCheck = DateTime.MinValue;
		/// <summary>
		/// Scratch buffer of avatar counts per team, cleared and refilled for each control point.
		/// </summary>
		private float[] controlPointScore = new float[2];
		/// <summary>
		/// Team with the highest total at the last check, or -1 if no team scored above zero.
		/// </summary>
		protected int _winIndex = -1;
		private bool _matchOver;
		/// <summary>
		/// True while a respawn screen is open, so only one is added per death.
		/// </summary>
		private bool _waitForRespawn;

		#endregion

		#region Constructor

		public ArenaController()
			: base("Down Gate Game Controller")
		{
		}

		#endregion

		#region Reset

		/// <summary>
		/// Tears down all match state so a new map can be set; it is used on return to the lobby.
		/// </summary>
		protected override void ResetController()
		{
			// Play time is credited before the state is cleared, because AddGameTime reads
			// EllapsedSeconds and MatchMaxTime.
			if(State == GameControlState.Running)
				AddGameTime();

			ArenaStatEvents.Initialize();
			_mapSet = false;
			Map = null;
			MapPointSystem.Flush();
			VictoryConditions = null;
			if(_statsScreen != null)
			{
				_statsScreen.UnloadContent();
				_statsScreen = null;
			}
			_controlPoints.Clear();
			_displayPoints.Clear();
			_teams = null;
			if(_loadingMonitor != null)
			{
				_loadingMonitor.StopMonitor();
				_loadingMonitor = null;
			}
			_startGame = false;
			_isEnding = false;
			_waitForRespawn = false;
			_matchOver = false;
			XenoSquadPlayerSystem.Flush();
			base.ResetController();
			// Set after the base reset; ReturnToLobby turns local messages back on.
			PrilerelPacketManager.AllowLocalMessages = false;
		}

		#endregion

		/// <summary>
		/// Queues a floating score number at a world position; DrawRunning draws it and
		/// UpdateDisplayPoints removes it when its animation completes.
		/// </summary>
		public void AddPoints(int pointValue, Vector3 worldPosition)
		{
			_displayPoints.Add(new FloatingDisplay(pointValue)
							   {
							   	WorldPosition = worldPosition
							   });
		}

		public void AddFloatingMessage(string msg, Vector3 worldPosition, Color color)
		{
			_displayPoints.Add(new FloatingDisplay(msg)
			{
				WorldPosition = worldPosition,
				DisplayColor = color
			});
		}

		/// <summary>
		/// Includes WaitForStart so clients that become ready during the countdown still join a
		/// team.
		/// </summary>
		private bool IsRunning { get { return State == GameControlState.Running || State == GameControlState.WaitForStart; } }

		/// <summary>
		/// Host-side round-robin team split, followed by a broadcast of the whole team table to
		/// clients.
		/// </summary>
		private void AssignTeams()
		{
			byte currentTeam = 0;
			List<PrilerelNetworkGamer> gamers = PrilerelNetworkHandler.NetworkHandler.GetAllGamers();
			foreach(PrilerelNetworkGamer gamer in gamers)
			{
				SetTeam(gamer, currentTeam);
				// Wraps the index; with two teams and five gamers the teams come out 0,1,0,1,0.
				currentTeam = (byte)(++currentTeam % TeamCount);
			}
			BroadcastMessage(TeamMessage.PackMessage(_teams));
		}

		/// <summary>
		/// The Contains check makes repeated calls for the same player and team harmless, as when a
		/// sync message repeats a known assignment.
		/// </summary>
		private void SetTeam(PrilerelNetworkGamer gamer, byte currentTeam)
		{
			XenoSquadPlayer player = XenoSquadPlayerSystem.AddOrGetPlayer(gamer);
			if(!_teams[currentTeam].Contains(player))
			{
				player.TeamId = currentTeam;
				_teams[currentTeam].Add(player);
				Logger.DebugLog("Player {0} is on team {1}", player.GamerTag, player.TeamId);
			}
		}

		/// <summary>
		/// Puts a late player on the team with the fewest members, ties going to the lowest index;
		/// counts of [3,2,2] pick team 1. Outside a running or waiting match the player gets TeamId
		/// 255 and joins no list.
		/// </summary>
		private void AssignTeam(PrilerelPlayer player)
		{
			byte teamIndex = 0;
			if(IsRunning)
			{
				int lowest = _teams[0].Count;
				for(int i = 1; i < _teams.Length; i++)
				{
					if(_teams[i].Count < lowest)
					{
						lowest = _teams[i].Count;
						teamIndex = (byte)i;
					}
				}
				_teams[teamIndex].Add(player);
			}
			else
				teamIndex = 255;
			player.TeamId = teamIndex;
		}

		/// <summary>
		/// Idle sessions go straight to the lobby, network sessions wait in Joining for a map
		/// message, and any other state resets the game.
		/// </summary>
		public override void StartSession()
		{
			if(PrilerelNetworkHandler.NetworkHandler.SessionState == SessionState.Idle)
				ReturnToLobby();
			else if(PrilerelNetworkHandler.NetworkHandler.SessionState == SessionState.NetworkSession)
				State = GameControlState.Joining;
			else
				GameManager.ResetGame();
		}

		public void StartSinglePlayer()
		{
			StartGame(true, true);
		}

		/// <summary>
		/// In multiplayer only the host assigns teams at start.
		/// </summary>
		protected override bool StartGame()
		{
			return StartGame(IsHostManager, false);
		}

		/// <summary>
		/// Returns true only once SetMap has created the loading monitor; a false result leaves
		/// JoinGame's request pending.
		/// </summary>
		private bool StartGame(bool assignTeams, bool isSinglePlayer)
		{
			bool startTimer = false;
			if(_loadingMonitor != null)
			{
				GlobalHelpers.IsSinglePlayerMode = isSinglePlayer;
				if(isSinglePlayer)
					ScreenManager.ClearScreens(true);
				if(assignTeams)
					AssignTeams();
				SetScreen(new LoadingScreen(_loadingMonitor, false));
				startTimer = true;
			}
			return startTimer;
		}

		/// <summary>
		/// Run by the loading monitor once loading is done; a non-host client reports ready so the
		/// host can give it a team through HandleClientReady.
		/// </summary>
		private void InitializeGame(bool singlePlayer)
		{
			InitializeMap();
			if(!singlePlayer && !IsHostManager)
				SendMessage(GamerReadyMessage.PackMessage(), NetworkHandler.Host);
			AddScreen(new GameWaitStart(this), true);
			State = GameControlState.WaitForStart;
			PrilerelPacketManager.AllowLocalMessages = false;
		}

		#region Map Initialization

		/// <summary>
		/// Called from the loading monitor
		/// </summary>
		public void InitializeMap()
		{
			// Keeps every control point in the main-thread map point snapshot and sizes its
			// per-team data to the current team count.
			MapPointListSnapShot snapshot = MapPointListSnapShot._mapPointSnapshot_MainThread;
			for(int i = 0; i < snapshot.Length; i++)
			{
				ControlPoint controlPoint = snapshot.UnsafeAccess(i) as ControlPoint;
				if(controlPoint != null)
				{
					controlPoint.SetTeams(TeamCount);
					_controlPoints.Add(controlPoint);
				}
			}
		}


		#endregion

		/// <summary>
		/// Uses a sphere test, or a horizontal-only test when CylinderRadius is nonzero, against
		/// Radius. With Radius 5 and an offset of (3,10,3), the cylinder test gives 18 &lt; 25 and
		/// passes, while the sphere test gives 118 and fails.
		/// </summary>
		public bool CheckPositionInControlPoint(Vector3 pos)
		{
			foreach(ControlPoint controlPoint in _controlPoints)
			{
				Vector3 vec = pos - controlPoint.Position;
				if(controlPoint.CylinderRadius != 0)
					vec.Y = 0;
				if(vec.LengthSquared() < controlPoint.Radius * controlPoint.Radius)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Null when the local gamer's tag is not a XenoSquadPlayer.
		/// </summary>
		XenoSquadPlayer GetPlayer()
		{
			return (PrilerelNetworkHandler.NetworkHandler.ThisGamer.Tag as XenoSquadPlayer);
		}

		#region Update and Draw

		/// <summary>
		/// The base update runs first, then the handler for the current state.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			switch(State)
			{
				case GameControlState.WaitForStart:
					UpdateWaitForStart(gameTime);
					break;
				case GameControlState.Running:
					UpdateRunning(gameTime);
					break;
				case GameControlState.PostGame:
					UpdateDisplayStats(gameTime);
					break;
				case GameControlState.ReturnLobby:
					ResetController();
					ReturnToLobby();
					break;
				case GameControlState.Joining:
					JoinGame();
					break;
			}
		}

		private void JoinGame()
		{
			if(!_startGame)
				return;
			if(StartGame(false, false))
				_startGame = false;
		}

		/// <summary>
		/// After a 10 second countdown with a map set, the host starts at zero used time. A client
		/// instead asks the host with -1 and pauses until the host's BEGIN_BATTLE reply reaches
		/// HandleBeginBattle.
		/// </summary>
		protected void UpdateWaitForStart(GameTime gameTime)
		{
			if(EllapsedSeconds >= 10 && _mapSet)
			{
				if(IsHostManager || GlobalHelpers.IsSinglePlayerMode)
				{
					BeginBattle(0);
				}
				else
				{
					SendMessage(BeginBattleMessage.PackMessage(-1), NetworkHandler.Host);
					State = GameControlState.Paused;
				}
			}
		}

		/// <summary>
		/// The time argument is seconds the host has already played. With MatchMaxTime 600 and a
		/// reply of 120, the local limit becomes 480.
		/// </summary>
		private void BeginBattle(float time)
		{
			ClearScreen();
			SetupPlayer();
			MatchMaxTime = VictoryConditions.MatchMaxTime - time;
			_lastGameOverCheck = DateTime.UtcNow;
			State = GameControlState.Running;
		}

		/// <summary>
		/// Scoring is throttled to about once a second but uses the real gap, so a 1.3 second gap
		/// credits 1.3 times the per-second rates.
		/// </summary>
		private void UpdateRunning(GameTime gameTime)
		{
			float deltaSeconds = (float)(DateTime.UtcNow - _lastGameOverCheck).TotalSeconds;
			if(deltaSeconds > 1f)
			{
				UpdateControlPoints(deltaSeconds);
				CheckGameOver();
				_lastGameOverCheck = DateTime.UtcNow;
				// The host pushes the first two team scores, truncated to ints, to clients.
				if(IsHostManager && !GlobalHelpers.IsSinglePlayerMode)
					SendMessage(SynchScoresMessage.PackMessage((int)TeamScore[0], (int)TeamScore[1]), null);
			}

			XenoSquadPlayer player = GetPlayer();
			if(player != null)
			{
				UpdateDisplayPoints(player, gameTime);
				UpdateRespawn(player);
			}
		}

		/// <summary>
		/// Counts avatars per team at each point, then ranks the counts. With no ranked team, the
		/// current owner, if any, keeps earning possession points. Otherwise only an uncontested
		/// leader, one whose runner-up count is zero or absent, makes progress: a non-owner
		/// advances TakeOver1Second and, when it reports true, gains ConversionValue and ownership,
		/// while the owner earns possession points. A contested point earns nothing.
		/// </summary>
		protected void UpdateControlPoints(float deltaSeconds)
		{
			WorldAvatarListSnapShot avatarSnapshot = WorldAvatarListSingleton.Instance.GetSnapShot();
			foreach(ControlPoint controlPoint in _controlPoints)
			{
				GetControlPointScore(controlPoint, avatarSnapshot, controlPointScore);
				TopIndexOrder topIndex = TopOrderArray.GetOrder(controlPointScore);
				if(topIndex.Second == -1 && topIndex.First == -1)
				{
					if(controlPoint.TeamID != -1)
						_controlPointScore[controlPoint.TeamID] += controlPoint.PossessionPointsPerSecond[controlPoint.TeamID] * deltaSeconds;
				}
				else
				{
					int firstIndex = topIndex.First;
					if(firstIndex != -1)
					{
						float secondValue = topIndex.Second == -1 ? 0 : controlPointScore[topIndex.Second];
						if(secondValue <= 0)
						{
							if(controlPoint.TeamID != topIndex.First)
							{
								if(controlPoint.TakeOver1Second(topIndex.First))
								{
									_controlPointScore[firstIndex] += controlPoint.ConversionValue[firstIndex];
									controlPoint.TeamID = firstIndex;
									// The local player gets capture XP only when their own team
									// took the point.
									var player = XenoSquadPlayerSystem.GetPlayer(PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID) as XenoSquadPlayer;
									if(topIndex.First == player.TeamId)
										player.GrantXP(XPType.CONTROLPOINT, ExperienceHelper.ControlPointXP());
									// The host broadcasts the ownership change; host and
									// single-player both play the sound.
									if(IsHostManager || GlobalHelpers.IsSinglePlayerMode)
									{
										if(IsHostManager)
											BroadcastMessage(MapPointModifyMessage.PackMessage(controlPoint, (byte)MapPointModifyMessage.ModifyState.TeamID));
										AudioManager.PlaySound("MatchEnd");
									}
								}
							}
							else
								_controlPointScore[firstIndex] += controlPoint.PossessionPointsPerSecond[firstIndex] * deltaSeconds;
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same geometry as CheckPositionInControlPoint and indexes the buffer by each
		/// avatar's TeamId.
		/// </summary>
		private void GetControlPointScore(ControlPoint controlPoint, WorldAvatarListSnapShot avatarSnapshot, float[] controlPointScore)
		{
			Array.Clear(controlPointScore, 0, controlPointScore.Length);

			for(int i = 0; i < avatarSnapshot.Length; i++)
			{
				WorldAvatar avatar = avatarSnapshot.UnsafeAccess(i);
				Vector3 vec = avatar.Position - controlPoint.Position;
				if(controlPoint.CylinderRadius != 0)
					vec.Y = 0;
				if(vec.LengthSquared() < controlPoint.Radius * controlPoint.Radius)
					controlPointScore[avatar.TeamId]++;
			}
		}

		/// <summary>
		/// For each team, kills times PointsPerKill plus voxels removed times each victory voxel
		/// type's PointValue. For example, 4 kills at 10 and 6 voxels worth 5 each give 70, and 25
		/// control points make 95. The match ends when time runs out (unless it is a count-up
		/// match) or when any team reaches MatchPointVictoryThreshold.
		/// </summary>
		protected void CheckGameOver()
		{
			_winIndex = -1;
			bool endMatch = EllapsedSeconds >= MatchMaxTime && !VictoryConditions.IsTimeCountUpMatch;
			// Uses a start of 0 and a strict comparison, so a winner must score above zero, and a
			// tie keeps the lower index.
			float highIndex = 0;
			for(int i = 0; i < _teams.Length; i++)
			{
				List<PrilerelPlayer> team = _teams[i];
				int kills = 0;
				int voxelPoints = 0;
				List<VoxelPoints> voxelVictoryPoints = VictoryConditions.VoxelVictoryPoints;
				for(int x = 0; x < team.Count; x++)
				{
					PrilerelPlayer player = team[x];
					kills += ArenaStatEvents.ArenaEvents.GatherStats(player.UniqueId, ExoDroneEventType.Kills);
					for(int y = 0; y < voxelVictoryPoints.Count; y++)
					{
						VoxelPoints vp = voxelVictoryPoints[y];
						voxelPoints += ArenaStatEvents.ArenaEvents.GatherStats(player.UniqueId, ExoDroneEventType.VoxelsRemoved, (byte)vp.voxelType) * vp.PointValue;
					}
				}

				// In single player, team 1 is also credited with the local avatar's Killed count.
				if(GlobalHelpers.IsSinglePlayerMode && VictoryConditions.IsTeam2StatsVisible && i == 1)
				{
					WorldAvatar avatar = PrilerelNetworkHandler.NetworkHandler.ThisGamer.Tag as WorldAvatar;
					kills += ArenaStatEvents.ArenaEvents.GatherStats(avatar.UniqueId, ExoDroneEventType.Killed);
				}

				_runningTotals[i] = kills * VictoryConditions.PointsPerKill[i] + voxelPoints;
				endMatch |= _runningTotals[i] + _controlPointScore[i] >= VictoryConditions.MatchPointVictoryThreshold;
				if(_runningTotals[i] + _controlPointScore[i] > highIndex)
				{
					highIndex = _runningTotals[i] + _controlPointScore[i];
					_winIndex = i;
				}
			}

			// Clients leave _teamScore to SYNCH_SCORES messages.
			if(IsHostManager || GlobalHelpers.IsSinglePlayerMode)
			{
				for(int i = 0; i < _teamScore.Length; i++)
					_teamScore[i] = _controlPointScore[i] + _runningTotals[i];
			}

			// Clients end the match only when the host's END_BATTLE message arrives.
			if(endMatch)
			{
				if(IsHostManager || GlobalHelpers.IsSinglePlayerMode)
					HandleStatsDisplay(null);
			}
		}

		/// <summary>
		/// Iterates backwards so removing a finished display does not skip the next one.
		/// </summary>
		private void UpdateDisplayPoints(PrilerelPlayer player, GameTime gameTime)
		{
			for(int i = _displayPoints.Count - 1; i >= 0; i--)
			{
				FloatingDisplay display = _displayPoints[i];
				display.Update(player.Camera, gameTime);
				if(display.AnimationComplete)
					_displayPoints.Remove(display);
			}
		}

		/// <summary>
		/// On death, saves the profile and opens one respawn screen; closing it calls Respawn,
		/// which clears the flag.
		/// </summary>
		private void UpdateRespawn(XenoSquadPlayer player)
		{
			if(player.Dead && !_waitForRespawn)
			{
				player.SaveProfile();
				RespawnScreen respawnScreen = new RespawnScreen(player.Profile);
				respawnScreen.OnCloseAction = () => Respawn(player);
				AddScreen(respawnScreen, false);
				_waitForRespawn = true;
			}
		}

		private void Respawn(PrilerelPlayer player)
		{
			_waitForRespawn = false;
			XenoSquadPlayerSystem.RespawnPlayer(player);
		}

		/// <summary>
		/// Once EllapsedSeconds passes 10 in PostGame, the host ends the network game and single
		/// player resets; _isEnding stops repeats.
		/// </summary>
		private void UpdateDisplayStats(GameTime gameTime)
		{
			if((IsHostManager || GlobalHelpers.IsSinglePlayerMode) && EllapsedSeconds > 10 && !_isEnding)
			{
				if(GlobalHelpers.IsSinglePlayerMode)
					GameManager.ResetGame();
				else
					NetworkHandler.EndGame();
				_isEnding = true;
			}
		}

		/// <summary>
		/// Copies name and id per team for the stats screen.
		/// </summary>
		private List<PlayerInfo>[] GetTeams()
		{
			List<PlayerInfo>[] lists = new List<PlayerInfo>[_teams.Length];
			for(int i = 0; i < _teams.Length; i++)
			{
				lists[i] = _teams[i].Select(x => new PlayerInfo
				{
					Name = x.GamerTag,
					UniqueId = x.UniqueId
				}).ToList();
			}
			return lists;
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			switch(State)
			{
				case GameControlState.Running:
					DrawRunning(spriteBatch);
					break;
			}
		}

		private void DrawRunning(SpriteBatch spriteBatch)
		{
			if(_displayPoints.Count > 0)
			{
				spriteBatch.Begin();
				for(int i = 0; i < _displayPoints.Count; i++)
					_displayPoints[i].Draw(spriteBatch, 1f);
				spriteBatch.End();
			}
		}

		#endregion

		/// <summary>
		/// Clears the world and shows the lobby; the host then picks and broadcasts the next map,
		/// which clients handle through UPDATE_MAP and SetMap.
		/// </summary>
		private void ReturnToLobby()
		{
			WorldAvatarListSingleton.Instance.Flush();
			AudioManager.StopSounds(false);
			PrilerelPacketManager.AllowLocalMessages = true;
			ScreenManager.ClearScreens(true);
			SetScreen(new LobbyScreen(GameSettings.GameSettingsSingleton.GetGamerProfile()));
			State = GameControlState.Lobby;

			if(IsHostManager)
			{
				MapInfo info = XenoSquadMaps.GetNextMap();
				BroadcastMessage(MapMessage.PackMessage(info));
			}
		}

		/// <summary>
		/// Victory conditions and team count come from the map before the per-team arrays are
		/// sized. The loading monitor is started and _startGame is raised for JoinGame, and the
		/// stats screen reuses SetTeam to place added gamers.
		/// </summary>
		public void SetMap(MapInfo mapInfo, bool isJoining, bool singlePlayer)
		{
			Logger.DebugLog("Map {0}", mapInfo.Name);
			GameSettings.CurrentMap = mapInfo;
			MapInfo = mapInfo;
			Map = XenoSquadMaps.GetMap(mapInfo.MapId, mapInfo.VictoryConditionsIndex);
			VictoryConditions = Map.VictoryConditions[mapInfo.VictoryConditionsIndex];
			MatchMaxTime = VictoryConditions.MatchMaxTime;
			int numTeams = Map.Teams;
			TeamCount = numTeams;
			_teams = new List<PrilerelPlayer>[numTeams];
			_runningTotals = new float[numTeams];
			_controlPointScore = new float[numTeams];
			_teamScore = new float[numTeams];
			for(int i = 0; i < numTeams; i++)
			{
				_teams[i] = new List<PrilerelPlayer>(16);
			}

			_loadingMonitor = new LoadingMonitor(mapInfo)
							  {
							  	IsJoining = isJoining,
							  	OnInitialize = () => InitializeGame(singlePlayer)
							  };
			_loadingMonitor.Start();
			_mapSet = true;
			_statsScreen = new BattleStatsScreen(singlePlayer)
						   {
						   	OnAddAction = SetTeam,
						   	IgnoreUnloadOnRemove = true
						   };
			_startGame = true;
		}

		#region Network Messages

		/// <summary>
		/// Returns true for codes handled here and defers any other code to the base controller.
		/// </summary>
		public override bool HandleMessage(NetworkMessage message, GameTime gameTime)
		{
			bool handled = true;
			switch(message.Code)
			{
				case SquadNetCode.SYNCH_TEAM:
					HandleTeamSynch(message);
					break;
				case SquadNetCode.GAMER_READY:
					HandleClientReady(message.Gamer_From);
					break;
				case SquadNetCode.BEGIN_BATTLE:
					HandleBeginBattle(message);
					break;
				case SquadNetCode.END_BATTLE:
					HandleStatsDisplay(message);
					break;
				case SquadNetCode.BATTLE_STATS:
					// Stats are deserialized one way for the host's message and another for a
					// client's, with byte order swapped when the sender's endianness differs.
					bool isDifferentEndian = message.BigEndian != NetworkMessage.EndianNess;
					if(message.Gamer_From.IsHost)
						ArenaStatEvents.ArenaEvents.Deserialize_FromHost(message.Buffer, isDifferentEndian);
					else
						ArenaStatEvents.ArenaEvents.Deserialize_FromClient(message.Buffer, isDifferentEndian);
					break;
				case SquadNetCode.UPDATE_MAP:
					HandleMapMessage(message);
					break;
				case SquadNetCode.SYNCH_SCORES:
					HandleSynchScores(message);
					break;
				case SquadNetCode.FORCED_RESPAWN:
					HandleForcedRespawn(message);
					break;
				default:
					handled = base.HandleMessage(message, gameTime);
					break;
			}

			return handled;
		}

		/// <summary>
		/// Clients only, and only after SetMap; gamers missing from the table or mapped to an
		/// out-of-range team are skipped.
		/// </summary>
		private void HandleTeamSynch(NetworkMessage message)
		{
			if(IsHostManager || !_mapSet)
				return;
		   TeamMessage teamMessage = TeamMessage.UnPackMessage(message);
		   Dictionary<int, byte> teams = teamMessage.Teams;
		   List<PrilerelNetworkGamer> gamers = PrilerelNetworkHandler.NetworkHandler.GetAllGamers();
		   byte currentTeam;
		   foreach(PrilerelNetworkGamer gamer in gamers)
		   {
			   if(teams.TryGetValue(gamer.UniqueID, out currentTeam) && currentTeam < _teams.Length)
			   {
				   SetTeam(gamer, currentTeam);
			   }
		   }
		}

		/// <summary>
		/// Spawns at the block centre, offset by 0.5 on each axis, and faces horizontally toward
		/// x=256, z=256, since the target keeps the player's own Y.
		/// </summary>
		private void SetupPlayer()
		{
			XenoSquadPlayer player = XenoSquadPlayerSystem.AddOrGetPlayer();
			Vector3 spawn = Map.GetRandomSpawn(player.TeamId);
			player.SetSpawnPoint(new Vector3i(spawn));
			player.Position = spawn + (Vector3.One * .5f);
			player.LookVector = Vector3.Normalize(new Vector3(256, player.Position.Y, 256) - player.Position);
			ExtraVectorMath.GetRotationAngles(player.LookVector, ref player.Camera.RightLeftRotation, ref player.Camera.UpDownRotation);
			player.Reset();
		}

		/// <summary>
		/// Host only. A player joining a running match first gets the change log and everyone's
		/// stats, and the flag passed with the map message is true only in that case.
		/// </summary>
		protected override void HandlePlayerJoin(NetworkMessage message)
		{
			if(!IsHostManager)
				return;

			PrilerelNetworkGamer gamer = message.Gamer_From;

			XenoSquadPlayer player = XenoSquadPlayerSystem.AddOrGetPlayer(gamer);

			bool singlePlayer = false;
			if(State == GameControlState.Running)
			{
				SendMessage(VLockChangeLogMsg.PackMessage(), gamer);
				SendHostStats(gamer);
				singlePlayer = true;
			}
			SendMessage(MapMessage.PackMessage(MapInfo, player.UniqueId, singlePlayer), gamer);
		}

		/// <summary>
		/// Team 255 and other out-of-range ids are skipped before the player is removed from the
		/// player system.
		/// </summary>
		protected override void HandlePlayerDisconnect(NetworkMessage message)
		{
			XenoSquadPlayer player = XenoSquadPlayerSystem.AddOrGetPlayer(message.Gamer_From);
			if(player != null)
			{
				if(_teams != null)
				{
					int playerTeam = player.TeamId;
					if(playerTeam < _teams.Length)
						_teams[playerTeam].Remove(player);
				}

				XenoSquadPlayerSystem.RemovePlayer(player);
			}
		}

		/// <summary>
		/// Gives a ready client without a team the emptiest team, then rebroadcasts the whole
		/// table.
		/// </summary>
		protected void HandleClientReady(PrilerelNetworkGamer gamerFrom)
		{
			if(!IsHostManager)
				return;
			XenoSquadPlayer player = XenoSquadPlayerSystem.AddOrGetPlayer(gamerFrom);
			if(!player.IsTeamSet())
			{
				AssignTeam(player);
				BroadcastMessage(TeamMessage.PackMessage(_teams));
			}
			Logger.DebugLog("{0} is ready", gamerFrom.Gamertag);
		}

		/// <summary>
		/// The host answers with its elapsed seconds, or 0 before the match is running; a client
		/// starts its battle with the received value.
		/// </summary>
		private void HandleBeginBattle(NetworkMessage message)
		{
			if(IsHostManager)
			{
				float ellapsedSeconds = 0;
				if(State == GameControlState.Running)
					ellapsedSeconds = (float)EllapsedSeconds;
				SendMessage(BeginBattleMessage.PackMessage(ellapsedSeconds), message.Gamer_From);
			}
			else
			{
				BeginBattleMessage battleMessage = BeginBattleMessage.UnPackMessage(message);
				BeginBattle(battleMessage.UsedTime);
			}
		}

		/// <summary>
		/// Reached with null from the host's or single player's CheckGameOver, and with the
		/// END_BATTLE message on clients. The host broadcasts the winner and all stats, while a
		/// client sends its own stats and reads the winner from the message.
		/// </summary>
		public void HandleStatsDisplay(NetworkMessage msg)
		{
			WorldAvatarListSingleton.Instance.StopAnimationsAndSounds();
			AudioManager.StopSounds(false);
			_matchOver = true;
			if(!GlobalHelpers.IsSinglePlayerMode)
			{
				if(IsHostManager)
				{
					BroadcastMessage(EndBattleMessage.PackMessage(_winIndex));
					SendHostStats();
					SoundVictor(_winIndex);
				}
				else
				{
					SendClientStats();
					EndBattleMessage endBattle = EndBattleMessage.UnPackMessage(msg);
					SoundVictor(endBattle.VictoriousTeam);
				}
				_statsScreen.OnCloseAction = () => State = GameControlState.ReturnLobby;
			}
			else
			{
				_statsScreen.OnCloseAction = GameManager.ResetGame;
			}
			_statsScreen.SetEnd();
			AddGameTime();
			State = GameControlState.PostGame;
			ToggleStatsDisplay();
		}

		/// <summary>
		/// A winner of -1 never matches a team, so it plays the loss sound.
		/// </summary>
		private void SoundVictor(int victorIndex)
		{
			AudioManager.PlaySound("MatchEnd");
			if(victorIndex == GetPlayer().TeamId)
			{
				if(GlobalHelpers.IsSinglePlayerMode)
					AudioManager.PlaySound("MissionSuccess");
				else
					AudioManager.PlaySound("MatchWon");
			}
			else
			{
				if(GlobalHelpers.IsSinglePlayerMode)
					AudioManager.PlaySound("MissionFailure");
				else
					AudioManager.PlaySound("MatchLost");
			}
		}

		/// <summary>
		/// Within 2 seconds of the limit, the full limit is credited; with a limit of 600 and 598.5
		/// elapsed, 600 is added.
		/// </summary>
		private void AddGameTime()
		{
			double ellapsedSeconds = EllapsedSeconds;
			if(MatchMaxTime - ellapsedSeconds < 2)
				ellapsedSeconds = MatchMaxTime;
			XSProfileData profileData = GameSettings.GameSettingsSingleton.GetGamerProfile();
			profileData.AddGameTime(ellapsedSeconds);
		}

		/// <summary>
		/// A positive unique id from the host is registered before the map is set as multiplayer.
		/// </summary>
		private void HandleMapMessage(NetworkMessage message)
		{
			MapMessage mapMessage = MapMessage.UnPackMessage(message);
			if(mapMessage.UniqueId > 0)
				NetworkHandler.RegisterUniqueId(mapMessage.UniqueId);
			SetMap(mapMessage.MapInfo, mapMessage.IsJoining,false);
		}

		protected void SendHostStats()
		{
			SendHostStats(null);
		}

		/// <summary>
		/// Sends one stats message per player on every team.
		/// </summary>
		protected void SendHostStats(PrilerelNetworkGamer gamer)
		{
			foreach(List<PrilerelPlayer> players in _teams)
			{
				foreach(PrilerelPlayer player in players)
				{
					NetworkMessage msg = GetBattleStatsMessage(player.UniqueId);
					SendMessage(msg, gamer);
				}
			}
		}

		protected void SendClientStats()
		{
			NetworkMessage msg = GetBattleStatsMessage(NetworkHandler.ThisGamer.UniqueID);
			BroadcastMessage(msg);
		}

		private NetworkMessage GetBattleStatsMessage(int uniqueId)
		{
			Prilerel.IO.DynamicCustomBinaryBuffer statContainers = ArenaStatEvents.ArenaEvents.Serialize(uniqueId);
			return BattleStatsMessage.PackMessage(statContainers);
		}

		/// <summary>
		/// Ignored until SetMap allocates the score array.
		/// </summary>
		private void HandleSynchScores(NetworkMessage msg)
		{
			if(_teamScore == null)
				return;
			SynchScoresMessage scoreMessage = SynchScoresMessage.UnPackMessage(msg);
			_teamScore[0] = scoreMessage.Team1Score;
			_teamScore[1] = scoreMessage.Team2Score;
		}

		private void HandleForcedRespawn(NetworkMessage msg)
		{
			ForcedRespawnMessage respawnMessage = ForcedRespawnMessage.UnPackMessage(msg);
			ArenaStatEvents.ArenaEvents.IncrementEvent(respawnMessage.UniqueId, ExoDroneEventType.Killed);
		}

		/// <summary>
		/// Counts a fall death as Killed; in multiplayer a broadcast ForcedRespawn message makes
		/// other peers count it too.
		/// </summary>
		public void NotifyRespawnFallDeath(int playerID)
		{
			if(GlobalHelpers.IsSinglePlayerMode)
				ArenaStatEvents.ArenaEvents.IncrementEvent(playerID, ExoDroneEventType.Killed);
			else
			{
				NetworkMessage msg = ForcedRespawnMessage.PackMessage(playerID);
				msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
				msg.Broadcast = true;
				msg.Gamer_To = null;
				PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);
				ArenaStatEvents.ArenaEvents.IncrementEvent(playerID, ExoDroneEventType.Killed);
			}
		}
		#endregion

		/// <summary>
		/// Refreshes team lists and the local team before showing the screen; the second argument
		/// is true unless the match is running.
		/// </summary>
		public override void ToggleStatsDisplay()
		{
			_statsScreen.Teams = GetTeams();
			SetTeam();
			AddScreen(_statsScreen, State != GameControlState.Running);
		}

		private void SetTeam()
		{
			_statsScreen.SetTeam(GetPlayer().TeamId);
		}

		/// <summary>
		/// The profile is saved before the base disconnect handling, so the dialog's saved-progress
		/// message holds.
		/// </summary>
		protected override void HostDisconnected()
		{
			ScreenManager screenManager = ScreenManager;
			XenoSquadPlayer player = GetPlayer();
			if(player != null)
				player.SaveProfile();
			base.HostDisconnected();
			MessageBox disconnect = MessageBox.CreateOk("DISCONNECTED", "The host has disconnected from the game.\nYour progress has been saved.", -1);
			disconnect.FadeBackground = LookAndFeel.BackgroundFade;
			disconnect.OwnerlessMessageBox = true;
			screenManager.AddScreen(disconnect);
		}
	}
}
