/*
 * Drives one entity's selection feedback: it fits ground markers and cursor hit areas to the
 * entity's shape, tracks hover, selected, target and targeteable flags, and forwards mouse input
 * to an optional drag component. afterInitialized hides the highlight, fits the markers to the
 * shape, clears the marker flags, then builds the cursor meshes. setMeshes gives the main cursor
 * target, the mesh template and every cloned mesh the same PopUpInfo ID. Each flag setter stores
 * its value, updates the visual if there is one and calls updateMarkers, which chooses the active
 * markers from all flags together. A static flag shared by all instances switches them to
 * next-turn markers.
 */
using System.Collections.Generic;
using UnityEngine;
using StateChangeCollapse;
using System;
using TMPro;

public class ESelectable : EComponent, SelectableTarget
{
	public CursorTarget m_oCursorTarget;

	public CursorTarget m_oCursorTargetMesh;


	/// <summary>
	/// Colliders cloned from the character's meshes by setMeshes; they are rebuilt on each call,
	/// and setCursorTargetMeshes prunes destroyed entries.
	/// </summary>
	[NonSerialized] public List<CursorTarget> m_aoCursorTargetMesh = new List<CursorTarget>();
	[NonSerialized] public GameObject m_oStaticCharacterObj;
	private bool m_bTargeteable;
	private bool m_bHover;
	private bool m_bSelected;
	private bool m_bTarget;
	private bool m_bPossibleTarget;
	private bool m_bForceMarkers;
	/// <summary>
	/// The marker shown when no other state applies; forcePossibleMarker can swap it for the
	/// possible-target marker.
	/// </summary>
	GameObject m_oCurrentDefaultMarker;

	public static bool m_bMultiturnTargets;

	private DragComponent m_oDragComponent;

	public override void afterInitialized()
	{
		base.afterInitialized();

		// Set before the calls below, because resetMarkersUI runs updateMarkers, which reads this
		// field.
		m_oCurrentDefaultMarker = GameEntityUI.m_oDefault;

		showHighLightMark(false);
		reCalculateRadiusAndShapes();
		resetMarkersUI();

		setMeshes();
	}

	void SelectableTarget.mouseEnter()
	{
		setHover(true);

		// A missing drag component counts as not draggable, so mouse input is forwarded only when
		// one exists and allows dragging.
		if(m_oDragComponent?.canBeDragged() ?? false)
		{
			m_oDragComponent?.mouseEnter();
		}

        GameEntity.m_oVisual?.changeMaterialLayersToFront(false);
    }
    public void mouseExit()
	{
		// The guard skips the visual's mouse-over toggle and the marker update when the entity was
		// not hovered.
		if (m_bHover)
			setHover(false);

        GameEntity.m_oVisual?.changeMaterialLayersToNormal();
        if (m_oDragComponent?.canBeDragged() ?? false)
		{
			m_oDragComponent?.mouseExit();
		}
	}
    void SelectableTarget.resetHitPoints()
	{

		if (m_oDragComponent?.canBeDragged() ?? false)
		{
			m_oDragComponent?.reset();
		}
	}
	void SelectableTarget.mouseClick()
	{
		// Dragging starts only when this entity allows it and the cursor manager has dragging
		// enabled; this target is registered before the drag component is notified.
		if ((m_oDragComponent?.canBeDragged() ?? false) && SceneSingleton<CursorManager>.Instance.DragEnabled)
		{
			SceneSingleton<CursorManager>.Instance.TargetBeingDragged = this;
			m_oDragComponent.mouseClick();
		}
	}



