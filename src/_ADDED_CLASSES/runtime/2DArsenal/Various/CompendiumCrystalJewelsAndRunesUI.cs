/*
 * Gives one shared jewels-and-runes component to both the open-jewels and open-runes events, so
 * either event switches that same component's screen when it plays.
 */
using System;
using UnityEngine;

[Serializable]
public class CompendiumCrystalJewelsAndRunesUI {
	[SerializeField]
	private CompendiumOpenJewelsScreenEvent m_oCompendiumOpenJewelsScreenEvent;
	[SerializeField]
	private CompendiumOpenRunesScreenEvent m_oCompendiumOpenRunesScreenEvent;

    public void setup(CompendiumCrystalJewelesAndRunesComponent _oJewelsAndRunesComponent) {
		m_oCompendiumOpenJewelsScreenEvent.setup(_oJewelsAndRunesComponent);
		m_oCompendiumOpenRunesScreenEvent.setup(_oJewelsAndRunesComponent);
	}
}
