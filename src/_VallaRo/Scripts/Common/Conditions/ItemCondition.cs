/*
 * Compares the run's stock of a resource with a threshold and builds the matching tooltip text.
 * The threshold can be multiplied by the number of adventurers in combat. Items that GameUtils
 * does not treat as resources always pass and produce no text.
 */
using UnityEngine;
using UnityEngine.Rendering;
using static DialogueEvent;
using static GameCommon;
using static StateMachine;
using static UnityEngine.Rendering.CompareFunction;

public class ItemCondition : Condition
{
    public bool m_bDontShowSprite;
    public int m_iMinQuantity;

    [SerializeField]
    private eAmountType m_eAmountType;

    public emItem m_eItem = emItem.Gold;
    public CompareFunction m_eComparison = GreaterEqual;

    public override bool isMet(ICondition iC = null)
    {
        // Items that are not resources skip the check entirely and reach the final return true.
        if (isResource())
        {
            int iMinQuantity = m_iMinQuantity;
            if (m_eAmountType == eAmountType.PerAdventurer)
            {
                // For example, with m_iMinQuantity 2, PerAdventurer selected and 3 adventurers,
                // the threshold becomes 6.
                iMinQuantity *= StateMachineSingleton<CombatManager>.Instance.getAdventurers().Count;
            }
            // The stock is read fresh in each case. A comparison value not listed here, such as
            // Never or Always, falls through to true.
            switch (m_eComparison)
            {
                case GreaterEqual:
                    return (GameCommon.CurrentRun.getMaterialQuantity(m_eItem) >= iMinQuantity);
                case Greater:
                    return (GameCommon.CurrentRun.getMaterialQuantity(m_eItem) > iMinQuantity);
                case Less:
                    return (GameCommon.CurrentRun.getMaterialQuantity(m_eItem) < iMinQuantity);
                case LessEqual:
                    return (GameCommon.CurrentRun.getMaterialQuantity(m_eItem) <= iMinQuantity);
                case Equal:
                    return (GameCommon.CurrentRun.getMaterialQuantity(m_eItem) == iMinQuantity);
                case NotEqual:
                    return !(GameCommon.CurrentRun.getMaterialQuantity(m_eItem) == iMinQuantity);
            }
        }
        return true;
    }

    public override string getUnavailableText()
    {
        // The keyword template receives the translated item name through substituteTag.
        string sUnavailableText = getUnavailableConditionKeywordTranslation("item");
        GameUtils.substituteTag(ref sUnavailableText, GameUtils.translatedText(m_eItem));
        return sUnavailableText;
    }

    public override string getConditionText()
    {
        var sKeywordText = "";
        // The text appears only for the ordered comparisons listed in hasText; Equal and NotEqual
        // give an empty string. It uses the same scaled threshold as isMet, so with the example
        // above it reads 6 followed by the item icon.
        if (!m_bDontShowSprite && isResource() && hasText())
        {
            int iMinQuantity = m_iMinQuantity;
            if (m_eAmountType == eAmountType.PerAdventurer)
            {
                iMinQuantity *= StateMachineSingleton<CombatManager>.Instance.getAdventurers().Count;
            }
            sKeywordText += iMinQuantity.ToString() + " " + GameUtils.iconText(m_eItem);
        }
        return sKeywordText;
    }

    private bool isResource()
    {
        return GameUtils.isResource(m_eItem, false);
    }

    private bool hasText()
    {
        switch (m_eComparison)
        {
            case Less:
            case LessEqual:
            case Greater:
            case GreaterEqual:
                return true;
        }
        return false;
    }

    public override object Clone()
    {
        // Every configurable field is copied, including the serialized private amount type.
        return new ItemCondition
        {
            m_bDontShowSprite = m_bDontShowSprite,
            m_eItem = m_eItem,
            m_iMinQuantity = m_iMinQuantity,
            m_eComparison = m_eComparison,
            m_eAmountType = m_eAmountType
        };
    }
}
