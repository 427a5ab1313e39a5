/*
 * Serializable data: a ColorTransitions value with a tint color and a swap color, both defaulting
 * to white.
 */
using System;
using JaltaTec;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class TransitionColor
{
   public ColorTransitions Transitions; 
   public Color TintColor = Color.white;
   public Color SwapColor = Color.white;
}
