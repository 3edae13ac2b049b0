/*
 * Holds the analytics user ID and the current session, and is the path events take to the
 * analytics file. handleRiftEvent drops events without the player's consent, opens a new session
 * when needed, and hands each event to AmplitudeManager. When SendErrors is on, Unity error,
 * exception and assert logs become error events. The log hook is added in Awake and removed in
 * OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RiftAnalytics
{
    public class AnalyticsManager : SceneSingleton<AnalyticsManager>
    {
        public enum RunLostBy
        {
            None,
            CrystalDeath,
            AdventurersDeath,
            Surrender
        }

        public const string GUID_KEY = "analytics_user_guid";

        /// <summary>
        /// NonSerialized keeps these public fields out of Unity's saved data, so each instance
        /// starts from the values given here.
        /// </summary>
        [NonSerialized] public RunLostBy m_eRunLostCause = RunLostBy.None;
        [NonSerialized] public List<(string, int)> m_asLootInLastNode = new List<(string, int)>();
        [NonSerialized] public List<string> m_asItemsBoughtInLastStore = new List<string>();
        [NonSerialized] public List<string> m_asItemsSoldInLastStore = new List<string>();
        [NonSerialized] public List<string> m_asSkillsUsedInLastCampfire = new List<string>();
        [NonSerialized] public List<string> m_asSkillOptionsInLastChoise = new List<string>();
        [NonSerialized] public List<string> m_asJewelSkillsUnlocked = new List<string>();
        [NonSerialized] public MapInfoData m_oMapInfoBeingShown;

        private string m_sGUID;
        /// <summary>
        /// These hold the last announced session and the run and user it was opened for. Any other
        /// event that disagrees with one of the three opens a new session.
        /// </summary>
        private string m_sSessionID;
        private int m_iSessionRunID;
        private string m_sSessionUser;
        private bool m_bSendErrors;
        private bool m_bSendingError;

        public bool SendErrors
        {
            get { return m_bSendErrors; }
            set { m_bSendErrors = value; }
        }

        public int RunID
        {
            get { return DataManager.SaveDataRun != null ? DataManager.SaveDataRun.m_iRunID : -1; }
        }

        public static bool isConsentGiven()
        {
            // This is false until the options are loaded, so events sent before then are dropped.
            return DataManager.SaveDataOptions != null && DataManager.SaveDataOptions.m_bSendAnalyticsData;
        }

        protected override void Awake()
        {
            base.Awake();
            // Removing the handler first stops a second Awake on the same object from adding it
            // twice. Removing a handler that is not attached does nothing.
            Application.logMessageReceived -= onLogMessage;
            Application.logMessageReceived += onLogMessage;
        }

        private void OnDestroy()
        {
            Application.logMessageReceived -= onLogMessage;
        }

        public string getGUID()
        {
            if (string.IsNullOrEmpty(m_sGUID))
            {
                m_sGUID = PlayerPrefs.GetString(GUID_KEY, "");
                if (string.IsNullOrEmpty(m_sGUID))
                {
                    setGUID(Guid.NewGuid().ToString());
                }
            }
            return m_sGUID;
        }

        public void setGUID(string _sGUID)
        {
            m_sGUID = _sGUID;
            // The ID is saved at once, so it is on disk before any later crash or quit.
            PlayerPrefs.SetString(GUID_KEY, _sGUID);
            PlayerPrefs.Save();
        }

        // Writes the event when the player has consented; each session (one per run and user) is announced first with a new_session event
        public bool handleRiftEvent(rift_event _oEntry)
        {
            if (_oEntry == null || !isConsentGiven())
            {
                return false;
            }
            new_session l_oSession = _oEntry as new_session;
            if (l_oSession != null)
            {
                m_sSessionID = l_oSession.Session_GUID;
                m_iSessionRunID = _oEntry.RunID;
                m_sSessionUser = _oEntry.UserGUID;
            }
            else if (m_sSessionID == null || _oEntry.SessionGUID != m_sSessionID || _oEntry.RunID != m_iSessionRunID || _oEntry.UserGUID != m_sSessionUser)
            {
                // This is reached when no session is open yet or the event disagrees with the open
                // one. If the GUID still matches, only the run or user changed, so GameplayManager
                // makes a new session ID and the event takes it. Otherwise the event's own GUID
                // opens the new session.
                if (_oEntry.SessionGUID == m_sSessionID)
                {
                    SceneSingleton<GameplayManager>.Instance.initSessionID(true);
                    _oEntry.SessionGUID = SceneSingleton<GameplayManager>.Instance.getSessionID();
                }
                // This nested call takes the new_session branch, records the session, and writes
                // it before the original event.
                handleRiftEvent(new new_session(true, true, _oEntry.SessionGUID));
            }
            Deb.log("[Analytics] Event " + _oEntry.GetType().Name, eLogFlags.ANALYTICS);
            return AmplitudeManager.sendEvent(_oEntry);
        }

        private void onLogMessage(string _sCondition, string _sStackTrace, LogType _eType)
        {
            // m_bSendingError stops re-entry when reporting an error itself logs an error.
            if (!m_bSendErrors || m_bSendingError || (_eType != LogType.Error && _eType != LogType.Exception && _eType != LogType.Assert))
            {
                return;
            }
            m_bSendingError = true;
            try
            {
                handleRiftEvent(new error(_eType.ToString(), (_sCondition + "\n" + _sStackTrace).Replace('"', '`')));
            }
            catch (Exception l_oException)
            {
                Console.WriteLine("[Analytics] error event not sent: " + l_oException.Message);
            }
            finally
            {
                // The flag is cleared even after a failure, so later errors are still reported.
                m_bSendingError = false;
            }
        }
    }
}
