/*
 * Records player actions during combat and plays them back later as a replay. While recording,
 * AddAction appends actions, skipping AI turns in combat and any repeat of the last stored action.
 * startRecording runs at combat start through the listener added in OnEnable; it clears the list
 * and saves the NODE random seed. In reproduce mode it instead writes the stored seed back.
 * Playback starts from play or from the replay button. Update then calls playNextAction whenever
 * isWaiting reports the game is idle, and that call runs the front action and removes it once
 * doAction returns true. Recording and playback share the same action list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace RiftAnalytics {
	public class CombatReplayManager : SceneSingleton<CombatReplayManager> {
		[SerializeField]
		private int m_iSeed = -1;
		/// <summary>
		/// SerializeReference keeps each element's concrete Action subtype when the list is
		/// serialized, so every action keeps its own fields.
		/// </summary>
		[SerializeReference]
		private List<Action> m_aoActions = new List<Action>();
		private bool m_bIsPlaying;
		[SerializeField]
		private bool m_bIsRecording = true;
		[SerializeField]
		private bool m_bIsRecordingEnabled = true;
		[SerializeField]
		private bool m_bReproduceCombat = false;
		private bool m_bIsAutoPlay = false;
		private Action m_oCurrentAction;
		/// <summary>
		/// Seconds spent waiting on the current action. It is reset per action and compared with
		/// the action's Delay in isWaiting.
		/// </summary>
		private float m_fTime;
		private CursorTarget m_oReplayButton;
		private bool m_bIsAnomalous = false;
		private bool m_bHasInitializeData;
		private bool m_bIsSimulatingCampfire = false;
		private float m_fProgression;

		/// <summary>
		/// Overrides the inspector value, so recording is on at scene start until
		/// IsRecordingEnabled turns it off.
		/// </summary>
		private void Start() {
			this.m_bIsRecordingEnabled = true;
		}

		public void onlyPlayNextAction() {
			this.m_bIsAutoPlay = false;
			this.playNextAction();
		}

		/// <summary>
		/// Runs the front action. If doAction returns false, the action stays at the front and is
		/// tried again on the next call. An empty list ends playback and auto play.
		/// </summary>
		public void playNextAction() {
			this.m_bIsPlaying = true;

			if (Utils.isNullOrEmpty(this.m_aoActions)) {
				this.m_bIsPlaying = false;
				this.m_oCurrentAction = null;
				this.m_bIsAutoPlay = false;

				return;
			}

			this.m_fTime = 0.0f;
			this.m_oCurrentAction = this.m_aoActions[0];

			// during custom move the skill can be canceled
			// which leads to AOE not updating positions
			this.checkIfActiveSkill();

			if (this.m_oCurrentAction.doAction()) {
				this.m_aoActions.RemoveAt(0);
			}
		}

		/// <summary>
		/// When the next action moves an entity that still has an active skill, this puts a
		/// CancelSkillAction in front of the move and makes it the current action. The cancel
		/// targets the last step target that is active and unfinished, so the move itself runs on a
		/// later call.
		/// </summary>
		private void checkIfActiveSkill() {
			if (this.m_oCurrentAction.GetType() == typeof(PerformMovementToLocationAction)) {
				GameEntity oEntity = CombatManager.Instance.getAllEntities()[((this.m_oCurrentAction as PerformMovementToLocationAction).PerformerIndex)];
				if (oEntity.m_oSkills.m_oActiveSkill != null) {
					StepTarget[] asTargets = oEntity.m_oSkills.m_oActiveSkill.getStepTargets();
					CancelSkillAction oCancelAction = null;
					for (int i = 0; i < asTargets.Length; ++i) {
						StepTarget oTarget = asTargets[i];
						if(oTarget.isActiveAndEnabled && !oTarget.m_bFinished) {
							oCancelAction = new CancelSkillAction(oTarget);
						}
					} // for

					if (oCancelAction != null) {
						this.m_aoActions.Insert(0, oCancelAction);
						this.m_oCurrentAction = oCancelAction;
					}
				}
			}
		}

		public void play() {
			this.m_bIsPlaying = true;
			this.m_bIsAutoPlay = true;
			this.playNextAction();
		}

		/// <summary>
		/// Collapses runs of consecutive EndTurnAction entries into one: it deletes the earlier
		/// entry and does not advance i. Example: [Move, End, End, End, Skill] becomes [Move, End,
		/// Skill].
		/// </summary>
		public void setActions(Action[] _aoActions) {
			List<Action> aoListActions = new List<Action>(_aoActions);
			int i = 0;
			while (i < aoListActions.Count - 1) {
				Action oAction = aoListActions[i];
				Action oNextAction = aoListActions[i + 1];

				if (oAction.GetType() == typeof(EndTurnAction) && oNextAction.GetType() == typeof(EndTurnAction)) {
					aoListActions.RemoveAt(i);
				} else {
					i += 1;
				}
			} // while

			this.m_aoActions = new List<Action>(aoListActions);
		} // setActions

		/// <summary>
		/// Subscribes only if CombatManager exists at enable time.
		/// </summary>
		private void OnEnable() {
			if(CombatManager.Instance == null) { return; }
			CombatManager.Instance.OnCombatStartedReplayEvent.AddListener(this.startRecording);
		}

		private void OnDisable() {
			if (CombatManager.isNull()) { return; }
			CombatManager.Instance.OnCombatStartedReplayEvent.RemoveListener(this.startRecording);
		}

		public int Seed {
			get => this.m_iSeed;
			set => this.m_iSeed = value;
		}

		public Action[] Actions => this.m_aoActions.ToArray();

		public bool IsPlaying => this.m_bIsPlaying;

		/// <summary>
		/// Reading IsDone also advances the wait timer, because isWaiting adds Time.deltaTime.
		/// </summary>
		public bool IsDone => Utils.isNullOrEmpty(this.m_aoActions) && !this.isWaiting();

		/// <summary>
		/// The replay button is checked every frame, even while not playing, so that pressing it
		/// can start playback.
		/// </summary>
		private void Update() {
			this.checkReplayButtonPressed();

			if (!this.m_bIsPlaying) {
				return;
			}

			// With auto play off, actions advance only through onlyPlayNextAction.
			if (!this.isWaiting() && this.m_bIsAutoPlay) {
				this.playNextAction();
			}
		}

		private void checkReplayButtonPressed() {
			CursorTarget oReplayButton = this.getReplayButton();
			
			if(oReplayButton == null) {
				return;
			}

			if (CursorManager.TargetClicked == oReplayButton) {
				this.play();
				GameplayManager.Instance.getGameobject("replay_button").SetActive(false);
				GameplayManager.Instance.getGameobject("end_turn_button").GetComponentInChildren<CursorTarget>(true).gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Returns true while playback must hold back. That is the case while paths are being
		/// computed, while the team is missing, is an AI team or has pressed end turn, while an
		/// entity is still acting (unless its skill is a multiturn skill that is thinking), or
		/// while a new selection is needed. Only when every check passes does it add Time.deltaTime
		/// to m_fTime, so the action's Delay counts only idle time.
		/// </summary>
		public bool isWaiting() {
			if (PathfindingManager.Instance.isAnyEntityCalculatingPaths()) {
				return true;
			}

			if(this.m_oCurrentAction == null) {
				return false;
			}

			Team oTeam = CombatManager.Instance.getCurrentTeam();
			if (oTeam == null) {
				return true;
			}

			if (!oTeam.m_bHumanTeam) {
				return true;
			}

			if (oTeam.hasPressedEndTurn()) {
				return true;
			}

			if (PathfindingManager.Instance.isAnyEntityCalculatingPaths()) {
				return true;
			}

			if (!CombatManager.Instance.isActingFinished(false)) {
				Skill oSkill = CombatManager.Instance.getEntityActing(false).m_oSkills.m_oActiveSkill;
				if (Utils.isNull(oSkill) || !oSkill.isMultiturnSkill() || !oSkill.isThinking()) {
					return true;
				}
			}
		
			// The selection check is skipped while simulating a campfire with no actions left.
			if(!(this.m_bIsSimulatingCampfire && Utils.isNullOrEmpty(this.m_aoActions))) {
				if (CombatManager.Instance.getCurrentTeam().isNewSelectionNeeded()) {
					return true;
				}
			}

			this.m_fTime += Time.deltaTime;
			// Example: a Delay of 0.5 at 60 fps takes about 30 idle calls.
			if (this.m_fTime < this.m_oCurrentAction.Delay) {
				return true;
			}
			
			return false;
		}

		public void initializeReplay(int _iSeed, Action[] _aoActions) {
			this.m_iSeed = _iSeed;
			this.setActions(_aoActions);
		}

		public void stopReplay() {
			this.m_bIsPlaying = false;
		}

		/// <summary>
		/// Ignores the action when recording is disabled or stopped, when reproducing a combat, or
		/// during an AI turn in combat.
		/// </summary>
		public void AddAction(Action _oAction) {
			if (!this.m_bIsRecordingEnabled) {
				return;
			}

			if (!this.m_bIsRecording) {
				return;
			}

			if (this.m_bReproduceCombat) {
				return;
			}

			if(CombatManager.Instance.isInCombat() && !CombatManager.Instance.getCurrentTeam().m_bHumanTeam) {
				return;
			}

			// An action equal by == to the last stored one is not added again.
			if (!(this.m_aoActions.Count > 0 && _oAction == this.m_aoActions[this.m_aoActions.Count - 1]))
				this.m_aoActions.Add(_oAction);
		}

		public void startRecording() {
			if (this.m_bReproduceCombat) {
				// In reproduce mode the NODE random source starts from the stored seed, and
				// nothing is recorded.
				RandomUtils.getRandoms()["NODE"].m_iSeed = this.m_iSeed;
				return;
			}

			if (!this.m_bIsRecordingEnabled) {
				return;
			}

			this.m_aoActions.Clear();
			this.m_iSeed = RandomUtils.getRandoms()["NODE"].m_iSeed;
			this.m_bIsRecording = true;
		}

		public void stopRecording() {
			this.m_bIsRecording = false;
			// Puts the seed back to -1, the field's default.
			this.m_iSeed = -1;
		}

		public void clearActions() {
			this.m_aoActions.Clear();
		}

		public bool IsRecordingEnabled {
			set => this.m_bIsRecordingEnabled = value;
		}

		/// <summary>
		/// Looks up the button's CursorTarget and caches it. Until it is found, the lookup repeats
		/// on each call, since GameplayManager or the button may be null.
		/// </summary>
		private CursorTarget getReplayButton() {
			if (this.m_oReplayButton == null && GameplayManager.Instance != null) {
				GameObject oReplayButton = GameplayManager.Instance.getGameobject("replay_button");
				if (oReplayButton != null) {
					this.m_oReplayButton = oReplayButton.GetComponentInChildren<CursorTarget>();
				}
			}

			return this.m_oReplayButton;
		}

		public void setProgression(float _fProgression) {
			this.m_fProgression = _fProgression;
		}

		public float getProgression() {
			return this.m_fProgression;
		}

		public bool IsAnomalous {
			get => this.m_bIsAnomalous;
			set => this.m_bIsAnomalous = value;
		}

		public bool ReproduceCombat => this.m_bReproduceCombat;

		public bool HasInitializeData {
			get => this.m_bHasInitializeData;
			set => this.m_bHasInitializeData = value;
		}

		public bool IsSimulatingCampfire {
			get => this.m_bIsSimulatingCampfire;
			set => this.m_bIsSimulatingCampfire = value;
		}
	}
}
