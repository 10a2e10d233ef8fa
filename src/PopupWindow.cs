using UnityEngine;

/// <summary>
/// Base of the popups: open shows it (with the dark overlay when asked), close hides it. The
/// overlay is hidden only by the popup that showed it last, so a popup that opens another one
/// and closes itself leaves the overlay to the new one.
/// </summary>
public class PopupWindow : MonoBehaviour
{
	static PopupWindow overlayOwner;

	public virtual void Start()
	{
	}

	public virtual void Update()
	{
	}

	public virtual void open(bool _overlay = true)
	{
		gameObject.SetActive(true);
		if (_overlay)
		{
			overlayOwner = this;
			GameController.instance.darkOverlay.SetActive(true);
		}
	}

	public virtual void close()
	{
		gameObject.SetActive(false);
		if (overlayOwner == this)
		{
			overlayOwner = null;
			GameController.instance.darkOverlay.SetActive(false);
		}
	}
}
