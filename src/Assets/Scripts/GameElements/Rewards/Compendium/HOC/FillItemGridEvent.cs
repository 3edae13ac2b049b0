/*
 * A timed event that stores an item list and a visible cell count through setup, then passes them
 * to the item grid when played. setup must run before play.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FillItemGridEvent : TimedEvent
{

    [SerializeField]
    private ItemGridComponent m_oItemGridComponent;

    private List<Item> m_aoItems;
    private int m_iVisibleItemCount;

    public void setup(List<Item> _aoItems, int _iVisibleItemCount)
    {
        m_aoItems = _aoItems;
        m_iVisibleItemCount = _iVisibleItemCount;
    }

    public override void play()
    {
        base.play();
        m_oItemGridComponent.setup(m_aoItems, m_iVisibleItemCount);
    }
}
