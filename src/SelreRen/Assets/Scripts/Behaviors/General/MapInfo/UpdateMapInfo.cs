/*
 * Parent controller for the map info states. On activation it fills two bark pools. On
 * deactivation it has the child CreateAllMapInfos clear its icons, then resets both pools.
 * First-type requests use pool 1 and every other type uses pool 2. A hidden-node info can be
 * cached and shown later as a second-type bark.
 */
using UnityEngine;

public class UpdateMapInfo : Behavior
{
	private CreateAllMapInfos	m_oCreateAllMapInfosBehavior;
	[SerializeField]
	private Pool m_oMapInfoBarkPool_1;
	[SerializeField]
	private Pool m_oMapInfoBarkPool_2;
	private MapInfoData m_oCachedData;

	protected override void Awake()
	{
		base.Awake();
		m_oCreateAllMapInfosBehavior = GetComponentInChildren<CreateAllMapInfos>();
	}

	public override void activate()
	{
		base.activate();
		m_oMapInfoBarkPool_1.fillPool();
		m_oMapInfoBarkPool_2.fillPool();
	}

	public override void deactivate()
	{
		base.deactivate();
		disableUnseenMapInfos();
		m_oMapInfoBarkPool_1.resetPool();
		m_oMapInfoBarkPool_2.resetPool();
	}

	private void disableUnseenMapInfos()
	{
		m_oCreateAllMapInfosBehavior.clearMapInfoIcons();
	}

	public MapInfoBark getMapInfoBark(MapInfoBarpType _eType)
	{
		Pool oPool = _eType == MapInfoBarpType.First ? m_oMapInfoBarkPool_1 : m_oMapInfoBarkPool_2;
		MapInfoBark[] aoBarks = oPool.transform.GetComponentsInChildren<MapInfoBark>();		
		// Takes the last bark found under the pool's transform; an empty result would index out of
		// range.
		return aoBarks[aoBarks.Length - 1];
	}

	public MapInfoBark getMapInfoFromPool(MapInfoBarpType _eType)
	{
		Pool oPool = _eType == MapInfoBarpType.First ? m_oMapInfoBarkPool_1 : m_oMapInfoBarkPool_2;
		return oPool.getPoolObject(true).GetComponent<MapInfoBark>();
	}

	public void cacheMapInfoBark(MapInfoData _oData)
	{
		m_oCachedData = _oData;
	}

	public void triggerCachedBark()
	{
		getMapInfoFromPool(MapInfoBarpType.Second).init(m_oCachedData);
		// Clearing the cache after use means a second trigger passes null to init.
		m_oCachedData = null;
	}
}