	public void reCalculateRadiusAndShapes()
	{
		reCalculateRadiusAndShapes(GameEntity.m_oShapeC.m_oShape, GameEntityUI, GameEntity.isZone());
	}
	public void reCalculateRadiusAndShapes(Shape _oShape, GameEntityUI _oUI, bool _bIsZone)
	{
		// All seven markers get the same radius or the same polygon; a shape of any other type
		// leaves them unchanged.
		if (_oShape is ShapeRadius oSR)
		{
			setMarkerRadius(_oUI.m_oDefault, oSR.getRadius(false));
			setMarkerRadius(_oUI.m_oTargeteable, oSR.getRadius(false));
			setMarkerRadius(_oUI.m_oHover, oSR.getRadius(false));
			setMarkerRadius(_oUI.m_oSelected, oSR.getRadius(false));
			setMarkerRadius(_oUI.m_oTarget, oSR.getRadius(false));
			setMarkerRadius(_oUI.m_oPossibleTarget, oSR.getRadius(false));
			setMarkerRadius(_oUI.m_oNextTurnTarget, oSR.getRadius(false));
		}
		else if (_oShape is ShapePolygon oSP)
		{
			setMarkerPolygon(_oUI.m_oDefault, oSP.getPolygonPoints());
			setMarkerPolygon(_oUI.m_oTargeteable, oSP.getPolygonPoints());
			setMarkerPolygon(_oUI.m_oHover, oSP.getPolygonPoints());
			setMarkerPolygon(_oUI.m_oSelected, oSP.getPolygonPoints());
			setMarkerPolygon(_oUI.m_oTarget, oSP.getPolygonPoints());
			setMarkerPolygon(_oUI.m_oPossibleTarget, oSP.getPolygonPoints());
			setMarkerPolygon(_oUI.m_oNextTurnTarget, oSP.getPolygonPoints());
		}

		if (m_oCursorTarget != null)
		{
			//Calculate Shape
			if (_oShape is ShapeRadius oCursorSR)
			{
				// Radius is doubled into a diameter, so a radius of 1.5 gives a scale of 3 on x
				// and z with a thin y.
				float fRadius = oCursorSR.getRadius(false) * 2;
				m_oCursorTarget.transform.localPosition = new Vector3(0, 0.01f, 0);
				m_oCursorTarget.transform.localScale = new Vector3(fRadius, 0.01F, fRadius);
				var cursorTargetCollider = m_oCursorTarget.GetComponent<MeshCollider>();
				// The collider's mesh is filled only when empty, reusing the MeshFilter's mesh so
				// the clickable area matches the drawn one.
				if (cursorTargetCollider != null && cursorTargetCollider.sharedMesh == null)
				{
					var cursorTargetMeshFilter = m_oCursorTarget.GetComponent<MeshFilter>();
					if (cursorTargetMeshFilter != null)
					{
						cursorTargetCollider.sharedMesh = cursorTargetMeshFilter.sharedMesh;
					}
				}
			}
			else if (_oShape is ShapePolygon oCursorSP)
			{
				if (oCursorSP.m_oMesh2D != null)
				{
					// The polygon collider uses the 2D mesh at unit scale and takes that mesh
					// object's world position.
					m_oCursorTarget.transform.localScale = new Vector3(1, 0.01F, 1);
					MeshCollider cursorTargetCollider = m_oCursorTarget.GetComponent<MeshCollider>();
					cursorTargetCollider.sharedMesh = oCursorSP.m_oMesh2D.sharedMesh;
					m_oCursorTarget.transform.position = oCursorSP.m_oMesh2D.transform.position;
				}
			}
			// Zones get 0.005 and other entities 0.01, which places a zone's cursor target below
			// that of other entities.
			if (_bIsZone)
			{
				Utils.setLocalPositionY(m_oCursorTarget.transform, 0.005f);
			}
			else
			{
				Utils.setLocalPositionY(m_oCursorTarget.transform, 0.01f);
			}
		}
	}

	public void enableCursorTarget(bool _bEnable)
	{
		// While the visual is hidden, the cursor targets keep their current enabled state.
		if (GameEntity?.m_bVisualHided ?? false)
		{
			return;
		}
		if (m_oCursorTarget != null)
		{
			m_oCursorTarget.enabled = _bEnable;
		}
		setCursorTargetMeshes(_bEnable);
	}

	public void addCursorTargetPriority(int _iPriorityAdded)
	{
		if (m_oCursorTarget != null)
		{
			// Priority is added rather than set, so calling again with the negated amount restores
			// the previous value.
			m_oCursorTarget.m_iPriority += _iPriorityAdded;
		}

		for (int i = 0; i < m_aoCursorTargetMesh.Count; i++)
		{
			m_aoCursorTargetMesh[i].m_iPriority += _iPriorityAdded;
		}
	}

