/*
 * Component that holds a reference to one StepTrigger on its GameObject.
 */
using UnityEngine;

public class StepTriggerMarker : MonoBehaviour
{
    public StepTrigger m_oSteptrigger;
}
