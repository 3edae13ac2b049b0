/*
 * Gives the game one entry point over AudioManager for music and sound effects. A music request
 * resolves a SoundUnit from a scene-music enum or a per-node override, then plays it, or stops the
 * music when nothing is assigned. Effects are looked up in serialized key-to-sound lists or in an
 * entity's bark list, and play only when a sound is found. Hit sounds are scaled by damage between
 * half and full volume. Win and defeat stop the music before playing their sting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : SceneSingleton<SoundManager>
{
    [Serializable]
    public class BarkSound
    {
        public string m_sName;
        public SoundUnit m_oSound;
    }

    [Serializable]
    public class BarkSoundsAndEntity
    {
        public List<BarkSound> m_aoSounds = new List<BarkSound>();

        /// <summary>
        /// Linear scan that returns the first entry whose name matches exactly, so a duplicated
        /// name resolves to the earliest entry; returns null when none match.
        /// </summary>
        public SoundUnit getSound(string _sName)
        {
            for (int i = 0; i < m_aoSounds.Count; ++i)
            {
                if (m_aoSounds[i] != null && m_aoSounds[i].m_sName == _sName)
                {
                    return m_aoSounds[i].m_oSound;
                }
            }
            return null;
        }
    }

    [Serializable]
    public class SoundByKey<T>
    {
        public T m_eKey;
        public SoundUnit m_oSound;
    }

    [Header("Music")]
    public SoundUnit m_oMainMenuSong;
    public SoundUnit m_oMapSong;
    public SoundUnit m_oSceneSong;
    public SoundUnit m_oCombatSong;
    public SoundUnit m_oBossSong;
    public SoundUnit m_oCampfireSong;
    public SoundUnit m_oWinSound;
    public SoundUnit m_oDefeatSound;
    public SoundUnit m_oCampfireAmbience;
    [Header("Sounds")]
    public SoundUnit m_oZoneFireBigLoop;
    public SoundUnit m_oZoneFireEnd;
    public SoundUnit m_oZoneFireSmallStart;
    public SoundUnit m_oZoneFireSmallLoop;
    public SoundUnit m_oZoneFireExtend;
    public SoundUnit m_oEquipSound;
    public SoundUnit m_oUnEquipSound;
    public SoundUnit m_sConsumeWoodSound;
    public SoundUnit m_sConsumeFoodSound;
    public SoundUnit m_oReleaseCharacterSound;
    public SoundUnit m_oDarkEventSound;
    public SoundUnit m_oSkillError;
    public SoundUnit m_oLootWindowAppearSound;
    public SoundUnit m_oMapHiddenNodeAppear;
    public SoundUnit m_oMissSound;
    public SoundUnit m_oDodgeSound;
    public SoundUnit m_oShredSound;
    public List<SoundByKey<eReceivedHitType>> m_aoReceivedHitSounds = new List<SoundByKey<eReceivedHitType>>();
    public List<SoundByKey<eHitImpactType>> m_aoHitImpactSounds = new List<SoundByKey<eHitImpactType>>();
    public List<SoundByKey<eStatus>> m_aoStatusSounds = new List<SoundByKey<eStatus>>();
    public List<SoundByKey<emItem>> m_aoResourceSounds = new List<SoundByKey<emItem>>();
    public float m_fDamageForFullVolume = 20f;

    private AudioManager Audio
    {
        // AudioManager.get() is called on every access; the result is not cached.
        get { return AudioManager.get(); }
    }

    private SoundUnit getMusic(eSceneMusicPlaying _eMusic)
    {
        switch (_eMusic)
        {
            case eSceneMusicPlaying.COMBAT: return m_oCombatSong;
            case eSceneMusicPlaying.BOSS: return m_oBossSong;
            case eSceneMusicPlaying.SCENE: return m_oSceneSong;
            case eSceneMusicPlaying.MAP: return m_oMapSong;
            case eSceneMusicPlaying.CAMPFIRE: return m_oCampfireSong;
            case eSceneMusicPlaying.MAIN_MENU: return m_oMainMenuSong;
            // NONE and any value not listed land here, and playMusic then stops the music.
            default: return null;
        }
    }

    private void playMusic(eSceneMusicPlaying _eMusic, SoundUnit _oOverride = null)
    {
        // An override, such as a node's custom song, wins over the enum lookup; if both are null,
        // the music is stopped.
        SoundUnit l_oMusic = _oOverride != null ? _oOverride : getMusic(_eMusic);
        if (l_oMusic == null)
        {
            Audio.stopMusic();
        }
        else
        {
            Audio.playMusic(l_oMusic);
        }
    }

    private static SoundUnit find<T>(List<SoundByKey<T>> _aoSounds, T _eKey)
    {
        for (int i = 0; i < _aoSounds.Count; ++i)
        {
            // Keys are compared by value through the default equality comparer, and the first
            // matching entry wins.
            if (_aoSounds[i] != null && EqualityComparer<T>.Default.Equals(_aoSounds[i].m_eKey, _eKey))
            {
                return _aoSounds[i].m_oSound;
            }
        }
        return null;
    }

    private float getDamageVolume(float _fDamage)
    {
        // Damage maps linearly onto 0.5–1 volume up to m_fDamageForFullVolume. With the default of
        // 20, damage 10 gives 0.75, damage 40 clamps to 1.0, and zero or negative damage gives
        // 0.5. A threshold of zero or less turns scaling off and returns full volume.
        return m_fDamageForFullVolume <= 0f ? 1f : Mathf.Lerp(0.5f, 1f, Mathf.Clamp01(_fDamage / m_fDamageForFullVolume));
    }

    public void playMainMenuSong()
    {
        Audio.stopAmbience();
        playMusic(eSceneMusicPlaying.MAIN_MENU);
    }

    public void playMapSong()
    {
        Audio.stopAmbience();
        playMusic(eSceneMusicPlaying.MAP);
    }

    public void playSceneMusic()
    {
        NodeInfoSO l_oNode = NodeInfo.NodeInfoMap;
        // Without node info, the generic scene song plays; otherwise the node picks the music enum
        // and may supply a custom entrance song.
        if (l_oNode == null)
        {
            playMusic(eSceneMusicPlaying.SCENE);
            return;
        }
        playMusic(l_oNode.m_eSceneMusic, l_oNode.m_oCustomSceneEntranceSong);
    }

    public void playCombatMusic()
    {
        NodeInfoSO l_oNode = NodeInfo.NodeInfoMap;
        // isNull is checked first, so a scene without a GameplayManager never reaches Instance.
        bool l_bBoss = !SceneSingleton<GameplayManager>.isNull() && SceneSingleton<GameplayManager>.Instance.isInBossScene();
        eSceneMusicPlaying l_eMusic = l_oNode != null ? l_oNode.m_eSceneCombatMusic : eSceneMusicPlaying.COMBAT;
        // Boss music replaces only the plain COMBAT choice, and only when a boss song is assigned;
        // a node that asks for any other music keeps it in a boss scene.
        if (l_bBoss && l_eMusic == eSceneMusicPlaying.COMBAT && m_oBossSong != null)
        {
            l_eMusic = eSceneMusicPlaying.BOSS;
        }
        // A node's custom combat song still beats the boss choice, because playMusic prefers the
        // override.
        playMusic(l_eMusic, l_oNode != null ? l_oNode.m_oCustomSceneCombatSong : null);
    }

    public void playCampfireAmbience()
    {
        playMusic(eSceneMusicPlaying.CAMPFIRE);
        Audio.playAmbience(m_oCampfireAmbience);
    }

    public void playWinSound()
    {
        // NONE maps to null in getMusic, so this stops the music before the sting plays.
        playMusic(eSceneMusicPlaying.NONE);
        play(m_oWinSound);
    }

    public void playDefeatSound()
    {
        playMusic(eSceneMusicPlaying.NONE);
        play(m_oDefeatSound);
    }

    public void clearCurrentSounds()
    {
        Audio.stopAllSounds();
    }

    public void playCombatReceivedHit(eReceivedHitType _eType, float _fDamage)
    {
        play(find(m_aoReceivedHitSounds, _eType), getDamageVolume(_fDamage));
    }

    public void playCombatHit(eHitImpactType _eType, float _fDamage)
    {
        play(find(m_aoHitImpactSounds, _eType), getDamageVolume(_fDamage));
    }

    public void playStatus(eStatus _eStatus)
    {
        play(find(m_aoStatusSounds, _eStatus));
    }

    public void playAddingResource(emItem _eResource)
    {
        play(find(m_aoResourceSounds, _eResource));
    }

    public void playBarkSound(string _sName, GameEntity _oEntity)
    {
        // An entity without a bark list, or a name missing from that list, plays nothing.
        if (_oEntity != null && _oEntity.m_oOnInteractSounds != null)
        {
            play(_oEntity.m_oOnInteractSounds.getSound(_sName));
        }
    }

    private AudioSource play(SoundUnit _oSound, float _fVolume = 1f)
    {
        // Null sounds are skipped, so callers can pass unassigned fields or failed lookups
        // straight through; the result is AudioManager's AudioSource, or null.
        return _oSound == null ? null : Audio.playSoundUnit(_oSound, _fVolume);
    }
}
