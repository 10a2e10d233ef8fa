/*
 * Holds one promoted game's link, image address and optional store identifiers, and downloads the
 * image in a coroutine that keeps the texture only when the request finishes without error.
 */
using UnityEngine;
using System.Collections;

public class AdUnit : MonoBehaviour {
	public string url;
	public string imageUrl;
	public Texture2D image;
	public string urlScheme;
	public string packageName;
	
	public void Init(string url, string imageUrl) {
		this.url = url;
		this.imageUrl = imageUrl;
	}
	
	public void Load() {		
		WWW cover = new WWW(imageUrl);
		if (cover.error == null) { } else { Debug.Log("WWW ERROR"); }
		StartCoroutine(LoadImage(cover));
		
	}
	
	private IEnumerator LoadImage(WWW www) {
		yield return www;
		if (www != null && www.error == null) {
			image = www.texture;
		}
	}
}
