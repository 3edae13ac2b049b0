/*
 * Runs one side of turn-based combat as a state: it builds the team roster, picks which member
 * acts, and opens and closes the team's turn. A human team is built from the run's saved
 * characters and their followers, placed under a parent transform at the subscene spawn point. An
 * AI team takes a given entity array and links followers to leaders by prefab ID. During a human
 * turn, updateHumanTeamSelecting reads input and clicks, and getNextAvailableCharacter cycles
 * through the roster from the current selection; m_oSelectedActor, m_bCharacterUnselected and
 * m_bCheckNext hold that shared selection state. TeamBehavior subclasses find their parent Team,
 * and the start-turn behavior calls startTeamTurn and then startTeamMembers before advancing.
 */
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;
using static TeamCheckInterruptionAttacks;

public class Team : State
{
    /// <summary>
    /// Roster order drives both selection cycling and the multiturn numbers shown by
    /// setMultiturnOrder.
    /// </summary>
    [NonSerialized]
    public List<GameEntity> m_aoMembers = new List<GameEntity>();
    public Transform m_oEntitiesParent;
    public string m_sTeamName;
    public bool m_bHumanTeam;
    public State m_oStateStartTurn;
    public TeamCheckInterruptionAttacks m_oStateInterruption;

    /// <summary>
    /// Starts true so that, together with m_bCheckNext, the first selecting update auto-picks a
    /// member; setSelectedActor clears it and only setCharacterUnselected sets it again.
    /// </summary>
    bool m_bCharacterUnselected=true;
    /// <summary>
    /// Re-armed by startTurn and resetTeamCheck, and cleared right after an automatic pick, so each
    /// arming gives at most one auto-selection.
    /// </summary>
    bool m_bCheckNext=true;
    /// <summary>
    /// Set by startTeamTurn and cleared by finishTurn; hasFinishedTurn returns its inverse.
    /// </summary>
    bool m_bPlayingTurn;
    GameEntity m_oSelectedActor;
    [NonSerialized]
    public bool m_bBlockMemberSelect=false;
    bool m_bEndTurnPressed;
    [NonSerialized]
    public bool m_bObstructClick=false;


