/*
 * An item held in a run's inventory, whose behaviour is chosen mostly by its emItem type and
 * partly by its runtime subclass (Equipment, LevelUpItem, Adventurer). Display text is built on
 * demand: the name and description come from translations keyed by m_sItemI2Key or from an
 * attached skill or reward, and equipment descriptions gain extra life and damage lines summed
 * from its modifiers and its upgrade perks. getItem, getItemWithoutRepeating and getItemQuantity
 * let a single item serve as a loot source with exactly one outcome. canBeUsed checks the player's
 * inventory for stones, and otherwise checks whether any party member could use the item.
 */
using UnityEngine.Rendering;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;
using System.Linq;

[System.Serializable]
public class Item : MonoBehaviour, ItemInterface,IIdentifiable
{

    


    /// <summary>
    /// Used as a prefix: key + "_title" gives the translated name and key + "_description" the
    /// translated description, both in the "items" category.
    /// </summary>
    public string m_sItemI2Key;
    [SerializeField]
    [TextArea]
    private string m_sParsedDescription;

    public emItem m_iType;
    public Sprite m_oSprite;
    public ResourceCount m_oPrice;
    public bool m_bBasicEquipment=false;
    public Skill m_oSkill;


    /// <summary>
    /// The getter rebuilds the text on every read. For any item that isn't a skill with a skill
    /// attached, getDescription overwrites m_sParsedDescription, so a value set here is replaced on
    /// the next read.
    /// </summary>
    [ShowInInspector]
    public string ItemDescription {
        get {
            return getDescription();
        }
        set {
            m_sParsedDescription = value;
        }
    }

    [ShowInInspector, ReadOnly]
    public string ID {
        get {
            return m_sID;
        }
        set {
            m_sID = value;
        }
    }

    [ShowInInspector, ReadOnly]
    public string InstanceID {
        get {
            return m_sInstanceID;
        }
        set {
            m_sInstanceID = value;
        }
    }



    [SerializeField]
    private eSelectionTarget m_eSelectionTarget;
   
    [SerializeField]
    private int m_iBaseValue=1;



    [SerializeField]
    [ReadOnly]
    private string m_sID;
    [SerializeField]
    [ReadOnly]
    private string m_sInstanceID;

    private void Awake()
    {
        // A new GUID is made each time the component awakes, so every instantiated copy gets its
        // own InstanceID while the serialized ID stays shared.
        m_sInstanceID = System.Guid.NewGuid().ToString();
    }



    public void setDescription()
    {
        m_sParsedDescription = "";
        // The result is stored in the field. For skill items this is the only path that saves
        // their translated description there, because getDescription returns it without assigning.
        m_sParsedDescription = getDescription();
    }

    public void consume()
    {
        GameCommon.CurrentRun.removeItem(this);
    }

    /// <summary>
    /// Inspector dropdown options (Odin ValueDropdownList) covering nine resource types.
    /// </summary>
    public static IEnumerable m_eResources = new ValueDropdownList<emItem>()
    {
       emItem.Gold, emItem.Booze,emItem.Wood,emItem.Scrap,emItem.EarthglassPieces,emItem.Herbs,emItem.Food,emItem.MapInfo,emItem.StrandsOfTime,
    };
    public static IEnumerable m_eEquipment = new ValueDropdownList<emItem>()
    {
        emItem.Artifact,
        emItem.Weapon,
        emItem.Robes
    };

    public bool isEquipment()
    {
        // Decided by the runtime subclass, not by m_iType, so an item typed Weapon that isn't an
        // Equipment component returns false.
        return ((this as Equipment) != null);
    }
    public bool isSkill()
    {
        return (m_iType == emItem.Skill);
    }

