/*
 * Shows a cross-promotion image popup once CrossPromotion supplies an image. Update polls each
 * frame; the first time an image is ready and not yet marked displayed, ShowPopup builds the
 * sprite and collider and sets the target opacity to 1. While the renderer is on, opacity eases
 * toward its target. Tapping the close button hides the popup, and tapping the image opens the
 * ad's url and hides it. HidePopup only sets the target to 0 and turns off the colliders; Update
 * switches the renderers off once the fade ends.
 */
using UnityEngine;

public class PopupController : MonoBehaviour
{
	public GameObject overlay;
	public GameObject closeButton;
	public GameObject frame;
	public Sprite[] closeButtonStates;
	
	protected float opacity;

	protected float targetOpacity;

	protected bool fingerDown;

	protected string url = "http://www.ralnozo.com";

	private void Start()
	{
	}
	
	private void Update ()
	{
		if (CrossPromotion.instance == null)
			return;

		if (!CrossPromotion.instance.GetCrossPromotionDisplayed() && (CrossPromotion.instance.popupAd != null) && (CrossPromotion.instance.popupAd.image != null))
		{
			url = CrossPromotion.instance.popupAd.url;
			CrossPromotion.instance.SetCrossPromotionDisplayed(true);
			ShowPopup();
		}
		
		if (gameObject.GetComponent<Renderer> ().enabled)
		{
			// Each frame covers a quarter of the remaining gap, for example 0, 0.25, 0.4375,
			// 0.578, so the fade speed depends on the frame rate.
			opacity = opacity + (targetOpacity - opacity) * 0.25f;
		
			// Fading out from 1, opacity first drops below 0.05 after 11 frames (0.75^11 ≈ 0.042).
			if ((opacity < 0.05f) && (targetOpacity == 0))
			{
				gameObject.GetComponent<Renderer>().enabled = false;
				overlay.GetComponent<Renderer>().enabled = false;
				closeButton.GetComponent<Renderer>().enabled = false;
				frame.GetComponent<Renderer>().enabled = false;
				opacity = 0;
			}
			
			SetOpacity(opacity);
		
			Vector2 pos = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
		
			// The release checks below act only when fingerDown has been set by a press while the
			// popup was visible.
			if (Input.GetMouseButtonDown(0))
				fingerDown = true;
		
			SpriteRenderer render = (closeButton.GetComponent<Renderer>() as SpriteRenderer);
			render.sprite = closeButtonStates[0];
			
			// The pressed sprite shows while the button is held over the close button. A release
			// there hides the popup and returns, so the image tap below is not also handled.
			if ((closeButton.GetComponent<Collider2D>()) && (closeButton.GetComponent<Collider2D>().OverlapPoint(pos)))
			{
				if (Input.GetMouseButton(0))
				{
					render.sprite = closeButtonStates[1];
				}
				else if (Input.GetMouseButtonUp(0) && (fingerDown))
				{
					HidePopup();
					render.sprite = closeButtonStates[0];
					GameServices.TrackEvent ("cross promotion", "closed popup", string.Empty);
					return;
				}
			}
		
			if (Input.GetMouseButtonUp(0) && (fingerDown))
			{
				// A release over the image's own collider opens the url stored from the
				// cross-promotion ad.
				if ((GetComponent<Collider2D>()) && (GetComponent<Collider2D>().OverlapPoint(pos)))
				{
					Application.OpenURL(url);
					HidePopup();
					GameServices.TrackEvent ("cross promotion", "clicked image", url);
				}
			}
		}
	}

	private void ShowPopup()
	{
		gameObject.GetComponent<Renderer>().enabled = true;
		overlay.GetComponent<Renderer>().enabled = true;
		closeButton.GetComponent<Renderer>().enabled = true;
		closeButton.GetComponent<BoxCollider2D> ().enabled = true;
		frame.GetComponent<Renderer> ().enabled = true;
		
		SetOverlayColor(new Color(0f, 0f, 0f, 0.6f));
	
		Texture2D tex = CrossPromotion.instance.popupAd.image;
		SpriteRenderer sr = (gameObject.GetComponent<Renderer> () as SpriteRenderer);
		// Point filtering keeps the image from being smoothed when it is scaled.
		tex.filterMode = FilterMode.Point;
		
		// At 10 pixels per unit, a 200-pixel-wide texture spans 20 world units, and the pivot is
		// centred.
		sr.sprite = Sprite.Create(tex, new Rect (0, 0, tex.width, tex.height), new Vector2 (0.5f, 0.5f), 10f);
		BoxCollider2D col = gameObject.AddComponent<BoxCollider2D>();
		// The collider is sized to the sprite's world bounds, so taps register anywhere on the
		// image.
		col.size = new Vector2 (sr.sprite.bounds.size.x, sr.sprite.bounds.size.y);
		
		opacity = 0f;
		targetOpacity = 1f;
		SetOpacity(opacity);
		CrossPromotion.instance.crossPromotionCurrentlyDisplayed = true;
		GameServices.TrackEvent ("cross promotion", "show popup", string.Empty);
	}

	private void HidePopup()
	{
		targetOpacity = 0f;
		CrossPromotion.instance.crossPromotionCurrentlyDisplayed = false;
		GetComponent<BoxCollider2D> ().enabled = false;
		closeButton.GetComponent<BoxCollider2D> ().enabled = false;
	}
	
	private void SetOpacity(float value)
	{
		// The overlay's alpha is 0.6 times the fade value, so it never becomes fully opaque.
		SetOverlayColor(new Color(0f, 0f, 0f, 0.6f * value));

		(GetComponent<Renderer>() as SpriteRenderer).color = new Color(1,1,1, 1 * value);
		
		// The close button appears only once the fade-in reaches 0.99, which takes about 17 frames
		// from 0 because 0.75^17 ≈ 0.0075.
		if (value < 0.99f)
		{
			closeButton.GetComponent<SpriteRenderer>().enabled = false;
	
		}
		else
		{
			closeButton.GetComponent<SpriteRenderer>().enabled = true;
		}	
		
		(frame.GetComponent<Renderer>() as SpriteRenderer).color = new Color(1,1,1, 1 * value);
	}
	
	private void SetOverlayColor(Color color)
	{
		(overlay.GetComponent<Renderer>() as SpriteRenderer).color = color;
	}

}
