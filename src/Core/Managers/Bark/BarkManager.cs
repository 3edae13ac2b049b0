/*
 * Runs speech barks above entities. An event passed to addEvent becomes current, and its
 * applyEvent fills in the barker and text, usually through getBark, which writes into the current
 * event. play then checks camping, overlap and the per-barker cooldown before showing the text on
 * the barker's pop-up and playing a sound. Playing barks stay in a list, and Update hides and
 * removes each one when its time runs out. Interactable barks are removed instead when the accept
 * button is pressed. After play, each barker has at most one entry in the list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class BarkManager : SceneSingleton<BarkManager>
{
    /// <summary>
    /// Automatic duration is the base plus a time per character, so a 40-character line lasts 2 +
    /// 40 × 0.05 = 4 s unless the event sets its own duration.
    /// </summary>
    public float m_fBaseDuration = 2f;
    public float m_fDurationPerCharacter = 0.05f;
    /// <summary>
    /// The minimum number of seconds between the starts of two non-forced barks by the same entity.
    /// </summary>
    public float m_fCooldownPerBarker = 4f;

    /// <summary>
    /// The fallback hero pool for getRandomHero when no hero index is assigned. It is exposed
    /// through BarkerEntities.
    /// </summary>
    private readonly List<GameEntity> m_aoBarkerEntities = new List<GameEntity>();
    private readonly List<BarkEvent> m_aoCurrentPopupsPlaying = new List<BarkEvent>();
    private readonly List<GameEntity> m_aoHeroesIndex = new List<GameEntity>();
    /// <summary>
    /// The time at which each entity last started a bark, used for the cooldown.
    /// </summary>
    private readonly Dictionary<GameEntity, float> m_dLastBark = new Dictionary<GameEntity, float>();
    /// <summary>
    /// Set only while applyEvent runs, so that getBark knows which event to fill in.
    /// </summary>
    private BarkEvent m_oCurrentEvent;

    public List<GameEntity> BarkerEntities
    {
        get { return m_aoBarkerEntities; }
    }

    public List<BarkEvent> CurrentPopupsPlaying
    {
        get { return m_aoCurrentPopupsPlaying; }
    }

    public void addEvent(BarkEvent _oEvent, bool _bForce = false)
    {
        if (_oEvent == null)
        {
            return;
        }
        // An event instance that is already on screen is ignored, so sending the same instance
        // again does not restart it.
        if (!m_aoCurrentPopupsPlaying.Contains(_oEvent))
        {
            play(_oEvent, _bForce);
        }
    }

    public void sendEventFrom(BarkEvent _oEvent, GameEntity _oSender, bool _bForce = false)
    {
        if (_oEvent == null)
        {
            return;
        }
        // Records the sender, which BarkEventCustom excludes when it picks a random hero.
        _oEvent.m_oSenderEntity = _oSender;
        addEvent(_oEvent, _bForce);
    }

    public string getBark(Adventurer _oAdventurer, string _sKey, eBarkType _eType, Adventurer _oTarget = null)
    {
        // The bark type chooses the translation category; for example, ADVENTURER becomes
        // "adventurer".
        string l_sCategory = _eType.ToString().ToLowerInvariant();
        string l_sText = Utils.getTranslation(_sKey, l_sCategory, false);
        if (_oTarget != null && l_sText != null)
        {
            // Any {TARGET} in the line is replaced with the target adventurer's name.
            l_sText = l_sText.Replace("{TARGET}", _oTarget.m_sAdventurerName);
        }
        // Outside play no event is current, so only the text is returned.
        if (m_oCurrentEvent != null)
        {
            m_oCurrentEvent.m_sText = l_sText;
            if (_oAdventurer != null && _oAdventurer.m_oEntity != null)
            {
                m_oCurrentEvent.m_oBarkerEntity = _oAdventurer.m_oEntity;
            }
            if (_oTarget != null)
            {
                m_oCurrentEvent.m_oTargetEntity = _oTarget.m_oEntity;
            }
        }
        return l_sText;
    }

    /// <summary>
    /// Rebuilds the hero list from the allies, keeping only non-null entities with m_oHero set, in
    /// the allies' order. getHeroByIndex relies on that order.
    /// </summary>
    public void assignHeroesBarkIndex(List<GameEntity> _aoAllies)
    {
        m_aoHeroesIndex.Clear();
        if (_aoAllies == null)
        {
            return;
        }
        for (int i = 0; i < _aoAllies.Count; ++i)
        {
            if (_aoAllies[i] != null && _aoAllies[i].m_oHero != null)
            {
                m_aoHeroesIndex.Add(_aoAllies[i]);
            }
        }
    }

    public void reassignDeadHeroesIndex()
    {
        // Removes null entries and heroes whose combat part reports them dead; an entity with no
        // combat part stays. Later heroes shift down, so their indexes change.
        m_aoHeroesIndex.RemoveAll(l_oHero => l_oHero == null || (l_oHero.m_oCombat != null && !l_oHero.m_oCombat.isAlive()));
    }

    public GameEntity getHeroByIndex(int _iIndex)
    {
        // An index out of range returns null instead of throwing.
        return _iIndex >= 0 && _iIndex < m_aoHeroesIndex.Count ? m_aoHeroesIndex[_iIndex] : null;
    }

    public GameEntity getRandomHero(GameEntity _oExcept = null)
    {
        List<GameEntity> l_aoCandidates = new List<GameEntity>();
        // Draws from the hero index when it is filled, otherwise from BarkerEntities. A candidate
        // must be an active hero that is not the excluded entity and is not already barking.
        // Random.Range with int bounds excludes the maximum, so every candidate can be chosen, and
        // with no candidates the result is null.
        List<GameEntity> l_aoSource = m_aoHeroesIndex.Count > 0 ? m_aoHeroesIndex : m_aoBarkerEntities;
        for (int i = 0; i < l_aoSource.Count; ++i)
        {
            GameEntity l_oEntity = l_aoSource[i];
            if (l_oEntity != null && l_oEntity != _oExcept && l_oEntity.m_oHero != null && l_oEntity.isActiveAndEnabled && !isBarking(l_oEntity))
            {
                l_aoCandidates.Add(l_oEntity);
            }
        }
        return l_aoCandidates.Count == 0 ? null : l_aoCandidates[Random.Range(0, l_aoCandidates.Count)];
    }

    public bool isBarking(GameEntity _oEntity)
    {
        for (int i = 0; i < m_aoCurrentPopupsPlaying.Count; ++i)
        {
            if (m_aoCurrentPopupsPlaying[i].m_oBarkerEntity == _oEntity)
            {
                return true;
            }
        }
        return false;
    }

    private void play(BarkEvent _oEvent, bool _bForce)
    {
        // getBark writes into m_oCurrentEvent while applyEvent runs. It is cleared right after, so
        // later getBark calls cannot change this event.
        m_oCurrentEvent = _oEvent;
        // Reset before applyEvent, because a reused event may have been cancelled earlier.
        _oEvent.o_bCanBark = true;
        _oEvent.applyEvent();
        m_oCurrentEvent = null;
        GameEntity l_oBarker = _oEvent.m_oBarkerEntity;
        // An event cancelled by applyEvent, or left without a barker or text, shows nothing and
        // sets no cooldown.
        if (!_oEvent.o_bCanBark || l_oBarker == null || string.IsNullOrEmpty(_oEvent.m_sText))
        {
            return;
        }
        // Forced barks skip the camping, overlap and cooldown checks. Example: with a cooldown of
        // 4 and the last bark at 10 s, a bark at 12 s gives 2 < 4, so it is dropped.
        if (!_bForce)
        {
            GameplayManager l_oGameplay = SceneSingleton<GameplayManager>.Instance;
            float l_fLast;
            if ((l_oGameplay != null && l_oGameplay.isCamping() && !_oEvent.canBarkWhileCamping()) || isBarking(l_oBarker)
                || (m_dLastBark.TryGetValue(l_oBarker, out l_fLast) && Time.time - l_fLast < m_fCooldownPerBarker))
            {
                return;
            }
        }
        // This removes something only for a forced bark whose barker is already speaking: the
        // older bark leaves the list and the pop-up takes the new text.
        m_aoCurrentPopupsPlaying.RemoveAll(l_oEvent => l_oEvent.m_oBarkerEntity == l_oBarker);
        float l_fDuration = _oEvent.m_fDuration > 0f ? _oEvent.m_fDuration : m_fBaseDuration + _oEvent.m_sText.Length * m_fDurationPerCharacter;
        // An interactable bark ends at its start time. Because Update uses a strict comparison, a
        // press in the same frame cannot close it, and it waits for a later press.
        _oEvent.m_fEndTime = _oEvent.isInteractable() ? Time.time : Time.time + l_fDuration;
        m_dLastBark[l_oBarker] = Time.time;
        m_aoCurrentPopupsPlaying.Add(_oEvent);
        showBark(l_oBarker, _oEvent.m_sText);
        // The event's own sound takes priority. Otherwise SoundManager plays a sound keyed by the
        // lower-cased event kind.
        SoundUnit l_oSound = _oEvent.getSound();
        if (l_oSound != null)
        {
            l_oSound.play();
        }
        else if (SceneSingleton<SoundManager>.Instance != null)
        {
            SceneSingleton<SoundManager>.Instance.playBarkSound(_oEvent.m_eEvent.ToString().ToLowerInvariant(), l_oBarker);
        }
    }

    private void Update()
    {
        if (m_aoCurrentPopupsPlaying.Count == 0)
        {
            return;
        }
        // Read once per frame, so one press closes every interactable bark that started in an
        // earlier frame.
        bool l_bClose = GameUtils.acceptButtonIgnoringLock();
        // The loop runs backward so that RemoveAt does not skip any entry.
        for (int i = m_aoCurrentPopupsPlaying.Count - 1; i >= 0; --i)
        {
            BarkEvent l_oEvent = m_aoCurrentPopupsPlaying[i];
            // An event whose barker is null is removed without touching any pop-up.
            if (l_oEvent.m_oBarkerEntity == null)
            {
                m_aoCurrentPopupsPlaying.RemoveAt(i);
            }
            else if (l_oEvent.isInteractable() ? l_bClose && l_oEvent.m_fEndTime < Time.time : !l_oEvent.isPlaying())
            {
                showBark(l_oEvent.m_oBarkerEntity, null);
                m_aoCurrentPopupsPlaying.RemoveAt(i);
            }
        }
    }

    // The barker's pop-up shows the text while the bark plays; null hides it
    private static void showBark(GameEntity _oBarker, string _sText)
    {
        Transform l_oPopUp = _oBarker.m_oElementUI != null ? _oBarker.m_oElementUI.m_oBarksPopUp : null;
        if (l_oPopUp != null)
        {
            TMP_Text l_oText = l_oPopUp.GetComponentInChildren<TMP_Text>(true);
            if (l_oText != null && _sText != null)
            {
                l_oText.text = _sText;
            }
            l_oPopUp.gameObject.SetActive(_sText != null);
        }
    }
}