    /// <summary>
    /// The parent transform is moved to the spawn point before any entity is created under it, and
    /// each character's list index is passed on so it gets its own subscene position.
    /// </summary>
    public void prepareHuman(SubScene _oSubscene)
    {
        m_bHumanTeam=true;
        name="HumanTeam";
        m_sTeamName="Human Team";
        prepareEntitiesParentTransform(_oSubscene);
        for(int i=0;i<DataManager.SaveDataRun.m_aoCharacters.Count;i++)
        {
            PartyCharacterData oCharacterData=DataManager.SaveDataRun.m_aoCharacters[i];
            initCharacterAndFollowers(oCharacterData,_oSubscene,i);
        }
    }
    public void prepareEntitiesParentTransform(SubScene _oSubscene)
    {
        m_oEntitiesParent.transform.position=_oSubscene.m_oHumanTeamSpawnPointGeneric.position;
        m_oEntitiesParent.transform.rotation=_oSubscene.m_oHumanTeamSpawnPointGeneric.rotation;
    }
    /// <summary>
    /// With the default index of -1, the character itself is not repositioned or rotated and keeps
    /// whatever placement instantiateEntity gave it.
    /// </summary>
    public void initCharacterAndFollowers(PartyCharacterData oCharacter,SubScene _oSubscene,int _iIndex=-1)
    {
        GameEntity oGameEntityCharacter=oCharacter.instantiateEntity(m_oEntitiesParent);
        addMember(oGameEntityCharacter);
        oGameEntityCharacter.initializeEntity(this,oCharacter,null,false,false);
        if(_iIndex!=-1)
        {
            positionEntity(oGameEntityCharacter,_oSubscene,_iIndex,false);
            oGameEntityCharacter.transform.rotation=Quaternion.identity;
            oGameEntityCharacter.m_oElementUI.transform.rotation=Quaternion.identity;
        }

        // Runs only for the character, with it as both arguments; followers never get this call.
        SceneSingleton<CommonStats>.Instance.m_oStatusBlight100Event.createEventSkill(oGameEntityCharacter,oGameEntityCharacter);

        for(int i=0;i<oCharacter.m_aoSavedFollowers.Count;i++)
        {
            PartyCharacterData oFollower=oCharacter.m_aoSavedFollowers[i];
            GameEntity oGameEntityFollower=oFollower.instantiateEntity(m_oEntitiesParent);
            addMember(oGameEntityFollower);
            // The character's entity is passed into each follower's initialization.
            oGameEntityFollower.initializeEntity(this,oFollower,oGameEntityCharacter,false,false);
            positionEntity(oGameEntityFollower,_oSubscene,_iIndex,true);
            oGameEntityFollower.transform.rotation=Quaternion.identity;
            oGameEntityFollower.m_oElementUI.transform.rotation=Quaternion.identity;
        }
    }
    /// <summary>
    /// With subscene overrides, the position comes from the subscene by index and follower flag;
    /// otherwise it is the character's formation position, and the third setPosition argument is
    /// true only in that case.
    /// </summary>
    public void positionEntity(GameEntity oGameEntity,SubScene _oSubscene,int _iIndex,bool _bIsFollower)
    {
        Vector2 vPosition;
        if(_oSubscene.m_bOverridePositions)
        {
            vPosition=_oSubscene.getIndividualPositions(_bIsFollower,_iIndex);
        }
        else
        {
            vPosition=oGameEntity.m_oCharacter.m_vFormationPosition;
        }
        oGameEntity.setPosition(vPosition,true,!_oSubscene.m_bOverridePositions);
        if(!_oSubscene.m_bOverridePositions)
        {
            // Adding 360 and taking the remainder keeps the yaw in 0–360, e.g. 270 gives 270,
            // which falls in the 180–360 range, while 90 gives false.
            float angle=(_oSubscene.m_oHumanTeamSpawnPointGeneric.eulerAngles.y+360f)%360f;
            bool isPositive=Utils.isBetween(angle,180f,360f);
            GameUtils.setFacing(oGameEntity,isPositive,true);
        }
        // Snaps to the nav mesh after position and facing are set.
        GameUtils.setPositionInNavMesh(oGameEntity);
    }
    public void prepareAI(GameEntity[] _aoEnemies)
    {
        m_bHumanTeam=false;
        name="AITeam";
        m_sTeamName="AI Team";

        // Replaces the whole roster with the given enemies, in array order.
        m_aoMembers.Clear();
        m_aoMembers.AddRange(_aoEnemies);
        foreach(GameEntity oEnemy in m_aoMembers)
        {
            oEnemy.initializeEntity(this,null,null,false,false);
        }

        // Leaders are linked only after every member is initialized and in the roster, because the
        // lookup scans all members.
        setEnemyLeadersFromScene();
    }
    /// <summary>
    /// Maps each member that has follower prefabs to its distinct prefab IDs, then gives every
    /// member whose ID appears in a list that key as leader. E.g. A with prefab IDs "x","x" stores
    /// ["x"], and members B and C with ID "x" both get A. If an ID is listed by two leaders, the
    /// pair enumerated last wins, and Dictionary enumeration order is not defined.
    /// </summary>
    public void setEnemyLeadersFromScene()
    {
        Dictionary<GameEntity,List<string>> dictionary=new Dictionary<GameEntity,List<string>>();
        for(int j=0;j<m_aoMembers.Count;j++)
        {
            for(int k=0;k<m_aoMembers[j].m_aoFollowersPrefabs.Count;k++)
            {
                if(!dictionary.ContainsKey(m_aoMembers[j]))
                    dictionary[m_aoMembers[j]]=new List<string>();
                Utils.addIfNotContains(dictionary[m_aoMembers[j]],m_aoMembers[j].m_aoFollowersPrefabs[k].ID);
            }
        }
        foreach(KeyValuePair<GameEntity,List<string>> oPair in dictionary)
        {
            foreach(GameEntity member in m_aoMembers)
            {
                if(oPair.Value.Contains(member.ID))
                {
                    member.setLeader(oPair.Key);
                }
            }
        }
    }
    /// <summary>
    /// Clears the inherited sub-states before activating this team state.
    /// </summary>
    public void startCombat()
    {
        resetStates();
        activate();
    }
    public void addMember(GameEntity _oGameEntity=null)
    {
        m_aoMembers.Add(_oGameEntity);
    }
    public void removeMember(GameEntity _oActor)
    {
        m_aoMembers.Remove(_oActor);
    }
    public List<GameEntity> getMembers()
    {
        return Utils.copy(m_aoMembers);
    }
    public void saveCharacters()
    {
        foreach(GameEntity member in m_aoMembers)
        {
            member.saveCharacter();
        }
    }

