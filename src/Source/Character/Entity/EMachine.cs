/*
 * Runs an entity's state machine, built from its child State objects. initialize maps each child's
 * lowercased name to its State, and callers switch by name with setState or query with isActive,
 * exists, getState and getActiveState. The State on this object itself is the main state:
 * updateMachineNormal always updates it, and updateMachineStoppingSkills updates it only while a
 * hit state is active. The plan, plan ai and dies states get their sound players wired to the
 * entity's sound units during setup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EMachine : EComponent
{
    #region CONST STRINGS
    public const string Idle = "idle";
    public const string Plan = "plan";
    public const string PlanAI = "plan ai";
    public const string Pathfinding = "pathfinding";
	public const string Skill = "skill";
	public const string Hit = "hit";
    public const string HitOnMove = "hitonmove";
	public const string Falling = "falling";
	public const string WaitToDie = "waittodie";
	public const string Dies = "dies";
	public const string Dead = "dead";
    public const string Revive = "revive";
	public const string Underground = "underground";
    #endregion CONST STRINGS

    #region METHODS

    /// <summary>
    /// Lists all thirteen state names. Lookups use lowercased names, so these lowercase constants
    /// match child objects whatever case they are named in.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<string> getStates()
    {
        return new System.Collections.Generic.List<string> { Idle, Plan, PlanAI, Pathfinding, Skill, Hit, HitOnMove, Falling, WaitToDie, Dies, Dead, Revive, Underground };
    }
    #endregion METHODS

    //////////////////////// INSTANCE ////////////////////////
    Dictionary<string, State> m_dNameToState = new Dictionary<string, State>();

    State m_oMainState;


    void Awake()
    {
        m_oMainState = GetComponent<State>();
    }

    public override void initialize()
    {
        // Clearing first lets initialize run again; otherwise Dictionary.Add would throw on the
        // first repeated name. Two children whose names differ only in case still collide and
        // throw.
        m_dNameToState.Clear();

        // base.initialize must run before the loop, because addOnActSoundsIfAny reads GameEntity.
        base.initialize();
        int states = transform.childCount;
        for (int j=0; j < states; j++)
        {
            State oState = transform.GetChild(j).GetComponent<State>();
            if (oState != null)
            {
                string sNameLower = oState.name.ToLower();
                m_dNameToState.Add(sNameLower, oState);
                addOnActSoundsIfAny(sNameLower, oState);
            }
        }
    }

    public void setState(string sName)
    {
        State oState;
        // Unknown names are ignored silently, and names must already be lowercase to match.
        if (m_dNameToState.TryGetValue(sName, out oState))
        {
            oState.changeToMe();
        }
    }

    public bool isActive(string sName)
    {
        State oState;
        if (!m_dNameToState.TryGetValue(sName, out oState))
        {
            return false;
        }

        return oState.isActiveAndEnabled;
    }

    public bool exists(string sName)
    {
        return m_dNameToState.ContainsKey(sName);
    }

    public State getActiveState()
    {
        // Returns the first enabled state in dictionary order, so if several are active, which one
        // is returned is not tied to the state names.
        State[] aoStates = m_dNameToState.Values.ToArray();
        int iSize = aoStates.Length;
        for (int i = 0; i < iSize; i++)
        {
            if (aoStates[i].isActiveAndEnabled)
            {
                return aoStates[i];
            }
        }
        return null;
    }

    public State getState(string sName)
    {
        State oState;
        if (!m_dNameToState.TryGetValue(sName, out oState))
        {
            return null;
        }
        return oState;
    }

    public void toIdle()
    {
        setState(Idle);
    }

    void addOnActSoundsIfAny(string sName, State oState)
    {
        if (sName == EMachine.Plan || sName == EMachine.PlanAI)
        {
            PlaySoundUnitOneTime oPlayerSound = oState.gameObject.GetComponent<PlaySoundUnitOneTime>();
            if (oPlayerSound != null)
            {
                // Without an entity sound unit, the player is disabled rather than left to play
                // with no unit; with one, it is also registered in m_aoOnActSoundsEvents.
                if (GameEntity.m_oOnActSoundUnit != null)
                {
                    oPlayerSound.m_oUnit = GameEntity.m_oOnActSoundUnit;
                    GameEntity.m_aoOnActSoundsEvents.Add(oPlayerSound);
                }
                else
                {
                    oPlayerSound.enabled = false;
                }
            }  
        }

        if (sName == EMachine.Dies)
        {
            PlaySoundUnit oPlayerSound = oState.gameObject.GetComponent<PlaySoundUnit>();
            if (oPlayerSound != null)
            {
                if (GameEntity.m_oOnDieSoundUnit != null)
                {
                    oPlayerSound.m_oUnit = GameEntity.m_oOnDieSoundUnit;
                }
                else
                {
                    oPlayerSound.enabled = false;
                }
            }
        }
    }

    public void updateMachineNormal()
    {
        m_oMainState?.update();
    }

    /// <summary>
    /// During skills, the main state advances only while Hit or HitOnMove is active.
    /// </summary>
    public void updateMachineStoppingSkills()
    {
        // are we also hit by status like ko or freeze etc?
        if (isActive(Hit) || isActive(HitOnMove))
        {
            m_oMainState?.update();
        }
    }

    public void activate()
    {
        m_oMainState?.activate(true);
    }
}
