/*
 * Lets a tower entity be dragged in the combat view. onDrag projects the cursor onto a fixed depth
 * plane and moves the tower there, but only while its renderers are fully visible. On release, a
 * sphere cast under the cursor looks for a hero of another class that is dragged as part of a
 * formation. If one is found, the tower and that hero go to UpdateXanderTowerDrag and the save
 * data's initial character is changed; otherwise the tower returns to where the drag began.
 */
using UnityEngine;

public class DragTowerComponent : DragComponent
{
	private GameEntity m_oEntity;

	private Vector3 m_vInitialPosition;

	private bool m_bIsBeingDeactivated;

	private UpdateXanderTowerDrag m_oUpdateXanderTowerBehavior;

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

	public DragTowerComponent(GameEntity _oEntity)
	{
		m_oEntity = _oEntity;
		m_vInitialPosition = m_oEntity.transform.position;
		// The start position is captured here and again in onStartDrag, so returnToInitialPosition
		// also has a value before any drag.
		m_oUpdateXanderTowerBehavior = Object.FindAnyObjectByType<UpdateXanderTowerDrag>();
	}

	public override void onDrag()
	{
		if (m_oEntity.m_oVisual.areRenderersFullyVisible())
		{
			Vector3 screenCursorPosition = SceneSingleton<CursorManager>.Instance.getScreenCursorPosition();
			Vector3 vWorldPoint = SceneSingleton<GameplayManager>.Instance.m_oCombatCamera.ScreenToWorldPoint(screenCursorPosition);
			float fAngle = (float)System.Math.PI / -4f;
			Vector3 vDirection = new Vector3(0f, Mathf.Sin(fAngle), Mathf.Cos(fAngle));
			float z = -15f;
			// Steps from the cursor's world point along a 45-degree downward direction until z is
			// -15, leaving x unchanged. The world point (2, 3, -5) gives t = -10 / 0.7071 = -14.14
			// and y = 3 + 10 = 13, so the result is (2, 13, -15).
			float fDistance = (z - vWorldPoint.z) / vDirection.z;
			float x = vWorldPoint.x;
			float fY = vWorldPoint.y + vDirection.y * fDistance;
			screenCursorPosition = new Vector3(x, fY, z);
			m_oEntity.transform.position = screenCursorPosition;
		}
	}

	public override void onStartDrag()
	{
		m_oEntity.m_oVisual.activateXRay();
		m_oEntity.m_oVisual.setShadowsTo(false);
		m_oEntity.m_oVisual.setEntitySpecificVisualsToLayer(HubScreenState.ENTITIES_RENDERING_LAYER_ON_DRAG);
		m_vInitialPosition = m_oEntity.transform.position;
	}

	protected override void onEndDrag()
	{
		m_oEntity.m_oVisual.disableXRAY();
		m_oEntity.m_oVisual.setShadowsTo(true);
		m_oEntity.m_oVisual.setEntitySpecificVisualsToLayer(HubScreenState.ENTITIES_RENDERING_LAYER_DEFAULT);
		// Whether the drop is accepted depends only on what lies under the cursor at release, not
		// on the path of the drag.
		GameEntity target = getTarget();
		if (target != null)
		{
			m_oUpdateXanderTowerBehavior.setEntities(m_oEntity, target);
			DataManager.SaveDataProgression.changeInitialCharacter(target, m_oEntity);
			m_oUpdateXanderTowerBehavior.updateEntityAddedToGardenFollowers();
		}
		else
		{
			returnToInitialPosition();
		}
	}

	private GameEntity getTarget()
	{
		// Returns the first qualifying hit in the order the array gives, which needs a hero of a
		// different class whose drag component is a DragFormationComponent.
		RaycastHit[] aoHits = Physics.SphereCastAll(SceneSingleton<GameplayManager>.Instance.m_oCombatCamera.ScreenPointToRay(SceneSingleton<CursorManager>.Instance.getScreenCursorPosition()), SceneSingleton<CursorManager>.Instance.m_fCursorRadius, float.MaxValue, Layers.ms_maskSelectable);
		for (int i = 0; i < aoHits.Length; i++)
		{
			GameEntity oEntity = aoHits[i].transform.GetComponentInParent<GameEntity>();
			if ((bool)oEntity && !(oEntity.m_oHero == null) && oEntity.m_oHero.m_eAdventurerClass != m_oEntity.m_oHero.m_eAdventurerClass && !(oEntity.m_oSelectable == null) && oEntity.m_oSelectable.DragComponent != null && oEntity.m_oSelectable.DragComponent is DragFormationComponent)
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

	public void returnToInitialPosition()
	{
		m_oEntity.transform.position = m_vInitialPosition;
	}
}
