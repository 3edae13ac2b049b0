/*
 * Base type for compendium pages; adds nothing to the timed event it extends.
 */
using UnityEngine;

public class CompendiumPageComponent : TimedEvent {}
