/*
 * Fades groups of game entities, with their added followers, in or out over time as part of a
 * state's behavior, then switches to a target state. activate calls init on every
 * FadeEntitiesInstance, which collects entities from its source, makes them active and finishes at
 * once when the duration is zero. Each update advances the unfinished instances, setting sprite
 * alpha from elapsed time; an instance that passes its duration applies its final alpha and
 * re-enables cursor targets and drag components. Once no instance is still running after an
 * update, the transition state's changeToMe is called. deactivate runs onFinish on every instance
 * to snap each one to its end values.
 */
using System;
using UnityEngine;

public class UpdateFadeEntities : Behavior
{
    [Serializable]
    private class FadeEntitiesInstance
    {
        [SerializeReference] private IGameEntity m_oEntity;
        [SerializeField] private bool m_bDisabledOnDissapear;
        /// <summary>
        /// When true the fade runs from alpha 1 to 0, otherwise from 0 to 1; setAlpha inverts the
        /// ratio and onFinish picks 0 or 1 from it.
        /// </summary>
        [SerializeField] private bool m_bTrueOrFalse;
        [SerializeField] private float m_fDuration;

        /// <summary>
        /// Filled only by init, so update, onFinish and setAlpha need init to have run first.
        /// </summary>
        private GameEntity[] m_aoEntities;
        
        /// <summary>
        /// Seconds elapsed since init, accumulated from Time.deltaTime.
        /// </summary>
        private float m_fFadeTime;

        public void init()
        {
            m_fFadeTime = 0;
            m_aoEntities = m_oEntity.getGameEntities();

            for (int i = 0; i < m_aoEntities.Length; i++)
            {
                GameEntity oEntity = m_aoEntities[i];
                // Objects are activated before fading so a fade-in can become visible; followers
                // get the same treatment throughout this class.
                oEntity.gameObject.SetActive(true);

                for (int j = 0; j < oEntity.m_aoCurrentFollowersAdded.Count; j++)
                {
                    oEntity.m_aoCurrentFollowersAdded[j].gameObject.SetActive(true);
                }
            }
            // A zero duration skips the timed fade: setAlpha(1) gives the end alpha (0 when fading
            // out) and onFinish applies it right away.
            if (m_fDuration == 0)
            {
                setAlpha(1);
                onFinish();
            }
        }

        public void update()
        {
            m_fFadeTime += Time.deltaTime;
            // The ratio is clamped to 0..1; for example a 2 second fade after 0.5 seconds gives
            // 0.25, which setAlpha turns into 0.75 when fading out.
            float fAlpha = Mathf.Clamp01(m_fFadeTime / m_fDuration);
            setAlpha(fAlpha);

            if (isFinished())
            {
                onFinish();
            }
        }

        public void onFinish()
        {
            // Entities are switched off only in this case; since m_bTrueOrFalse is false here,
            // fAlpha is always 1.
            if (m_bDisabledOnDissapear && !m_bTrueOrFalse)
            {
                float fAlpha = m_bTrueOrFalse ? 0 : 1;

                for (int i = 0; i < m_aoEntities.Length; i++)
                {
                    GameEntity oEntity = m_aoEntities[i];

                    oEntity.gameObject.SetActive(false);
                    oEntity.m_oVisual.setSpritesAlphaTo(fAlpha);

                    for (int j = 0; j < oEntity.m_aoCurrentFollowersAdded.Count; j++)
                    {
                        GameEntity oFollower = oEntity.m_aoCurrentFollowersAdded[j];
                        oFollower.gameObject.SetActive(false);
                        oFollower.m_oVisual.setSpritesAlphaTo(fAlpha);
                    }
                }
            }
            else
            {
                float fAlpha = m_bTrueOrFalse ? 0 : 1;

                for (int i = 0; i < m_aoEntities.Length; i++)
                {
                    GameEntity oEntity = m_aoEntities[i];

                    oEntity.m_oVisual.setSpritesAlphaTo(fAlpha);

                    for (int j = 0; j < oEntity.m_aoCurrentFollowersAdded.Count; j++)
                    {
                        GameEntity oFollower = oEntity.m_aoCurrentFollowersAdded[j];
                        oFollower.m_oVisual.setSpritesAlphaTo(fAlpha);
                    }
                }
            }
            
            // Runs whether or not the objects were deactivated, re-enabling cursor targets and
            // clearing IsBeingDeactivated on drag components.
            resetDragEntitiesComponents();
        }

