using UnityEngine;


 

/// <summary>
/// Drives a 10-vertex triangle-strip mesh from two physics nodes and a five-point skeleton, plus
/// eight outline sprites and an end piece, all placed relative to the character.
/// </summary>
public class Beard : MonoBehaviour

{

    /// <summary>
    /// Maximum swing, in radians, of the first node away from straight down relative to the
    /// character's rotation; 1.848 rad is about 106 degrees.
    /// </summary>
    public const float LIMIT_ANGLE_NORMAL = 1.8479956f;

    public const float LIMIT_ANGLE_SQUISHED = 2.41661f;

    

    /// <summary>
    /// At least two nodes are read; nodes[0] must carry a Rigidbody2D and both need a
    /// CircleCollider2D.
    /// </summary>
    public GameObject[] nodes;

    /// <summary>
    /// Needs five entries: updateShape reads skeleton[0] to skeleton[4].
    /// </summary>
    public GameObject[] skeleton;

    private GameObject[] outline;

    private GameObject end;

    private Vector3[] vertices3D;

    private Vector3[] target;

    public float limitAngle = LIMIT_ANGLE_NORMAL;



    public Character character;

	// Use this for initialization

	void Start()

    {

        // Beard settings and prefabs come from this character, so it must be assigned before any
        // other setup step.
        character = GameController.instance.character;

		// setting up the simulation, making each node a child of the world so they dont move with parent

		//  Zeroing their z position effectively places them at same depth as world

        for (int i = 0; i < nodes.Length; i++)

        {

            // Unparenting keeps the nodes from being dragged by the beard object, which is itself
            // moved to the character each frame.
            nodes[i].transform.parent = null;

            nodes[i].transform.position = new Vector3(nodes[i].transform.position.x, nodes[i].transform.position.y, 0);

        }

		 

		// attach the end 3d object to the beard end (.1)

        end = Instantiate(character.beardEnd);

        end.transform.parent = this.transform;



        // Two attachment vertices plus a left and right vertex for each of skeleton points 1 to 4:
        // 2 + 4*2 = 10.
        vertices3D = new Vector3[10];



        // Eight triangles of three indices each make a strip over the ten vertices.
        int[] t = new int[24];



        // Four segments per side; the first four are the left edge, the last four the right edge.
        outline = new GameObject[2 * 4];



        //setting up outline

        for (int i = 0; i < 4; i++)

        {

            outline[i] = Instantiate(character.beard_outline_left_pref) as GameObject;

            outline[i].transform.parent = transform;

        }

        for (int i = 4; i < 8; i++)

        {

            outline[i] = Instantiate(character.beard_outline_right_pref) as GameObject;

            outline[i].transform.parent = transform;

        }



        // setting up triangle indicies (draws the triangles that should join skeletons) (.2)

        t[0] = 0;

        // Each pair of triangles joins vertices 2k, 2k+1 to 2k+2, 2k+3, with the winding
        // alternating so the whole strip faces one way.
        t[1] = 1;

        t[2] = 2;



        t[3] = 2;

        t[4] = 1;

        t[5] = 3;



        t[6] = 2;

        t[7] = 3;

        t[8] = 4;



        t[9] = 4;

        t[10] = 3;

        t[11] = 5;



        t[12] = 4;

        t[13] = 5;

        t[14] = 6;



        t[15] = 6;

        t[16] = 5;

        t[17] = 7;



        t[18] = 6;

        t[19] = 7;

        t[20] = 8;



        t[21] = 8;

        t[22] = 7;

        t[23] = 9;

        

		// Then create the msh obj its necessary in order to draw the beard (.3)

        msh = new Mesh();

        // Vertices are still all zero here; they are filled each frame by updateShape.
        msh.vertices = vertices3D;

        msh.triangles = t;

        msh.RecalculateNormals();

        msh.RecalculateBounds();

		

		// Give the mesh a renderer, and a mesh filter. The filter wants the mesh, and will combine them in a mesh renderer

        gameObject.AddComponent(typeof(MeshRenderer));

        // AddComponent runs on every Start, so this object must not already carry a MeshRenderer
        // or MeshFilter.
        filter = gameObject.AddComponent(typeof(MeshFilter)) as MeshFilter;

        filter.mesh = msh;

 

        // setting up the material for drawing

        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();

        meshRenderer.material = character.beardMaterial;

        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        meshRenderer.receiveShadows = false;

        meshRenderer.useLightProbes = false;

        meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

    }



