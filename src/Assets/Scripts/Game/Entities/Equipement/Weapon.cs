/*
 * Serializable Equipment subtype for weapons; it declares no fields or methods.
 */
using System;
using UnityEngine;

[Serializable]
public class Weapon : Equipment
{
}
