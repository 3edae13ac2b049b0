/*
 * Keeps per-frame bookkeeping of nav-mesh obstacle changes: a flag for moved or resized obstacles
 * and a pending enabled value per ECombat. Each other public member first calls updateIfNeeded,
 * which wipes both once Time.frameCount moves on, so recorded changes last only for the frame they
 * were made in.
 */
using System.Collections.Generic;
using UnityEngine;


	public class NavMeshObstacleStateManager
	{
		readonly Dictionary<ECombat, bool> m_doPendingEnabledValues = new Dictionary<ECombat, bool>();

		bool m_bPositionOrRadiusChanged;
		int m_iLastProcessedFrame;
		public bool HasPendingChanges
		{
			get
			{
				updateIfNeeded();
				return (m_bPositionOrRadiusChanged || m_doPendingEnabledValues.Count > 0);
			}
		}

		public void updateIfNeeded() 
		{
			if (Time.frameCount != m_iLastProcessedFrame) 
				update();
		}

		public void setNavMeshObstacleChanged()
		{
			updateIfNeeded();
			m_bPositionOrRadiusChanged = true;
		}

		public bool? getPendingEnabledValue( ECombat _oCombat )
		{
			updateIfNeeded();
			bool? bPending = null;

			if ( m_doPendingEnabledValues.TryGetValue( _oCombat, out bool bPendingValue ) )
				bPending = bPendingValue;

			return bPending;
		}
		
		public void setNavMeshObstacleEnabled( ECombat _oCombat, bool _bTargetEnabled )
		{
			updateIfNeeded();

			// An opposite request cancels a pending one, since the net change is none; without a
			// pending entry, a value is stored only when it differs from isNavMeshEnabled.
			if ( m_doPendingEnabledValues.TryGetValue( _oCombat, out var bPendingValue ) )
			{
				if ( bPendingValue != _bTargetEnabled )
				{
					m_doPendingEnabledValues.Remove( _oCombat );
				}
			}
			else if ( _oCombat.isNavMeshEnabled() != _bTargetEnabled )
			{
				m_doPendingEnabledValues[_oCombat] = _bTargetEnabled;
			}
		}

		void update() 
		{
			m_bPositionOrRadiusChanged = false;
			m_doPendingEnabledValues.Clear();
			m_iLastProcessedFrame = Time.frameCount;
		}
	}
