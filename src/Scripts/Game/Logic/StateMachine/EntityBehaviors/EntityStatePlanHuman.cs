/*
 * Plans a human-controlled combat entity's turn by choosing between activating a skill and
 * planning a move. Each update first waits until the pathfinding manager accepts a request, then
 * filters and pre-previews the skills once. It then reads number shortcuts, gamepad buttons and
 * clicks. While previewing a move, the path from the last committed waypoint to the floor cursor
 * is recomputed every frame and appended to a copy of the committed path. That copy is drawn,
 * costed in action points and used to preview skills. Accepting either commits the segment as a
 * waypoint or passes the whole path to the pathfinding state; the gamepad selection is static and
 * shared by all instances.
 */
using RiftAnalytics;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class EntityStatePlanHuman : EntityBehavior
{
	/// <summary>
	/// Latest path from the last committed waypoint to the cursor. Its first point repeats that
	/// waypoint, so only elements from index 1 are ever appended.
	/// </summary>
	private List<Vector2> m_avSegment = new List<Vector2>();
	/// <summary>
	/// Committed waypoints. Index 0 is the entity's position, set in activate, so Count &gt; 1
	/// means at least one intermediate segment was committed.
	/// </summary>
	private List<Vector2> m_avFullPath = new List<Vector2>();
	private Vector2 m_vCursor;

	private bool m_bPreviewingPathfinding = false;
	private bool m_bClickedForEnteringPathfinding = false;

	[SerializeField]
	private EntityStatePathfinding m_oEntityStatePathfinding;

	/// <summary>
	/// Stays true until the one-time skill setup in update runs, and is set back to true whenever a
	/// pathfinding request is refused, so the setup runs again.
	/// </summary>
	private bool m_bWaitForPaths = true;

	[NonSerialized]
	public PathLine m_oUILinePool;

	private List<Skill> m_aoSkills;
	private List<PassiveSkill> m_aoPassiveSkills;

	public static IActionSelectable m_oSkillSelectedWithGamepad = null;
	public static bool m_bShowPrePreview;

	/// <summary>
	/// update overwrites m_vCursor from the floor cursor before using it, so a value set here only
	/// counts for a tryMoving call made between updates.
	/// </summary>
	public Vector2 Cursor
	{
		set
		{
			m_vCursor = value;
		}
	}

	/// <summary>
	/// Resets the planning flags and caches the skill lists, which update filters later. It also
	/// seeds the committed path with the entity's current XZ position.
	/// </summary>
	public override void activate()
	{
		base.activate();

		m_bClickedForEnteringPathfinding = false;
		m_bShowPrePreview = true;
		resetGamepadSkillSelected(true);

		m_bPreviewingPathfinding = false;
		m_bWaitForPaths = true;

		m_aoSkills = Entity.m_oSkills.getSkills(true);
		m_aoPassiveSkills = Entity.m_oSkills.getPassivesSkills(true);

		SceneSingleton<CombatUI>.Instance.hideActions();
		m_avFullPath.Clear();
		// This anchor point is kept by cancelCustomPath and is the start of the first segment.
		m_avFullPath.Add(Utils.posXZ(Entity));
	}

	/// <summary>
	/// Order matters: previews from the last frame are cleared, input may select a skill or change
	/// mode, and only then is the path recalculated and previewed.
	/// </summary>
	public override void update()
	{
		using StateChangeCollapse.StateChangeCollapseContext.AutoScope scope = SceneSingleton<StateChangeCollapse.StateChangeCollapseContext>.Instance.auto();

		// Ensure we can run pathfinding stuff for now before we continue.
		if (!SceneSingleton<PathfindingManager>.Instance.tryRequestPathfinding(Entity))
		{
			// Forces the skill setup below to run again on the next frame that is granted
			// pathfinding.
			m_bWaitForPaths = true;
			return;
		}

		// Here we enabled the nav mesh obstacle that allows for nice self collision preview
		// while not messing up other aspects of the game
		if (m_bWaitForPaths)
		{
			// Removing while iterating relies on i-- so the element shifted into slot i is not
			// skipped. The AP budget is min(left + skill-conditioned, limit); for example, 4 left,
			// 1 conditioned and a limit of 3 gives 3.
			for (int i = 0; i < m_aoSkills.Count; i++)
			{
				var oSkill = m_aoSkills[i];
				oSkill.setIsAI(false);
				oSkill.calculateIfAvailable(Mathf.Min(Entity.m_oCombat.getActionPointsLeft() + Entity.m_oCombat.getSkillConditionedAPs(oSkill), Entity.getLimitedAps()));

				// CHANGED due to energized fighters having Skills with the bInterruptionnSkill = true
				// which have always considered unavailable
				if (oSkill.isConditionUnMetAndCannotBeShownInUI() || oSkill.m_bInterruptionSkill)
				{
					SceneSingleton<CombatUI>.Instance.removeAction(oSkill);
					m_aoSkills.RemoveAt(i);
					i--;
				}

				oSkill.setupForPrePreview();
			}
			m_bWaitForPaths = false;
			SceneSingleton<CombatUI>.Instance.showActions(true);

			// If this leaves nav mesh changes pending, the frame ends here. m_bWaitForPaths is
			// already false, so the next frame goes straight to input handling.
			Entity.m_oCombat.enableNavMeshObstacle(false);

			if (SceneSingleton<PathfindingManager>.Instance.getNavMeshObstaclesHavePendingChanges())
			{
				return;
			}
		}

		// Clears the previews from the previous frame so calculatePath can rebuild them from
		// scratch.
		if (m_bPreviewingPathfinding)
		{
			GameUtils.resetPreviewAffectedEntities(false);
			SceneSingleton<ZoneManager>.Instance.resetPreviewedZones();
			StateMachineSingleton<CombatManager>.Instance.resetCombatSkillsPreviews();
		}

		bool bAddIntermediatePoint = GameUtils.isPressingAddIntermediatePoint();

		bool bSkillUsed = false;

		m_vCursor = SceneSingleton<CursorManager>.Instance.getCursorInFloor();

		// Number keys up to this count belong to the move action, so skill i listens on UINum(i +
		// 1 + count). With one shortcut, skill 0 is UINum2.
		var iNumActionShortcut = SceneSingleton<CombatUI>.Instance.getMoveActionShortcutNumber();

		if (RewiredManager.USING_GAMEPAD)
		{
			if (!m_bPreviewingPathfinding)
			{
				// Init with the first action
				if (m_oSkillSelectedWithGamepad == null && SceneSingleton<CombatUI>.Instance.m_oSkillAndPassivesSeparator)
				{
					if (SceneSingleton<CombatUI>.Instance.m_aoAllActionsUI.Count > 0)
						selectSkill(0);
				}
				// Right shoulder button
				else if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIRight"))
				{
					selectNextSkill(false);
				}
				// Left Shoulder Button
				else if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UILeft"))
				{
					selectNextSkill(true);
				}
				// Right dPad
				else if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UISubmit", false))
				{
					if (m_oSkillSelectedWithGamepad != null)
					{
						var oActionUI = m_oSkillSelectedWithGamepad as ActionUI;
						if (oActionUI != null)
						{
							if (oActionUI.m_oSkill.m_bAvailable)
							{
								m_oSkillSelectedWithGamepad.getCT().onMouseClick();
								CursorManager.TargetClicked = m_oSkillSelectedWithGamepad.getCT();
							}
						}
					}
				}
			}

			// Left dPad
			if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIDelete"))
			{
				// Toggles move preview on or off.
				setToMove(!m_bPreviewingPathfinding, true);
			}
		}
		else
		{
			resetGamepadSkillSelected(true);
		}

		if (!m_bPreviewingPathfinding)
		{
			// Check if any skill is being selected
			if (iNumActionShortcut > 0)
			{
				// The move action always listens on UINum1, whatever the shortcut count.
				if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UINum" + (1).ToString()))
				{
					if (Entity.canUsePlanPathfinding())
					{
						enterPathfinding();
					}
					else
					{
						SceneSingleton<CombatUI>.Instance.hideAllPopUpCombat();
						// When moving is not allowed, simulating a hover shows the move action's
						// popup.
						SceneSingleton<CombatUI>.Instance.m_oMoveActionUI.GetComponentInChildren<CursorTarget>().onMouseEnter();
					}
				}
			}

			if (!m_bClickedForEnteringPathfinding)
			{
				// Skill shortcuts are ignored once the player has chosen to move. The loop stops
				// at the first usable skill whose key was pressed.
				for (int i = 0; i < m_aoSkills.Count; i++)
				{
					if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UINum" + (i + 1 + iNumActionShortcut).ToString()))
					{
						var oSkill = m_aoSkills[i];
						SceneSingleton<CombatUI>.Instance.resetActionsUI();

						if (oSkill.m_bAvailable)
						{
							setSkill(oSkill);
							SceneSingleton<RiftAnalytics.CombatReplayManager>.Instance.AddAction(new RiftAnalytics.SelectSkillAction(Entity, oSkill));
							bSkillUsed = true;
							break;
						}
						else
						{
							SceneSingleton<CombatUI>.Instance.hideAllPopUpCombat();
							// Indexes the action UI list with the same i as m_aoSkills.
							SceneSingleton<CombatUI>.Instance.m_aoActionUI[i].GetComponentInChildren<CursorTarget>().onMouseEnter();
						}
					}
				}
			}
		}

		// Read before the branches below; the zone case only clears this local copy.
		CursorTarget oTarget = CursorManager.TargetClicked;

		if (!bSkillUsed)
		{


			if (m_bClickedForEnteringPathfinding)
			{
				if (m_bPreviewingPathfinding)
				{
					// Accept to move
					if (GameUtils.acceptButton(true, true))
					{
						// The replay records the cursor and the intermediate-point flag, matching
						// the arguments tryMoving used.
						tryMoving(bAddIntermediatePoint);
						SceneSingleton<RiftAnalytics.CombatReplayManager>.Instance.AddAction(new RiftAnalytics.PerformMovementToLocationAction(Entity, m_vCursor, bAddIntermediatePoint));
					}
					else
					{
						// Calculate Path
						calculatePath(m_vCursor);
					}
				}
				else
				{
					// Prepare to start moving
					setToMove(true, true);
					// The first frame after entering sets up preview mode and then computes the
					// first segment.
					calculatePath(m_vCursor);
				}
			}
			// When legacy or powers keyboard clicking not done in Cursor Manager
			else if (GameUtils.acceptButton(true, true) && oTarget != null)
			{
				// Check if the target is a zone
				Zone oZone = oTarget.GetComponentInParent<Zone>();
				if (oZone != null)
				{
					// Clearing the hover on the zone's owning entity stops a clicked zone from
					// acting as a target.
					oZone.GetComponentInParent<GameEntity>().m_oSelectable?.mouseExit();
					oTarget = null;
				}
				else if (oTarget.GetComponentInParent<GameEntity>() != null)
				{
					SceneSingleton<RewiredManager>.Instance.UnlockInputs();
				}
				else
				{
					GameObject oActionGO = oTarget.m_goSelectableTarget;
					if (oActionGO != null)
					{
						ActionUI oAction = oActionGO.GetComponent<ActionUI>();
						if (oAction != null && oAction.m_oSkill.m_bAvailable)
						{
							setSkill(oAction.m_oSkill);
						}
					}
				}
			}


			// Straight forward cancel
			if (GameUtils.cancelButton())
			{
				resetGamepadSkillSelected(true);
				// Cancel works in stages: it first drops the committed waypoints, then leaves
				// preview, and finally deselects the character or resets its control.
				if (m_avFullPath.Count > 1)
				{
					cancelCustomPath();
					SceneSingleton<RiftAnalytics.CombatReplayManager>.Instance.AddAction(new RiftAnalytics.CancelMovementAction());
				}
				else
				{
					if (m_bPreviewingPathfinding)
					{
						setToMove(false);
					}
					else
					{
						// Deselect skill from action menu or deselect character
						if (Entity.isControlled())
						{
							// For controlled entities we don't want to unselect them.
							Entity.resetControl();
						}
						else
						{
							Entity.m_oCombat.m_oTeam.setCharacterUnselected(true, false, false);
						}
						SceneSingleton<CombatUI>.Instance.m_bUsingSkillActionsWithKeyboard = false;

						// We reset this bool to display the keyboard shortcut or not for movement.
						SceneSingleton<CombatUI>.Instance.resetActionsUI();
					}
				}
			}
		}


		// Runs after calculatePath so the preview shows this frame's path and AP cost.
		if (m_bPreviewingPathfinding)
		{
			SceneSingleton<PreviewManager>.Instance.preview();

			GameUtils.updateStatusModifiersUIEntities();
		}
	}

	public void enterPathfinding()
	{
		m_bClickedForEnteringPathfinding = true;
	}

	public void cancelCustomPath()
	{
		// Keeps only the anchor at index 0. When Count is 1, nothing is removed.
		m_avFullPath.RemoveRange(1, m_avFullPath.Count - 1);
	}

	// Returns true if we start moving
	public bool tryMoving(bool _bIntermediatePoint)
	{
		// Recomputes the segment at the cursor and returns true only when it hands the path off. A
		// one-point segment adds nothing and returns false. With the intermediate flag, the
		// segment is committed and planning continues from its end.
		calculatePath(m_vCursor);

		if (!Utils.isNullOrEmpty(m_avSegment))
		{
			if (m_avSegment.Count > 1)
			{
				m_avFullPath.AddRange(m_avSegment.GetRange(1, m_avSegment.Count - 1));
				if (!_bIntermediatePoint)
				{
					setToMove(true);
					return true;
				}
			}
		}

		return false;
	}

	private void calculatePath(Vector2 _vCursor)
	{
		// The arguments are the start at the last waypoint, the distance per AP, an AP budget of
		// min(left, limit) and the length already committed. The trailing 0.3f is passed through
		// unchanged.
		m_avSegment = GameUtils.getPath(m_avFullPath.Last(), _vCursor, Entity, Entity.m_oPathfinding.getDistancePerAP(), Mathf.Min(Entity.m_oCombat.getActionPointsLeft(true), Entity.getLimitedAps()), GameUtils.totalLength(m_avFullPath),0.3f);

		// If the path is a single point no need to preview, we can simply go back.
		bool bSegment = !Utils.isNullOrEmpty(m_avSegment) && m_avSegment.Count > 1;

		if (m_avFullPath.Count > 1 || bSegment)
		{
			// A copy, so the preview appends the segment without touching the committed waypoints.
			List<Vector2> avToPreviewPath = new List<Vector2>(m_avFullPath);

			if (bSegment)
			{
				Entity.m_oSkills.calculateOrPreviewEventSkill(eOnEventSkillType.OnStartMove);

				avToPreviewPath.AddRange(m_avSegment.GetRange(1, m_avSegment.Count - 1));
				GameUtils.setLinePath(getUILinePool(), Utils.posXZ(Entity), SceneSingleton<CombatUI>.Instance.m_fLineRendererDefaultWidth);
				GameUtils.updateLinePath(getUILinePool(), Utils.posXZ(Entity), Entity.getRadius(), avToPreviewPath, Entity.m_oPathfinding.getDistancePerAP());

				// Consume the points here
				int iCost = GameUtils.getPathCostInt(avToPreviewPath, Entity.m_oPathfinding.getDistancePerAP());
				// Consumes the cost of the whole preview path, committed part plus segment, in
				// preview mode.
				Entity.m_oCombat.consumeAP(true, iCost, 0);

				// We need to calculate the positions independently first since MoveBySteps skills could use them for distances
				GameUtils.calculateMovingBySteps(Entity, avToPreviewPath);

				// Preview the skills
				GameUtils.previewMovingBySteps(Entity, avToPreviewPath);

				// The preview position is the segment's end, which is also the preview path's last
				// point.
				Entity.setPreviewPosition(m_avSegment[^1]); // Shortcut for .Last()

				StateMachineSingleton<CombatManager>.Instance.reCalculateCovers(true);

				Entity.m_oSkills.calculateOrPreviewEventSkill(eOnEventSkillType.OnEndMove);

				Entity.usedInPreview();

				Entity.triggerConsumeAPIfAnyController(true);
			}

			// When there is no segment, this checks the last committed waypoint.
			if (Entity.m_bCheckShadows && GameUtils.isEntityInShadowInPreviewPos(Entity, avToPreviewPath.Last()))
			{
				SceneSingleton<CursorManager>.Instance.setCursorShadow();
			}
		}
	}

	/// <summary>
	/// Turns off the skill's pre-preview, activates the skill, hides the action bar and clears the
	/// gamepad cursor target while keeping the selection.
	/// </summary>
	public void setSkill(Skill _oSkill)
	{
		_oSkill.disablePrePreview();
		Entity.m_oSkills.activateSkill(_oSkill);

		SceneSingleton<CombatUI>.Instance.hideActions();
		resetGamepadSkillSelected();
	}

	public bool isCalculatingPaths()
	{
		return m_bPreviewingPathfinding;
	}

	/// <summary>
	/// Fetches a line from the pool on first use. deactivate nulls it, so the next activation gets
	/// a fresh one.
	/// </summary>
	private PathLine getUILinePool()
	{
		if (m_oUILinePool == null)
			m_oUILinePool = SceneSingleton<CombatUI>.Instance.getPathfindingLineFromPool().GetComponent<PathLine>();
		return m_oUILinePool;
	}

	/// <summary>
	/// Leaves preview if it is active, ends every skill's pre-preview, returns the line and resets
	/// AP spending.
	/// </summary>
	public override void deactivate()
	{
		base.deactivate();
		if (m_bPreviewingPathfinding)
		{
			setToMove(false);
		}

		for (int i = 0; i < m_aoSkills.Count; i++)
		{
			var oSkill = m_aoSkills[i];
			oSkill.showPrePreviewUI(false);
			oSkill.disablePrePreview();
		}
		getUILinePool().disableUIElement();
		m_oUILinePool = null;

		Entity.m_oCombat.resetPointsSpending();

		SceneSingleton<CombatUI>.Instance.resetActionsUI();

		Entity.m_oCombat.enableNavMeshObstacle(true, false, true);
		// Re-enables the entity's obstacle and then rebuilds the nav mesh, undoing the disable
		// done in update.
		SceneSingleton<PathfindingManager>.Instance.buildNavMesh();

	}

	/// <summary>
	/// (true, true) enters preview once and ignores repeats; (true, false) commits the full path
	/// and switches to the pathfinding state; false leaves preview and restores the UI, APs and
	/// previews.
	/// </summary>
	public void setToMove(bool _bActive, bool _bPreview = false)
	{

		SceneSingleton<CombatUI>.Instance.resetActionsUI();

		resetGamepadSkillSelected(true);

		if (_bActive)
		{
			if (_bPreview)
			{
				if (!m_bPreviewingPathfinding)
				{
					SceneSingleton<CombatUI>.Instance.hideActions();
					m_bPreviewingPathfinding = true;

					StateMachineSingleton<CombatManager>.Instance.setAllEntitiesCursorTarget(false);
				}
			}
			else
			{
				GameUtils.resetPreviewAffectedEntities(false);
				GameUtils.updateStatusModifiersUIEntities();

				m_bPreviewingPathfinding = false;
				// Passes the list m_avFullPath itself, not a copy.
				m_oEntityStatePathfinding.planMove(m_avFullPath);

				StateMachineSingleton<CombatManager>.Instance.setAllEntitiesCursorTarget(true);
				StateMachineSingleton<CombatManager>.Instance.showAllEntityTypeCursorTarget(false, eEntityType.SOURCE);
				Entity.m_oCombat.m_oTeam.setCharacterUnselected(false, true, true);

				//so COMBAT STATE MACHINE SWITCHES TO ENTITY POSITION STATE
				Entity.m_oMachine.setState("pathfinding");

				//ACTIONS DONE COUNT TO MOVE
				StateMachineSingleton<CombatManager>.Instance.m_aoActionsExecuted++;

				Entity.triggerConsumeAPIfAnyController();
			}
		}
		else
		{
			m_bClickedForEnteringPathfinding = false;
			m_bPreviewingPathfinding = false;

			getUILinePool().resetPos();

			StateMachineSingleton<CombatManager>.Instance.setAllEntitiesCursorTarget(true);
			StateMachineSingleton<CombatManager>.Instance.showAllEntityTypeCursorTarget(false, eEntityType.SOURCE);
			SceneSingleton<CombatUI>.Instance.showActions(true);
			Entity.m_oCombat.resetPointsSpending();
			Entity.m_oCombat.resetScaleAps();
			GameUtils.resetPreviewAffectedEntities(false);
			GameUtils.updateStatusModifiersUIEntities();
		}

		// The gamepad cursor is enabled only while previewing a move.
		SceneSingleton<CursorManager>.Instance.setGamepadCursorEnabled(m_bPreviewingPathfinding);
	}

	public static void selectNextSkill(bool _bReverse)
	{
		var aoAllActionsUI = SceneSingleton<CombatUI>.Instance.m_aoAllActionsUI;
		if (aoAllActionsUI.Count > 1)
		{
			SceneSingleton<CombatUI>.Instance.resetActionsUI();
			int iIndex;
			// IndexOf gives -1 when the selection is not in the list. Forward stepping then starts
			// at index 0.
			int index = m_oSkillSelectedWithGamepad == null ? 0 : aoAllActionsUI.IndexOf(m_oSkillSelectedWithGamepad);

			for (int i = 0; i < aoAllActionsUI.Count; i++)
			{
				if (_bReverse)
					iIndex = ((index - i - 1) % aoAllActionsUI.Count + aoAllActionsUI.Count) % aoAllActionsUI.Count;
				else
					iIndex = (index + i + 1) % aoAllActionsUI.Count;

				// Hidden actions are skipped. If none of the others is active, the selection stays
				// unchanged.
				if (SceneSingleton<CombatUI>.Instance.m_aoAllActionsUI[iIndex].getGO().activeInHierarchy)
				{
					selectSkill(iIndex);
					return;
				}
			}
		}
	}

	public static void selectSkill(int _iIndex)
	{
		m_oSkillSelectedWithGamepad = SceneSingleton<CombatUI>.Instance.m_aoAllActionsUI[_iIndex];
		SceneSingleton<CursorManager>.Instance.setGamepadCursorTarget(m_oSkillSelectedWithGamepad.getCT());
	}

	/// <summary>
	/// Clears the gamepad cursor target. The selection itself is kept unless _bSetNull is true.
	/// </summary>
	public static void resetGamepadSkillSelected(bool _bSetNull = false)
	{


		if (m_oSkillSelectedWithGamepad != null)
		{
			SceneSingleton<CursorManager>.Instance.setGamepadCursorTarget(null);

		}
		if (_bSetNull) m_oSkillSelectedWithGamepad = null;
	}
}
