/*
 * Component that only holds a serialized list of TimerManager references.
 */
using System;
using System.Collections.Generic;
using EventSystem;
using UnityEngine;
using Random = UnityEngine.Random;


public class TimeManagerHolder : MonoBehaviour
{
    public List<TimerManager> timeManagers;

}