    private Mesh msh;

    private MeshFilter filter;



	// falls between (-pi and pi)

    private float minimumAngle(float a)

    {

        // Wraps by whole turns; for example 4 rad becomes 4 - 2*pi = -2.28 rad.
        while(a < -Mathf.PI)

        {

            a += (2 * Mathf.PI);

        }

        while (a > Mathf.PI)

        {

            a -= (2 * Mathf.PI);

        }

        return a;

    }



    private float clamp(float v)

    {

        if (v <= 0) return 0;

        return v;

    }



    /// <summary>
    /// Rebuilds the skeleton from the attachment point and the two physics nodes, then regenerates
    /// the mesh.
    /// </summary>
    public void updateSkeleton()

    {



		// Null safety check

        if (character == null) return;

        // vertices3D is set only in Start, so this skips frames before Start has run.
        if (vertices3D == null) return;



		// Simulation begins, resets skeleton 0's position to the attachment points (.11)

        skeleton[0].transform.position = new Vector3(character.beardAttachMiddle.transform.position.x, character.beardAttachMiddle.transform.position.y, 0);



		// Sets skeleton 2 & 4 to nodes 0 & 1 of the simulation (.12)

        skeleton[2].transform.position = new Vector3(nodes[0].transform.position.x, nodes[0].transform.position.y, 0);



        skeleton[4].transform.position = new Vector3(nodes[1].transform.position.x, nodes[1].transform.position.y, 0);



		// Sets skeleton 1 to the middle of 0 and 2 

        skeleton[1].transform.position = new Vector3((skeleton[0].transform.position.x + skeleton[2].transform.position.x)/2, (skeleton[0].transform.position.y + skeleton[2].transform.position.y) / 2,0);

		// Sets skeleton 3 to the middle of 2 and 4 (.13)

        skeleton[3].transform.position = new Vector3((skeleton[2].transform.position.x + skeleton[4].transform.position.x) / 2, (skeleton[2].transform.position.y + skeleton[4].transform.position.y) / 2, 0);



		// skeleton 2 moves halfway towards the closest point on the line between skeleton 1 and 3 (.14)

        Vector3 n = Shape.closestPointToLine(skeleton[2].transform.position, skeleton[1].transform.position, skeleton[3].transform.position);

        // Pulling the middle point halfway toward the line through its neighbours softens the bend
        // without fully straightening it.
        skeleton[2].transform.position +=  (n - skeleton[2].transform.position) / 2;

        // Vector additions above may carry z from the helper's result, so z is forced back to 0.
        skeleton[2].transform.position = new Vector3(skeleton[2].transform.position.x, skeleton[2].transform.position.y, 0);

        updateShape();

    }



    // Update is called once per frame

    public void Update()

    {

        // Physics runs before the beard object is moved, so the skeleton built below uses this
        // frame's node velocities.
        updatePhysics();

		// follows the character, one unit in front of it

        this.transform.position = new Vector3(character.transform.position.x, character.transform.position.y, character.transform.position.z - 1);



		// updates the skeleton and the beard's shape

        updateSkeleton();

    }



	// The physics ;)

    public void updatePhysics()

