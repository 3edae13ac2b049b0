/*
 * The hub's entries are read from the content manager's adventurer list on each access.
 */
using System.Collections.Generic;

public class CompendiumHUBAdventurersComponent : CompendiumHUBComponent {
    protected override List<GameEntity> HUBEntryEntities => SceneSingleton<ContentManager>.Instance.m_aoAllAdventurers;
}
