/*
 * Scrolls two stacked copies of the current theme's background at a fraction of the character's
 * vertical speed. When the camera drifts too far, it moves one copy past the other, so the
 * backdrop never runs out. change rebuilds both pieces and keeps their heights.
 */
using UnityEngine;

public class Background : MonoBehaviour {
	public GameObject[] background_repeat_prefs;
	public Camera backCamera;
	private GameObject piece1;
	private GameObject piece2;

	void Start () {
		createPieces();
	}
	
	private void createPieces()
	{
		piece1 = Instantiate(background_repeat_prefs[GameController.instance.theme]);
		piece2 = Instantiate(piece1);
		
		// The pieces sit 102.4 units apart, which is why a jump of 204.8 moves one piece to the
		// far side of the other.
		piece1.transform.position = new Vector3(0, 100.9f, 20);
		piece2.transform.position = new Vector3(0, -1.5f, 20);
		
		piece1.transform.parent = gameObject.transform;
		piece2.transform.parent = gameObject.transform;
	}

	void FixedUpdate () {
		float charSpeedY = GameController.instance.character.GetComponent<Rigidbody2D>().velocity.y;
		
		// Dividing by 200 gives a slow parallax drift relative to the character.
		charSpeedY = charSpeedY/200;
		piece1.transform.position = piece1.transform.position + new Vector3(0, charSpeedY, 0);
		piece2.transform.position = piece2.transform.position + new Vector3(0, charSpeedY, 0);
		
		float lastYPos;
		
		if(piece1.transform.position.y>piece2.transform.position.y)
		{
			lastYPos = piece2.transform.position.y;
		}
		else
		{
			lastYPos = piece1.transform.position.y;
		}
		
		float camDistY = Camera.main.transform.position.y - lastYPos;
		
		// Measured against the lower piece: when the camera is more than 65 below it, the upper
		// piece moves down; when it is more than 65 above it, the lower piece moves up.
		if(camDistY<-65)
		{
			if(piece1.transform.position.y>piece2.transform.position.y)
				piece1.transform.position = piece1.transform.position + new Vector3(0, -204.8f, 0);
			else
				piece2.transform.position = piece2.transform.position + new Vector3(0, -204.8f, 0);
		}
		else if(camDistY>65)
		{
			if(piece1.transform.position.y>piece2.transform.position.y)
				piece2.transform.position = piece2.transform.position + new Vector3(0, 204.8f, 0);
			else
				piece1.transform.position = piece1.transform.position + new Vector3(0, 204.8f, 0);
		}		

	}
	
	public void change(int theme)
	{
		float posY1 = piece1.transform.position.y;
		float posY2 = piece2.transform.position.y;

		Destroy(piece1);
		Destroy(piece2);
		// New pieces come from GameController.instance.theme, and the saved heights then replace
		// createPieces' default positions so the scrolling carries on where it was.
		createPieces();
		piece1.transform.position = new Vector3(0, posY1, 20);
		piece2.transform.position = new Vector3(0, posY2, 20);		
	}
}
