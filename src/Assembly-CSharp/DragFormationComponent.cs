/// <summary>
/// Moves a dragged formation entity inside the formation's ring as the cursor moves, keeps it clear
/// of other actors, and records each accepted spot in the shared saved formation data. onStartDrag
/// must run first, because it records the start position used as the last fallback and sets the
/// cursor delta that mouse input adds to the cursor. Each onDrag then calls updateInsideFormation,
/// which writes the entity's local position, the saved formation position and the character's
/// formation position together. While IsBeingDeactivated is set, drag updates are skipped,
/// canBeDragged returns false and the base onDisable handling is not run.
/// </summary>
public class DragFormationComponent : DragComponent
{
	private GameEntity m_oEntityDragged;

	private UnityEngine.Vector3 m_vInitialPosition;

	private FormationComponent m_oFormationComponent;

	/// <summary>
	/// Every updateInsideFormation call resets this to false, and onEndDrag puts the entity back at
	/// its start position only while it is true.
	/// </summary>
	private bool m_bIsOutsideOutterRing;

	private bool m_bUpdateOutsideTheRing;

	private bool m_bIsBeingDeactivated;

	public UnityEngine.Vector3 InitialPosition => m_vInitialPosition;

	public bool IsBeingDeactivated
	{
		get
		{
			return m_bIsBeingDeactivated;
		}
		set
		{
			m_bIsBeingDeactivated = value;
		}
	}

	public DragFormationComponent(GameEntity _oEntity, FormationComponent _oFormationComponent)
	{
		m_oEntityDragged = _oEntity;
		m_oFormationComponent = _oFormationComponent;
		// This is evaluated once, at construction, so an unlock or a scene change later in this
		// component's life does not alter it.
		m_bUpdateOutsideTheRing = SceneSingleton<GameCommon>.Instance.isAnyAdditionalClassUnlocked() && GameUtils.isInPreGameScenes();
	}

	public override void onDrag()
	{
		if (!m_bIsBeingDeactivated)
		{
			updateInsideFormation();
		}
	}