	void setMeshes()
	{
		//Calculate IDs
		int iID = -1;
		if (m_oCursorTarget != null)
		{
			//Calculate Shape
			if (GameEntity.m_oShapeC.m_oShape is ShapeRadius oSR)
			{
				float fRadius = oSR.getRadius(false) * 2;
				// Unlike reCalculateRadiusAndShapes, this keeps the existing y scale.
				m_oCursorTarget.transform.localScale = new Vector3(fRadius, m_oCursorTarget.transform.localScale.y, fRadius);
			}
			else
			{
				m_oCursorTarget.transform.localScale = new Vector3(1, m_oCursorTarget.transform.localScale.y, 1);
			}
			var cursorPopUp = m_oCursorTarget.GetComponent<PopUpInfo>();
			if (cursorPopUp != null)
			{
				cursorPopUp.setID();
				iID = cursorPopUp.ID;
			}
		}

		if (m_oCursorTargetMesh != null)
		{
			PopUpInfo oCTMPopUI = m_oCursorTargetMesh.GetComponent<PopUpInfo>();
			if (oCTMPopUI != null)
			{
				// The template reuses the main cursor target's ID, and generates its own only when
				// none was found.
				if (iID != -1)
				{
					oCTMPopUI.ID = iID;
				}
				else
				{
					oCTMPopUI.setID();
					iID = oCTMPopUI.ID;
				}
			}

			//Destroy previous meshes
			for (int i = 0; i < m_aoCursorTargetMesh.Count; i++)
			{
				if (m_aoCursorTargetMesh[i] != null) Destroy(m_aoCursorTargetMesh[i].gameObject);
			}
			m_aoCursorTargetMesh.Clear();
			if (m_oStaticCharacterObj == null)
			{
				m_oStaticCharacterObj = Utils.createChild(transform, "staticCharacterObj", false).gameObject;
				m_oStaticCharacterObj.transform.localPosition = Vector3.zero;
			}
			//Make sure it has no children
			Utils.deleteAllComponents(m_oStaticCharacterObj.gameObject);

			if (GameEntity.m_oVisual != null)
			{
				foreach (MeshFilter mf in GameEntity.m_oCharacterVisual.GetComponentsInChildren<MeshFilter>())
				{
					// Each clone copies the world scale, position and rotation of its source mesh
					// and gets a MeshCollider of that mesh on the static character layer, so the
					// hit area follows the character's real geometry.
					GameObject oNewMesh = Instantiate(m_oCursorTargetMesh.gameObject, m_oStaticCharacterObj.transform);
					Utils.setGlobalScale(oNewMesh.transform, mf.transform.lossyScale);
					oNewMesh.transform.position = mf.transform.position;
					oNewMesh.transform.rotation = mf.transform.rotation;

					MeshCollider mc = oNewMesh.AddComponent<MeshCollider>();
					mc.sharedMesh = mf.sharedMesh;
					oNewMesh.layer = Layers.ms_iLayerCharactersStatic;
					m_aoCursorTargetMesh.Add(oNewMesh.GetComponent<CursorTarget>());
					GameEntity.m_oVisual.addExceptGameobject(oNewMesh);
				}
			}
		}

		if (m_oCursorTarget != null)
		{
			// IDs are applied only at the end so all targets share iID; if no PopUpInfo was found,
			// -1 is passed on.
			m_oCursorTarget.setID(iID);
		}
		if (m_oCursorTargetMesh != null)
		{
			m_oCursorTargetMesh.setID(iID);
		}
		if (!Utils.isNullOrEmpty(m_aoCursorTargetMesh))
		{
			m_aoCursorTargetMesh.ForEach(t => t.setID(iID));
		}
	}

	public void setCursorTargetMeshes(bool _bValue)
	{
		// The index advances only when nothing is removed, so the entry that shifts into slot i is
		// checked next.
		for (int i = 0; i < m_aoCursorTargetMesh.Count;)
		{
			if (m_aoCursorTargetMesh[i] == null)
			{
				m_aoCursorTargetMesh.RemoveAt(i);
				continue;
			}
			m_aoCursorTargetMesh[i].enabled = _bValue;
			i++;
		}
	}

	private void setMarkerRadius(GameObject _oMarker, float _fRadius)
	{
		if (_oMarker == null)
			return;

		// Radius markers are drawn in local space so they move with the entity, while polygon
		// markers use world space, so their points are read as world coordinates.
		_oMarker.GetComponent<LineRenderer>().useWorldSpace = false;
		GameUtils.calculateCircle(_oMarker.GetComponent<LineRenderer>(), _fRadius, 0, 360);

		// Scale those UI elements that can't be scaled.
		EntityUIMarker oUIMarker = _oMarker.GetComponent<EntityUIMarker>();
		if (oUIMarker != null && oUIMarker.m_oScalator != null)
		{
			// The scaling child is set to the diameter with its z kept, and each listed child is
			// reset to a global scale of one so it keeps its size.
			oUIMarker.m_oScalator.transform.localScale = new Vector3(_fRadius * 2, _fRadius * 2, oUIMarker.m_oScalator.transform.localScale.z);
			for (int index = 0; index < oUIMarker.m_aoDontScalate.Count; index++)
			{
				Utils.setGlobalScale(oUIMarker.m_aoDontScalate[index], Vector3.one);
			}
		}
	}
	private void setMarkerPolygon(GameObject _oMarker, Vector2[] _avPoints)
	{
		if (_oMarker == null)
			return;

		_oMarker.GetComponent<LineRenderer>().useWorldSpace = true;
		GameUtils.calculatePolygon(_oMarker.GetComponent<LineRenderer>(), _avPoints);
	}