    public void resetTeamCheck()
    {
        m_bCheckNext=true;
    }
    /// <summary>
    /// Asks for the next actor's path first and then the whole team's; if no member can act, it
    /// asks for the other team's paths instead.
    /// </summary>
    public void requestPathfindings()
    {
        GameEntity next=m_bHumanTeam? getNextAvailableCharacter(false,true): getNextAvailableCharacterAI();
        if(next)
        {
            SceneSingleton<PathfindingManager>.Instance.tryRequestPathfinding(next);
            SceneSingleton<PathfindingManager>.Instance.requestPathfindings(m_aoMembers);
        }
        else
        {
            Team oTeam=StateMachineSingleton<CombatManager>.Instance.getNotCurrentTeam();
            SceneSingleton<PathfindingManager>.Instance.requestPathfindings(oTeam.m_aoMembers);
        }


    }
    /// <summary>
    /// Steps run in a fixed order each frame: the "UIRandom" end-turn action, click selection,
    /// bumper cycling, then the automatic pick.
    /// </summary>
    public void updateHumanTeamSelecting()
    {
        if(!m_bObstructClick)
        {
            if(SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIRandom",true))
            {
                endTurnPressed(true);
            }

            GameEntity oClicked=CursorManager.getClickedGameEntity();

            // A click on the already selected actor is ignored, so its selection is not re-sent.
            if(oClicked&&getSelectedActor()!=oClicked)
            {
                if(m_aoMembers.Contains(oClicked)&&oClicked.isSelectable(false,false,true))
                {
                    setSelectedActor(oClicked);
                    SceneSingleton<RiftAnalytics.CombatReplayManager>.Instance.AddAction(new RiftAnalytics.SelectEntity(oClicked));
                }
                else
                {
                    // Non-members and unselectable members show their reason text, unless their
                    // zone hides the UI.
                    if(oClicked.m_oZone==null||oClicked.m_oZone.m_bDontShowUI==false)
                        SceneSingleton<PopUpManager>.Instance.setCursorPop(oClicked.notSelectableText(),false);
                }
            }
            if(SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("RB",true))
            {
                // RB steps forward and LB steps back; both skip keeping the current actor and turn
                // off the skill and move check.
                selectAvailableCharacter(false,false,false,false);
                SceneSingleton<RiftAnalytics.CombatReplayManager>.Instance.AddAction(new RiftAnalytics.SelectEntity(m_oSelectedActor));
            }
            else if(SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("LB",true))
            {
                selectAvailableCharacter(false,false,true,false);
                SceneSingleton<RiftAnalytics.CombatReplayManager>.Instance.AddAction(new RiftAnalytics.SelectEntity(m_oSelectedActor));
            }
            // Waits until no entity is planning or calculating paths before auto-picking, so it
            // acts on settled state.
            if(!StateMachineSingleton<CombatManager>.Instance.isAnyEntityPlanning()&&
                !SceneSingleton<PathfindingManager>.Instance.isAnyEntityCalculatingPaths()&&
                m_bCharacterUnselected&&
                m_bCheckNext)
            {
                SceneSingleton<CombatUI>.Instance.hideActions();
                selectAvailableCharacter(false);
                m_bCheckNext=false;
            }
        }
    }
    public bool isNewSelectionNeeded()
    {
        return m_bCharacterUnselected&&m_bCheckNext;
    }
    /// <summary>
    /// The first pass counts members in multiturn and clears every indicator; numbers are shown
    /// only when two or more are in multiturn. The backward pass counts down, e.g. members 0, 2 and
    /// 3 in multiturn get 1, 2 and 3 respectively.
    /// </summary>
    public void setMultiturnOrder()
    {
        int iMultiturnCount=0;
        for(int j=0;j<m_aoMembers.Count;j++)
        {
            GameEntity oEntity=m_aoMembers[j];
            if(oEntity.hasSkills())
            {
                if(oEntity.m_oSkills?.inMultiturn()??false)
                {
                    iMultiturnCount++;
                }
            }
            oEntity.m_oCombat?.showMultiturnOrder(false,0);
        }
        if(iMultiturnCount>1)
        {
            for(int j=m_aoMembers.Count-1;j>=0;j--)
            {
                if(m_aoMembers[j].m_oSkills?.inMultiturn()??false)
                {
                    m_aoMembers[j].m_oCombat.showMultiturnOrder(true,iMultiturnCount);
                    iMultiturnCount--;
                }
            }
        }
    }

    /// <summary>
    /// Defaults clear the actor and re-arm the automatic pick. Passing false for
    /// _bCharacterUnselected clears the actor without allowing a new pick, and a replay action is
    /// logged only for manual (non-automatic) deselection.
    /// </summary>
    public void setCharacterUnselected(bool _bRemoveSelectedActor=true,bool _bCharacterUnselected=true,bool _bAutomaticSelection=true)
    {
        if(_bRemoveSelectedActor)
        {
            setSelectedActor(null);
            if(!_bAutomaticSelection)
                SceneSingleton<RiftAnalytics.CombatReplayManager>.Instance.AddAction(new RiftAnalytics.SelectEntity(null));
        }
        SceneSingleton<CombatUI>.Instance.hideActions();
        m_bCharacterUnselected=_bCharacterUnselected;
    }
    public bool anyTeamMemberCanPlay()
    {
        // This result becomes the autonomous flag of isSelectable, so autonomous members count
        // only once no non-autonomous member has actions left.
        bool nonAutonomousFinished=nonAutonomousCharactersFinishedPlaying();
        for(int j=0;j<m_aoMembers.Count;j++)
        {
            if(!m_aoMembers[j].m_bFinishedTurn&&m_aoMembers[j].isSelectable(nonAutonomousFinished))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Returns true on an empty roster, and false at the first non-autonomous member with actions
    /// available.
    /// </summary>
    public bool nonAutonomousCharactersFinishedPlaying()
    {
        for(int j=0;j<m_aoMembers.Count;j++)
        {
            if(!m_aoMembers[j].hasAutonomousActitude()&&
                m_aoMembers[j].hasActionsAvailable(true,true))
            { 
                return false;
            }
        }
        return true;
    }

    public GameEntity getSelectedActor()
    {
        return m_oSelectedActor;
    }

    /// <summary>
    /// The old actor is deselected only when it differs from the new one. Passing null clears the
    /// actor but leaves m_bCharacterUnselected unchanged.
    /// </summary>
    public void setSelectedActor(GameEntity _oActor)
    {
        if(getSelectedActor()&&_oActor!=getSelectedActor())
        {
            getSelectedActor().setSelected(false,false);
        }
        m_oSelectedActor=_oActor;
        if(_oActor)
        {
            Deb.log( "SetSelected: "+_oActor?.name, eLogFlags.ALSAVIO);
            SceneSingleton<PathfindingManager>.Instance.tryRequestPathfinding(_oActor);
            // The second flag is true for the AI team or for an autonomous actor.
            _oActor.setSelected(true,!m_bHumanTeam||_oActor.hasAutonomousActitude());
            m_bCharacterUnselected=false;
        }
    }
    public void selectAvailableCharacter(bool _bAutonomous,bool _bSelectTheSelected=true,bool _bReverseSelection=false,bool _bCheckSkillsAndMove=true,bool _bCheckTargets=true)
    {
        GameEntity next=getNextAvailableCharacter(_bAutonomous,_bSelectTheSelected,_bReverseSelection,_bCheckSkillsAndMove,_bCheckTargets);
        setSelectedActor(next);
        // With nobody able to act, the end-turn control is highlighted.
        if(next==null)
        {
            SceneSingleton<CombatUI>.Instance.highLightEndTurn();
        }
    }
    public void selectNextAvailableCharacterAI()
    {
        GameEntity next=getNextAvailableCharacterAI();
        setSelectedActor(next);
        if(next==null)
        {
            SceneSingleton<CombatUI>.Instance.highLightEndTurn();
        }
    }
    /// <summary>
    /// Non-autonomous members are tried first; autonomous ones are tried only once every
    /// non-autonomous member has finished.
    /// </summary>
    public GameEntity getNextAvailableCharacterAI()
    {
        if(!nonAutonomousCharactersFinishedPlaying())
        {
            return getNextAvailableCharacter(false,true,false,true,false);
        }
        return getNextAvailableCharacter(true);
    }

    /// <summary>
    /// Keeps the current actor when allowed and still selectable; otherwise it scans up to Count
    /// slots starting after it. On an empty roster the loop never runs, so it returns null without
    /// dividing by zero.
    /// </summary>
    GameEntity getNextAvailableCharacter(bool _bAutonomous,bool _bSelectTheSelected=true,bool _bReverseSelection=false,bool _bCheckSkillsAndMove=true,bool _bCheckTargets=true)
    {
        GameEntity nextCharacter=null;
        GameEntity selectedChar=getSelectedActor();
        if(_bSelectTheSelected&&selectedChar!=null&& selectedChar.isSelectable(_bAutonomous,_bCheckSkillsAndMove))
            nextCharacter=selectedChar;

        if(nextCharacter==null)
        {
            // A missing or non-member selection gives -1, so a scan starts from index 0 going
            // forward or from the last index going back.
            int startCharacterIndex=(selectedChar==null)? -1: m_aoMembers.IndexOf(selectedChar);
            for(int i=0;i<m_aoMembers.Count&&nextCharacter==null;i++)
            {
                int calculatedIndex;
                if(_bReverseSelection)
                    calculatedIndex=(startCharacterIndex-i-1)<0? (startCharacterIndex<0? m_aoMembers.Count-i-1: startCharacterIndex-i-1+m_aoMembers.Count): startCharacterIndex-1-i;
                else
                    calculatedIndex=(startCharacterIndex+i+1)%m_aoMembers.Count;

                if(m_aoMembers[calculatedIndex].isSelectable(_bAutonomous,_bCheckSkillsAndMove))
                    nextCharacter=m_aoMembers[calculatedIndex];
            }
        }
        return nextCharacter;
    }
    /// <summary>
    /// Switches to the start-turn state and re-arms the automatic pick for the new turn.
    /// </summary>
    public void startTurn()
    {
        m_oStateStartTurn.changeToMe();
        m_bCheckNext=true;
    }
    public void startTeamTurn()
    {
        m_bPlayingTurn=true;
        m_bEndTurnPressed=false;
        SceneSingleton<CombatUI>.Instance.resetBlinkingEndTurn();
        
    }
    /// <summary>
    /// After this team's members start, the opposing team's skilled members get their interruption
    /// cooldown advanced.
    /// </summary>
    public void startTeamMembers()
    {
        for(int i=0;i<m_aoMembers.Count;i++)
        {
            m_aoMembers[i].startTeamTurn();
        }
        StateMachineSingleton<CombatManager>.Instance.getNotCurrentTeam().addTurnsToMembersInterruptionSkills();
    }
    public void addTurnsToMembersInterruptionSkills()
    {
        for(int i=0;i<m_aoMembers.Count;i++)
        {
            if(m_aoMembers[i].hasSkills())
                m_aoMembers[i].addInterruptionSkillCooldown();
        }
    }
    /// <summary>
    /// Only takes effect once acting has finished and clicks are not obstructed. The team flag ends
    /// the turn for non-autonomous members only, so autonomous ones keep playing; m_bPlayingTurn
    /// stays set until finishTurn.
    /// </summary>
    public void endTurnPressed(bool _bTeamEndTurn)
    {
        if(StateMachineSingleton<CombatManager>.Instance.isActingFinished()&&!m_bObstructClick)
        {
            m_bEndTurnPressed=true;
            SceneSingleton<RiftAnalytics.CombatReplayManager>.Instance.AddAction(new RiftAnalytics.EndTurnAction());
            SceneSingleton<CombatUI>.Instance.m_oEndTurn.SetActive(false);
            if(_bTeamEndTurn)
            {
                for(int i=0;i<m_aoMembers.Count;i++)
                {
                    if(!m_aoMembers[i].hasAutonomousActitude())
                    {
                        m_aoMembers[i].endTeamTurn();
                    }
                }
                setCharacterUnselected();
            }
        }
    }
    public void setTeamObstacles()
    {
        for(int i=0;i<m_aoMembers.Count;i++)
        {
            if(m_aoMembers[i].m_oCollidable!=null)
                m_aoMembers[i].m_oCollidable.setObstacles();
        }
    }
    public bool hasFinishedTurn()
    {
        return !m_bPlayingTurn;
    }
    public bool hasPressedEndTurn()
    {
        return m_bEndTurnPressed;
    }
    /// <summary>
    /// Unlike endTurnPressed, this ends every member's turn, autonomous ones included.
    /// </summary>
    public void finishTurn()
    {
        SceneSingleton<CombatUI>.Instance.resetBlinkingEndTurn();
        m_bPlayingTurn=false;
        for(int i=0;i<m_aoMembers.Count;i++)
        {
            m_aoMembers[i].endTeamTurn();
        }   
        setSelectedActor(null);
         
        // Paths are reset only if an entity on either team has an obstacle level.
        if(anyObstacleLevel())
        {
            SceneSingleton<PathfindingManager>.Instance.resetPaths();
        }

    }
    bool anyObstacleLevel()
    {
        GameEntity[] checkObstacleCollision=StateMachineSingleton<CombatManager>.Instance.getAllEntities().ToArray();
        foreach(GameEntity gameEntity in checkObstacleCollision)
        {
            if(gameEntity.m_oCollidable==null)
                continue;

            if(gameEntity.m_oCollidable.numberOfObstaclesLevel()>0)
                return true;
        }
        return false;
    }
    /// <summary>
    /// The 2D destination maps onto the x/z plane; entities created under this parent move with it,
    /// then each member refreshes its animations and UI.
    /// </summary>
    public void movePartyTo(Vector2 _oDestinyPositionTransform)
    {
        m_oEntitiesParent.transform.position=_oDestinyPositionTransform.toVector3xz();
        for(int i=0;i<m_aoMembers.Count;i++)
        {
            m_aoMembers[i].updateAnimationsAndUI();
        }
    }
    public void resetPartyPosition()
    {
        // Zeroes the position relative to the parent's own parent, not to the spawn point set in
        // prepareEntitiesParentTransform.
        m_oEntitiesParent.transform.localPosition=Vector3.zero;
    }
}
public class TeamBehavior : SequentialBehavior
{
    [NonSerialized]
    public Team m_oTeam;
    public override void initialize()
    {
        base.initialize();
        // GetComponentInParent also checks this object, so the behavior must sit on or below a
        // Team.
        m_oTeam=GetComponentInParent<Team>();
    }

}
public class TeamBehavior_StartTeamTurn_CheckLoading:TeamBehavior
{
    public State m_oNextState_Normal;
    /// <summary>
    /// The team flags are reset before the members start, and the state advances at once.
    /// </summary>
    public override void activate()
    {
        base.activate();
        m_oTeam.startTeamTurn();
        m_oTeam.startTeamMembers();
        toNextState();
    }
}
