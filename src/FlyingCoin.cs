/*
 * Moves a coin along a cubic Bézier curve from its first recorded position to the top bar coin,
 * using unscaled time, then hides it and runs the callback. controlPointsList needs at least four
 * entries: the first and fourth give the endpoints read in Awake, and the second and third bend
 * the curve.
 */
using UnityEngine;

public class FlyingCoin : MonoBehaviour
{
	public enum State
	{
		IDLE,
		FLYING,
		ONDEST
	}

	public Transform[] controlPointsList;
	private float currentLerpTime;   
	private float lerpTime = 0.5f;    

	private Vector3 m_OriginalPosition;
	private Vector3 m_StartPosition;
	private Vector3 m_TargetPosition;

	private State m_state;
	private System.Action m_flyingCallBack;
	private bool m_SavedStartPosition;
    
	void Awake ()
	{
		m_StartPosition = controlPointsList[0].position;
		m_TargetPosition = controlPointsList[3].position;
		m_state = State.IDLE;
		m_SavedStartPosition = false;
	}

	public void SetDestination(Transform destination)
	{
		m_TargetPosition = destination.position;
	}

	public void RandomAngle()
	{
		// Random.Range with ints returns -10 to 9, so the second control point lands up to 10
		// units off this coin in x and y, with z set to 0.
		float pos_x = this.transform.position.x + UnityEngine.Random.Range(-10, 10);
		float pos_y = this.transform.position.y + UnityEngine.Random.Range(-10, 10);

		controlPointsList[1].position = new Vector3(pos_x,pos_y,0);
	}

	public void ResetPosition()
	{
		if (m_SavedStartPosition)
		{
			currentLerpTime = 0;
			UpdatePosition(currentLerpTime);
			m_state = State.IDLE;
		}
	}

	public void SetFlyingTime(float time)
	{
		lerpTime = time;
	}
    
	public State GetState()
	{
		return m_state;
	}

	public void StartFlying(System.Action callback = null)
	{
		gameObject.SetActive(true);
		// Only the first flight saves the start, so later flights begin where the first did.
		if (!m_SavedStartPosition)
		{
			m_OriginalPosition = transform.position;
			m_SavedStartPosition = true;
		}
		m_StartPosition = m_OriginalPosition;
		// Overwrites any target given earlier by SetDestination.
		m_TargetPosition = UIManager.Instance.GetTopbarPurchaseCoin().transform.position;
		m_state = State.FLYING;
		currentLerpTime = 0;
		m_flyingCallBack = callback;
	}
	
	void Update ()
	{
		if (m_state != State.FLYING)
			return;
		
		// Unscaled time keeps the coin moving while Time.timeScale is 0.
		currentLerpTime += Time.unscaledDeltaTime;

		if (currentLerpTime > lerpTime)
		{
			currentLerpTime = lerpTime;   
			m_state = State.ONDEST;
			OnDestination();
		}
		
		UpdatePosition(currentLerpTime);
	}

	void UpdatePosition(float currentTime)
	{
		float perc = currentTime / lerpTime;
		// Squaring eases in: at half the flight time the curve parameter is 0.25.
		perc *= perc;
		transform.position = GetPointOnBezierCurve(m_StartPosition, controlPointsList[1].position, controlPointsList[2].position, m_TargetPosition, perc);        
	}

	void OnDestination()
	{
		// Puts the coin back at its start and marks it IDLE before hiding it, ready for the next
		// flight.
		ResetPosition();
		gameObject.SetActive(false);
		if (m_flyingCallBack != null)
		{
			m_flyingCallBack.Invoke();
		}
	}

	Vector3 GetPointOnBezierCurve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float tAux = 1 - t;
		float tt = t * t;
		float oneMinusTT = tAux * tAux ;
		float oneMinusTTT = oneMinusTT * tAux;
		float ttt = tt * t;

		// These are the Bernstein weights; at t = 0.5 they are 0.125, 0.375, 0.375 and 0.125.
		Vector3 position = oneMinusTTT * p0 +
						3f * oneMinusTT * t * p1 +
						3f * tAux * tt * p2 +
						ttt * p3;

		return position;
	}
}