	public void showMarkers(bool _bShow)
	{
		if (GameEntity?.m_bVisualHided ?? false)
		{
			return;
		}
		if (GameEntityUI != null)
			GameEntityUI.m_oMarkersContainer.setActiveDelayed(_bShow);
	}

	public void setTargeteable(bool _bValue)
	{
		m_bTargeteable = _bValue;
		updateMarkers();
	}
	public void setHover(bool _bValue)
	{
		m_bHover = _bValue;
		GameEntity.m_oVisual?.showMouseOver(_bValue);
		updateMarkers();
	}
	public void setSelected(bool _bValue)
	{
		m_bSelected = _bValue;
		GameEntity.m_oVisual?.showSelected(_bValue);
		updateMarkers();
	}
	public void setTarget(bool _bValue)
	{
		m_bTarget = _bValue;
		GameEntity.m_oVisual?.showTarget(_bValue);
		updateMarkers();
	}
	public void setAvailableTarget(bool _bValue)
	{
		m_bPossibleTarget = _bValue;
		GameEntity.m_oVisual?.showAvailable(_bValue);
		updateMarkers();
	}
	public void resetMarkersUI()
	{
		setAvailableTarget(false);
		setTarget(false);
		setTargeteable(false);
	}
	public void forcePossibleMarker(bool _bValue)
	{
		m_bForceMarkers = true;
		// Sets the flag and swaps the default marker without running updateMarkers; only the
		// possible-target marker is toggled here.
		m_oCurrentDefaultMarker = _bValue ? GameEntityUI.m_oPossibleTarget : GameEntityUI.m_oDefault;
		GameEntityUI.m_oPossibleTarget.setActiveDelayed(_bValue);
	}
	public void stopForcingMarkers()
	{
		m_bForceMarkers = false;
		m_oCurrentDefaultMarker = GameEntityUI.m_oDefault;
		updateMarkers();
	}
	public bool isMarkerBeingForced()
	{
		return m_bForceMarkers;
	}
	private void updateMarkers()
	{
		// Precedence: default shows only with no flag set, targeteable yields to every other flag,
		// hover yields to target, and target hides while multiturn targets are shown; for example
		// hover plus target shows only the target marker, plus selected if set.
		if (m_oCurrentDefaultMarker != null)
			m_oCurrentDefaultMarker.setActiveDelayed(!m_bSelected && !m_bTargeteable && !m_bHover && !m_bTarget && !m_bPossibleTarget);
		if (GameEntityUI.m_oTargeteable != null)
			GameEntityUI.m_oTargeteable.setActiveDelayed(m_bTargeteable && !m_bSelected && !m_bHover && !m_bTarget && !m_bPossibleTarget);
		if (GameEntityUI.m_oHover != null)
			GameEntityUI.m_oHover.setActiveDelayed(m_bHover && !m_bTarget);
		if (GameEntityUI.m_oSelected != null)
			GameEntityUI.m_oSelected.setActiveDelayed(m_bSelected);
		if (GameEntityUI.m_oTarget != null)
			GameEntityUI.m_oTarget.setActiveDelayed(m_bTarget && !m_bMultiturnTargets);
		// When the possible-target marker is standing in as the default, it is driven by the
		// default rule above and not here.
		if (m_oCurrentDefaultMarker != GameEntityUI.m_oPossibleTarget && GameEntityUI.m_oPossibleTarget != null)
			GameEntityUI.m_oPossibleTarget.setActiveDelayed(!m_bHover && m_bPossibleTarget && !m_bTarget);
		if (GameEntityUI.m_oNextTurnTarget != null)
			GameEntityUI.m_oNextTurnTarget.setActiveDelayed(m_bMultiturnTargets);
	}

	public void showHighLightMark(bool _bShow)
	{
		if (GameEntityUI.m_oHighLightedMark != null)
			GameEntityUI.m_oHighLightedMark.setActiveDelayed(_bShow);
	}
	public bool isHovered()
	{
		return m_bHover;
	}

	private void OnDisable()
	{
		// Only a drag in progress is handed to the drag component when this object is disabled.
		if(m_oDragComponent?.isBeingDragged() ?? false)
		{
			m_oDragComponent.onDisable();
		}
	}


    public void initDraggable(DragComponent _oDragComponent)
    {
        m_oDragComponent = _oDragComponent;
		// Registering a drag component also marks it as draggable.
		m_oDragComponent.setCanBeDragged(true);
    }

	public void drag()
	{
		m_oDragComponent?.onDrag();
	}

	public DragComponent DragComponent
	{
		get
		{
			return m_oDragComponent;
		}
	}
}
