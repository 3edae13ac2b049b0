/*
 * Runs one cinematic step. It starts a screen fade, waits for the matching fade-finished event,
 * then waits a set delay before marking itself finished. In pre-game scenes it also activates
 * chosen hub entities and their followers and sets their sprite alpha. For a fade that shows the
 * screen this happens at activation; for a fade that hides it, this happens once the fade is done.
 * activate must run before update, and the two are linked only through the event handler's flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class CinematicFade : Behavior
{
    public enum eFade
    {
        ShowScreen,
        HideScreen,
    }

    public enum eState
    {
        Show,
        Hide
    }

    [System.Flags]
    public enum eEntities
    {
        /// <summary>
        /// Flags can be combined; All selects every shown entity whatever other bits are set.
        /// </summary>
        All = 1 << 1,
        Xander = 1 << 2,
        Heroes = 1 << 3,
        Ayanur = 1 << 4,
        Crystal = 1 << 5,
    }

    /// <summary>
    /// Seconds update keeps counting after the fade event before it sets m_bFinished.
    /// </summary>
    [SerializeField] private float m_fWaitingTimeAfterFade = 0.0f;

    [Header("Fade")]
    [SerializeField] private float m_fDuration;
    [SerializeField] private Color m_oColor;
    [SerializeField] private eFade m_eFade;

    [Header("Entities")]
    [SerializeField] private eState m_eShowEntities = eState.Show;
    [SerializeField] private eEntities m_eEntities;

    //---------------------------------------//
    //---------------------------------------//
    //---------------------------------------//
    private HubScreenState m_oHubScreen;

    private bool m_bFadeFinished = false;
    private float m_fTimePassed = 0.0f;

    //---------------------------------------//
    //---------------------------------------//
    //---------------------------------------//
    public override void activate()
    {
        base.activate();
        this.m_fTimePassed = 0.0f;

        StateMachineSingleton<FadeManager>.Instance.Fade(this.m_eFade == eFade.HideScreen, m_oColor, this.m_fDuration);
        if (GameUtils.isInPreGameScenes())
        {
            // The hub screen is read only here, so setEntities has nothing to work on outside
            // pre-game scenes.
            this.m_oHubScreen = SceneSingleton<GameCommon>.Instance.getHubScreenState();
            if (this.m_eFade == eFade.ShowScreen)
            {
                // When showing, entities are set before the screen reveals; when hiding,
                // onFadeFinished sets them once the fade completes.
                this.setEntities();
                Singleton<EventManager>.Instance.StartListening("fade_from_black_finished", onFadeFinished);
            }
            else
            {
                Singleton<EventManager>.Instance.StartListening("fade_to_black_finished", onFadeFinished);
            }
            this.m_bFadeFinished = false;
        }
        else
        {
            Singleton<EventManager>.Instance.StartListening(this.m_eFade == eFade.ShowScreen ? "fade_from_black_finished" : "fade_to_black_finished", onFadeFinished);
            this.m_bFadeFinished = false;
        }
    }
    public override void update()
    {
        base.update();
        if (this.m_bFadeFinished)
        {
            this.m_fTimePassed += Time.deltaTime;
            // The test is strict, so with a wait of 0 the step ends on the first update after the
            // event that has a nonzero deltaTime.
            if (this.m_fTimePassed > this.m_fWaitingTimeAfterFade)
            {
                m_bFinished = true;
            }
        }
    }

    private void onFadeFinished()
    {
        if (this.m_eFade == eFade.ShowScreen)
        {
            // It stops listening to the same event name it subscribed to, so the handler runs once
            // per activation.
            Singleton<EventManager>.Instance.StopListening("fade_from_black_finished", onFadeFinished);
        }
        else
        {
            this.setEntities();
            Singleton<EventManager>.Instance.StopListening("fade_to_black_finished", onFadeFinished);
        }
        this.m_bFadeFinished = true;
    }

    private void setEntities()
    {
        // This guard also covers a hiding fade outside pre-game scenes, where onFadeFinished still
        // calls this method.
        if (this.m_oHubScreen == null)
        {
            return;
        }
        // eState.Show gives alpha 0 and Hide gives 1. Every matched entity is activated either
        // way.
        int iAlpha = this.m_eShowEntities == eState.Show ? 0 : 1;

        foreach (GameEntity oEntity in this.getEntities())
        {
            oEntity.gameObject.SetActive(true);
            oEntity.m_oVisual.setSpritesAlphaTo(iAlpha);
        }
    }

    private List<GameEntity> getEntities()
    {
        List<GameEntity> aoEntities = new List<GameEntity>();
        foreach (GameEntity oEntity in this.m_oHubScreen.CurrentEntitiesShowed)
        {
            bool bRightEntity = false;
            // The first four checks form a chain, so at most one of them matters, while Ayanur is
            // tested on its own. With Heroes|Ayanur, an entity keyed "ayanur" that has no hero
            // still matches through the separate test.
            if(this.m_eEntities.HasFlag(eEntities.All))
            {
                bRightEntity = true;
            }
            else if (this.m_eEntities.HasFlag(eEntities.Crystal) && oEntity.isCrystal())
            {
                bRightEntity = true;
            }
            else if (this.m_eEntities.HasFlag(eEntities.Heroes) && oEntity.m_oHero != null)
            {
                bRightEntity = true;
            }
            else if (this.m_eEntities.HasFlag(eEntities.Xander) && oEntity.m_sClassKey == "xander")
            {
                bRightEntity = true;
            }
            if (this.m_eEntities.HasFlag(eEntities.Ayanur) && oEntity.m_sClassKey == "ayanur")
            {
                bRightEntity = true;
            }

            if (bRightEntity)
            {
                aoEntities.Add(oEntity);
                // Followers are added without checking the flags. An entity may be added twice if
                // it is matched directly and is also another entity's follower.
                foreach (GameEntity oFollower in oEntity.m_aoCurrentFollowersAdded)
                {
                    aoEntities.Add(oFollower);
                }
            }
        }
        return aoEntities;
    }
}
