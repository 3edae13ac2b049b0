using UnityEngine.Events;

public class CrystalRuneUpwardsCascadeAnim : CascadeAnim
{
    private bool m_bIsRecursive;

    public CrystalRuneUpwardsCascadeAnim(UnityAction _oOnStartAnimAction, UnityAction _oOnEndAnimAction, bool _bIsRecursive)
        : base(_oOnStartAnimAction, _oOnEndAnimAction)
    {
        m_bIsRecursive = _bIsRecursive;
    }

    protected override void getAnimatedObjects(RiftAnalytics.Argument _oArg, int _iLevel = -1)
    {
        var l_oItem = (_oArg as RiftAnalytics.ArgumentMirrorOfNight).Item as MirrorOfNightItem;

        if (m_bIsRecursive)
        {
            getAnimatedObjectsRecursive(l_oItem, _iLevel);
        }
        else
        {
            getAnimatedObjectsNormal(l_oItem, _iLevel);
        }
    }

    private void getAnimatedObjectsRecursive(MirrorOfNightItem _oItem, int _iLevel = -1)
    {
        int l_iLevel = _iLevel;

        // First level is the actual animation of the node
        l_iLevel++;
        addAnimatedObject(new AnimatedObject(_oItem.OnEquipEvent, l_iLevel));

        // Second level is the connection of the parent equiped, that is, we show the connection that just unlocked us
        l_iLevel++;
        for (int i = 0; i < _oItem.ItemsThatUnlocks.Length; i++)
        {
            MirrorOfNightItem l_oChildItem = _oItem.ItemsThatUnlocks[i];

            if (l_oChildItem.isEquipped())
            {
                CrystalRuneConnection l_oConnection = getConnection(l_oChildItem, _oItem, false);
                addAnimatedObject(new AnimatedObject(l_oConnection.OnEquipEvent, l_iLevel));
            }
        }

        // Third level is the recursivity, all the childs will appear, and they will create all the other levels
        l_iLevel++;
        for (int i = 0; i < _oItem.ItemsThatUnlocks.Length; i++)
        {
            if (_oItem.ItemsThatUnlocks[i].isEquipped())
            {
                getAnimatedObjects(new RiftAnalytics.ArgumentMirrorOfNight(_oItem.ItemsThatUnlocks[i]), l_iLevel);
            }
        }

        sort();
    }

    private void getAnimatedObjectsNormal(MirrorOfNightItem _oItem, int _iLevel)
    {
        // First level is the connection of the parent equiped, that is, we show the connection that just unlocked us
        int l_iLevel = _iLevel;
        l_iLevel++;
        for (int i = 0; i < _oItem.Connections.Length; i++)
        {
            CrystalRuneConnection l_oConnection = _oItem.Connections[i];
            if (l_oConnection.RuneComesFrom.isEquipped())
            {
                addAnimatedObject(new AnimatedObject(l_oConnection.OnEquipEvent, l_iLevel));
            }
        }

        // Second level is the actual animation of the node
        l_iLevel++;
        addAnimatedObject(new AnimatedObject(_oItem.OnEquipEvent, l_iLevel));

        // Third level we show the connection of the childs the item we just equiped unlocked
        l_iLevel++;
        for (int i = 0; i < _oItem.ItemsThatUnlocks.Length; i++)
        {
            MirrorOfNightItem l_oChildItem = _oItem.ItemsThatUnlocks[i];

            if (l_oChildItem.isEquipped())
            {
                CrystalRuneConnection l_oConnection = getConnection(l_oChildItem, _oItem, false);
                addAnimatedObject(new AnimatedObject(l_oConnection.OnEquipEvent, l_iLevel));
            }
        }

        sort();
    }

    private CrystalRuneConnection getConnection(MirrorOfNightItem _oFrom, MirrorOfNightItem _oTo, bool _bCheckForAvability)
    {
        foreach (CrystalRuneConnection l_oConnection in _oFrom.Connections)
        {
            if (l_oConnection.RuneComesFrom == _oTo)
            {
                if (_bCheckForAvability && !_oTo.isUnlocked(_oFrom))
                {
                    return l_oConnection;
                }
                else if (!_bCheckForAvability)
                {
                    return l_oConnection;
                }
            }
        }
        return null;
    }
}
