using UnityEngine;

public class PauseMenu : MonoBehaviour {

	// buttons - set in editor
	public SimpleButton exitButton;
	public SimpleButton restartButton;
	public SimpleButton continueButton;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		if(exitButton.isPressed())
		{
			Transition.instance.fadeIn("TitleScreen", Transition.TYPE.TILES);
		}

		if(restartButton.isPressed())
		{
			Transition.instance.fadeIn("game", Transition.TYPE.TILES);
		}

		if(continueButton.isPressed())
		{
			close();
		}
	}

	public void close()
	{
		// Deactivating also stops Update, so the buttons are not polled while hidden.
		gameObject.SetActive(false);
	}

	public void open()
	{
		gameObject.SetActive(true);
	}

	public bool isOpen()
	{
		return gameObject.activeInHierarchy;
	}

}
