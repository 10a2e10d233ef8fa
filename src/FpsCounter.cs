/*
 * Shows a smoothed frame rate while the character is alive. Update blends each frame's delta time
 * into a running average with weight 0.1, and OnGUI draws 1 divided by that average as whole fps,
 * with a font size that scales with screen height.
 */
using System;
using UnityEngine;

public class FpsCounter : MonoBehaviour
{
	private float deltaTime = 0.0f;
	
	// Update is called once per frame
	void Update ()
	{
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;

	}
	
	void OnGUI()
	{
		if (GameController.instance.character == null || GameController.instance.character.deadTimer > 0)
		{
			return;
		}
		
		int w = Screen.width, h = Screen.height;
		GUIStyle style = new GUIStyle();
		
		Rect rect = new Rect(250, 0, w, h * 2 / 100);
		style.alignment = TextAnchor.UpperLeft;
		style.fontSize = h * 2 / 80;
		style.normal.textColor = new Color (1.0f, 1.0f, 1.0f, 1.0f);
		
		
		float msec = deltaTime * 1000.0f;
		float fps = 1.0f / deltaTime;
		
		GUI.Label(rect, String.Format("{0} fps", (int)fps), style);
		
		
	}
	
	
}
