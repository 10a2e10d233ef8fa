// Stand-in for the Game Center plug-in (the iOS sign-in service): Initialize only logs that it was called.
using UnityEngine;

public class GameCenterSingleton
{
	public static GameCenterSingleton Instance = new GameCenterSingleton();

	public void Initialize()
	{
		Debug.Log("GameCenterSingleton.Initialize called");
	}
}
