/*
 * Score label hung from a chain. Each init takes the next built-chunk score, stores it on the
 * chunk too, and shows it in grey.
 */
using UnityEngine;

public class ScorePlate : MonoBehaviour
{
	public TextComponent scoreText;
	public int score;
	public DistanceJoint2D joint;
	// Use this for initialization
	void Start()
	{
		
	}

	public void init(Chunk chunk, Vector3 pos)
	{
		transform.position = pos;
		GameController.instance.chunkBuiltScore++;
		GameController.instance.chunkBuildScoreInLevel++;
		this.score = chunk.chunkScore = GameController.instance.chunkBuiltScore;
		scoreText.setStringValue(score.ToString());
		scoreText.setTint(new Color(0.44f, 0.53f, 0.57f, 1f));
	}
}
