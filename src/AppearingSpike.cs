/*
 * Moves a spike through a fixed cycle, one counter per state: start delay, off pause, appear
 * frames, flash frames, on pause, disappear frames, then the off pause again; the collider that
 * kills the player is on for only part of that cycle.
 */
using UnityEngine;

public class AppearingSpike : MonoBehaviour {
	public Sprite[] appearSprites;
	public Sprite[] flashSprites;
	SpriteRenderer sr;
	BoxCollider2D col;
	int offPauseTimer;
	int onPauseTimer;
	int appearTimer;	
	int flashTimer;	
	int disappearTimer;
	public int syncType = 1;
	int activateTimer;

	void Start () {
		sr = GetComponent<SpriteRenderer>();
		col = GetComponent<BoxCollider2D>();
		// Staggers spikes by syncType: type 1 waits 1 tick, type 2 waits 19 ticks, type 3 waits 37
		// ticks.
		activateTimer = (syncType-1)*18+1;		
	}
	
	void FixedUpdate () {
		if(activateTimer>0)
		{
			activateTimer--;

			if(activateTimer==0)
			{
				// Starting at 39 makes the first off pause one tick long; later pauses start at 1
				// and last 39 ticks.
				offPauseTimer = 39;
			}
		}
		if(offPauseTimer>0)
		{
			offPauseTimer++;
			
			if(offPauseTimer==40)
			{
				offPauseTimer = 0;
				appearTimer = 1;
			}
		}
		
		if(appearTimer>0)
		{
			// Each appear sprite stays up for two ticks, since the index is (appearTimer-1)/2.
			if((appearTimer-1)/2<appearSprites.Length)
			{
				sr.sprite = appearSprites[(appearTimer-1)/2];
				appearTimer++;
			}
			else
			{
				appearTimer = 0;
				flashTimer = 1;
			}
		}
		
		if(flashTimer>0)
		{
			if(flashTimer==1 && transform.parent.gameObject == GameController.instance.chunks[GameController.instance.currentChunk].gameObject)
			{
				 SoundManager.instance.playSound("appearing spike 1",0.5f,false);
			}
			
			if(flashTimer-1<flashSprites.Length)
			{
				sr.sprite = flashSprites[flashTimer-1];
				flashTimer++;
			}
			else
			{
				flashTimer = 0;
				onPauseTimer = 1;
			}
		}
		
		if(onPauseTimer>0)
		{
			onPauseTimer++;
			
			if(onPauseTimer==40)
			{
				onPauseTimer = 0;
				disappearTimer = 1;
			}
		}
		
		if(disappearTimer>0)
		{
			if(disappearTimer==5 && transform.parent.gameObject == GameController.instance.chunks[GameController.instance.currentChunk].gameObject)
			{
				SoundManager.instance.playSound("appearing spike 2",0.4f,false);
			}
			
			if((disappearTimer-1)/2<appearSprites.Length)
			{
				// Plays frames backwards from index 12, so it mirrors the appear animation when
				// appearSprites holds 13 sprites.
				sr.sprite = appearSprites[12-(disappearTimer-1)/2];
				disappearTimer++;
			}
			else
			{
				disappearTimer = 0;
				offPauseTimer = 1;
			}
		}
		
		
		// Harmful from the fourth flash tick until the on pause ends.
		if(flashTimer>=4 || onPauseTimer>0)
		{
			col.enabled = true;
		}
		else
		{
			col.enabled = false;
		}
	}

	void OnCollisionEnter2D(Collision2D coll) {
		if(coll.gameObject.tag == "Player") {
			GameController.instance.character.die();
		}
	}
}
