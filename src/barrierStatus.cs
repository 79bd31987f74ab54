/*
 * Barrier states, with explicit int values from 1 to 4.
 */
using UnityEngine;

[System.Serializable]
public enum barrierStatus : int
{
    started = 1,
    finished = 2,
    countdown = 3,
    inactive = 4
}
