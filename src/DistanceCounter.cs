/*
 * Shows the run distance from Game as a whole, localized number in a Text field and rewrites it
 * only when the value rises. Restart sets both the text and the stored maximum back to 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class DistanceCounter : ICounter
{

	public DistanceCounter(Text text)
	{        
		ApplyTextField(text);
		Init();
	}

	private void Init()
	{
		lastDistance = 0;
		txtField.text = "0";
	}

	public void ApplyTextField(Text text)
	{
		txtField = text;
		txtField.text = "0";
	}

	public void Restart()
	{
		Init();
	}

	public void Update(float dt)
	{
		int currentDistance = (int)Game.Instance.GetNormalRunDistance();
		if (currentDistance > lastDistance)
		{
			txtField.text = Localization.Instance.GetLocalizeNumber(currentDistance);
			lastDistance = currentDistance;
		}
	}

	private Text txtField;
	private int lastDistance;
}
