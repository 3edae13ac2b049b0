/*
 * Scene singleton that owns the tutorial templates and popups container, keeps the ongoing
 * Tutorial and ticks it each update. It also exposes that tutorial's current cursor target and
 * click state. Save data decides whether the tutorial is active. checkCampfireTutorial consumes
 * the run's campfire flag, and a later setInTutorial(false, true) writes the run save only if that
 * happened. forceQuit destroys all popups and ends the ongoing tutorial.
 */
using System;
using UnityEngine;
using Rewired;
using Rewired.ControllerExtensions;

public class TutorialManager : SceneSingleton<TutorialManager>
{
    // TUTORIAL
    public SceneField m_oTutorialScene;
    public SceneField m_sTutorialCampfire;
    public TutorialPopupText m_oTutorialPopUpTextTemplate;
    public TutorialPopupCursorTarget m_oTutorialPositionCursorTarget;
    public TutorialPopupCursorTarget m_oTutorialScreenCursorTarget;
    public GameObject m_oTutorialTarget;
    [NonSerialized]
    public Tutorial m_oOnGoingTutorial;

    public Transform m_oTutorialPopupsContainer;

    private bool m_bCanSaveProgression;
    private bool m_bCanSaveRun;


    public static CursorTarget TargetCurrent
    {
        // Returns null when no tutorial is running; IsClicking has no such guard.
        get { return Instance.m_oOnGoingTutorial?.TargetCurrent; }
    }

    public bool IsClicking
    {
        get { return Instance.m_oOnGoingTutorial.IsClicking; }
    }

    // 	el check si esta activo
    public bool isInTutorialActiveInScene()
    {
        return m_oOnGoingTutorial != null;
    }

    public bool isTutorialInSaveData()
    {
        return DataManager.SaveDataProgression.m_bTutorialActive;
    }

    public bool checkCampfireTutorial()
    {
        // Returns false without touching run data when the progression save has no tutorial
        // active.
        if (!isTutorialInSaveData())
        {
            return false;
        }
        bool bCampfireTutorial = DataManager.SaveDataRun.m_bCampfireTutorial;
        // The flag is one-shot: it is cleared in run data and the run is marked for saving, so the
        // next leaving setInTutorial persists the cleared flag. The first call returns true and a
        // second returns false.
        if (bCampfireTutorial)
        {
            m_bCanSaveRun = true;
            DataManager.SaveDataRun.m_bCampfireTutorial = false;
        }
        return bCampfireTutorial;
    }

    /// <summary>
    /// Always replaces the ongoing tutorial, so pass null when leaving. When leaving, the permitted
    /// saves run first, and both save permissions reset whether or not _bSave is set.
    /// </summary>
    public void setInTutorial(bool _bInTutorial, bool _bSave, Tutorial _oTut = null)
    {
        m_oOnGoingTutorial = _oTut;
        if(!_bInTutorial)
        {
            if (_bSave)
            {
                if (m_bCanSaveRun)
                {
                    DataManager.Instance.saveGame(false, false, true);
                }
                if (m_bCanSaveProgression)
                {
                    DataManager.Instance.saveGame(false, true, false);
                }
            }
            m_bCanSaveRun = false;
            m_bCanSaveProgression = false;
        }
    }

    public void forceQuit()
    {
        Utils.destroyChildren(m_oTutorialPopupsContainer);
        if (m_oOnGoingTutorial != null)
        {
            m_oOnGoingTutorial.forceQuit();
        }
    }

    public override void update()
    {
        base.update();

        // The second check repeats the same null test.
        if (m_oOnGoingTutorial != null && isInTutorialActiveInScene())
        {
            m_oOnGoingTutorial.update();
        }
    }

    public bool isInTutorialScene()
    {
        // True only for the two tutorial scene node types and the campfire tutorial node, and
        // false when there is no node info map.
        return NodeInfo.NodeInfoMap != null && (NodeInfo.NodeInfoMap.m_eMapNodeType == eMapNodeType.Scene_Tutorial
            || NodeInfo.NodeInfoMap.m_eMapNodeType == eMapNodeType.Scene_Tutorial_2
            || NodeInfo.NodeInfoMap.m_eMapNodeType == eMapNodeType.Campfire_Tutorial);
    }
}
