/*
 * Keeps the play-node-cinematic menu's UI component and main menu state, plus runtime selection
 * data. That data is arrays and lists of conditions, acts, triggers, dialogues and cinematic arcs,
 * one selected index for each of these five, and two toggle flags.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Rift.NodeCommonTool.PlayNodeCinematic
{
    public class NodeCommonToolPlayNodeCinematic : Behavior
    {
        [SerializeField]
        private NodeCommonToolPlayNodeCinematicUI m_oUI = null;
        [SerializeField]
        private State m_oMainMenuState = null;

        /// <summary>
        /// These lack SerializeField, so Unity does not save them with the scene; they start null,
        /// 0 or false until code assigns them.
        /// </summary>
        private GameObject[] m_aoConditions = null;
        /// <summary>
        /// Elements are nullable, so an entry can hold no act at all.
        /// </summary>
        private Nullable<eActs>[] m_aeActs = null;
        private List<eArcTriggerEvent> m_aeTriggers = null;
        private List<Dialogue> m_aoDialogues = null;
        private List<Arc> m_aoCinematicArcs = null;

        private int m_iSelectedConditionIndex = 0;
        private int m_iSelectedActIndex = 0;
        private int m_iSelectedTriggerIndex = 0;
        private int m_iSelectedDialogueIndex = 0;
        private int m_iSelectedCinematicIndex = 0;
        private bool m_bAutoSkipDialogsToggle = false;
        private bool m_bSkipNextCinematicToggle = false;
    }
}