    {

		// Radius of the chain that holds the beard to the player (.2)

        float r = 1.4f;



		// Offset from the character's attachment point (.1)

        Vector2 diff = nodes[0].transform.position - character.beardAttachMiddle.transform.position;

        // The angle from the attachment point to the first node; the node is pulled to the circle
        // of radius r at that angle.
        float wantedAngle = (Mathf.Atan2(diff.y , diff.x));

        Vector3 targetPoint = character.beardAttachMiddle.transform.position + new Vector3(Mathf.Cos(wantedAngle) * r, Mathf.Sin(wantedAngle) * r, 0);



        // Rotates into the character's frame with a quarter turn, so 0 means hanging straight down
        // and +/-limitAngle are the clamp bounds.
        float realAngle = minimumAngle(wantedAngle + Mathf.PI*1/2 - character.transform.rotation.eulerAngles.z * Mathf.PI / 180);
        // The character's velocity is divided by this and passed to the node; 5 when clamped makes
        // the node follow more loosely.
        float massReducer = 1.5f;

		//target point is clamped to the limit angle when the beard swings too far (.3)
        if (realAngle > limitAngle)

        {

            // The clamped point lies on the same radius-r circle at exactly the limit angle on the
            // side that was crossed.
            targetPoint = character.beardAttachMiddle.transform.position +

                          new Vector3(Mathf.Cos(- character.transform.rotation.eulerAngles.z * Mathf.PI / 180 - limitAngle + Mathf.PI * 1 / 2) * r, 

                                       - Mathf.Sin(- character.transform.rotation.eulerAngles.z * Mathf.PI / 180 - limitAngle + Mathf.PI * 1 / 2) * r, 0);

            massReducer = 5;

        }

        else if (realAngle < -limitAngle)
        {

            targetPoint = character.beardAttachMiddle.transform.position +

                          new Vector3(Mathf.Cos(- character.transform.rotation.eulerAngles.z * Mathf.PI / 180 + limitAngle + Mathf.PI * 1 / 2) * r,

                                       - Mathf.Sin(- character.transform.rotation.eulerAngles.z * Mathf.PI / 180 + limitAngle + Mathf.PI * 1 / 2) * r, 0);

            massReducer = 5;

        }



        Vector2 move = new Vector2(targetPoint.x - nodes[0].transform.position.x, targetPoint.y - nodes[0].transform.position.y);

        // A gain of 50 closes the gap quickly: a 0.1-unit gap gives a 5 unit/s pull.
        nodes[0].GetComponent<Rigidbody2D>().velocity = move * 50 + character.GetComponent<Rigidbody2D>().velocity / massReducer;

        

		//applying angular velocity too (.4)

        float currentAngle = nodes[0].transform.rotation.eulerAngles.z * Mathf.PI / 180;

        float desiredAngle = wantedAngle + Mathf.PI * 1 / 2;



        // Shortest signed turn in degrees, so the node never spins the long way round; the
        // Rigidbody2D expects degrees per second.
        float amount = minimumAngle(desiredAngle - currentAngle) * 180 / Mathf.PI;



        nodes[0].GetComponent<Rigidbody2D>().angularVelocity = amount * 50;



        // if the distance is too high its gonna rubber band and at some point the colliders are gonna go crazy and kill the beard

        float currentDistance = (diff).magnitude + (new Vector2(nodes[1].transform.position.x - nodes[0].transform.position.x, nodes[1].transform.position.y - nodes[0].transform.position.y)).magnitude;



        // 3.4 is the largest allowed sum of attachment-to-node0 and node0-to-node1 distances
        // before the colliders are turned off so the chain can snap back through walls.
        if (currentDistance > 3.4f)

        {

            nodes[0].GetComponent<CircleCollider2D>().enabled = false;

            nodes[1].GetComponent<CircleCollider2D>().enabled = false;

        }

        else

        {



            nodes[0].GetComponent<CircleCollider2D>().enabled = true;

            nodes[1].GetComponent<CircleCollider2D>().enabled = true;



        }

    }



	// updates stuff at the end of physics (.5)

    public void updateShape()

