using UnityEngine;

/// <summary>
/// A sprite button, pressed when the mouse is released over it after being pressed on it. Its hit
/// area is the collider beside its sprite renderer. The mouse is read once per frame, so every
/// isPressed() call in a frame gets the same answer.
/// </summary>
public class SimpleButton : MonoBehaviour
{
	public Sprite spriteUp;
	public Sprite spriteDown;
	public SpriteRenderer spriteRenderer;

	bool clickable = true;
	bool held;
	bool over;
	bool pressed;
	int frame = -1;

	void Awake()
	{
		if (spriteRenderer == null)
		{
			spriteRenderer = GetComponent<SpriteRenderer>();
		}
	}

	void Update()
	{
		check();
	}

	void check()
	{
		if (frame == Time.frameCount)
		{
			return;
		}
		frame = Time.frameCount;
		bool wasDown = held && over;
		over = clickable && gameObject.activeInHierarchy && spriteRenderer.GetComponent<Collider2D>().OverlapPoint((Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition));
		if (Input.GetMouseButtonDown(0))
		{
			held = over;
		}
		pressed = held && over && Input.GetMouseButtonUp(0);
		held = held && clickable && Input.GetMouseButton(0);
		if (isDown() != wasDown)
		{
			spriteRenderer.sprite = isDown() ? spriteDown : spriteUp;
		}
	}

	public bool isPressed()
	{
		check();
		return pressed;
	}

	public bool isDown()
	{
		check();
		return held && over;
	}

	public void setClickable(bool _clickable)
	{
		clickable = _clickable;
	}

	public void setActive(bool active)
	{
		gameObject.SetActive(active);
	}
}
