using UnityEngine;
using UnityEngine.UI;

public class TweenToObject : MonoBehaviour {

	public GameObject m_Target;
	public Image m_image;
	Vector3 m_cachTargetPosition;
	Vector3 m_cachTargetScale;
	Color m_cachTargetColor;

	Vector3 m_cachCurrentPosition;
	Vector3 m_cachCurrentScale;
	Color m_cachCurrentColor;

	public float m_timeTween;

	float m_currentTime;

	bool isStartTween = false;

	private Vector3 m_cachPosition;

	// Use this for initialization
	void Start () {
		m_image = GetComponent<Image>();
	}

	/// <summary>
	/// Only caches endpoints; nothing moves until StartTween. Both objects need an Image component
	/// or GetComponent returns null and the color read throws.
	/// </summary>
	public void PreStartTween(GameObject source, GameObject Destination){
		m_cachTargetPosition = Destination.transform.position;
		m_cachTargetScale = Destination.transform.localScale;
		m_cachTargetColor = Destination.GetComponent<Image>().color;

		m_cachCurrentPosition = source.transform.position;
		m_cachCurrentScale = source.transform.localScale;
		m_cachCurrentColor = source.GetComponent<Image>().color;
	}

	public void StartTween(){
		m_currentTime = 0;
		isStartTween = true;
	}
	
	// Update is called once per frame
	public void Update () {
		if(isStartTween){
			
			m_currentTime += Time.deltaTime;

			// Clamps the last frame so percent lands on exactly 1 and UpdateObject snaps to the
			// target instead of overshooting.
			if(m_currentTime > m_timeTween){
				m_currentTime = m_timeTween;
				isStartTween = false;
			}

			// A zero m_timeTween still works: the first frame clamps time to 0 and stops, and the
			// percent is taken as 1 so the object snaps to the target.
			float percent = m_timeTween > 0 ? m_currentTime / m_timeTween : 1;
			UpdateObject(percent);
		}	
	}

	public void UpdateObject(float timePercent){
		// Exact compare is reliable here because Update clamps time to m_timeTween, so the final
		// frame divides equal values.
		if(timePercent == 1){
			transform.position = m_cachTargetPosition;
			transform.localScale = m_cachTargetScale;
			m_image.color = m_cachTargetColor;
		}else{
			transform.position = Vector3.Lerp(m_cachCurrentPosition, m_cachTargetPosition, timePercent);
			transform.localScale = Vector3.Lerp(m_cachCurrentScale, m_cachTargetScale, timePercent);
			m_image.color = Color.Lerp(m_cachCurrentColor, m_cachTargetColor, timePercent);
		}
		
	}
}
