using UnityEngine;

/// <summary>
/// Pushes out from its wall across the shaft by `direction` and back, in a fixed cycle, while its
/// chunk is the current one: rests 60 steps, pushes out 8 units in 6, holds 30, pulls back in 40.
/// Each stroke end shakes the screen and plays "crusher". Deadly ones kill the hero on contact.
/// </summary>
public class Crusher : MonoBehaviour
{
	public Chunk chunk;
	public bool deadly;
	public float direction = 1f;

	const int REST = 60;
	const int PUSH = 6;
	const int HOLD = 30;
	const int PULL = 40;
	const float STROKE = 8f;

	float startX;
	int timer;

	void Start()
	{
		chunk.crushers.Add(this);
		startX = transform.localPosition.x;
	}

	void FixedUpdate()
	{
		if (chunk != GameController.instance.chunks[GameController.instance.currentChunk])
		{
			return;
		}
		timer = (timer + 1) % (REST + PUSH + HOLD + PULL);
		float t = 0f;
		if (timer > REST + PUSH + HOLD)
		{
			t = 1f - (float)(timer - REST - PUSH - HOLD) / PULL;
		}
		else if (timer > REST)
		{
			t = timer >= REST + PUSH ? 1f : (float)(timer - REST) / PUSH;
		}
		transform.localPosition = new Vector3(startX + direction * STROKE * t, transform.localPosition.y, transform.localPosition.z);
		if (timer == REST + PUSH || timer == 0)
		{
			GameController.instance.screenShake(0.5f, 0.5f);
			SoundManager.instance.playSound("crusher", 0.8f);
		}
	}

	void OnCollisionEnter2D(Collision2D coll)
	{
		if (deadly && coll.gameObject.tag == "Player")
		{
			GameController.instance.character.die();
		}
	}
}