        private void resetDragEntitiesComponents()
        {
            foreach (GameEntity oEntity in m_aoEntities)
            {
                oEntity.m_oSelectable.m_oCursorTarget.enabled = true;

                foreach (var oEntityFollower in oEntity.m_aoCurrentFollowersAdded)
                {
                    oEntityFollower.m_oSelectable.m_oCursorTarget.enabled = true;
                }
                
                tryResettingDragFormationComponent(oEntity);
                tryResettingDragTowerComponent(oEntity);
            }
        }

        private void tryResettingDragFormationComponent(GameEntity _entity)
        {
            // Followers are checked only when the entity itself has a DragFormationComponent; the
            // same holds for the tower variant below.
            var dragFormationComponent = _entity.m_oSelectable.DragComponent as DragFormationComponent;
            if (dragFormationComponent != null)
            {
                dragFormationComponent.IsBeingDeactivated = false;

                foreach (GameEntity follower in _entity.m_aoCurrentFollowersAdded)
                {
                    dragFormationComponent = follower.m_oSelectable.DragComponent as DragFormationComponent;
                    if (dragFormationComponent != null)
                    {
                        dragFormationComponent.IsBeingDeactivated = false;
                    }
                }
            }
        }

        private void tryResettingDragTowerComponent(GameEntity _entity)
        {
            var dragTowerComponent = _entity.m_oSelectable.DragComponent as DragTowerComponent;
            if (dragTowerComponent != null)
            {
                dragTowerComponent.IsBeingDeactivated = false;

                foreach (GameEntity follower in _entity.m_aoCurrentFollowersAdded)
                {
                    dragTowerComponent = follower.m_oSelectable.DragComponent as DragTowerComponent;
                    if (dragTowerComponent != null)
                    {
                        dragTowerComponent.IsBeingDeactivated = false;
                    }
                }
            }
        }

        private void setAlpha(float _fAlpha)
        {
            if(m_bTrueOrFalse)
            {
                _fAlpha = 1 - _fAlpha;
            }

            for (int i = 0; i < m_aoEntities.Length; i++)
            {
                GameEntity oEntity = m_aoEntities[i];

                oEntity.m_oVisual.setSpritesAlphaTo(_fAlpha);

                for (int j = 0; j < oEntity.m_aoCurrentFollowersAdded.Count; j++)
                {
                    oEntity.m_aoCurrentFollowersAdded[j].m_oVisual.setSpritesAlphaTo(_fAlpha);
                }
            }
        }

        public bool isFinished()
        {
            // Strict comparison: when elapsed time equals the duration the alpha is already at its
            // end value, but the instance only counts as finished on a later frame.
            return m_fFadeTime > m_fDuration;
        }
    }

    /// <summary>
    /// Each entry fades its own entity set with its own duration and direction.
    /// </summary>
    [SerializeField] private FadeEntitiesInstance[] m_aoFadeEntitiesInstances;

    /// <summary>
    /// State entered once no instance is still running after an update.
    /// </summary>
    [SerializeField] private State m_oTransitionTo;

    public override void activate()
    {
        base.activate();

        for (int i = 0; i < m_aoFadeEntitiesInstances.Length; i++)
        {
            m_aoFadeEntitiesInstances[i].init();
        }
    }

    public override void deactivate()
    {
        base.deactivate();

        for (int i = 0; i < m_aoFadeEntitiesInstances.Length; i++)
        {
            m_aoFadeEntitiesInstances[i].onFinish();
        }
    }

    public override void update()
    {
        base.update();

        // Despite its name, this becomes true when any instance is still running after this
        // frame's update, which holds back the transition.
        bool bFinish = false;

        for (int i = 0; i < m_aoFadeEntitiesInstances.Length; i++)
        {
            FadeEntitiesInstance oInstance = m_aoFadeEntitiesInstances[i];

            // Already finished instances are skipped so onFinish is not repeated for them here.
            if (oInstance.isFinished())
            {
                continue;
            }
            oInstance.update();
            if (!oInstance.isFinished())
            {
                bFinish = true;
            }
        }

        // Example: with durations 1 and 2, after 1.2 seconds the second instance still runs and no
        // transition happens; once both exceed their durations the target state is entered.
        if (!bFinish)
        {
            m_oTransitionTo.changeToMe();
        }
    }
}
