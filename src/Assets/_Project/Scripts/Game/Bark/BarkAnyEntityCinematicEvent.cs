using UnityEngine;
using UnityEngine.Serialization;

public class BarkAnyEntityCinematicEvent : Behavior
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
