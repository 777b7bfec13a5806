using System;
using UnityEngine;

/// <summary>
/// Finds a path from start to end and hands it to onComplete, with false and no path when none is
/// found.
/// </summary>
public delegate void CalculatePathDelegate(Vector3 start, Vector3 end, Action<bool, Vector3[]> onComplete);