    public bool isResource()
    {
        return GameUtils.isResource(m_iType);
    }
    public bool isSpecial()
    {
        // MapInfo is in this list, so isMapInfo below depends only on the type being MapInfo.
        return (m_iType == emItem.Gem 
            || m_iType == emItem.TransmutationStone 
            || m_iType == emItem.MapInfo 
            || m_iType == emItem.Compendium 
            || m_iType == emItem.UpgradeJewel 
            || m_iType == emItem.UpgradeStone 
            || m_iType == emItem.SkillElixir 
            || m_iType == emItem.SkillTome 
            || m_iType == emItem.EquipmentCache 
            || m_iType == emItem.StatCore);
    }
    public bool isElixirOrStone()
    {
        return (m_iType == emItem.TransmutationStone
            || m_iType == emItem.UpgradeJewel
            || m_iType == emItem.UpgradeStone
            || m_iType == emItem.SkillElixir
            || m_iType == emItem.HeroElixir
            || m_iType == emItem.FateStone);
    }
    /// <summary>
    /// Returns true if this item represents a character (Adventurer)
    /// </summary>
    public bool isCharacter()
    { 
        return (m_iType == emItem.Character);
    }
    public bool isCompendium()
    {
        return (m_iType == emItem.Compendium);
    }

    public bool showItem()
    {
        // Compendium, MapInfo and FateStone items are hidden from display.
        return !isCompendium() && !isMapInfo()&& !(m_iType == emItem.FateStone);
    }
    public bool isMapInfo()
    {
        return isSpecial() && m_iType == emItem.MapInfo;
    }

    public eSelectionTarget getSelectionTarget()
    {
        return m_eSelectionTarget;
    }



    public virtual string getType()
    {
        return "resource";
    }

    public virtual Sprite getSprite()
    {
        // A skill item takes its icon from m_oSkill. With no skill attached it logs an exception
        // and returns null rather than falling back to m_oSprite.
        if(isSkill())
        {
            if(m_oSkill!=null)
            {
                return m_oSkill.getIcon();
            }
            else
            {
                Debug.LogException(new System.Exception("no hay sprite en la skill del item " + name + " para el get.sprite del item"));
                return null;
            }
        }
        return m_oSprite;
    }
    public string getName()
    {
        // Resolution order: a character gives the adventurer name, a skill gives the skill name, a
        // LevelUpItem gives its reward's name, and any other item gives the translated title when
        // the key is non-empty. Every case that finds nothing falls back to the GameObject name.
        // The explicit cast throws if a Character-typed item isn't an Adventurer.
        if(isCharacter())
        {
            return ((Adventurer)this).m_sAdventurerName;
        }
        if(isSkill())
        {
            if (m_oSkill != null)
                return m_oSkill.getName();
        }
        else
        {
            LevelUpItem luc = this as LevelUpItem;
            if (luc != null)
            {
                if (luc.m_oReward != null)
                    return luc.m_oReward.getName();
            }
            else
            {
                if(!Utils.isNullOrEmpty(m_sItemI2Key))
                {
                    return Utils.getTranslation(m_sItemI2Key + "_title", "items");
                }
            }
           
        }
        return name;
        
    }
    public string getClass()
    {
        if (isCharacter())
        {
            return GameUtils.translatedText(((Adventurer)(this)).getAdventurerClass());
        }
        return "";
    }


    /// <summary>
    /// Pairs with getItemTypePrice: a skill costs m_oPrice's amount of m_oPrice's resource, and
    /// everything else costs m_iBaseValue Gold. With the default base value, that is 1 Gold.
    /// </summary>
    public int getValue()
    {
        if (isSkill())
            return m_oPrice.getNumberOfResources();
        return m_iBaseValue;
    }
    public emItem getItemTypePrice()
    {
        if (isSkill())
            return m_oPrice.getResource();
        return emItem.Gold;
    }

