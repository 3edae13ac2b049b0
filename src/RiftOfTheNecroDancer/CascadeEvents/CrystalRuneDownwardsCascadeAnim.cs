/*
 * Builds the unequip cascade for a crystal rune. init works out which equipped runes lose their
 * unlock when the clicked rune goes. getAnimatedObjects then walks down from the clicked rune,
 * queueing unequip events for its unfilled connections, the rune itself, and each affected child
 * connection and rune, with the level rising by one per step. The finished list is sorted by
 * descending level, so the base class plays the farthest runes first and the clicked rune's own
 * connections last.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CrystalRuneDownwardsCascadeAnim : CascadeAnim
{
    /// <summary>
    /// Holds the clicked rune plus every connected rune judged no longer unlocked. It is filled in
    /// init and read by getAnimatedObjects, so init must run first.
    /// </summary>
    private List<MirrorOfNightItem> m_aoDisabledNodes = new List<MirrorOfNightItem>();

    public CrystalRuneDownwardsCascadeAnim(UnityAction _oOnStartAnimAction, UnityAction _oOnEndAnimAction) : base(_oOnStartAnimAction, _oOnEndAnimAction)
    {
    }

    protected override void init(RiftAnalytics.Argument _oArg)
    {
        base.init(_oArg);

        var l_oItem = (_oArg as RiftAnalytics.ArgumentMirrorOfNight).Item as MirrorOfNightItem;

        getDisabledItems(l_oItem);
    }

    protected override void getAnimatedObjects(RiftAnalytics.Argument _oArg, int _iLevel = -1)
    {
        var l_oItem = (_oArg as RiftAnalytics.ArgumentMirrorOfNight).Item as MirrorOfNightItem;

        var l_iLevel = _iLevel;


        // Only the outermost call takes this branch, because recursive calls pass a level of at
        // least 2.
        if (_iLevel == -1)
        {
            // The very first item

            l_iLevel++;
            // For each connection of the item that changed status from equip to unequip and it is not disabled of others
            for (int i = 0; i < l_oItem.Connections.Length; i++)
            {
                CrystalRuneConnection l_oConnection = l_oItem.Connections[i];
                if (l_oConnection.State == eCrystalConnectionState.Unfilled)
                {
                    AnimatedObject l_oObjectConnection = new AnimatedObject(l_oConnection.OnUnequipEvent, l_iLevel);
                    addAnimatedObject(l_oObjectConnection);
                }
            }
        }

        // The item where we clicked on to unequip 
        l_iLevel++;
        // The clicked rune is always in the disabled list, so the outermost call always queues it;
        // a child is queued only when init judged it disabled.
        if (m_aoDisabledNodes.Contains(l_oItem))
        {
            AnimatedObject l_oObject = new AnimatedObject(l_oItem.OnUnequipEvent, l_iLevel);
            addAnimatedObject(l_oObject);
        }

        MirrorOfNightItem[] l_aoItems = l_oItem.ItemsThatUnlocks;

        l_iLevel++;
        // For each item that used to be unlocked because of the item that has been clicked on
        for (int i = 0; i < l_aoItems.Length; i++)
        {
            MirrorOfNightItem l_oChildItem = l_aoItems[i];

            // Finds the child's connection whose source is the current rune, so the RuneComesFrom
            // check below asks whether the current rune is disabled.
            CrystalRuneConnection l_oConnection = getConnection(l_oChildItem, l_oItem, false);

            // Only if it is disabled by the item we clicked on
            if (l_oChildItem.isEquipped() && m_aoDisabledNodes.Contains(l_oConnection.RuneComesFrom) && l_oConnection.State == eCrystalConnectionState.Unfilled)
            {
                AnimatedObject l_oObjectConnection = new AnimatedObject(l_oConnection.OnUnequipEvent, l_iLevel);
                addAnimatedObject(l_oObjectConnection);
                // Recursing with this level puts the child rune one level higher and its own
                // children two higher. From the top, that gives unfilled connections at 0, the
                // clicked rune at 1, child connections at 2, the child rune at 3 and grandchild
                // connections at 4.
                getAnimatedObjects(new RiftAnalytics.ArgumentMirrorOfNight(l_oChildItem), l_iLevel);
            }
        }

        // Sorting once, after the whole recursion, orders all levels together; descending order
        // makes level 4 play first and level 0 last.
        if (_iLevel == -1)
        {
            invertSort();
        }
    }

    /// <summary>
    /// Returns the first connection of _oFrom that comes from _oTo, or null if there is none. With
    /// _bCheckForAvability set, a match counts only when _oTo.isUnlocked(_oFrom) is false; every
    /// call here passes false.
    /// </summary>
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

    private List<MirrorOfNightItem> getConnectedNodes(MirrorOfNightItem _oRune, List<MirrorOfNightItem> _aoConnectedNodes = null)
    {
        if (_aoConnectedNodes == null)
        {
            _aoConnectedNodes = new List<MirrorOfNightItem>();
        }

        // Getting all the runes connected to _oRune
        for (int i = 0; i < _oRune.ItemsThatUnlocks.Length; i++)
        {
            MirrorOfNightItem l_oRune = _oRune.ItemsThatUnlocks[i];

            // Avoinding infinite loops
            if (!_aoConnectedNodes.Contains(l_oRune) && l_oRune.isEquipped())
            {
                _aoConnectedNodes.addIfNotContains(l_oRune);
                getConnectedNodes(l_oRune, _aoConnectedNodes);
            }
        }
        return _aoConnectedNodes;
    }

    private void getDisabledItems(MirrorOfNightItem _oItem)
    {
        List<MirrorOfNightItem> l_aoConnectedNodes = getConnectedNodes(_oItem, null);

        // Ascending layer order lets each rune be tested against a disabled list that already
        // holds the runes in lower layers.
        l_aoConnectedNodes.Sort((a, b) => { return a.MirrorOfNightLayerLevel.CompareTo(b.MirrorOfNightLayerLevel); });

        m_aoDisabledNodes.Clear();
        m_aoDisabledNodes.Add(_oItem);

        for (int i = 0; i < l_aoConnectedNodes.Count; i++)
        {
            // A rune joins the disabled list when isUnlocked returns false for the runes disabled
            // so far, so one rune losing its unlock can disable the next.
            if (!l_aoConnectedNodes[i].isUnlocked(m_aoDisabledNodes))
            {
                m_aoDisabledNodes.Add(l_aoConnectedNodes[i]);
            }
        }
    }
}
