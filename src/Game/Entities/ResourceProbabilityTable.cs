/*
 * Always returns the configured m_oItem. The real result is a quantity, drawn from the
 * ResourcesGroup of a column picked by run progression plus extra luck.
 */
using System.Collections.Generic;



public class ResourceProbabilityTable : ProbabilityTable, ItemInterface {


    public List<ResourcesGroup> m_aiResourcesQuantity = new List<ResourcesGroup>();
    public Item m_oItem;
    /// <summary>
    /// Static and shared by every table: the last draw overwrites it, and
    /// ItemInterfaceClass.getQuantity reads it right after.
    /// </summary>
    public static int m_iQuantity;

    public Item getItem(float _fExtraLuck = 0) {
        m_fRowProgression = GameCommon.CurrentRun.getProgression() + _fExtraLuck; ;
        int l_iCol = getColumnWithProbInterpolated();
        m_iQuantity = m_aiResourcesQuantity[l_iCol].getResourceQuantity(_fExtraLuck);

        return m_oItem;
    }

    public Item getItemWithoutRepeating(List<Item> _aoRepeated, float _fExtraLuck = 0) {
        m_fRowProgression = GameCommon.CurrentRun.getProgression() + _fExtraLuck;
        int l_iCol = getColumnWithProbInterpolated();
        m_iQuantity = m_aiResourcesQuantity[l_iCol].getResourceQuantity(_fExtraLuck);

        return m_oItem;
    }
}