    public string getDescription()
    {
        if(isSkill() && m_oSkill!=null)
        {
            return GameUtils.getTranslatedDescription(m_oSkill);
        }
        else
        {
            // Starts from the translated description; the stat lines below are appended to it.
            m_sParsedDescription = getI2Description();

            float extraHP = 0;
            float extraHPShield=0;
            float dmg = 0;
            Equipment asEq = this as Equipment;

            if (asEq != null)
            {
                // Base modifiers are copied into a working list that is reused for the upgrade
                // perks. In this first pass only LifePoints effects count, and base Damage100
                // effects are not added.
                List<ImpassModifier> modsToBeChecked = new List<ImpassModifier>();
                modsToBeChecked.AddRange(asEq.m_aoModifiers);

                for (int i = 0; i < modsToBeChecked.Count; i++)
                {
                    ImpassEffect ie = (modsToBeChecked[i] as ImpassEffect);
                    if (ie != null)
                    {
                        if (ie.isStatType(eModifierStat.LifePoints))
                        {
                             extraHP +=(float) ie.getValueAsInt();
                        }
                    }
                }

                //now the upgraded stat lines
                modsToBeChecked.Clear();
                // The perk list is added once per upgrade. For example, two upgrades and perks of
                // LifePoints 10 and Damage100 5 add 20 to extraHP and 10 to dmg.
                int timesUpgraded = GameCommon.CurrentRun.getTimesUpgraded(this);
                for (int i = 0; i < timesUpgraded; i++)
                {
                    modsToBeChecked.AddRange(SceneSingleton<CommonStats>.Instance.getUpgradedEquipmentPerks(asEq));
                }

                for (int i = 0; i<modsToBeChecked.Count; i++ )
                {
                    ImpassEffect ie = (modsToBeChecked[i] as ImpassEffect);
                    if(ie!=null)
                    {
                        if (ie.isStatType(eModifierStat.LifePoints))
                        {
                            extraHP += (float)ie.getValueAsInt();
                        }
                        if (ie.isStatType(eModifierStat.Damage100))
                        {
                            dmg += (float)ie.getValueAsInt();
                        }
                    }
                }
            }

            // Each positive total adds a translated line with its value put into the tag. If the
            // description is still empty the line becomes the whole text; otherwise it is joined
            // with a newline.
            if (extraHP > 0)
            {
                string line = Utils.getTranslation("life", "items");
                GameUtils.substituteTag(ref line, new string[] { extraHP.ToString() });
                if (Utils.isNullOrEmpty(m_sParsedDescription))
                {
                    m_sParsedDescription = line;
                }
                else
                {
                    m_sParsedDescription += "\n" + line;
                }
            }
            if (extraHPShield > 0)
            {
                string line = Utils.getTranslation("extraLife", "items");
                GameUtils.substituteTag(ref line, new string[] { extraHPShield.ToString() });
                if (Utils.isNullOrEmpty(m_sParsedDescription))
                {
                    m_sParsedDescription = line;
                }
                else
                {
                    m_sParsedDescription += "\n" + line;
                }
            }
            if (dmg > 0)
            {
                string line = Utils.getTranslation("extraDamage", "items");
                GameUtils.substituteTag(ref line, new string[] { dmg.ToString() });
                if (Utils.isNullOrEmpty(m_sParsedDescription))
                {
                    m_sParsedDescription = line;
                }
                else
                {
                    m_sParsedDescription += "\n" + line;
                }
            }
        }
       
        // The returned text is also left stored in m_sParsedDescription, except for skill items
        // that have a skill.
        return m_sParsedDescription;
    }


    private string getI2Description()
    {
        return Utils.getTranslation(m_sItemI2Key + "_description", "items");
    }

    /// <summary>
    /// Devuelve la propia instancia del item, ya que un item solo tiene una posibilidad
    /// </summary>
    /// <param name="_fExtraLuck"></param>
    /// <returns></returns>
    public Item getItem(float _fExtraLuck = 0)
    {
        return this;
    }
    /// <summary>
    /// Devuelve la propia instancia del item si no es un repetido, en otro caso null
    /// </summary>
    /// <param name="_aoRepeated"></param>
    /// <param name="_fExtraLuck"></param>
    /// <returns></returns>
    public Item getItemWithoutRepeating(List<Item> _aoRepeated, float _fExtraLuck = 0)
    {
        // Uses List.Contains, so an item already in the caller's list yields null and the caller
        // must handle that.
        if (_aoRepeated.Contains(this))
            return null;

        return this;
    }

    /// <summary>
    /// La cantidad de items que devuelve un item es 1 siempre
    /// </summary>
    /// <returns></returns>
    public int getItemQuantity()
    {
        return 1;
    }


