/*
 * Runs a scripted sequence of cinematic steps: moving, fading, showing, damaging, killing or
 * freezing entities, changing combat membership, and moving or zooming the combat camera. The
 * outer behavior sorts its events so Fade events come first, optionally waits, then activates
 * every event and feeds them all one shared elapsed-time clock each frame. Each Event resolves its
 * targets, draws per-target delays and durations keyed by InstanceID, performs its action, and
 * either finishes at once or keeps running in update until its own finish check passes. When every
 * event reports finished, the behavior waits an optional extra time before marking itself
 * finished.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

/// <summary>
/// Behavior node that owns the ordered list of events, the start and end waits, and the clock
/// shared by all events.
/// </summary>
public class CinematicEvent : Behavior
{
	/// <summary>
	/// One configured cinematic step. The public and serialized fields are its settings; the
	/// private lists, dictionaries and timers are rebuilt each time activate runs.
	/// </summary>
	[System.Serializable]
	public class Event
	{
		/// <summary>
		/// Move, Fade, MovePathfinding, CameraMovement and CameraZoom keep running in update. Show
		/// and FadeScreen end once the shared time passes m_fDuration. The other types act in
		/// activate and finish there.
		/// </summary>
		public enum eType
		{
			Move,
			Damage,
			Kill,
			Statue,
			Show,
			Fade,
			Sleep,
			Face,
			BossDieEvent,
			AddInCombat,
			FadeScreen,
			MovePathfinding,
			RemoveEnemiesFromCombat,
			EntityAnimation,
			CameraZoom,
			CameraMovement,
			DestroyEntity,
		};

		/// <summary>
		/// Fixed gives every target m_fDuration; Random draws a separate duration for each target
		/// from the range in m_vDuration.
		/// </summary>
		public enum eDuration
		{
			Fixed,
			Random,
		};

		/// <summary>
		/// GameEntity aims at the first entity of m_oEntity, Party at the human team's entity
		/// parent, and Default at the origin of the camera transform's parent.
		/// </summary>
		public enum eCameraTargetDestination
		{
			GameEntity,
			Party,
			Default,
		};

		/// <summary>
		/// ToParty heads from the entity toward the party spawn point, PartyDirection follows that
		/// spawn point's forward axis, and ToReference heads toward m_oTargetPosition.
		/// </summary>
		public enum eMoveType
		{
			ToParty,
			PartyDirection,
			ToReference,
		};

		/// <summary>
		/// EntityReference takes only the first entity of m_oEntity; the other values are resolved
		/// by CinematicEventUtils.getEntities.
		/// </summary>
		public enum eTarget
		{
			Allies,
			Enemies,
			Custom,
			Party,
			EntityReference,
		};

		/// <summary>
		/// Random keeps a single randomly chosen target; All keeps every resolved target.
		/// </summary>
		public enum eTargetPick
		{
			Random,
			All,
		};

		public enum eFacePosition
		{
			Left,
			Right,
			ToParty,
			ToXander,
		};

		public eType m_eType = eType.Show;
		public List<GameObject> m_aoCustomObjects;
		[SerializeReference]
		public IGameEntity m_oEntity;
		public eTarget m_eTarget = eTarget.Custom;
		/// <summary>
		/// Passed with m_bIncludeCrystal to CinematicEventUtils.getEntities when targets are
		/// resolved.
		/// </summary>
		[SerializeField] private bool m_bIncludeFollowers = true;
		[SerializeField] private bool m_bIncludeCrystal = true;
		public eTargetPick m_eTargetPick = eTargetPick.All;
		public List<GameObject> m_aoExceptObjects = new();
		public eMoveType m_eMoveType;
		/// <summary>
		/// Travel length for ToParty and PartyDirection moves; ToReference ignores it and uses the
		/// distance from each target to m_oTargetPosition.
		/// </summary>
		public float m_fDistance = 1.0f;
		/// <summary>
		/// Speed handed to every PathfindingMove built for MovePathfinding.
		/// </summary>
		[SerializeField] private float m_fSpeed = 2.0f;
		/// <summary>
		/// When set, the entity is first teleported back by the move distance and then walks to the
		/// spot it started from, so it ends where it was placed.
		/// </summary>
		public bool m_bPrepareAnticipation;
		public Transform m_oTargetPosition;
		public eDuration m_eDuration;
		/// <summary>
		/// Per-target move or fade length when m_eDuration is Fixed, the length of camera moves and
		/// zooms, and the finish time for the types that end on the clock.
		/// </summary>
		public float m_fDuration = 1.0f;
		public Vector2 m_vDuration;
		public float m_fDamage;
		/// <summary>
		/// Without this flag the damage dealt is capped at the target's current life minus one.
		/// </summary>
		public bool m_bForceDamage;
		public bool m_bIntoHumanTeam;
		public eFacePosition m_eFaceType = eFacePosition.ToParty;
		/// <summary>
		/// Direction flag whose meaning depends on the type: show or hide, appear or disappear,
		/// forward or backward, stone or unstone, sleep or wake, add to or remove from combat.
		/// </summary>
		public bool m_bTrueOrFalse = true;
		/// <summary>
		/// For Move it stops the entity from turning toward its path; for Statue it picks the
		/// instant stone animation.
		/// </summary>
		public bool m_bValue;
		public bool m_fadeToBlack;
		public Color m_fadeColor = Color.black;
		public float m_fadeDuration = 0.3f;
		public bool m_bIsBehindUI;
		public string m_sAnimationState;
		/// <summary>
		/// Filled by getAnimator from the first entity of m_oEntity.
		/// </summary>
		[SerializeField][HideInInspector] private Animator m_oAnimator;
		[SerializeField] private eCameraTargetDestination m_eCameraTargetDestination;
		[SerializeField] private AnimationCurve m_oAnimationCurve;
		/// <summary>
		/// Target orthographic size for CameraZoom; horizontal scale of the viewport offset for
		/// CameraMovement.
		/// </summary>
		[SerializeField] private float m_fValue_1;
		/// <summary>
		/// Vertical scale of the viewport offset for CameraMovement.
		/// </summary>
		[SerializeField] private float m_fValue_2;

		/// <summary>
		/// One slot per target, filled by activateMovePathfinding; null slots count as finished.
		/// </summary>
		PathfindingMove[] m_aoPathfindingMove;

		List<GameEntity> m_aoTargets = new List<GameEntity>();
		/// <summary>
		/// Targets that carry a CinematicSpawnMode are moved here from m_aoTargets when m_bIsSpawn
		/// is set, and are driven by the spawn-specific activators.
		/// </summary>
		List<CinematicSpawnMode> m_aoSpawnModeTargets = new List<CinematicSpawnMode>();
		/// <summary>
		/// Per-entity start delay, used by Fade timing and the finish check; holds entries for both
		/// regular and spawn-mode targets.
		/// </summary>
		Dictionary<string, float> m_dEntityIDToDelay = new Dictionary<string, float>();
		/// <summary>
		/// Filled only for regular targets and never cleared, so entries for earlier targets stay
		/// until they are overwritten.
		/// </summary>
		Dictionary<string, float> m_dEntityIDToDuration = new Dictionary<string, float>();
		/// <summary>
		/// For CameraMovement the camera position to reach; for MovePathfinding the validated party
		/// destination.
		/// </summary>
		Vector2 m_vTargetPosition;
		/// <summary>
		/// Random delay range supplied by the owning behavior on each activation.
		/// </summary>
		Vector2 m_vDelay;
		[SerializeField] private bool m_bIsSpawn;
		bool m_bFinished;
		/// <summary>
		/// True only for a spawn event that received the caller's flag; it makes update advance the
		/// straight-line paths for spawn targets.
		/// </summary>
		bool m_bUpdateSpawn;

		/// <summary>
		/// Pending straight-line moves; updateMove removes each one when it reaches its end, and a
		/// Move event ends when the list is empty.
		/// </summary>
		readonly List<CinematicPath> m_aoCinematicPaths = new List<CinematicPath>();

		/// <summary>
		/// Start value and elapsed time for the camera interpolation, reset by the camera
		/// activators.
		/// </summary>
		float m_fInitial;
		float m_fTime;
		Vector2 m_vInitialPosition;

		/// <summary>
		/// Entry point for one activation. It stores the delay range, works out whether this event
		/// drives spawn targets, then dispatches on the type. All types but Show and FadeScreen
		/// first resolve targets, delays and durations, because the dictionaries are keyed by the
		/// resolved targets' InstanceIDs and the activators read them.
		/// </summary>
		public void activate(bool _bUpdateSpawn, Vector2 _vDelay)
		{
			m_vDelay = _vDelay;
			// Non-spawn events never drive spawn movement, whatever the caller passes.
			if (m_bIsSpawn)
			{
				m_bUpdateSpawn = _bUpdateSpawn;
			}
			else
			{
				m_bUpdateSpawn = false;
			}

			// Show and FadeScreen skip the target, delay and duration setup and do not set
			// m_bFinished, so they complete through checkFinishedEvent once the shared time
			// exceeds m_fDuration.
			switch (m_eType)
			{
				case eType.Show:
					{
						activateShow();
					}
					break;
				case eType.FadeScreen:
					{
						activateFadeScreen();
					}
					break;
				default:
					{
						// Order matters: delays and durations are keyed by the targets that
						// setEntityTargets produces.
						setEntityTargets();
						setEntityDelays();
						setEntityDurations();

						switch (m_eType)
						{
							case eType.CameraMovement: activateCameraMovement(); break;
							case eType.CameraZoom: activateCameraZoom(); break;
							case eType.Move: activateMove(); break;
							case eType.MovePathfinding: activateMovePathfinding(); break;
							case eType.Damage: activateDamage(); break;
							case eType.Kill: activateKill(); break;
							case eType.Statue: activateStatue(); break;
							case eType.Fade: activateFade(); break;
							case eType.Sleep: activateSleep(); break;
							case eType.Face: activateFaceTo(); break;
							case eType.BossDieEvent: activateBossDieEvent(); break;
							case eType.AddInCombat: activateAddInCombat(); break;
							case eType.RemoveEnemiesFromCombat: activateRemoveEnemiesFromCombat(); break;
							case eType.EntityAnimation: activateEntityAnimation(); break;
							// Each target is taken out of the combat lists before its GameObject
							// is destroyed.
							case eType.DestroyEntity:
							{
								for (int i = 0; i < m_aoTargets.Count; ++i)
								{
									if(m_aoTargets[i] == null) continue;
									
									CombatManager.Instance.removeActorFromLists(m_aoTargets[i]);
									Utils.destroy(m_aoTargets[i].gameObject);
								}
							} break;
						}

						// Spawn-mode targets are split out of m_aoTargets, so they get their own
						// movement, activation and animation here.
						if (m_bUpdateSpawn && m_aoSpawnModeTargets.Count > 0)
						{
							activateMoveCinematicSpawn();
							activateFadeCinematicSpawn();
							activateAnimationCinematicSpawn();
						}

						// Instant types are marked finished now, so their first update returns
						// true straight away.
						m_bFinished = isFinishedInActivate();
					}
					break;
			}
		}

		/// <summary>
		/// _fTimePassed is the owner's total time since the events were activated, not a frame
		/// delta; frame steps inside use Time.deltaTime. Returns true once the event has finished.
		/// </summary>
		public bool update(float _fTimePassed)
		{
			if (m_bFinished) return true;

			// Spawn paths advance whatever the type; the Move case skips its own call in that
			// situation, because a second updateMove in the same frame would advance every path
			// twice.
			if (m_bUpdateSpawn)
			{
				updateMove(_fTimePassed);
			}

			switch (m_eType)
			{
				case eType.MovePathfinding: updateMovePathfinding();break;
				case eType.Move: if (m_bUpdateSpawn == false) updateMove(_fTimePassed); break;
				case eType.Fade: updateFade(_fTimePassed); break;
				case eType.CameraMovement: updateCameraMovement(); break;
				case eType.CameraZoom: updateCameraZoom(); break;
				case eType.RemoveEnemiesFromCombat:
				case eType.EntityAnimation:
				default: break;
			}

			// finishEvent runs only on the frame the finish check first passes; later calls return
			// at the top.
			if (checkFinishedEvent(_fTimePassed))
			{
				finishEvent();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Marks the event finished. For Fade it also sets the sprite alpha and the active state of
		/// the targets and their nav mesh collider parents according to m_bTrueOrFalse.
		/// </summary>
		public void finishEvent()
		{
			m_bFinished = true;
			if (m_eType == eType.Fade)
			{
				for (int i = 0; i < m_aoTargets.Count; ++i)
				{
					if (m_aoTargets[i] == null) continue;

					m_aoTargets[i].m_oVisual.setSpritesAlphaTo((m_bTrueOrFalse) ? 0 : 1);

					for (int j = 0; j < m_aoTargets.Count; ++j)
					{
						m_aoTargets[j].gameObject.SetActive(m_bTrueOrFalse);
						if (m_aoTargets[j].m_oNavMeshColliderParent2)
						{
							m_aoTargets[j].m_oNavMeshColliderParent2.SetActive(m_bTrueOrFalse);
						}
					}
				}
			}
		}

		public bool getIsSpawn() => m_bIsSpawn;
		/// <summary>
		/// The five continuous types return false here and are finished later by update.
		/// </summary>
		private bool isFinishedInActivate()
		{
			return m_eType != eType.Move
				&& m_eType != eType.Fade
				&& m_eType != eType.MovePathfinding
				&& m_eType != eType.CameraMovement
				&& m_eType != eType.CameraZoom;
		}

		/// <summary>
		/// Each target is activated before its animation is requested, so hidden entities appear
		/// and play the state named in m_sAnimationState.
		/// </summary>
		private void activateEntityAnimation()
		{
			for (int i = 0; i < m_aoTargets.Count; ++i)
			{
				if (m_aoTargets[i] == null) continue;

				m_aoTargets[i].gameObject.SetActive(true);
				m_aoTargets[i].m_oVisual?.playAnimation(m_sAnimationState);
			}
		}

		/// <summary>
		/// With m_bTrueOrFalse set, targets join team 0 when m_bIntoHumanTeam is set and team 1
		/// otherwise; when it is false they are removed from the combat lists.
		/// </summary>
		private void activateAddInCombat()
		{
			for (int i = 0; i < m_aoTargets.Count; ++i)
			{
				if (m_aoTargets[i] == null) continue;

				if (m_bTrueOrFalse)
				{
					if (m_bIntoHumanTeam)
					{
						CombatManager.Instance.addActor(m_aoTargets[i], CombatManager.Instance.m_aoTeams[0], null, false);
					}
					else
					{
						CombatManager.Instance.addActor(m_aoTargets[i], CombatManager.Instance.m_aoTeams[1], null, false);
					}
					// Called once for each added target, with false, straight after that target is
					// added.
					CombatManager.Instance.setActiveUIAndCursorTarget(false, m_aoTargets[i]);
				}
				else
				{
					CombatManager.Instance.removeActorFromLists(m_aoTargets[i]);
				}
			}
		}

		/// <summary>
		/// For each target with a boss-die object, plays that object's events and then the UI's
		/// boss-dead events, so the UI events play once per such target.
		/// </summary>
		private void activateBossDieEvent()
		{
			for (int i = 0; i < m_aoTargets.Count; ++i)
			{
				if (m_aoTargets[i] == null) continue;
				if (m_aoTargets[i].m_oBossDieGameObject != null)
				{
					HOCUtils.playHOCEvents(m_aoTargets[i].m_oBossDieGameObject, false);
					HOCUtils.playHOCEvents(ManagementUI.Instance.m_onBossDead, false);
				}
			}
		}

		/// <summary>
		/// Static, so one list is shared by every Event: a sleep clears and refills it with the FX
		/// it spawns, and a wake-up destroys whatever the list holds.
		/// </summary>
		static List<GameObject> m_aoActiveFXs = new List<GameObject>();
		/// <summary>
		/// Sleep freezes each target's animator and attaches the sleep FX; wake-up restarts the
		/// animators and destroys the stored FX.
		/// </summary>
		private void activateSleep()
		{
			if (m_bTrueOrFalse)
			{
				m_aoActiveFXs.Clear();
				for (int i = 0; i < m_aoTargets.Count; ++i)
				{
					m_aoTargets[i].m_oVisual.enableAnimator(false);
					m_aoActiveFXs.AddRange(GameUtils.setFXOnEntity(m_aoTargets[i], CombatUI.Instance.m_oSleepFX, eHitDirection.Zero, Vector2.zero));
				}
			}
			else
			{
				for (int i = 0; i < m_aoTargets.Count; ++i)
				{
					m_aoTargets[i].m_oVisual.enableAnimator(true);
				}
				for (int i = 0; i < m_aoActiveFXs.Count; ++i)
				{
					Utils.destroy(m_aoActiveFXs[i]);
				}
				m_aoActiveFXs.Clear();
			}
		}

		/// <summary>
		/// Chooses the stone, instant stone or unstone animation. If the animator has no such state
		/// on layer 0, it falls back to toggling the animator and calling turnStatue. Either way it
		/// hides the FX roots while the target is stone and shows them again when it is unstoned.
		/// </summary>
		private void activateStatue()
		{
			for (int i = 0; i < m_aoTargets.Count; ++i)
			{
				EVisual oVisual = m_aoTargets[i].m_oVisual;
				if (oVisual != null)
				{
					string sAnimToPlay;

					if (m_bTrueOrFalse)
					{
						sAnimToPlay = (m_bValue) ? oVisual.m_sStoneInstant : oVisual.m_sStone;
					}
					else
					{
						sAnimToPlay = oVisual.m_sUnstone;
					}

					// Animator.HasState checks layer 0 using the hash of the state name.
					if (oVisual.m_oAnimator.HasState(0, Animator.StringToHash(sAnimToPlay)))
					{
						oVisual.playAnimation(sAnimToPlay);
					}
					else
					{
						if (m_bTrueOrFalse)
						{
							m_aoTargets[i].m_oVisual.enableAnimator(false);
						}
						else
						{
							m_aoTargets[i].m_oVisual.enableAnimator(true);
						}
						m_aoTargets[i].m_oVisual.turnStatue(m_bTrueOrFalse);
					}

					if (oVisual.m_oAvatar != null && oVisual.m_oAvatar.m_oFXsWithMovementRoot != null)
					{
						oVisual.m_oAvatar.m_oFXsWithMovementRoot.gameObject.SetActive(!m_bTrueOrFalse);
					}
				}
				if (m_aoTargets[i].m_oFXsWithoutMovementRoot != null)
				{
					m_aoTargets[i].m_oFXsWithoutMovementRoot.gameObject.SetActive(!m_bTrueOrFalse);
				}
			}
		}

		/// <summary>
		/// Every target dies and is updated once so the death takes effect; the game-over check
		/// runs a single time after the loop.
		/// </summary>
		private void activateKill()
		{
			for (int i = 0; i < m_aoTargets.Count; ++i)
			{
				m_aoTargets[i].die(true);
				m_aoTargets[i].update();
			}
			UpdateDialogue.Instance.checkGameOver();
		}

		/// <summary>
		/// Selects the behind-UI or overlay fade layer before starting the fade, so the fade runs
		/// on the chosen layer.
		/// </summary>
		private void activateFadeScreen()
		{
			if(m_bIsBehindUI) FadeManager.Instance.setCurrentBehindUI();
			else FadeManager.Instance.setCurrentOverlay();
			
			FadeManager.Instance.Fade(m_fadeToBlack, m_fadeColor, m_fadeDuration);
		}

		/// <summary>
		/// Custom toggles the raw GameObjects directly, including ones without a GameEntity, and
		/// skips the except list. Other target kinds go through setEntityTargets, so Random pick
		/// and the except list apply there too.
		/// </summary>
		private void activateShow()
		{
			if (m_eTarget == eTarget.Custom)
			{
				for (int i = 0; i < m_aoCustomObjects.Count; ++i)
				{
					if (m_aoCustomObjects[i] == null || m_aoExceptObjects.Contains(m_aoCustomObjects[i]))
					{
						continue;
					}
					GameEntity oEntity = m_aoCustomObjects[i].GetComponent<GameEntity>();
					m_aoCustomObjects[i].SetActive(m_bTrueOrFalse);
					if (oEntity != null && oEntity.m_oNavMeshColliderParent2)
					{
						oEntity.m_oNavMeshColliderParent2.SetActive(m_bTrueOrFalse);
					}
				}
			}
			else
			{
				setEntityTargets();
				for (int i = 0; i < m_aoTargets.Count; ++i)
				{
					if (m_aoTargets[i] == null)
					{
						continue;
					}
					m_aoTargets[i].gameObject.SetActive(m_bTrueOrFalse);
					if (m_aoTargets[i].m_oNavMeshColliderParent2)
					{
						m_aoTargets[i].m_oNavMeshColliderParent2.SetActive(m_bTrueOrFalse);
					}
				}
			}
		}

		/// <summary>
		/// After the damage is dealt, the combat manager saves the current characters.
		/// </summary>
		private void activateDamage()
		{
			if (m_bForceDamage)
			{
				activateForcedDamage();
			}
			else
			{
				activateDefaultDamage();
			}

			CombatManager.Instance.saveCurrentCharacters();
		}

		private void activateDefaultDamage()
		{
			for (int i = 0; i < m_aoTargets.Count; ++i)
			{
				if (m_aoTargets[i] == null)
				{
					continue;
				}

				// The amount is the lower of m_fDamage and current life minus one; for example 50
				// damage on a target with 20 life becomes 19.
				Attack oAttack = new Attack(null, m_aoTargets[i], new Damage(Mathf.Min(m_fDamage, m_aoTargets[i].m_oCombat.m_fCurrentLife - 1), eDamageType.NORMAL));
				DamageManager.Instance.attack(oAttack, m_aoTargets[i].getDefaultAttackDirection(), false, false);
			}
		}

		private void activateForcedDamage()
		{
			for (int i = 0; i < m_aoTargets.Count; ++i)
			{
				if (m_aoTargets[i] == null)
				{
					continue;
				}

				Attack oAttack = new Attack(null, m_aoTargets[i], new Damage(m_fDamage, eDamageType.NORMAL));
				DamageManager.Instance.attack(oAttack, m_aoTargets[i].getDefaultAttackDirection(), false, false);
			}
		}

		private void activateMove()
		{
			activateMoveTargets();
		}

		/// <summary>
		/// Uses the current SubScene or, if none is set, any SubScene found in the scene. Each
		/// target gets its own duration from the dictionary, which setEntityDurations must already
		/// have filled.
		/// </summary>
		private void activateMoveTargets()
		{
			SubScene oSubScene = SubScene.m_oCurrent != null ? SubScene.m_oCurrent : FindAnyObjectByType<SubScene>();

			for (int i = 0; i < m_aoTargets.Count; ++i)
			{
				if (m_aoTargets[i] == null)
				{
					continue;
				}

				float fDuration = m_dEntityIDToDuration[m_aoTargets[i].InstanceID];
				// For ToReference the distance is measured on the XZ plane; a target at (0,0) with
				// the reference at (3,4) travels 5.
				float fDistance = m_eMoveType == eMoveType.ToReference
					? Utils.distance(m_oTargetPosition.posXZ(), m_aoTargets[i].posXZ()) : m_fDistance;

				activateMove(m_aoTargets[i], oSubScene, m_bTrueOrFalse, m_eMoveType, fDistance, m_bPrepareAnticipation, fDuration);
			}
		}

		/// <summary>
		/// Only spawn targets in Movement mode get a path; each one uses its own direction flag,
		/// move type, distance, anticipation and duration from its CinematicSpawnMode.
		/// </summary>
		private void activateMoveCinematicSpawn()
		{
			SubScene oSubScene = SubScene.m_oCurrent != null ? SubScene.m_oCurrent : FindAnyObjectByType<SubScene>();

			for (int i = 0; i < m_aoSpawnModeTargets.Count; i++)
			{
				var oSpawn = m_aoSpawnModeTargets[i];
				if (oSpawn.getSpawnMode() == CinematicSpawnMode.eSpawnMode.Movement)
				{
					activateMove(oSpawn.getGameEntity(), oSubScene, oSpawn.getTrueOrFalse(), oSpawn.getMoveType(), oSpawn.getDistance(), oSpawn.getPrepareAnticipation(), oSpawn.getDuration());
				}
			}
			playMovingAnimation(m_aoSpawnModeTargets);
		}

		/// <summary>
		/// Builds a two-point straight path and queues it as a CinematicPath. Example with the
		/// entity at (0,0), direction (1,0) and distance 2: normally it runs from (0,0) to (2,0);
		/// with anticipation it is teleported to (-2,0) and runs back to (0,0).
		/// </summary>
		private void activateMove(GameEntity _oEntity, SubScene _oSubscene, bool _bTrueOrFalse, eMoveType _eMoveType, float _fDistance, bool _bPrepareAnticipation, float _fDuration)
		{
			Vector2 vMoveDirection = Vector2.zero;
			switch (_eMoveType)
			{
				case eMoveType.ToParty:
					vMoveDirection = (_oSubscene.m_oHumanTeamSpawnPointGeneric.position.xz() - _oEntity.getPosition()).normalized;
					break;
				case eMoveType.PartyDirection:
					vMoveDirection = (_oSubscene.m_oHumanTeamSpawnPointGeneric.rotation * Vector3.forward).xz();
					break;
				case eMoveType.ToReference:
					vMoveDirection = (m_oTargetPosition.posXZ() - (_oEntity.transform.position).xz()).normalized;
					break;
			}

			// A backward move reverses the direction, so ToReference then walks away from the
			// reference.
			if (_bTrueOrFalse == false)
			{
				vMoveDirection = -vMoveDirection;
			}

			PathInterpolator oMoveInterpolator = new PathInterpolator();

			Vector2 vEndPosition;
			if (_bPrepareAnticipation)
			{
				vEndPosition = _oEntity.getPosition();
				_oEntity.setPosition(_oEntity.getPosition() + (-vMoveDirection) * _fDistance);
			} else {
				vEndPosition = _oEntity.getPosition() + vMoveDirection * _fDistance;
			}
			oMoveInterpolator.SetPath(new List<Vector2> { _oEntity.getPosition(), vEndPosition });

			// Unless facing is ignored, the entity turns toward the end point before it starts
			// moving.
			if (!m_bValue)
			{
				_oEntity.m_vFacingTo = vEndPosition;
				GameUtils.setCalculatedFacing(_oEntity, false);
			}

			// Each path draws its own start delay from m_vDelay, separate from the delay stored in
			// m_dEntityIDToDelay.
			float fDelay = RandomUtils.range("NODE", m_vDelay.x, m_vDelay.y, "[CinematicEvent] Movement delay");
			CinematicPath oCinematicPath = new CinematicPath(
				_oEntity,
				oMoveInterpolator,
				_fDuration,
				_fDistance,
				fDelay);

			m_aoCinematicPaths.Add(oCinematicPath);
		}

		/// <summary>
		/// Records the current orthographic size as the start value that updateCameraZoom
		/// interpolates from.
		/// </summary>
		private void activateCameraZoom()
		{
			m_fTime = 0;
			m_fInitial = GameplayManager.Instance.m_oCombatCamera.orthographicSize;
		}

		/// <summary>
		/// Default returns the world position of the camera transform parent's local origin.
		/// </summary>
		private Vector3 getCameraReferencePosition()
		{
			switch (m_eCameraTargetDestination)
			{
				case eCameraTargetDestination.GameEntity: return m_oEntity.getGameEntities()[0].transform.position;
				case eCameraTargetDestination.Party: return CombatManager.Instance.m_aoTeams[0].m_oEntitiesParent.position;
				case eCameraTargetDestination.Default: return GameplayManager.Instance.m_oCombatCameraTransform.parent.TransformPoint(Vector3.zero);
				default: return Vector3.zero;
			}
		}

		/// <summary>
		/// Default targets the reference position directly. Otherwise the reference is projected
		/// into the viewport, its offset from the centre is scaled by m_fValue_1 and m_fValue_2,
		/// and the result is projected back at the near plane. Example: a reference at viewport
		/// (0.7, 0.5) with values 0.5 and 1 becomes (0.6, 0.5). The camera's x and y are then
		/// subtracted from that world point.
		/// </summary>
		private void activateCameraMovement()
		{
			m_fTime = 0;
			m_vInitialPosition = (Vector2)GameplayManager.Instance.m_oCombatCameraTransform.transform.position;
			Camera oCamera = GameplayManager.Instance.m_oCombatCamera;
			Vector3 v3Reference = getCameraReferencePosition();

			if (m_eCameraTargetDestination == eCameraTargetDestination.Default)
			{
				m_vTargetPosition = v3Reference;
				return;
			}

			if (m_eCameraTargetDestination == eCameraTargetDestination.GameEntity)
			{
				// To get the behaviour of the camera targeting the head, when the camera z position changes, the distance between the target and the camera changes, achieving the "zoom to the character" effect.
				v3Reference.z += 1.5f * m_oEntity.getGameEntities()[0].m_fCharacterHeight / Mathf.Tan(0.7853982f);
			}

			Vector3 v3ScreenPosition = oCamera.WorldToViewportPoint(v3Reference);
			// Viewport centre; the offsets are scaled around this point.
			Vector3 v3ReferenceBase = new Vector3(.5f, .5f);

			Vector3 v3PointWithoutRelativeOffset = v3ScreenPosition - v3ReferenceBase;
			Vector3 v3LocalStablePointWithOffset = v3ReferenceBase + new Vector3(m_fValue_1 * v3PointWithoutRelativeOffset.x, m_fValue_2 * v3PointWithoutRelativeOffset.y);
			Vector3 v3StablePointInRelationToMyCamera = oCamera.ViewportToWorldPoint(new Vector3(v3LocalStablePointWithOffset.x, v3LocalStablePointWithOffset.y, oCamera.nearClipPlane));
            
			m_vTargetPosition = v3StablePointInRelationToMyCamera;
			m_vTargetPosition.x -= oCamera.transform.position.x;
			m_vTargetPosition.y -= oCamera.transform.position.y;
		}

		/// <summary>
		/// ToParty faces every target toward one shared random party member, leaving out followers,
		/// autonomous entities and crystals, and falls back to the crystal when no one is left.
		/// ToXander faces the first entity whose class key is "xander" and does nothing if none
		/// exists. Left and Right set a fixed facing.
		/// </summary>
		private void activateFaceTo()
		{
			if (m_eFaceType == eFacePosition.ToParty)
			{
				List<GameEntity> aoGameEntities = Utils.toList(GameUtils.getEntitiesInParty(CombatManager.Instance.getAllAliveTargets(), false, false));
				// The index advances only when nothing is removed, so the element that shifts into
				// slot i is still checked.
				for (int i = 0; i < aoGameEntities.Count;)
				{
					if (aoGameEntities[i].isFollower() || aoGameEntities[i].isAutonomous() || aoGameEntities[i].isCrystal())
					{
						aoGameEntities.RemoveAt(i);
					}
					else
					{
						i++;
					}
				}

				GameEntity oEntityToFace = null;
				if (aoGameEntities.isNullOrEmpty())
				{
					oEntityToFace = CombatManager.Instance.getCrystal();
				}
				else
				{
					oEntityToFace = RandomUtils.getRandomElement(aoGameEntities, "NODE", "[CinematicEvent] Select entity to face to");
				}

				for (int i = 0; i < m_aoTargets.Count; ++i)
				{
					if (m_aoTargets[i] == null)
					{
						continue;
					}

					CinematicEventUtils.faceToEntity(m_aoTargets[i], oEntityToFace);
				}
			}
			else if (m_eFaceType == eFacePosition.ToXander)
			{
				GameEntity oXander = null;

				foreach (GameEntity oGameEntity in CombatManager.Instance.getAllEntities())
				{
					if (oGameEntity.m_sClassKey == "xander")
					{
						oXander = oGameEntity;
						break;
					}
				}

				if (oXander != null)
				{
					for (int i = 0; i < m_aoTargets.Count; ++i)
					{
						if (m_aoTargets[i] == null)
						{
							continue;
						}

						GameUtils.setFacing(m_aoTargets[i], (Vector2)oXander.transform.position, true);
					}
				}
			}
			else
			{
				for (int i = 0; i < m_aoTargets.Count; ++i)
				{
					if (m_aoTargets[i] == null)
					{
						continue;
					}

					switch (m_eFaceType)
					{
						case eFacePosition.Left: GameUtils.setFacing(m_aoTargets[i], false, true); break;
						case eFacePosition.Right: GameUtils.setFacing(m_aoTargets[i], true, true); break;
					}
				}
			}
		}

		/// <summary>
		/// When showTargetPosition holds and a target transform is set, the targets are moved to it
		/// first; the Party case passes null instead of a single entity. Each target is then
		/// activated and its sprite alpha set to 1 when m_bTrueOrFalse is true and 0 otherwise,
		/// before updateFade runs.
		/// </summary>
		private void activateFade()
		{
			if (showTargetPosition() && m_oTargetPosition != null)
			{
				CinematicEventUtils.repositionTargetTo(m_eTarget == eTarget.Party ? null : m_aoTargets[0], m_oTargetPosition.posXZ());
			}

			for (int i = 0; i < m_aoTargets.Count; ++i)
			{
				if (m_aoTargets[i] == null)
				{
					continue;
				}

				GameEntity oEntity = m_aoTargets[i];
				if (!oEntity.gameObject.activeSelf)
				{
					oEntity.gameObject.SetActive(true);
				}
				if (oEntity.m_oNavMeshColliderParent2)
				{
					oEntity.m_oNavMeshColliderParent2.SetActive(true);
				}
				oEntity.m_oVisual.setSpritesAlphaTo((m_bTrueOrFalse) ? 1 : 0);
			}
		}

		/// <summary>
		/// Only activates spawn targets and their nav mesh collider parents; their alpha is driven
		/// later by updateFade.
		/// </summary>
		private void activateFadeCinematicSpawn()
		{
			for (int i = 0; i < m_aoSpawnModeTargets.Count; i++)
			{
				GameEntity oEntity = m_aoSpawnModeTargets[i].getGameEntity();
				if (!oEntity.gameObject.activeSelf)
				{
					oEntity.gameObject.SetActive(true);
				}
				if (oEntity.m_oNavMeshColliderParent2)
				{
					oEntity.m_oNavMeshColliderParent2.SetActive(true);
				}
			}
		}

		/// <summary>
		/// Spawn targets in Animation mode play their own spawn animation, and Movement-mode
		/// targets get the walking animation.
		/// </summary>
		private void activateAnimationCinematicSpawn()
		{
			for (int i = 0; i < m_aoSpawnModeTargets.Count; i++)
			{
				CinematicSpawnMode oSpawn = m_aoSpawnModeTargets[i];
				if (oSpawn.getSpawnMode() == CinematicSpawnMode.eSpawnMode.Animation)
				{
					oSpawn.playAnim();
				}
			}
			playMovingAnimation(m_aoSpawnModeTargets);
		}

		/// <summary>
		/// Targets are taken out of team 1's members and out of the combat lists.
		/// </summary>
		private void activateRemoveEnemiesFromCombat()
		{
			for (int i = 0; i < m_aoTargets.Count; ++i)
			{
				if (m_aoTargets[i] == null)
				{
					continue;
				}

				GameEntity oEntity = m_aoTargets[i];
				CombatManager.Instance.m_aoTeams[1].removeMember(oEntity);
				CombatManager.Instance.removeActorFromLists(oEntity);
			}
		}

		/// <summary>
		/// These predicates and label getters choose which settings and captions apply to the
		/// current event type.
		/// </summary>
		private bool showBoolValue() => m_eType == eType.Move || m_eType == eType.Statue;
		private string getBoolValueLabel()
		{
			if (m_eType == eType.Move) return "Ignore facing";
			if (m_eType == eType.Statue) return "Instantly";
			return "INVALID_NONE_FOUND";
		}

		private bool showValue1() =>
			(m_eType == eType.CameraZoom) || 
			(m_eType == eType.CameraMovement && m_eCameraTargetDestination != eCameraTargetDestination.Default);

		private bool showValue2() => 
			m_eType == eType.CameraMovement && 
			m_eCameraTargetDestination != eCameraTargetDestination.Default;

		/// <summary>
		/// Types for which m_bTrueOrFalse selects between two opposite actions; a ToReference move
		/// is left out.
		/// </summary>
		private bool hasOpposite() => m_eType switch
		{
			eType.Show => true,
			eType.Fade => true,
			eType.Sleep => true,
			eType.AddInCombat => true,
			eType.Move => m_eMoveType != eMoveType.ToReference,
			eType.Statue => true,
			_ => false
		};

		private string getBoolLabelText() => m_eType switch
		{
			eType.Move => "ForwardsOrBackwards",
			eType.Statue => "StatueOrUnStatue",
			eType.Show => "ShowOrHide",
			eType.Fade => "AppearOrDissappear",
			eType.Sleep => "SleepOrWakeup",
			eType.AddInCombat => "AddOrRemoveFromCombat",
			eType.Damage => "TrueOrFalse",
			eType.Kill => "TrueOrFalse",
			eType.Face => "TrueOrFalse",
			eType.BossDieEvent => "TrueOrFalse",
			eType.FadeScreen => "TrueOrFalse",
			eType.MovePathfinding => "TrueOrFalse",
			eType.RemoveEnemiesFromCombat => "TrueOrFalse",
			eType.EntityAnimation => "TrueOrFalse",
			eType.CameraZoom => "TrueOrFalse",
			eType.CameraMovement => "TrueOrFalse",
			eType.DestroyEntity => "TrueOrFalse",
			_ => "TrueOrFalse"
		};

		/// <summary>
		/// True for ToReference moves and pathfinding moves, and for appearing fades that target
		/// the party or exactly one custom object.
		/// </summary>
		private bool showTargetPosition() =>
			(m_eType == eType.Move && m_eMoveType == eMoveType.ToReference) ||
			m_eType == eType.MovePathfinding ||
			(m_eType == eType.Fade &&
			 	(
				m_bTrueOrFalse && 
				(
					m_eTarget == eTarget.Party ||
					(m_eTarget == eTarget.Custom && m_aoCustomObjects.Count == 1)
				)
				)
			);

		private bool showDuration() => m_eType == eType.Move || m_eType == eType.Fade || m_eType == eType.CameraZoom || m_eType == eType.CameraMovement;
		private bool isMoveType() => m_eType == eType.Move || m_eType == eType.MovePathfinding;
		private bool showAnimationCurve() => m_eType == eType.CameraZoom || m_eType == eType.CameraMovement;
		private bool showCameraDestination() => m_eType == eType.CameraMovement;

		private bool showTargetPick() =>
			m_eType != eType.FadeScreen &&
			m_eType != eType.CameraZoom &&
			m_eType != eType.CameraMovement &&
			m_eTarget != eTarget.EntityReference;

		private bool showEntity() => m_eTarget == eTarget.EntityReference || (m_eType == eType.CameraMovement && m_eCameraTargetDestination == eCameraTargetDestination.GameEntity);

		private string getValue1Label() => m_eType switch
		{
			eType.CameraZoom => "Ortographic size",
			eType.CameraMovement => "X parameter",
			_ => "m_fValue1"
		};

		private string getValue2Label() => m_eType == eType.CameraMovement ? "Y parameter" : "m_fValue2";
		
		/// <summary>
		/// Holds one queued straight-line move: its entity, interpolator, duration, distance and
		/// start delay.
		/// </summary>
		private struct CinematicPath
		{
			private GameEntity m_oEntity;
			private PathInterpolator m_oPathInterpolator;
			private float m_fDuration;
			private float m_fDelay;
			private float m_fDistance;

			public CinematicPath(GameEntity _oEntity,
				PathInterpolator _oPathInpterpolator,
				float _fDuration,
				float _fDistance,
				float _fDelay)
			{
				m_oEntity = _oEntity;
				m_oPathInterpolator = _oPathInpterpolator;
				m_fDuration = _fDuration;
				m_fDistance = _fDistance;
				m_fDelay = _fDelay;
			}

			public GameEntity getEntity() => m_oEntity;
			public PathInterpolator getPathInterpolator() => m_oPathInterpolator;
			public float getDuration() => m_fDuration;
			public float getDelay() => m_fDelay;
			public float getDistance() => m_fDistance;
		}

		/// <summary>
		/// Movement-mode spawn targets switch to the pathfinding animation and start their footstep
		/// loop if they have a pathfinding component.
		/// </summary>
		protected void playMovingAnimation(List<CinematicSpawnMode> _aoSpawnModes)
		{
			for (int i = 0; i < _aoSpawnModes.Count; i++)
			{
				GameEntity gameEntity = _aoSpawnModes[i].getGameEntity();
				if (_aoSpawnModes[i].getSpawnMode() == CinematicSpawnMode.eSpawnMode.Movement)
				{
					gameEntity.m_oVisual.playAnimation(gameEntity.m_oVisual.m_sAnimationPathfinding);
					gameEntity.m_oPathfinding?.playFootstepLoop();
				}
			}
		}

		/// <summary>
		/// Steps each unfinished pathfinding move once per frame.
		/// </summary>
		private void updateMovePathfinding()
		{
			for (int i = 0; i < m_aoPathfindingMove.Length; ++i)
			{
				if(m_aoPathfindingMove[i] == null || m_aoPathfindingMove[i].IsFinished())
					continue;
				
				m_aoPathfindingMove[i].moveWithPathfinding();
			}
		}
		/// <summary>
		/// Null slots and finished moves count as done, so an empty array also returns true.
		/// </summary>
		private bool areAllPathfindingFinished()
		{
			for (int i = 0; i < m_aoPathfindingMove.Length; ++i)
			{
				if(m_aoPathfindingMove[i] == null || m_aoPathfindingMove[i].IsFinished())
					continue;

				return false;
			}

			return true;
		}
		/// <summary>
		/// Uses the current SubScene if it is the main one; otherwise it searches every SubScene,
		/// inactive ones included, and takes the first main one. First() throws when none exists.
		/// Nav mesh obstacles are turned off while destinations are computed and then set back to
		/// their earlier state.
		/// </summary>
		private void activateMovePathfinding()
		{
			m_aoPathfindingMove = new PathfindingMove[m_aoTargets.Count];
			int i = 0;
			SubScene oSubscene = SubScene.m_oCurrent;
			if (oSubscene == null || !oSubscene.m_bMainSubScene)
			{
				oSubscene = FindObjectsByType<SubScene>(FindObjectsInactive.Include, FindObjectsSortMode.None).Where((SubScene oScene) => oScene.m_bMainSubScene).First();
			}
			m_vTargetPosition = CinematicEventUtils.getPartyValidPosition(m_oTargetPosition.posXZ());

			// Indexed like m_aoTargets; null targets leave their slot false.
			bool[] abNavMeshWasEnabled = new bool[m_aoTargets.Count];
			for (int j = 0; j < m_aoTargets.Count; ++j)
			{
				if (m_aoTargets[j] == null)
				{
					continue;
				}

				GameEntity oEntity = m_aoTargets[j];
				abNavMeshWasEnabled[j] = oEntity.m_oCombat.isNavMeshEnabled();
				oEntity.m_oCombat.enableNavMeshObstacle(false, false, false);
			}

			// With Custom targets only the first target moves, straight to m_oTargetPosition.
			if (m_eTarget == eTarget.Custom)
			{
				if (m_aoTargets[0] != null)
				{
					m_aoPathfindingMove[0] = new PathfindingMove(m_aoTargets[0], m_oTargetPosition.transform.posXZ(), m_fSpeed);
				}
			}
			else
			{
				// Each entity's destination is its formation slot around the validated target: the
				// team parent is placed at the target, the entity at its formation offset, and its
				// world XZ is read. The parent is then set to the subscene's spawn point and the
				// entity's local position is put back. The index i advances only for non-null
				// targets, so moves are packed at the front.
				for (int j = 0; j < m_aoTargets.Count; ++j)
				{
					if (m_aoTargets[j] == null)
					{
						continue;
					}

					GameEntity oEntity = m_aoTargets[j];
					Vector3 v3Position = oEntity.transform.localPosition;
					CombatManager.Instance.m_aoTeams[0].m_oEntitiesParent.transform.position = m_vTargetPosition.toVector3xz();
					oEntity.transform.localPosition = oEntity.m_oCharacter.m_vFormationPosition.toVector3xz();

					Vector2 vPosition = oEntity.transform.posXZ();

					CombatManager.Instance.m_aoTeams[0].m_oEntitiesParent.transform.position = oSubscene.m_oHumanTeamSpawnPointGeneric.position;
					oEntity.transform.localPosition = v3Position;

					m_aoPathfindingMove[i] = new PathfindingMove(oEntity, vPosition, m_fSpeed);
					i++;
				}
			}

			for (int j = 0; j < m_aoTargets.Count; ++j)
			{
				if (m_aoTargets[j] == null)
				{
					continue;
				}

				m_aoTargets[j].m_oCombat.enableNavMeshObstacle(abNavMeshWasEnabled[j], false, false);
			}
		}

		/// <summary>
		/// A target's fade starts once the shared time passes its own delay and is fed the time
		/// since then; for example a delay of 0.5 at time 0.8 gives 0.3. Spawn targets always fade
		/// in, using their own fade duration.
		/// </summary>
		private void updateFade(float _fTimePassed)
		{
			for (int i = 0; i < m_aoTargets.Count; ++i)
			{
				if (m_aoTargets[i] == null)
				{
					continue;
				}

				GameEntity oEntity = m_aoTargets[i];
				float fDelay = m_dEntityIDToDelay[oEntity.InstanceID];
				float fDuration = m_dEntityIDToDuration[oEntity.InstanceID];

				if (_fTimePassed > fDelay)
				{
					CinematicEventUtils.updateFade(oEntity, _fTimePassed - fDelay, fDuration, m_bTrueOrFalse);
				}
			}

			for (int i = 0; i < m_aoSpawnModeTargets.Count; i++)
			{
				CinematicSpawnMode oSpawnMode = m_aoSpawnModeTargets[i];
				GameEntity gameEntity = m_aoSpawnModeTargets[i].getGameEntity();
				float fDelay = m_dEntityIDToDelay[gameEntity.InstanceID];

				if (_fTimePassed > fDelay)
				{
					CinematicEventUtils.updateFade(gameEntity, _fTimePassed - fDelay, oSpawnMode.getFadeDuration(), true);
				}
			}
		}

		/// <summary>
		/// Uses its own Time.deltaTime timer rather than the shared clock. Example with a start
		/// size of 5, m_fValue_1 of 3, a duration of 2 and a linear curve: at 1 second the size is
		/// 4. Past the duration it snaps to exactly m_fValue_1 and marks the event finished.
		/// </summary>
		private void updateCameraZoom()
		{
			m_fTime += Time.deltaTime;
			float v = m_fInitial + (m_fValue_1 - m_fInitial) * m_oAnimationCurve.Evaluate(m_fTime / m_fDuration);
			if (m_fTime > m_fDuration)
			{
				v = m_fValue_1;
				m_bFinished = true;
			}
			GameplayManager.Instance.m_oCombatCamera.orthographicSize = v;
		}

		/// <summary>
		/// Interpolates x and y along the curve and keeps the camera's current z. Past the duration
		/// it lands exactly on the target and marks the event finished.
		/// </summary>
		private void updateCameraMovement()
		{
			m_fTime += Time.deltaTime;
			Vector3 position = Vector3.zero;
			if (m_fTime < m_fDuration)
			{
				position = m_vInitialPosition + (m_vTargetPosition - m_vInitialPosition) * m_oAnimationCurve.Evaluate(m_fTime / m_fDuration);
			}
			else
			{
				position = m_vTargetPosition;
				m_bFinished = true;
			}
			position.z = GameplayManager.Instance.m_oCombatCameraTransform.transform.position.z;
			GameplayManager.Instance.m_oCombatCameraTransform.position = position;
		}

		/// <summary>
		/// Each path starts once the shared time passes its delay. Speed is distance divided by
		/// duration, so 2 units over 0.5 seconds moves 4 units per second. When under 0.0001
		/// remains, the entity snaps to the end point, its local position is truncated, the nav
		/// mesh is synced, it goes idle, and the path is removed.
		/// </summary>
		private void updateMove(float _fTimePassed)
		{
			for (int i = 0; i < m_aoCinematicPaths.Count; ++i)
			{
				CinematicPath oCinematicPath = m_aoCinematicPaths[i];

				if (_fTimePassed > oCinematicPath.getDelay())
				{
					PathInterpolator oMoveInterpolator = oCinematicPath.getPathInterpolator();
					GameEntity oEntity = oCinematicPath.getEntity();

					// A distance of zero means this is the path's first moving frame, so the walk
					// animation and footsteps start only once.
					if (oMoveInterpolator.distance == 0)
					{
						oEntity.m_oVisual.playAnimation(oEntity.m_oVisual.m_sAnimationPathfinding);
						oEntity.m_oPathfinding?.playFootstepLoop();
					}

					float fStep = oCinematicPath.getDistance() / oCinematicPath.getDuration();
					oMoveInterpolator.distance += fStep * Time.deltaTime;
					
					bool bFinished = oMoveInterpolator.remainingDistance < 0.0001f;
					Vector2 vNewPosition = bFinished ? oMoveInterpolator.endPoint : oMoveInterpolator.position;
					if (!m_bValue)
					{
						oEntity.m_vFacingTo = vNewPosition;
						GameUtils.setCalculatedFacing(oEntity, false);
					}

					if (bFinished)
					{
						oEntity.setPosition(vNewPosition);
						oEntity.truncateLocalPosition();

						if (oEntity.m_oCombat != null)
						{
							oEntity.m_oCombat.setNavmeshPosition(oEntity.getPosition(), false);
						}
					}
					else
					{
						oEntity.setPosition(vNewPosition);
						if (oEntity.m_oCombat != null)
						{
							oEntity.m_oCombat.setNavmeshPosition(vNewPosition, false);
						}
					}

					// UI anchors are told to recompute every frame an entity moves.
					SceneSingleton<UIPositionerManager>.Instance.needsToRecalculatePositions();

					if (bFinished)
					{
						oEntity.m_oVisual.playAnimationIdle(0f);
						m_aoCinematicPaths.RemoveAt(i);
						// Steps the index back so the element that shifts into the removed slot is
						// not skipped.
						i--;
					}
				}
			}
		}

		/// <summary>
		/// Every spawn target must first outlast its own duration. Fade then waits for the largest
		/// delay plus duration, Move for an empty path list, and MovePathfinding for every move to
		/// finish. Every other type, camera types included, ends once the shared time exceeds
		/// m_fDuration, unless its update has already set m_bFinished.
		/// </summary>
		private bool checkFinishedEvent(float _fTimePassed)
		{
			for (int i = 0; i < m_aoSpawnModeTargets.Count; i++)
			{
				if (_fTimePassed < m_aoSpawnModeTargets[i].getDuration())
				{
					return false;
				}
			}

			if (m_eType == eType.Fade)
			{
				for (int i = 0; i < m_aoTargets.Count; ++i)
				{
					if (m_aoTargets[i] == null)
					{
						continue;
					}

					float fDelay = m_dEntityIDToDelay[m_aoTargets[i].InstanceID];

					if (_fTimePassed < fDelay + m_dEntityIDToDuration[m_aoTargets[i].InstanceID])
					{
						return false;
					}
				}
				return true;
			}

			if (m_eType == eType.Move)
			{
				return m_aoCinematicPaths.isNullOrEmpty();
			}

			if(m_eType == eType.MovePathfinding)
			{
				return this.areAllPathfindingFinished();
			}

			return _fTimePassed > m_fDuration;
		}

		private void setEntityDelays()
		{
			// Both loops use Dictionary.Add, so each target needs a distinct InstanceID; a
			// duplicate key throws.
			m_dEntityIDToDelay.Clear();

			for (int i = 0; i < m_aoTargets.Count; ++i)
			{
				if (m_aoTargets[i] == null)
				{
					continue;
				}

				float fDelay = RandomUtils.range("NODE", m_vDelay.x, m_vDelay.y, "[CinematicEvent] Target delay");
				m_dEntityIDToDelay.Add(m_aoTargets[i].InstanceID, fDelay);
			}

			for (int i = 0; i < m_aoSpawnModeTargets.Count; i++)
			{
				float fDelay = RandomUtils.range("NODE", m_vDelay.x, m_vDelay.y, "[CinematicEvent] Spawn mode target delay");
				m_dEntityIDToDelay.Add(m_aoSpawnModeTargets[i].getGameEntity().InstanceID, fDelay);
			}
		}

		/// <summary>
		/// Resolves the targets in this order: the referenced entity or
		/// CinematicEventUtils.getEntities, then the Random pick, then removal of excepted objects,
		/// then for spawn events the split-off of CinematicSpawnMode holders. Because the pick
		/// comes before the exceptions, a randomly chosen excepted target leaves the list empty.
		/// </summary>
		private void setEntityTargets()
		{
			m_aoTargets.Clear();
			m_aoSpawnModeTargets.Clear();

			if (m_eTarget == eTarget.EntityReference)
			{
				m_aoTargets.Add(m_oEntity.getGameEntities()[0]);
				return;
			}

			m_aoTargets.AddRange(CinematicEventUtils.getEntities(m_eTarget, m_aoCustomObjects, m_bIncludeFollowers, m_bIncludeCrystal));
			if (m_eTargetPick == eTargetPick.Random)
			{
				if (m_aoTargets.Count > 0)
				{
					// Keeps only the randomly chosen element, leaving one target.
					m_aoTargets.removeAllExcept(RandomUtils.getRandomElement(m_aoTargets, "NODE", "[CinematicEvent] Select target"));
				}
			}

			for (int i = 0; i < m_aoTargets.Count; ++i)
			{
				if (m_aoTargets[i] == null)
				{
					continue;
				}

				if (m_aoExceptObjects.Contains(m_aoTargets[i].gameObject))
				{
					m_aoTargets.RemoveAt(i);
					i--;
				}
			}

			if (m_bIsSpawn)
			{
				for (int i = 0; i < m_aoTargets.Count; ++i)
				{
					if (m_aoTargets[i] == null)
					{
						continue;
					}

					CinematicSpawnMode oCinematicSpawnMode = m_aoTargets[i].GetComponent<CinematicSpawnMode>();
					if (oCinematicSpawnMode != null)
					{
						m_aoSpawnModeTargets.Add(oCinematicSpawnMode);
						m_aoTargets.RemoveAt(i);
						i--;
					}
				}
			}
		}

		/// <summary>
		/// With Random, each target gets its own draw; otherwise every target gets m_fDuration.
		/// </summary>
		private void setEntityDurations()
		{
			for (int i = 0; i < m_aoTargets.Count; ++i)
			{
				if (m_aoTargets[i] == null)
				{
					continue;
				}

				if (m_eDuration == eDuration.Random)
				{
					m_dEntityIDToDuration[m_aoTargets[i].InstanceID] = RandomUtils.range("NODE", m_vDuration.x, m_vDuration.y, "[CinematicEvent] Durations");
				}
				else
				{
					m_dEntityIDToDuration[m_aoTargets[i].InstanceID] = m_fDuration;
				}
			}
		}

		/// <summary>
		/// Caches the animator found under the first entity's character visual, searching inactive
		/// children too, when that entity exists and is not destroyed.
		/// </summary>
		void getAnimator()
		{
			if (m_oEntity != null)
			{
				GameEntity[] aoGameEntities = m_oEntity.getGameEntities();
				if (!aoGameEntities.isNullOrEmpty() && !aoGameEntities[0].isNullOrDestroyed())
				{
					m_oAnimator = (!aoGameEntities.isNullOrEmpty()) ? aoGameEntities[0].m_oCharacterVisual.GetComponentInChildren<Animator>(true) : null;
				}
			}
		}
	}

	/// <summary>
	/// Extra time to wait after every event has finished; any positive value also stops the
	/// behavior from finishing during activate.
	/// </summary>
	public float m_fWaitDurationWhenFinished;
	/// <summary>
	/// Time to wait after activation before the events fire; zero fires them inside activate.
	/// </summary>
	[SerializeField, Range(0, 10)] private float m_fWaitDurationOnStart;
	/// <summary>
	/// Delay range handed to every event for its per-target random delays.
	/// </summary>
	public Vector2 m_vInitialDelay;
	[SerializeField] private bool m_bShowInDialogueOption = false;

	public List<Event> m_aoEvents = new List<Event>();

	/// <summary>
	/// Shared clock passed to every event's update, counted from the moment the events were
	/// activated.
	/// </summary>
	float m_fTimePassed;
	/// <summary>
	/// Counts the start wait first, is reset when the events fire, and then counts the end wait.
	/// </summary>
	float m_fWaitTimePassed;
	bool m_bHaveEventsBeenActivated;
	/// <summary>
	/// Resets both clocks, puts Fade events first, and fires every event immediately when there is
	/// no start wait; otherwise update fires them later.
	/// </summary>
	public override void activate()
	{
		base.activate();

		m_fTimePassed = 0;
		m_fWaitTimePassed = 0.0f;

		// List.Sort is not a stable sort, so the relative order of events the comparer treats as
		// equal is not guaranteed.
		m_aoEvents.Sort(sort);
		if (m_fWaitDurationOnStart <= 0.0f)
		{
			m_bHaveEventsBeenActivated = true;
			bool bActivateUpdateSpawn = false;
			// Only events up to and including the first spawn event receive true. For example,
			// with a non-spawn A, then spawn B and spawn C: A and B get true and C gets false, and
			// A ignores the flag because it is not a spawn event.
			for (int i = 0; i < m_aoEvents.Count; i++)
			{
				m_aoEvents[i].activate(!bActivateUpdateSpawn, m_vInitialDelay);
				if (!bActivateUpdateSpawn)
					bActivateUpdateSpawn = m_aoEvents[i].getIsSpawn();
			}
			m_bFinished = isFinishedInActivate();
		}
	}

	/// <summary>
	/// Comparer that puts Fade events before all others and treats every other pair as equal.
	/// </summary>
	private int sort(Event _o, Event _u)
	{
		if (_o.m_eType == Event.eType.Fade && _u.m_eType != Event.eType.Fade) return -1;
		if (_o.m_eType != Event.eType.Fade && _u.m_eType == Event.eType.Fade) return 1;
		return 0;
	}

	/// <summary>
	/// Reports whether at least one event has the given type.
	/// </summary>
	private bool anyEventWithType(Event.eType _eType)
	{
		for (int i = 0; i < m_aoEvents.Count; ++i)
		{
			if (m_aoEvents[i].m_eType == _eType)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Before activation it counts the start wait and fires the events once that wait is exceeded.
	/// After activation it advances the shared clock, updates every event each frame, and once all
	/// of them report finished counts the end wait before setting m_bFinished.
	/// </summary>
	public override void update()
	{
		base.update();
		if (!m_bHaveEventsBeenActivated)
		{
			m_fWaitTimePassed += Time.deltaTime;

			if (m_fWaitTimePassed > m_fWaitDurationOnStart)
			{
				m_bHaveEventsBeenActivated = true;
				m_fWaitTimePassed = 0.0f;
				bool bActivateUpdateSpawn = false;
				for (int i = 0; i < m_aoEvents.Count; i++)
				{
					m_aoEvents[i].activate(!bActivateUpdateSpawn, m_vInitialDelay);
					if (!bActivateUpdateSpawn)
						bActivateUpdateSpawn = m_aoEvents[i].getIsSpawn();
				}
				m_bFinished = isFinishedInActivate();
			}
		}
		else
		{
			m_fTimePassed += Time.deltaTime;

			bool bFinished = true;
			// Every event is updated each frame; finished ones return true immediately, so there
			// is no need to skip them.
			for (int i = 0; i < m_aoEvents.Count; ++i)
			{
				if (!m_aoEvents[i].update(m_fTimePassed))
				{
					bFinished = false;
				}
			}

			if (bFinished)
			{
				m_fWaitTimePassed += Time.deltaTime;

				// The comparison is strict, so a zero wait still finishes on the first frame after
				// all events are done.
				if (m_fWaitTimePassed > m_fWaitDurationWhenFinished)
				{
					m_bFinished = true;
				}
			}
		}
	}

	public override void deactivate()
	{
		base.deactivate();
	}

	/// <summary>
	/// The behavior can finish inside activate only when there is no end wait and no event of a
	/// continuous type; one Move among instant events keeps it running.
	/// </summary>
	private bool isFinishedInActivate()
	{
		if (m_fWaitDurationWhenFinished > 0)
		{
			return false;
		}

		bool bFinished = true;

		for (int i = 0; i < m_aoEvents.Count; ++i)
		{

			switch (m_aoEvents[i].m_eType)
			{
				case Event.eType.Move: bFinished = false; break;
				case Event.eType.Fade: bFinished = false; break;
				case Event.eType.MovePathfinding: bFinished = false; break;
				case Event.eType.CameraMovement: bFinished = false; break;
				case Event.eType.CameraZoom: bFinished = false; break;
			}
		}

		return bFinished;
	}

	public bool getShowInDialogueOption() => m_bShowInDialogueOption;
}
