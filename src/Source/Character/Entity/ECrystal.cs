/*
 * Shows the crystal prefab that matches the saved crystal level. The level picks one entry of
 * m_aoCrystalVisual, and setVisualLevel makes that entry the only visible one and hands its
 * CrystalBody renderer to the avatar as the emitter sprite. initialize must run first so that
 * GameEntity is set. It also subscribes to the set_crystal_color event, and OnDestroy unsubscribes
 * from it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ECrystal : EComponent
{
    [SerializeField]
    public CrystalVisual m_oCrystalVisual;

    [SerializeField]
    public List<CrystalLevels> m_aoCrystalVisual = new List<CrystalLevels>();

    #region PROPERTIES
    public GameObject CurrentCrystalVisual => m_aoCrystalVisual[getCurrentCrystalVisualLevel()].m_oVisualPrefabInGame;

    public Sprite CurrentCrystalMapSprite => m_aoCrystalVisual[getCurrentCrystalVisualLevel()].m_oMapSprite;
    #endregion PROPERTIES


    #region GETS
    /// <summary>
    /// Returns the first entry whose m_iLevel reaches the saved level, so the scan relies on
    /// ascending levels. With levels 1, 3 and 5, a saved level of 4 gives index 2, and a level of 9
    /// falls back to the last index. An empty list gives -1.
    /// </summary>
    public int getCurrentCrystalVisualLevel()
    {
        int iCrystalLevel = DataManager.SaveDataProgression.m_iCrystalLevel;
        for (int i = 0; i < m_aoCrystalVisual.Count; i++)
        {
            if (m_aoCrystalVisual[i].m_iLevel >= iCrystalLevel)
            {
                return i;
            }
        }

        return m_aoCrystalVisual.Count - 1;
    }
    #endregion GETS

    public void setupVisuals(bool _bTryMergeSprite = false)
    {
        setVisualLevel();

        if (_bTryMergeSprite)
        {
            GameEntity.m_oVisual.tryMergeSprite(GameEntity);
        }
    }

    public override void initialize()
    {
        base.initialize();

        Singleton<EventManager>.Instance.StartListening("set_crystal_color", calculateCrystalColors);

        setupVisuals();
    }

    void OnDestroy()
    {
        if (!Singleton<EventManager>.isNull())
        {
            Singleton<EventManager>.Instance.StopListening("set_crystal_color", calculateCrystalColors);
        }
    }


    public void setVisualLevel()
    {
        // Hiding every level first leaves only the current one active.
        for (int i = 0; i < m_aoCrystalVisual.Count; i++)
        {
            GameUtils.setActive(m_aoCrystalVisual[i].m_oVisualPrefabInGame, false);
        }

        CurrentCrystalVisual.SetActive(true);

        GameEntity.m_oVisual.m_oAvatar.m_oEmitterSprite = CurrentCrystalVisual.GetComponentInChildren<CrystalBody>().m_oRender;
    }

    public void calculateCrystalColors()
    {
    }


    [System.Serializable]
    public class CrystalLevels
    {
        public int m_iLevel;
        public GameObject m_oVisualPrefabInGame;

        public Sprite m_oMapSprite;
    }
}
