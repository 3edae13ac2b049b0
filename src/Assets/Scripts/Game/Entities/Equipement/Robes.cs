/*
 * Serializable Equipment subclass adding no members; everything comes from Equipment.
 */
using System;
using UnityEngine;

[Serializable]
public class Robes : Equipment
{
}
