/*
 * An item that wraps a level-up reward set through setInfo. Its sprite is the reward's icon, or
 * null with a logged exception when no reward has been set.
 */
using UnityEngine;

public class LevelUpItem : Item
{
    public ILevelUpReward m_oReward;

    public void setInfo(ILevelUpReward _oReward)
    {
        m_oReward = _oReward;
    }

    public override Sprite getSprite()
    {
        if (m_oReward != null)
        {
            return m_oReward.getIcon();
        }
        else
        {
            Debug.LogException(new System.Exception("no hay sprite en el reward " + name + " para el get.sprite del item"));
            return null;
        }
    }


}
