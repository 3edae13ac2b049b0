/*
 * Empty MonoBehaviour; Start and Update have no body.
 */
using UnityEngine;

public class CharacterInfoInTowerPopUp : MonoBehaviour
{
	void Start()
	{
		
	}

	void Update()
	{
		
	}
}
