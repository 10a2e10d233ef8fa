/*
 * Builds one vertical section of a level from a ChunkTemplate and can export it back to XML. The
 * static create sets the chunk's flags and template, then calls build, which makes one wall Shape
 * per template shape, places that shape's interior items and mirrors geometry when flipped. build
 * then hands the template's item list to continueBuild, which instantiates exterior, tile and flag
 * items either in one pass or three at a time on each FixedUpdate, running tile-proximity checks
 * once the last batch is placed. In the Windows or macOS editor with SAVE_MODE on, Start calls
 * saveChunk to write the live shape geometry plus the source file's items into a new XML file.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

public class Chunk: MonoBehaviour
{
	/// <summary>
	/// Copied from template.top in build. create subtracts it from GameController.currentChunkPos,
	/// and saveChunk scales it by 10 to offset every exported y coordinate.
	/// </summary>
	public float top;
	public float chunkYPos;
	/// <summary>
	/// When true, build and continueBuild mirror every position across x = 0, negate rotations,
	/// toggle item flips and swap left/right prefabs.
	/// </summary>
	public bool flipped = false;
	/// <summary>
	/// Local position of the character item, set each time continueBuild meets one, even if the
	/// character already exists.
	/// </summary>
	public Vector2 restartPos;
	
	/// <summary>
	/// Gate component of the last "gate" item built. It stays null if the template has none.
	/// </summary>
	public Gate gate;
	
	/// <summary>
	/// buildMode 0 means every item has been built, 1 means build the rest in one pass and 2 means
	/// build three items per FixedUpdate. buildCounter is the index in template.items where the
	/// next batch starts.
	/// </summary>
	bool lateStarted = false;
	int buildMode = 0;
	int buildCounter = 0;
	/// <summary>
	/// When false, template items and interior items flagged hard are skipped.
	/// </summary>
	public bool hard = false;
	
	public List<Shape> shapes = new List<Shape>();
	public List<Crusher> crushers = new List<Crusher>();
	public List<AttachedItem> attachedItems = new List<AttachedItem>();
	public List<Tile> tiles = new List<Tile>();
	
	public List<GameObject> chainObjects = new List<GameObject>();
	public int chunkScore = -1;
	
	
	public ChunkTemplate template;
	public string debugName;
	public int debugDifficulty;
	public float debugTargetDifficulty;
	
	/// <summary>
	/// Records where a "bouncing-spike-end" interior item sits and which shape it belongs to. build
	/// stores these in bouncingSpikesEnds and creates no object for them.
	/// </summary>
	public struct BOUNCING_SPIKE_END
	{
		public Vector2 pos;
		public Shape shape;
	};
	public List<BOUNCING_SPIKE_END> bouncingSpikesEnds = new List<BOUNCING_SPIKE_END>();
	
	void Start()
	{
		// Runs only inside the editor. Flipped chunks are never saved because their shapes hold
		// mirrored vertices, which would be written out mirrored.
		if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
		{
			if(GameController.instance.SAVE_MODE && !flipped)
			{
				saveChunk();
			}
		}
		// Set here rather than in create, so it is empty until Unity calls Start.
		debugName = template.fileName;
	}
	
	/// <summary>
	/// Rebuilds levels/&lt;fileName&gt;.xml as &lt;fileName&gt;_p.xml under Assets/Resources.
	/// Shapes are rewritten from the live Shape components, while non-shape items and each shape's
	/// interior children are copied from the source XML. The export pairs source shape elements
	/// with entries in shapes by order, so both must have the same order and count.
	/// </summary>
	void saveChunk()
	{
		Debug.Log("********* SAVED CHUNKED: " + template.fileName + "_p ********");
		
		List<XmlElement> nodes = new List<XmlElement>();
		List<List<XmlElement>> vNodes = new List<List<XmlElement>>();
		
		XmlDocument doc = new XmlDocument();
		TextAsset xmlTextAsset;
		string xmlResourcePath;
		
		// Resources.Load takes a path without extension, but the output path below needs ".xml"
		// explicitly.
		xmlResourcePath = "levels/" + template.fileName;

		float startTime = Time.realtimeSinceStartup;
		xmlTextAsset = (TextAsset)Resources.Load(xmlResourcePath, typeof(TextAsset));
		doc.LoadXml(xmlTextAsset.text);
		float endTime = Time.realtimeSinceStartup;
		float deltaTime = endTime - startTime;
		
		// Only the first <level> element is read. Its children other than shape and bounds go to
		// nodes. Each shape gets one list in vNodes holding just its <interior> children, indexed
		// by the shape's position among shape elements.
		XmlNodeList levelNodeList = doc.GetElementsByTagName("level");
		XmlNode levelNode = null;
		if(levelNodeList.Count > 0) levelNode = levelNodeList.Item(0);
		int i;
		if(levelNode != null)
		{
			i = 0;
			foreach (XmlElement itemNode in levelNode.ChildNodes)
			{
				if(itemNode.Name != "shape" && itemNode.Name != "bounds") nodes.Add(itemNode); // load interior items
				if(itemNode.Name == "shape")
				{
					vNodes.Add(new List<XmlElement>());
					foreach (XmlElement item2Node in itemNode)
					{
						if(item2Node.Name == "interior") vNodes[i].Add(item2Node); // load shape items
					}
					i++;
				}
			}
		}
		
		
		
		
		
		
		string path = "Assets/Resources/levels/" + template.fileName + "_p.xml";
	
		XmlDocument xmlDoc = new XmlDocument();
		XmlElement root = xmlDoc.CreateElement("level");
		root.SetAttribute("d1", template.difficulty1.ToString());
		root.SetAttribute("d2", template.difficulty2.ToString());
		xmlDoc.AppendChild(root);
		
		XmlElement boundsNode = xmlDoc.CreateElement("bounds");
		// Exported coordinates are in tenths of a unit and shifted up by the chunk's top. For
		// example, top 2 gives cY 20, and a vertex y of 0.4 on a shape at local y 0 becomes
		// Round(4 + 20) = 24.
		float cY = top * 10;
		boundsNode.SetAttribute("top", cY.ToString());
		root.AppendChild(boundsNode);
		
		int i2 = 0; // index pro shape s interior items
		int i3;
		for(i = 0; i < shapes.Count; i++)
		{
			XmlElement shapeNode = xmlDoc.CreateElement("shape");
			// Texture is derived from inflateAroundCenter, the same flag build sets from texture
			// == "rock1", so rock shapes round-trip as rock1 and all others are written as ice1.
			if(shapes[i].inflateAroundCenter) shapeNode.SetAttribute("texture", "rock1");
			else shapeNode.SetAttribute("texture", "ice1");
			
			float x = shapes[i].transform.localPosition.x;
			float y = shapes[i].transform.localPosition.y;
			
			for(int ii = 0; ii < shapes[i].vertices2D.Count; ii++)
			{
				XmlElement vertexNode = xmlDoc.CreateElement("vertex");
				// Vertices are stored relative to the shape, so the shape's local position is
				// added back first. For example, vertex x 1.23 on a shape at x 0.5 gives
				// Round(17.3) = 17.
				float vX = Mathf.Round((shapes[i].vertices2D[ii].x + x) * 10);
				float vY = Mathf.Round((shapes[i].vertices2D[ii].y + y) * 10 + cY);
				vertexNode.SetAttribute("x", vX.ToString());
				vertexNode.SetAttribute("y", vY.ToString());
				shapeNode.AppendChild(vertexNode);
			}
			
			for(int j = 0; j < shapes[i].indexes.Count; j++)
			{
				XmlElement triangleNode = xmlDoc.CreateElement("triangle");
				float index = shapes[i].indexes[j];
				triangleNode.SetAttribute("index", index.ToString());
				shapeNode.AppendChild(triangleNode);
			}
			
			// contours and contourIndexes are read as parallel lists at the same index j.
			for(int j = 0; j < shapes[i].contours.Count; j++)
			{
				XmlElement contourNode = xmlDoc.CreateElement("contour");
				float contourX = Mathf.Round((shapes[i].contours[j].x + x) * 10);
				float contourY = Mathf.Round((shapes[i].contours[j].y + y) * 10 + cY);
				float index = shapes[i].contourIndexes[j];
				contourNode.SetAttribute("x", contourX.ToString());
				contourNode.SetAttribute("y", contourY.ToString());
				contourNode.SetAttribute("index", index.ToString());
				shapeNode.AppendChild(contourNode);
			}
			
			
			// i2 advances with i, so live shape i receives the interior items of the i-th source
			// shape. Attributes other than type, x, y, id, rotation and flip-horizontal are not
			// copied.
			for(i3 = 0; i3 < vNodes[i2].Count; i3++)
			{
				string nodeName = vNodes[i2][i3].Name;
				XmlElement itemNode = xmlDoc.CreateElement(nodeName);
				itemNode.SetAttribute("type", vNodes[i2][i3].GetAttribute("type"));
				itemNode.SetAttribute("x", vNodes[i2][i3].GetAttribute("x"));
				itemNode.SetAttribute("y", vNodes[i2][i3].GetAttribute("y"));
				// XmlElement.GetAttribute returns an empty string for a missing attribute, so
				// optional attributes are written only when the source had them.
				if(vNodes[i2][i3].GetAttribute("id").Length > 0) itemNode.SetAttribute("id", vNodes[i2][i3].GetAttribute("id"));
				if(vNodes[i2][i3].GetAttribute("rotation").Length > 0) itemNode.SetAttribute("rotation", vNodes[i2][i3].GetAttribute("rotation"));
				if(vNodes[i2][i3].GetAttribute("flip-horizontal").Length > 0) itemNode.SetAttribute("flip-horizontal", vNodes[i2][i3].GetAttribute("flip-horizontal"));
				shapeNode.AppendChild(itemNode);
			}
			i2++;
			root.AppendChild(shapeNode);
		}
		
	
		// Because bounds is always appended, root is never self-closing, and its serialized form
		// ends with the eight characters "</level>".
		string xml = root.OuterXml;
		
		for(i = 0; i < nodes.Count; i++)
		{
			string node = nodes[i].OuterXml;
			// Each copied item's markup is spliced in just before the closing tag, so items follow
			// the shapes inside <level>. The string is reloaded into xmlDoc each time, so the
			// final Save writes the document with every item included.
			string s = xml.Insert(xml.Length - 8, node);
			xml = s;
			xmlDoc.LoadXml(s);
		}
		
		xmlDoc.Save(path);
	}
	
	/// <summary>
	/// flipped, hard and template must be set before build runs, since build reads all three. The
	/// difficulty shown for debugging is difficulty2 for hard chunks and difficulty1 otherwise.
	/// </summary>
	public static Chunk create(ChunkTemplate template, float yPos, bool _flipped, bool allAtOnce, bool _hard = false, float _debugTargetDifficulty = 1)
	{
		GameObject obj = new GameObject("chunk");
		Chunk ch = obj.AddComponent<Chunk>();
		ch.flipped = _flipped; 
		ch.hard = _hard;
		ch.template = template;
		ch.build(yPos, allAtOnce);
		
		// Lowers the controller's running position by this chunk's top after the chunk has been
		// built.
		GameController.instance.currentChunkPos -= ch.top;
		
		if(_hard) ch.debugDifficulty = ch.template.difficulty2;
		else ch.debugDifficulty = ch.template.difficulty1;
		ch.debugTargetDifficulty = _debugTargetDifficulty;
		
		return ch;
	}
	
	/// <summary>
	/// Places the chunk at (0, yPos, 0). For each template shape it creates a "shape" child on the
	/// Wall layer with a Shape component, places interior items, then builds the Shape's geometry.
	/// It then starts the item build and, outside SAVE_MODE, may add a score chain.
	/// </summary>
	void build(float yPos, bool allAtOnce = false)
	{
		chunkYPos = yPos;
		gameObject.transform.position = new Vector3(0, yPos, 0);
		
		top = template.top;
		
		for(int i = 0; i < template.shapes.Count; i++)
		{
			GameObject shapeObj = new GameObject("shape");
			shapeObj.layer = LayerMask.NameToLayer("Wall");
			shapeObj.transform.parent = gameObject.transform;
			shapeObj.AddComponent<Shape>();
			

			for(int j = 0; j < template.shapes[i].attachedItems.Count; j++)
			{
				if(template.shapes[i].attachedItems[j].category == "interior")
				{
					// This local flipped shadows the field inside this block: here it means the
					// item's own horizontal flip, and the chunk's flag is reached through
					// this.flipped.
					if(template.shapes[i].attachedItems[j].hard && !hard) continue;
					
					string type = template.shapes[i].attachedItems[j].type;
					float xPos = template.shapes[i].attachedItems[j].pos.x;
					float itemYPos = template.shapes[i].attachedItems[j].pos.y;
					float rotation = template.shapes[i].attachedItems[j].rotation;
					bool flipped = template.shapes[i].attachedItems[j].flippedX;
					
					if(this.flipped)
					{
						xPos = -xPos;
						flipped = !flipped;
						rotation = -rotation;
					}
					
					// Unrecognised interior types fall through every branch and create nothing.
					if(type == "spike")
					{						
						Spike.create(xPos, itemYPos, rotation, this, shapeObj.GetComponent<Shape>(), GameController.instance.spike_pref);
					}else
					if(type == "spike-hidden")
					{						
						HiddenSpike.create(xPos, itemYPos, rotation, this, shapeObj.GetComponent<Shape>());
					}else
					if(type == "bouncing-spike")
					{
						BouncingSpike.create(xPos, itemYPos, rotation, this, shapeObj.GetComponent<Shape>(), GameController.instance.bouncingSpike_pref);
					}else
					if(type == "bouncing-spike-end")
					{
						BOUNCING_SPIKE_END spikeEnd = new BOUNCING_SPIKE_END();
						spikeEnd.pos = new Vector2(xPos, itemYPos);
						spikeEnd.shape = shapeObj.GetComponent<Shape>();
						bouncingSpikesEnds.Add(spikeEnd);
					}else
					if(type == "button")
					{
						Button.create(xPos, itemYPos, rotation, flipped, this, shapeObj.GetComponent<Shape>());
					}else
					if(type == "link-end")
					{
						GameObject tmpObj = new GameObject();
						tmpObj.transform.parent = transform;
						tmpObj.transform.localPosition = new Vector3(xPos, itemYPos,0);
						tmpObj.AddComponent<Tile>();
						tmpObj.GetComponent<Tile>().init(this);
					}else
					if(type.StartsWith("chain"))
					{
						// The prefix plus one separator character is removed, leaving the number.
						// For example, "chain-3" leaves "3", and particle variant num - 1 = 2 is
						// used. The shackle and bone branches do the same with 8 and 5 characters.
						string numStr = type.Remove(0, 6);
						int num =int.Parse(numStr);
					
						GameObject obj = null;
						// Theme 0 uses chains and theme 1 uses back ropes, both set up as
						// LinkedChain. Theme 2 uses goop set up as GoopDrip and leaves obj null,
						// so the LinkedChain setup below is skipped. Other themes create nothing.
						if(GameController.instance.buildingTheme == 0) obj = Particles.getSharedInstance().addParticle(Particles.instance.chains, num-1, new Vector3(0,0,0), transform);
						if(GameController.instance.buildingTheme == 1) obj = Particles.getSharedInstance().addParticle(Particles.instance.backRopes, num-1, new Vector3(0,0,0), transform);
						if(GameController.instance.buildingTheme == 2)
						{
							GameObject goop = Particles.getSharedInstance().addParticle(Particles.instance.backGoops, num-1, new Vector3(0,0,0), transform);
							if(goop != null)
							{
								goop.GetComponent<GoopDrip>().init(this, new Vector3(xPos, itemYPos,3), shapeObj.GetComponent<Shape>());
							}
						}
						
						if(obj != null)
						{
							obj.GetComponent<LinkedChain>().init(this, new Vector3(xPos, itemYPos, 3), shapeObj.GetComponent<Shape>());
						}
					}else
					if(type.StartsWith("shackle"))
					{
						string numStr = type.Remove(0, 8);
						int num =int.Parse(numStr);
					
						GameObject obj = null;
						if(GameController.instance.buildingTheme == 0) obj = Particles.getSharedInstance().addParticle(Particles.instance.shackles, num-1, new Vector3(0,0,0), transform);
						if(GameController.instance.buildingTheme == 1) obj = Particles.getSharedInstance().addParticle(Particles.instance.topRopes, num-1, new Vector3(0,0,0), transform);
						if(GameController.instance.buildingTheme == 2)
						{
							GameObject goop = Particles.getSharedInstance().addParticle(Particles.instance.topGoops, num-1, new Vector3(0,0,0), transform);
							if(goop != null)
							{
								// Shackle items use z -5, while chain items use z 3, so the two
								// sit at different depths.
								goop.GetComponent<GoopDrip>().init(this, new Vector3(xPos, itemYPos,-5), shapeObj.GetComponent<Shape>());
							}
						}
						
						if(obj != null)
						{
							obj.GetComponent<LinkedChain>().init(this, new Vector3(xPos, itemYPos, -5), shapeObj.GetComponent<Shape>());
						}
					}else
					if(type.StartsWith("bone") && GameController.instance.buildingTheme == 3)
					{
						string numStr = type.Remove(0, 5);
						int num = int.Parse(numStr)-1;

						AttachedItem att = AttachedItem.create(xPos,itemYPos, 0, this, shapeObj.GetComponent<Shape>(), GameController.instance.bone_pref[num], false);
						att.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, rotation));
						if(flipped)
						{
							Vector3 vec = att.transform.localScale;
							vec.x *= -1;
							att.transform.localScale = vec;
						}
					}
					
				}
			}
			
			// Past the interior loop, flipped is the chunk's field again. The template's vertex
			// list is copied, so the mirroring below never changes the shared template.
			List<Vector2> vertices = new List<Vector2>(template.shapes[i].vertices);
			if(template.shapes[i].triangleIndexes == null)
			{
				// Mirroring x reverses a polygon's winding, so reversing the unflipped list and
				// mirroring the flipped list give vertex orders of the same winding.
				if(!flipped) vertices.Reverse();
				else
				{
					for(int j = 0; j < vertices.Count; j++)
					{
						vertices[j] = new Vector2(-vertices[j].x, vertices[j].y);
					}
				}
				shapeObj.GetComponent<Shape>().create(vertices, this, template.shapes[i].texture == "rock1", template.shapes[i].texture != "spikes1");
			}else{
				List<int> triangleIndexes = new List<int>(template.shapes[i].triangleIndexes);
				List<int> contourIndexes = new List<int>(template.shapes[i].contourIndexes);
				
				if(flipped)
				{
					// Swapping the second and third index of each triangle undoes the winding
					// reversal caused by mirroring. For example, (0,1,2) becomes (0,2,1). The
					// Count - 2 bound stops the loop before any incomplete trailing triple.
					for(int j = 0; j < triangleIndexes.Count-2; j+=3)
					{
						int a = triangleIndexes[j+1];
						triangleIndexes[j+1] = triangleIndexes[j+2];
						triangleIndexes[j+2] = a;
					}
					contourIndexes.Reverse();
					for(int j = 0; j < vertices.Count; j++)
					{
						vertices[j] = new Vector2(-vertices[j].x, vertices[j].y);
					}
				}
				shapeObj.GetComponent<Shape>().create(vertices, triangleIndexes, contourIndexes, this, template.shapes[i].texture == "rock1");
			}
			shapes.Add(shapeObj.GetComponent<Shape>());
		}
		
		// The first batch is built right away. With allAtOnce false, buildMode stays 2 and
		// FixedUpdate builds the rest.
		if(allAtOnce) buildMode = 1;
		else buildMode = 2;
		
		continueBuild();
		
		Particles.getSharedInstance();
		
		if(!GameController.instance.SAVE_MODE)
		{
			if(!template.isJunction)
			{
				// Score chains are added only to non-junction chunks whose top junction is not
				// NONE, END_THEME_MIDDLE or END_THEME_LEFT. MIDDLE uses variant 0 at x -12.3. LEFT
				// and RIGHT use variant 1, and their x positions -12.3 and 6.9 swap when the chunk
				// is flipped.
				if(template.topJunction != ChunkTemplate.JUNCTION.NONE && template.topJunction != ChunkTemplate.JUNCTION.END_THEME_MIDDLE && template.topJunction != ChunkTemplate.JUNCTION.END_THEME_LEFT)
				{
					if(template.topJunction == ChunkTemplate.JUNCTION.MIDDLE)
					{
						GameObject obj = Particles.getSharedInstance().addParticle(Particles.instance.scoreChains, 0, new Vector3(0,0,0), transform);
						if(obj != null)
						{
							obj.GetComponent<LinkedChain>().init(this, new Vector3(-12.3f,-1.85f,3), null);
						}
					}else
					{
						GameObject obj = Particles.getSharedInstance().addParticle(Particles.instance.scoreChains, 1, new Vector3(0,0,0), transform);
						if(obj != null)
						{
							if(template.topJunction == ChunkTemplate.JUNCTION.LEFT) 
							{
								if(!flipped) obj.GetComponent<LinkedChain>().init(this, new Vector3(-12.3f,-1.85f,3), null);
								else obj.GetComponent<LinkedChain>().init(this, new Vector3(6.9f,-1.85f,3), null);
							}
							if(template.topJunction == ChunkTemplate.JUNCTION.RIGHT) 
							{
								if(!flipped) obj.GetComponent<LinkedChain>().init(this, new Vector3(6.9f,-1.85f,3), null);
								else obj.GetComponent<LinkedChain>().init(this, new Vector3(-12.3f,-1.85f,3), null);
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Builds template.items from buildCounter up to buildCounter + 3, or to the end in mode 1, and
	/// clamps to the item count, which also sets buildMode 0. For example, with 7 items built
	/// incrementally, build places items 0–2, the first FixedUpdate places 3–5, and the next clamps
	/// 9 to 7, places item 6 and finishes.
	/// </summary>
	void continueBuild()
	{
		int toBuild = buildCounter + 3;
		if(buildMode == 1) toBuild = 10000;
		if(toBuild >= template.items.Count)
		{
			toBuild = template.items.Count;
			buildMode = 0;
		}
		
		for(int i = buildCounter; i < toBuild; i++)
		{
			ChunkTemplate.ITEM item = template.items[i];
			// Only exterior, tile and flag items are built here. Items of other categories, and
			// hard items skipped on normal chunks, still count toward the three per batch.
			if(item.category == "exterior" || item.category == "tile" || item.category == "flag")
			{
				if(template.items[i].hard && !hard) continue;
				
				float xPos = template.items[i].pos.x;
				float yPos = template.items[i].pos.y;
				float rotation = template.items[i].rotation;
				bool flippedX = template.items[i].flippedX;
				
				if(flipped)
				{
					xPos = -xPos;
					flippedX = !flippedX;
					rotation = -rotation;
				}
				
				if(item.type == "mine")
				{
					GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.mine_pref);
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(xPos, yPos, 0);
				}else 
				if(item.type.StartsWith("appearing-spike-"))
				{
					// The sync type is the last character of the name parsed as a number, so only
					// single-digit values are supported.
					int sync = System.Int32.Parse(item.type.Substring(item.type.Length-1));
					GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.appearing_spike_pref);
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(xPos, yPos, 1);
					obj.GetComponent<AppearingSpike>().syncType = sync;
				}else 
				if(item.type == "gem")
				{
					// Random.Range on floats returns a value in [0, 2.5], so r <= 1 spawns the gem
					// about 40% of the time. "gem-for-sure" always spawns it.
					float r = UnityEngine.Random.Range(0,2.5f);
					if(r <= 1)
					{
						GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.gem_pref);
						obj.transform.parent = transform;
						obj.transform.localPosition = new Vector3(xPos, yPos, 1);
					}
				}else 
				if(item.type == "gem-for-sure")
				{
						GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.gem_pref);
						obj.transform.parent = transform;
						obj.transform.localPosition = new Vector3(xPos, yPos, 1);
				}else
				if(item.type == "jumppad")
				{
					GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.jumppad_pref);
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(xPos, yPos, 1);
					obj.transform.localRotation = Quaternion.Euler(new Vector3(0,0,rotation));
				}else
				if(item.type == "pot")
				{
					GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.pot_pref);
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(xPos, yPos,-2);
					obj.transform.localRotation = Quaternion.Euler(new Vector3(0,0,rotation));
				}else 
				if(item.type == "pot-random")
				{
					GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.pot_pref);
					obj.GetComponent<Pot>().randomContent = true;
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(xPos, yPos, -2);
					obj.transform.localRotation = Quaternion.Euler(new Vector3(0,0,rotation));
				}else 
				if(item.type == "pot-gem")
				{
					GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.pot_pref);
					obj.GetComponent<Pot>().hasGem = true;
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(xPos, yPos, -2);
					obj.transform.localRotation = Quaternion.Euler(new Vector3(0,0,rotation));
				}else 
				if(item.type == "chest")
				{
					GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.chest_pref);
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(xPos, yPos, 1);
					obj.transform.localRotation = Quaternion.Euler(new Vector3(0,0,rotation));
				}else
				if(item.type == "chest-random")
				{
					GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.chest_pref);
					obj.GetComponent<Chest>().randomContent = true;
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(xPos, yPos, 1);
					obj.transform.localRotation = Quaternion.Euler(new Vector3(0,0,rotation));
				}else
				if(item.type == "chest-gem")
				{
					GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.chest_pref);
					obj.GetComponent<Chest>().hasGem = true;
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(xPos, yPos, 1);
					obj.transform.localRotation = Quaternion.Euler(new Vector3(0,0,rotation));
				}else
				if(item.type == "character")
				{
					// Only the first character item spawns the character, its cage and, for theme
					// 0, a lamp. Later chunks only update restartPos.
					if(GameController.instance.character == null)
					{
						// xPos was already negated above for flipped chunks, so this second
						// negation restores the template's own x for both the character and
						// restartPos.
						if(flipped) xPos = -xPos;
						
						GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.character_pref);
						obj.transform.parent = transform;
						obj.transform.localPosition = new Vector3(xPos, yPos, 0);
						GameController.instance.character = obj.GetComponent<Character>();
						
						// The character is parented only to turn its local position into a world
						// position, then detached so it no longer moves or deactivates with this
						// chunk. The cage stays a child, placed at the character's world position.
						obj.transform.parent = null;
						
						obj = (GameObject)GameObject.Instantiate(GameController.instance.cage_pref);
						obj.transform.parent = transform;
						obj.transform.position = GameController.instance.character.transform.position;
						GameController.instance.cage = obj.GetComponent<Cage>();
						
						
						if(GameController.instance.theme == 0)
						{
							obj = (GameObject)GameObject.Instantiate(GameController.instance.lamp_pref);
							obj.transform.parent = transform;
							obj.transform.localPosition = new Vector3(-5.24f, -7.5f, 4);
						}
					}
					restartPos = new Vector2(xPos, yPos);
				}else
				if(item.category == "tile")
				{
					
					if(item.type == "funnel-left-start")
					{
						GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.funnel_left_start_pref);
						obj.transform.parent = transform;
						obj.transform.localPosition = new Vector3(xPos, yPos, -3);
						if(flippedX)
						{
							Vector3 vec = obj.transform.localScale;
							vec.x *= -1;
							obj.transform.localScale = vec;
						}
					}else 
					if(item.type == "funnel-right-start")
					{
						GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.funnel_right_start_pref);
						obj.transform.parent = transform;
						obj.transform.localPosition = new Vector3(xPos, yPos, -3);
						if(flippedX)
						{
							Vector3 vec = obj.transform.localScale;
							vec.x *= -1;
							obj.transform.localScale = vec;
						}
					}else
					if(item.type == "funnel-left-end")
					{
						GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.funnel_left_end_pref);
						obj.transform.parent = transform;
						obj.transform.localPosition = new Vector3(xPos, yPos, -3);
						if(flippedX)
						{
							Vector3 vec = obj.transform.localScale;
							vec.x *= -1;
							obj.transform.localScale = vec;
						}
					}else
					if(item.type == "funnel-right-end")
					{
						GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.funnel_right_end_pref);
						obj.transform.parent = transform;
						obj.transform.localPosition = new Vector3(xPos, yPos, -3);
						if(flippedX)
						{
							Vector3 vec = obj.transform.localScale;
							vec.x *= -1;
							obj.transform.localScale = vec;
						}
					}else
					if(item.type == "funnel-middle")
					{
						GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.funnel_middle_pref);
						obj.transform.parent = transform;
						obj.transform.localPosition = new Vector3(xPos, yPos, -3);
						if(flippedX)
						{
							Vector3 vec = obj.transform.localScale;
							vec.x *= -1;
							obj.transform.localScale = vec;
						}
					}else
					if(item.type == "pipe-entry")
					{
						GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.pipe_entry_pref);
						obj.transform.parent = transform;
						obj.transform.localPosition = new Vector3(xPos, yPos, -3);
					}else
					if(item.type == "pipe-middle")
					{
						GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.pipe_middle_pref);
						obj.transform.parent = transform;
						obj.transform.localPosition = new Vector3(xPos, yPos, -3);
					}else
					if(item.type == "pipe-exit")
					{
						GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.pipe_exit_pref);
						obj.transform.parent = transform;
						obj.transform.localPosition = new Vector3(xPos, yPos, -3);
					}else
					{	
						// Any other tile type is read as a four-character prefix followed by a
						// number, and the number is shifted up by one. For example, "tile7"
						// indexes tilePrefabs[8] and tileSprites_new[8]. A null prefab entry
						// builds nothing.
						string numStr = item.type.Remove(0, 4);
						int num =int.Parse(numStr);
						num++;
						GameObject pref = GameController.instance.tilePrefabs[num];
						if(pref != null){
							GameObject obj = (GameObject)GameObject.Instantiate(pref);
							obj.transform.parent = transform;
							obj.transform.localPosition = new Vector3(xPos, yPos, 0);
							if(flippedX)
							{
								Vector3 vec = obj.transform.localScale;
								vec.x *= -1;
								obj.transform.localScale = vec;
							}
							obj.transform.localRotation = Quaternion.Euler(new Vector3(0,0,rotation));
							obj.GetComponent<SpriteRenderer>().sprite = GameController.instance.tileSprites_new[num];
							
						}
					}
				}else
				if(item.type == "crusher-left" || item.type == "crusher-right") 
				{
					
					GameObject obj;
					// The left and right prefabs swap when the chunk is flipped, so a mirrored
					// crusher still faces into the mirrored level. The deadly crusher and vent
					// branches follow the same rule.
					if(item.type == "crusher-left")
					{
						if(!flipped) obj = (GameObject)GameObject.Instantiate(GameController.instance.crusherLeft_pref); 
						else obj = (GameObject)GameObject.Instantiate(GameController.instance.crusherRight_pref);
					}else
					{
						if(flipped) obj = (GameObject)GameObject.Instantiate(GameController.instance.crusherLeft_pref); 
						else obj = (GameObject)GameObject.Instantiate(GameController.instance.crusherRight_pref);
					}
					
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(xPos, yPos, 0);
					obj.GetComponent<Crusher>().chunk = this;
					
				}else
				if(item.type == "deadly-crusher-left" || item.type == "deadly-crusher-right") 
				{
					
					GameObject obj;
					if(item.type == "deadly-crusher-left")
					{
						if(!flipped) obj = (GameObject)GameObject.Instantiate(GameController.instance.deadlyCrusherLeft_pref); 
						else obj = (GameObject)GameObject.Instantiate(GameController.instance.deadlyCrusherRight_pref);
					}else
					{
						if(!flipped) obj = (GameObject)GameObject.Instantiate(GameController.instance.deadlyCrusherRight_pref); 
						else obj = (GameObject)GameObject.Instantiate(GameController.instance.deadlyCrusherLeft_pref);
					}
					
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(xPos, yPos, 0);
					obj.GetComponent<Crusher>().chunk = this;
					
				}else
				if(item.type == "crusher-vent-left" || item.type == "crusher-vent-right")
				{
					
					GameObject obj;
					if(!flipped && item.type == "crusher-vent-left" || flipped && item.type == "crusher-vent-right") obj = (GameObject)GameObject.Instantiate(GameController.instance.crusherVentLeft_pref); 
					else obj = (GameObject)GameObject.Instantiate(GameController.instance.crusherVentRight_pref);
					
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(xPos, yPos, -3);
					obj.GetComponent<Tile>().init(this, 1.4f, 6.4f);
				}else
				if(item.type == "gate-opening")
				{
					GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.gateOpening_pref);
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(xPos, yPos, -3);
					obj.GetComponent<Tile>().init(this, 1.1f, 6.4f);
					if(flippedX)
					{
						Vector3 vec = obj.transform.localScale;
						vec.x *= -1;
						obj.transform.localScale = vec;
					}
				}else
				if(item.type == "gate")
				{
					GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.gate_pref);
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(xPos, yPos, 0);
					gate = obj.GetComponent<Gate>();
					if(flippedX)
					{
						Vector3 vec = obj.transform.localScale;
						vec.x *= -1;
						obj.transform.localScale = vec;
					}
				}else
				if(item.type == "gem-dispenser")
				{
					GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.gemDispenser_pref);
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(xPos, yPos, 0);
				}else
				if(item.type == "spikeball")
				{
					
					GameObject obj = (GameObject)GameObject.Instantiate(GameController.instance.spikeBall1_pref);
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(xPos, yPos, 1.5f);
					
					obj.GetComponent<SpikeBall>().ball.GetComponent<SpikeBallBall>().chunk = this;
				}
			}
		}
		
		// Once buildMode reaches 0, every shape checks tile proximity exactly once, after the
		// final batch, so all items already exist when it runs.
		buildCounter = toBuild;
		
		if(buildMode == 0)
		{
			// check tiles proximity
			for(int i = 0; i < shapes.Count; i++) shapes[i].checkTilesProximity();
		}
	}

	void FixedUpdate()
	{

		if(!lateStarted) 
		{
			lateStarted = true;
		}
		
		// Drives the incremental build one batch per physics step until continueBuild sets
		// buildMode to 0.
		if(buildMode > 0) continueBuild();
	}
	
	/// <summary>
	/// Each shape is switched off before the GameObject is deactivated. An inactive object gets no
	/// FixedUpdate, so an unfinished incremental build also stops.
	/// </summary>
	public void switchOff()
	{
		for(int i = 0; i < shapes.Count; i++) shapes[i].switchOff();
		gameObject.SetActive(false);
	}
}
