/*
 * Cinematic step that builds a new dialogue bark on each activation and may first turn chosen
 * targets to face the speaker. It then sets the speaker, then either debug text or a localisation
 * key, and force-queues the bark with the BarkManager. It ends at once, or, if interactable or
 * told to wait, runs until no popups play and may switch to a set state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

public class BarkCinematicEvent : Behavior
{
    [Header("Debug")]
    [SerializeField] public bool m_bDebug;
    [SerializeField, TextArea(5, 10)] public string m_sDebugText;
    [SerializeField] public string m_sKey;
    [SerializeField] public bool m_bCustomKey;
    [SerializeField][FormerlySerializedAs("m_sCustomKey")] public string m_sCustomCategory;
    BarkEventOnDialogue m_oBark;

    [Header("Entity")]
    [SerializeReference] public IGameEntity m_oEntityReference = new GameEntityReference();
    [Header("Transition")]
    [SerializeField] private bool m_bInteractable;
    [SerializeField] private bool m_bWaitForBarkGone;
    [SerializeField] private State m_oTransitionTo;
    [SerializeField] private bool m_bCallAttention;
    [SerializeField] private CinematicEvent.Event.eTarget m_eTarget;
    [SerializeField] private GameEntity[] m_aoEntities;
    private List<GameEntity> m_aoTargets = new List<GameEntity>();
    [Header("Custom Audio")]
    public SoundUnit m_oCustomSound;

    // Faces And Barks
    // BarkEvent
    public override void activate()
    {
        base.activate();

        // A new event on each activation, so text, barker and flags from an earlier run never
        // carry over.
        m_oBark = new BarkEventOnDialogue();
        m_oBark.m_bInteractable = m_bInteractable;
        m_oBark.m_oCustomSound = m_oCustomSound;

        if (m_bCallAttention)
        {
            // Targets must be gathered first, because faceToEntity only walks the list this call
            // fills.
            setEntitiesToCallAttentionTo();
            faceToEntity();
        }

        setBarkerEntity();
        setBarkText();

        SceneSingleton<BarkManager>.Instance.addEvent(m_oBark, true);

        // An interactable bark keeps the node running even without the wait flag, leaving update
        // to decide when it ends.
        if (!m_bInteractable && !m_bWaitForBarkGone)
        {
            deactivate();
        }
    }

    public override void update()
    {
        base.update();

        if (SceneSingleton<BarkManager>.Instance.CurrentPopupsPlaying.Count == 0)
        {
            m_bFinished = true;

            if (m_oTransitionTo != null)
            {
                m_oTransitionTo.changeToMe(false);
            }
        }
    }

    private void setBarkText()
    {
        if (m_bDebug)
        {
            m_oBark.m_sDebugText = m_sDebugText;
        }
        else
        {
            m_oBark.m_sI2Key = getkey();
        }
    }

    private string getkey()
    {
        if (m_bCustomKey)
        {
            return m_sCustomCategory + "/" + m_sKey;
        }

        // Uses the last scene in the loaded list: its second underscore part becomes the category,
        // and parts three onward, rejoined with underscores, form the episode name. For example,
        // scene "A_B_C_D" with key "k" gives "B/C_D_k". "A_B" gives "B/_k", and a name with no
        // underscore gives "".
        var lStringSplit = SceneManager.GetSceneAt(SceneManager.sceneCount - 1).name.Split('_');
        string sEpisodeName = "";

        for (int i = 2; i < lStringSplit.Length; i++)
        {
            if (i != 2) sEpisodeName += "_";

            sEpisodeName += lStringSplit[i];
        }

        if (lStringSplit.Length < 2)
        {
            return "";
        }

        return lStringSplit[1] + "/" + sEpisodeName + "_" + m_sKey;
    }

    private void setBarkerEntity()
	{
        if (m_oEntityReference != null)
		{
            m_oBark.m_oBarkerEntity = m_oEntityReference.getGameEntities()[0];
        }
        else
		{
            Deb.logWarning("m_oEntity does not implement IGameEntity or is null.");
        }
    }

    private void setEntitiesToCallAttentionTo()
	{
        // Cleared first so that repeated activations don't add to targets left over from earlier
        // runs.
        m_aoTargets.Clear();
        m_aoTargets.AddRange(CinematicEventUtils.getEntities(m_eTarget, m_aoEntities, true, true));
    }

    private void faceToEntity()
	{
		for (int i = 0; i < m_aoTargets.Count; i++)
		{
            // Each target faces the reference's first entity, the same one setBarkerEntity makes
            // the barker.
            CinematicEventUtils.faceToEntity(m_aoTargets[i], m_oEntityReference.getGameEntities()[0]);
        }
    }
}
