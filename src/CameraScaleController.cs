/*
 * Sizes the orthographic main camera to the screen's aspect ratio and exposes the first instance
 * statically. Desktop players are first forced to a 320x568 window. Later instances return early,
 * before any values are set.
 */
using UnityEngine;

public class CameraScaleController : MonoBehaviour {
	
	public static CameraScaleController instance;
	public float screenRefRatio;
	public float screenRatio;
	public float ratioCoef;
	public float cameraZoomNormalSize;
	public float halfWidth;


	void Awake(){
		if(Application.platform.Equals(RuntimePlatform.WindowsPlayer) || Application.platform.Equals(RuntimePlatform.OSXPlayer)){
			Screen.SetResolution(320,568, false);
		}
		if (CameraScaleController.instance) return;
		instance = this;
		screenRefRatio = 1.5f;
		screenRatio = (float)Screen.height / Screen.width;
		ratioCoef = screenRatio / screenRefRatio;
		cameraZoomNormalSize = 24f;
		// Worked example: 568/320 = 1.775, and 1.775 / 1.5 ≈ 1.183, giving a size of about 28.4.
		// Screens wider than 1.5 are clamped to 24.
		cameraZoomNormalSize *= ratioCoef;
		if (cameraZoomNormalSize < 24f) {
			cameraZoomNormalSize = 24f;
		}

		Camera.main.orthographicSize = cameraZoomNormalSize;
		Debug.Log ("camera size: "+cameraZoomNormalSize);

		// Half the visible width in world units; for example, 28.4 / 1.775 = 16.
		halfWidth = cameraZoomNormalSize / screenRatio;

		AdUtils.loadInterstitialAdBetweenScreens(gameObject.name);

	}

}
