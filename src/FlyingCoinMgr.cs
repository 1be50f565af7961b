/*
 * Launches every child FlyingCoin together. Once none is still flying, it runs a single callback
 * and destroys its own GameObject, so each manager serves one burst.
 */
using UnityEngine;

public class FlyingCoinMgr : UIElement
{
	public FlyingCoin[] FlyingCoinsList;
	private bool m_isFlying;
	private System.Action m_flyingCallback;

	float FlyingTime = 0.6f;

	void Awake()
	{
		// Replaces whatever list the inspector held with the children found at wake.
		FlyingCoinsList = GetComponentsInChildren<FlyingCoin>();
		SetFlyingTime(FlyingTime);
	}

	public void SetFlyingTime(float time)
	{
		for (int i = 0; i < FlyingCoinsList.Length; ++i)
		{
			FlyingCoinsList[i].SetFlyingTime(time);
		}
	}

	public void SetDestination(Transform target)
	{
		for (int i = 0; i < FlyingCoinsList.Length; ++i)
		{
			FlyingCoinsList[i].SetDestination(target);
		}
	}

	public void StartFlying(System.Action callback = null)
	{
		m_flyingCallback = callback;

		for (int i = 0; i < FlyingCoinsList.Length; ++i)
		{
			FlyingCoinsList[i].RandomAngle();
			FlyingCoinsList[i].StartFlying();
		}
		m_isFlying = true;
	}

	private void Update()
	{
		if (m_isFlying)
		{
			for (int i = 0; i < FlyingCoinsList.Length; ++i)
			{
				// Any coin still flying delays the finish to a later frame.
				if (FlyingCoinsList[i].GetState() == FlyingCoin.State.FLYING)
					return;
			}
			OnFlyingFinish();
		}
	}

	private void OnFlyingFinish()
	{
		if (m_flyingCallback != null)
		{
			m_flyingCallback.Invoke();
		}
		m_isFlying = false;
		Destroy(gameObject);
	}
}
