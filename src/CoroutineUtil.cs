/*
 * A coroutine that waits the given seconds of scaled game time, then runs the action once.
 */
using System;
using System.Collections;
using UnityEngine;

public class CoroutineUtil
{
	public static IEnumerator WaitForSecondsAndRun(float seconds, Action action)
	{
		yield return new WaitForSeconds(seconds);
		action();
	}
}
