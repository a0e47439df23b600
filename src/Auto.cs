/*
 * Coroutine that moves a transform's local scale from its current value to a target over a
 * duration, optionally with a back-out ease.
 */
using System.Collections;
using UnityEngine;

public class Auto
{
	public static IEnumerator ScaleTo(Transform transform, Vector3 target, float duration, Ease ease)
	{
		Vector3 start = transform.localScale;
		float elapsed = 0.0f;
		while(elapsed < duration)
		{
			elapsed += Time.deltaTime;
			float k = Apply(ease, Mathf.Min(1.0f, elapsed / duration));
			transform.localScale = start + (target - start) * k;
			yield return null;
		}
		// Ends exactly on the target, even with a zero duration, where the loop never runs.
		transform.localScale = target;
	}

	private static float Apply(Ease ease, float t)
	{
		if(ease == Ease.BackOut)
		{
			// overshoots the target a little and settles back on it
			const float s = 1.70158f;
			t = t - 1.0f;
			return t * t * ((s + 1.0f) * t + s) + 1.0f;
		}
		return t;
	}
}