    /// <summary>
    /// A TransmutationStone needs any Equipment in the inventory, and an UpgradeStone needs any
    /// Equipment that isn't an Artifact. Every other type is usable if at least one party character
    /// passes the per-character check.
    /// </summary>
    public bool canBeUsed()
    {
        List<Item> playerInventory = SceneSingleton<GameCommon>.Instance.getInventory();
        if (m_iType == emItem.TransmutationStone)
        {
            for (int i = 0; i < playerInventory.Count; i++)
            {
                if ((playerInventory[i] as Equipment)!=null)
                {
                    return true;
                }
            }
            return false;
        }
        else if(m_iType==emItem.UpgradeStone)
        {
            for (int i = 0; i < playerInventory.Count; i++)
            {
                Equipment eq = playerInventory[i] as Equipment;
                if (eq!=null)
                {
                    if(eq.m_iType != emItem.Artifact)
                        return true;
                }
            }
            return false;
        }
        else
        {

            PartyCharacterData[] playerParty = DataManager.SaveDataRun.m_aoCharacters.ToArray();
            for (int i = 0; i < playerParty.Length; i++)
            {
                if(canBeUsed(playerParty[i]))
                    return true;
            }
        }
        return false;
    }

    public bool canBeUsed(PartyCharacterData _oCharacter)
    {
        // Followers can never use any item.
        if(_oCharacter.isFollower())
        {
            return false;
        }
        // A skill elixir works only on a non-crystal character who has at least one initial or
        // obtained reward with an upgraded version.
        if (m_iType == emItem.SkillElixir)
        {

            if (_oCharacter.isCrystal())
            {
                return false;
            }

            List<ILevelUpReward> rewards = _oCharacter.getInitialRewards();
            for (int i = 0; i < rewards.Count; i++)
            {
                if(rewards[i].getUpgradedVersion()!=null)
                    return true;
            }

            rewards = _oCharacter.getObtainedRewards();
            for (int i = 0; i < rewards.Count; i++)
            {
                if (rewards[i].getUpgradedVersion() != null)
                    return true;
            }
            return false;
        }
        else if (m_iType == emItem.UpgradeJewel)
        {
            // An upgrade jewel works only on crystal characters, and it returns true as soon as
            // any initial or obtained reward has an upgraded version.
            if (!_oCharacter.isCrystal())
            {
                return false;
            }

            List<ILevelUpReward> rewards = _oCharacter.getInitialRewards();
            // hasAbility becomes true when either the initial or the obtained reward list is
            // empty, and that makes the jewel unusable for this character.
            bool hasAbility = rewards.Count==0;
            
            for (int i = 0; i < rewards.Count; i++)
            {
                if (rewards[i].getUpgradedVersion() != null)
                    return true;
            }

             rewards = _oCharacter.getObtainedRewards();
            for (int i = 0; i < rewards.Count; i++)
            {
                if (rewards[i].getUpgradedVersion() != null)
                    return true;
            }

            if(!hasAbility)
                hasAbility = rewards.Count == 0;

            if (hasAbility)
            {
                return false;
            }


        }
        else
        {
            Equipment asEq = this as Equipment;
            if(asEq!=null)
            {
                // Equipment can be used only when the character's hero prefab exists and its
                // adventurer class flag is set in m_iRestriction. A character without a hero gives
                // false.
                bool canBeEquiped = false;

                if (_oCharacter.EntityPrefab.m_oHero != null)
                    if (asEq.m_iRestriction.HasFlag(_oCharacter.EntityPrefab.m_oHero.m_eAdventurerClass))
                        canBeEquiped = true;

                return canBeEquiped;

            }
        }

        // Other item types are usable by any non-follower.
        return true;
    }

    public void instantiateCannotUseMessage()
    {
        // Only four types have an error pop-up; for any other type nothing is shown.
        if (m_iType == emItem.UpgradeJewel)
        {
            PopUpManager.instantiatePopUpMessage(Utils.getTranslation("ui_upgradeJewelError"));
        }
        else if (m_iType == emItem.TransmutationStone)
        {
            PopUpManager.instantiatePopUpMessage(Utils.getTranslation("ui_transmutateError"));
        }
        else if (m_iType == emItem.UpgradeStone)
        {
            PopUpManager.instantiatePopUpMessage(Utils.getTranslation("ui_upgradeStoneError"));
        }
        else if (m_iType == emItem.SkillElixir)
        {
            PopUpManager.instantiatePopUpMessage(Utils.getTranslation("ui_skillElixirError"));
        }
    }
}