    {

        // Vertices are stored relative to the character because the mesh's object sits on the
        // character each frame.
        Vector3 characterpos = new Vector3(character.transform.position.x, character.transform.position.y, 0);



		// Attachment points (.51)

        if (character.transform.localScale.x == 1)

        {

			// attachment point 0 gets an attachment point relative to left

            vertices3D[0] = new Vector3(character.beardAttachLeft.transform.position.x - characterpos.x, character.beardAttachLeft.transform.position.y - characterpos.y, 0);

            vertices3D[1] = new Vector3(character.beardAttachRight.transform.position.x - characterpos.x, character.beardAttachRight.transform.position.y - characterpos.y, 0);

        }

        else

        {

			// attachment point 1 gets attachment point relative to right

            vertices3D[1] = new Vector3(character.beardAttachRight.transform.position.x - characterpos.x, character.beardAttachRight.transform.position.y - characterpos.y, 0);

            vertices3D[0] = new Vector3(character.beardAttachLeft.transform.position.x - characterpos.x, character.beardAttachLeft.transform.position.y - characterpos.y, 0);

        }



        Vector3 last = Vector3.zero, last2 = Vector3.zero, current = Vector3.zero;



        // Each pass emits the left and right vertex for skeleton point i+1, giving vertices 2 to
        // 9.
        for(int i = 0; i<4; i++){



            Vector3 pos = skeleton[i].transform.position - characterpos;

            Vector3 pos1 = skeleton[i+1].transform.position - characterpos;

			// the node after next, as long as there is one

            if (i < 3)

            {

                // At i == 3 there is no skeleton[5], so last2 keeps the value from i == 2 and is
                // not used.
                last2 = skeleton[i + 2].transform.position - characterpos;

            }



			// Current direction tells you which way the next node is in relation to you (current direction) (.52)

            current = pos1 - pos;

            current.Normalize();



			// Toppology :D (.53)

            Vector3 topology = Vector3.zero;

        

			// if you havent reached the last 2, record last 2 and calculate an average direction from current to last2



            if (i < 3)

            {

                last = last2 - pos1;

                last.Normalize();

                // The average of the two segment normals gives a mitred edge so neighbouring quads
                // meet without gaps at bends.
                topology = (new Vector3(current.y, -current.x) + new Vector3(last.y, -last.x)) / 2;

            }

            else

            {

				// otherwise just use the normal of the current direction

                topology = new Vector3(current.y, -current.x);

            }



			// half width of the beard at this node (.55)

            float thicknessMeter = 0.7f;



            // Root and tip are a little narrower than the middle: half widths 0.6, 0.7, 0.7, 0.65.
            if (i == 0) thicknessMeter = 0.6f;

            if (i == 3) thicknessMeter = 0.65f;



			// set left and right of beard line based on node and thickness meter (.56)

            vertices3D[2 + (i * 2)] = skeleton[i+1].transform.position - characterpos + topology * thicknessMeter;

            vertices3D[2 + (i * 2) + 1] = skeleton[i+1].transform.position - characterpos - topology * thicknessMeter;

        }

        

        

        // Only vertices change; the triangles from Start still apply because the vertex count
        // stays 10.
        msh.vertices = vertices3D;



        int pairs = 0;



		// Gives width and position to the outline (.6)

        for (int t = 0; t <= 1; t++)

        {

            // t = 0 walks even vertices 0,2,4,6 to the next even one (left edge); t = 1 walks odd
            // ones (right edge), filling outline 0-7 in order.
            for (int line = t; line <= t + 6; line += 2)

            {

                Vector3 v1 = new Vector3(vertices3D[line].x, vertices3D[line].y, 1);

                Vector3 v2 = new Vector3(vertices3D[line + 2].x, vertices3D[line + 2].y, 1);



                Vector3 vn = v2 - v1;



                float angle = ((Mathf.Atan2(vn.y, vn.x) ) * 180 /Mathf.PI);

                outline[pairs].transform.localPosition = new Vector3(vertices3D[line].x, vertices3D[line].y, 1.5f);



                Vector3 currentScale = outline[pairs].transform.localScale;

                // The factor 11 maps segment length to sprite scale; a 0.5-unit edge gives y scale
                // 5.5.
                currentScale.y = vn.magnitude * 11;

                outline[pairs].transform.localScale = currentScale;



                // The sprite's length runs along its y axis, so 90 degrees is added to the edge
                // angle.
                Quaternion q = Quaternion.Euler(new Vector3(0, 0, angle + 90));

                outline[pairs].transform.localRotation = q;

                pairs++;

            }

        }

        // current still holds the direction of the last segment, skeleton 3 to 4, which orients
        // the tip.
        float meterr = Mathf.Atan2(current.y, current.x) * 180 / Mathf.PI;





		// Corrects end's local position and rotation (.7)

        end.transform.localPosition = new Vector3(skeleton[4].transform.localPosition.x, skeleton[4].transform.localPosition.y, 0.5f);

        Quaternion q1 = Quaternion.Euler(new Vector3(0, 0, meterr + 90));

        end.transform.localRotation = q1;

    }



    public void disable()

    {

        end.SetActive(false);

        gameObject.SetActive(false);

    }



    public void setVisible(bool v)

    {

        // end must have a SpriteRenderer, and each outline piece as well.
        end.GetComponent<SpriteRenderer>().enabled = v;

        GetComponent<MeshRenderer>().enabled = v;

        for (int i = 0; i < outline.Length; i++)

        {

            outline[i].GetComponent<SpriteRenderer>().enabled = v;

        }

    }

}
