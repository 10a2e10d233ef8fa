/*
 * Registers a tile with its chunk and stores its outline in local coordinates: either the four
 * corners of a width-by-height rectangle centred on the origin, clockwise from the top left, or a
 * single point at the origin.
 */
using UnityEngine;

public class Tile : MonoBehaviour {

    public Chunk chunk;
    public Vector2[] points;

	void Awake () {
	
	}

    public void init(Chunk c,float width,float height)
    {
        chunk = c;
        // Each init call adds to chunk.tiles, so calling it twice registers the tile twice.
        chunk.tiles.Add(this);

        points = new Vector2[4];
        points[0] = new Vector2(-width / 2, height / 2);
        points[1] = new Vector2(width / 2, height / 2);
        points[2] = new Vector2(width / 2, - height / 2);
        points[3] = new Vector2(-width / 2, - height / 2);
    }

    public void init(Chunk c)
    {
        chunk = c;
        chunk.tiles.Add(this);

        points = new Vector2[1];
        points[0] = new Vector2(0,0);
    }
}
