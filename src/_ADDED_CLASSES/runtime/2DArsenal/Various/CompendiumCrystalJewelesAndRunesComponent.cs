/*
 * Switches between the jewel and rune screens by making the matching serialized state the current
 * one.
 */
using System;
using UnityEngine;

[Serializable]
public class CompendiumCrystalJewelesAndRunesComponent {
    [SerializeField]
    private State m_oOpenJewelScreenState;
    [SerializeField]
    private State m_oOpendRuneScreenState;

	public void openJewelScreen() {
		m_oOpenJewelScreenState.changeToMe();
    }

    public void openRunesScreen() {
		m_oOpendRuneScreenState.changeToMe();
     }
}
