/*
 * When played, shows or hides the top UI header, then separately toggles its resources and time
 * modules. Each of the three is driven by its own serialized flag, so the modules can differ from
 * the header.
 */
using UnityEngine;

public class ShowResourcesAndTime : TimedEvent
{
    [SerializeField] private bool m_bIsActiveAll;
    [SerializeField] private bool m_bIsActiveResources;
    [SerializeField] private bool m_bIsActiveTime;

    public override void play()
    {
        base.play();
        SceneSingleton<ManagementUI>.Instance.showTopUIHeader(m_bIsActiveAll);
        SceneSingleton<ManagementUI>.Instance.m_oResourcesModule.gameObject.SetActive(m_bIsActiveResources);
        SceneSingleton<ManagementUI>.Instance.m_oTimeModule.gameObject.SetActive(m_bIsActiveTime);
    }
}
