/*
 * Makes one token at a time play its idle animation. Update accumulates frame time and, once it
 * passes one second, enables the Animator of a random token in the normal state.
 * StopTokenIdleAnimation rewinds and disables a token's Animator so it rests on its first frame.
 */
using System;
using UnityEngine;

public class GameFieldTokenAnimator
{
	private const float m_TokensAnimationPeriod = 1.0f;

	private Match3 m_Match3 = null;
	private float m_DeltaTimeSinceLastAnimationPlayed = 0.0f;

	public GameFieldTokenAnimator(Match3 match3)
	{
		m_Match3 = match3;
	}

	public void Update()
	{
		// The timer resets to zero rather than subtracting the period, so each interval runs
		// slightly over one second.
		m_DeltaTimeSinceLastAnimationPlayed += Time.deltaTime;
		if(m_DeltaTimeSinceLastAnimationPlayed > m_TokensAnimationPeriod)
		{
			m_DeltaTimeSinceLastAnimationPlayed = 0.0f;
			PlayRandomTokenIdleAnimation();
		}
	}

	public void StopTokenIdleAnimation(GameObject token)
	{
		if(token == null)
		{
			return;
		}
		
		Animator animator = token.GetComponent<Animator>();
		if(animator != null)
		{
			// Rewinding and evaluating with a zero step before disabling leaves the token posed at
			// the first frame instead of mid-animation.
			animator.ForceStateNormalizedTime(0.0f);
			animator.Update(0.0f);
			animator.enabled = false;
		}
	}

	private void PlayRandomTokenIdleAnimation()
	{
		// Up to 50 random coordinates are tried; if none hits a normal-state token with an
		// Animator, nothing plays this period.
		int maxTry = 50;
		for(int i = 0; i < maxTry; ++i)
		{
			Vec2Int coords = new Vec2Int();
			coords.x = UnityEngine.Random.Range(0, GameField.Width);
			coords.y = UnityEngine.Random.Range(0, GameField.Height);
			GameFieldCell cell = m_Match3.GameField.GetCellAt(coords);
			if(cell != null && cell.m_Token != null && cell.m_TokenState == GameFieldCell.TokenState.TS_NORMAL)
			{
				GameObject token = cell.m_Token;
				Animator animator = token.GetComponent<Animator>();
				if(animator != null)
				{
					animator.ForceStateNormalizedTime(0.0f);
					animator.enabled = true;
					break;
				}
			}
		}
	}
}
