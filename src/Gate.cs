using UnityEngine;

/// <summary>
/// Opened once by its chunk's floor button: the collider goes off and the gate slides 6 units up
/// over 20 steps.
/// </summary>
public class Gate : MonoBehaviour
{
	int openTimer;

	public void open()
	{
		GetComponent<BoxCollider2D>().enabled = false;
		openTimer = 1;
	}

	void FixedUpdate()
	{
		if (openTimer > 0 && openTimer <= 20)
		{
			transform.localPosition += new Vector3(0f, 0.3f, 0f);
			openTimer++;
		}
	}
}