	private bool updateOutsideFormation()
	{
		if (!m_bUpdateOutsideTheRing)
		{
			return false;
		}
		if (m_oEntityDragged.isCrystal() || m_oEntityDragged.isFollower())
		{
			return false;
		}
		UnityEngine.Vector2 vCurrentPosition = Utils.xz(m_oEntityDragged.transform.localPosition);
		UnityEngine.Vector2 position;
		if (RewiredManager.USING_GAMEPAD)
		{
			position = Utils.xz(m_oEntityDragged.transform.localPosition) + m_oFormationComponent.getScreenCursorPositionInFormation();
		}
		else
		{
			UnityEngine.Vector2 vCursorPosition = m_oFormationComponent.getScreenCursorPositionInFormation();
			UnityEngine.Vector2 vCursorDelta = m_oFormationComponent.m_vCursorDelta;
			position = vCursorPosition + vCursorDelta;
		}
		if (m_oFormationComponent.isOutOfOutterRing(position, m_oEntityDragged))
		{
			if (!m_bIsOutsideOutterRing)
			{
				m_bIsOutsideOutterRing = true;
				Deb.log(m_vInitialPosition.ToString());
			}
			UnityEngine.Vector3 vWorldPosition = SceneSingleton<CursorManager>.Instance.getScreenCursorPosition();
			if (m_oFormationComponent.IsInUi())
			{
				vWorldPosition = SceneSingleton<GameplayManager>.Instance.m_oManagementCamera.ScreenToWorldPoint(vWorldPosition);
			}
			else
			{
				UnityEngine.Vector3 vCameraPoint = SceneSingleton<GameplayManager>.Instance.m_oCombatCamera.ScreenToWorldPoint(vWorldPosition);
				float fAngle = (float)System.Math.PI / -4f;
				UnityEngine.Vector3 vCameraDirection = new UnityEngine.Vector3(0f, UnityEngine.Mathf.Sin(fAngle), UnityEngine.Mathf.Cos(fAngle));
				float z = -15f;
				float fDistance = (z - vCameraPoint.z) / vCameraDirection.z;
				float x = vCameraPoint.x;
				float fY = vCameraPoint.y + vCameraDirection.y * fDistance;
				vWorldPosition = new UnityEngine.Vector3(x, fY, z);
			}
			m_oEntityDragged.transform.position = vWorldPosition;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Tests the entity's current local XZ position and passes the entity itself in the ignore
	/// list, so it is not reported as colliding with itself.
	/// </summary>
	public bool isCollidingWithAnyActor()
	{
		UnityEngine.Vector2 vPositionXZ = Utils.xz(m_oEntityDragged.transform.localPosition);
		return m_oFormationComponent.getCollidingActor(vPositionXZ, new System.Collections.Generic.List<GameEntity>()
		{
			m_oEntityDragged
		}, m_oEntityDragged) != null;
	}

	/// <summary>
	/// Works in the formation's local XZ plane. Gamepad input moves the entity relative to where it
	/// already is, while mouse input places it at the cursor plus the delta stored by onStartDrag.
	/// </summary>
	public void updateInsideFormation()
	{
		UnityEngine.Vector2 vPreviousPosition = Utils.xz(m_oEntityDragged.transform.localPosition);
		UnityEngine.Vector2 position;
		if (RewiredManager.USING_GAMEPAD)
		{
			position = Utils.xz(m_oEntityDragged.transform.localPosition) + m_oFormationComponent.getScreenCursorPositionInFormation();
		}
		else
		{
			UnityEngine.Vector2 vCursorPosition = m_oFormationComponent.getScreenCursorPositionInFormation();
			UnityEngine.Vector2 vCursorDelta = m_oFormationComponent.m_vCursorDelta;
			position = vCursorPosition + vCursorDelta;
		}
		bool bClampedToRing = false;
		// Being on an in-ring path clears the outside flag, so a later onEndDrag does not snap the
		// entity back.
		m_bIsOutsideOutterRing = false;
		if (m_oFormationComponent.isOutOfRing(position, m_oEntityDragged))
		{
			bClampedToRing = true;
			// Pulls the point back along its own direction to the ring edge, less the entity's
			// radius. For example, with MaxDistance 5 and radius 1, the point (6, 8) becomes (0.6,
			// 0.8) * 4 = (2.4, 3.2).
			position = position.normalized * (FormationComponent.MaxDistance - m_oEntityDragged.getRadius());
		}
		System.Collections.Generic.List<GameEntity> aoIgnored = new System.Collections.Generic.List<GameEntity>
		{
			m_oEntityDragged
		};
		GameEntity collidingActor = m_oFormationComponent.getCollidingActor(position, aoIgnored, m_oEntityDragged);
		if ((bool)collidingActor)
		{
			// A clamped point that still collides has no clear spot on the ring edge, so the
			// previous position is used instead.
			if (bClampedToRing)
			{
				position = vPreviousPosition;
			}
			else
			{
				// The pushed-out point touches this actor exactly, so the actor is ignored in the
				// check below and only the ring and other actors can reject the point.
				aoIgnored.Add(collidingActor);
				// The gap is the sum of both radii plus the spacing, scaled by the entity's X
				// scale. With radii 1 and 1, a spacing of 0.5 and a scale of 2, the entity is
				// placed 5 units from the actor's centre, along the line from that actor to the
				// requested point.
				float fMinDistance = (collidingActor.getRadius() + m_oEntityDragged.getRadius(true) + FormationComponent.ExtraDistanceBetweenCharacters) * m_oEntityDragged.transform.localScale.x;
				UnityEngine.Vector2 vOffset = position - Utils.xz(collidingActor.transform.localPosition);
				position = Utils.xz(collidingActor.transform.localPosition) + vOffset.normalized * fMinDistance;
			}
		}
		// Fallback chain: if the adjusted point is rejected, use the previous position; if that is
		// also rejected, use the drag start position, which is not tested again.
		if (m_oFormationComponent.isOutOfRing(position, m_oEntityDragged) || (bool)m_oFormationComponent.getCollidingActor(position, aoIgnored, m_oEntityDragged))
		{
			position = vPreviousPosition;
			if (m_oFormationComponent.isOutOfRing(position, m_oEntityDragged) || (bool)m_oFormationComponent.getCollidingActor(position, aoIgnored, m_oEntityDragged))
			{
				position = Utils.xz(m_vInitialPosition);
			}
		}
		m_oEntityDragged.transform.localPosition = position.toVector3xz();
		UnityEngine.Vector2 vSavedPosition = Utils.xz(m_oEntityDragged.transform.localPosition);
		// A follower's position is saved under its leader's formation index, not under an index of
		// its own.
		if (m_oEntityDragged.isFollower())
		{
			int iLeaderIndex = m_oFormationComponent.getFormationIndex(m_oEntityDragged.m_oLeader);
			SceneSingleton<GameCommon>.Instance.setSavedFormationPositionFollower(iLeaderIndex, vSavedPosition);
		}
		else
		{
			int iFormationIndex = m_oFormationComponent.getFormationIndex(m_oEntityDragged);
			SceneSingleton<GameCommon>.Instance.setSavedFormationPosition(iFormationIndex, vSavedPosition);
		}
		// The formation position is stored without scale. A saved point (4, 2) at scale 2 gives
		// (2, 1).
		m_oEntityDragged.m_oCharacter.m_vFormationPosition = Utils.xz(m_oEntityDragged.transform.localPosition) / m_oEntityDragged.transform.localScale.x;
	}

	public override void onStartDrag()
	{
		if (!m_oFormationComponent.IsInUi())
		{
			m_oEntityDragged.m_oVisual.activateXRay();
		}
		// Captured before any onDrag, because updateInsideFormation falls back to it and onEndDrag
		// restores it.
		m_vInitialPosition = m_oEntityDragged.transform.localPosition;
		// Sets the delta that mouse input adds to the cursor position on every update.
		m_oFormationComponent.setCursorDelta(m_oEntityDragged);
	}

	protected override void onEndDrag()
	{
		// This uses the same UI test as onStartDrag, so X-ray is turned off only where it was
		// turned on.
		if (!m_oFormationComponent.IsInUi())
		{
			m_oEntityDragged.m_oVisual.disableXRAY();
		}
		if (m_bIsOutsideOutterRing)
		{
			m_oEntityDragged.transform.localPosition = m_vInitialPosition;
		}
		SceneSingleton<SoundManager>.Instance.m_oReleaseCharacterSound.play(1f, _bOneShot: false, null);
	}

	private GameEntity getTarget()
	{
		UnityEngine.RaycastHit[] aoHits = UnityEngine.Physics.SphereCastAll((m_oFormationComponent.IsInUi() ? SceneSingleton<GameplayManager>.Instance.m_oManagementCamera : SceneSingleton<GameplayManager>.Instance.m_oCombatCamera).ScreenPointToRay(SceneSingleton<CursorManager>.Instance.getScreenCursorPosition()), SceneSingleton<CursorManager>.Instance.m_fCursorRadius, float.MaxValue, Layers.ms_maskSelectable);
		for (int i = 0; i < aoHits.Length; i++)
		{
			GameEntity oEntity = aoHits[i].transform.GetComponentInParent<GameEntity>();
			if ((bool)oEntity && !(oEntity.m_oHero == null) && !(oEntity.m_oSelectable.DragComponent is DragFormationComponent) && oEntity.m_oHero?.m_eAdventurerClass != m_oEntityDragged.m_oHero?.m_eAdventurerClass)
			{
				return oEntity;
			}
		}
		return null;
	}

	public override void onDisable()
	{
		if (!m_bIsBeingDeactivated)
		{
			base.onDisable();
		}
	}

	public override bool canBeDragged()
	{
		if (m_bIsBeingDeactivated)
		{
			return false;
		}
		return base.canBeDragged();
	}

	public GameEntity getEntityDragged()
	{
		return m_oEntityDragged;
	}
}
