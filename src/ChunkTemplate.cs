/*
 * Reads one level XML from Resources into shapes and free items, and registers the template with
 * GameController's pools. create sets the junction fields, calls load, derives the theme and then
 * adds the same object n times. load reads the difficulties and the bounds top first. It then
 * walks the root's children: each shape element becomes a SHAPE, and any other element becomes an
 * ITEM whose category is its element name. readItem and number are shared by shapes and free items
 * alike.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

/// <summary>
/// One level file (Resources/levels/&lt;fileName&gt;) read into chunk-local units: file values are
/// tenths with y counted up from the chunk's bottom, so x/10 and y/10 - top put y between 0 (top)
/// and -top (bottom).
/// </summary>
public class ChunkTemplate
{
	public enum JUNCTION
	{
		NONE,
		START,
		MIDDLE,
		LEFT,
		RIGHT,
		END_THEME_MIDDLE,
		END_THEME_LEFT
	};

	public struct ITEM
	{
		public string category;
		public string type;
		public Vector2 pos;
		public float rotation;
		public bool flippedX;
		public bool hard;
	};

	public class SHAPE
	{
		public List<Vector2> vertices = new List<Vector2>();
		public List<int> triangleIndexes;
		public List<int> contourIndexes;
		public string texture;
		public List<ITEM> attachedItems = new List<ITEM>();
	};

	public string fileName;
	public int difficulty1;
	public int difficulty2;
	public float top;
	public JUNCTION topJunction;
	public JUNCTION bottomJunction;
	public bool isJunction;
	public bool hasHiddenSpikes;
	public List<SHAPE> shapes = new List<SHAPE>();
	public List<ITEM> items = new List<ITEM>();

	/// <summary>
	/// Loads the template and adds it n times to GameController's list for its top junction. A theme
	/// of -1 is read from the name: "ch_t2_" is theme 1, "ch_t3_" theme 2, any other theme 0.
	/// </summary>
	public static ChunkTemplate create(string fileName, JUNCTION top, JUNCTION bottom, int theme, bool isJunction, int n)
	{
		ChunkTemplate t = new ChunkTemplate();
		t.fileName = fileName;
		t.topJunction = top;
		t.bottomJunction = bottom;
		t.isJunction = isJunction;
		t.load();

		if (theme == -1)
		{
			theme = fileName.StartsWith("ch_t2_") ? 1 : fileName.StartsWith("ch_t3_") ? 2 : 0;
		}
		GameController gc = GameController.instance;
		// For START and the two END junctions the field is only reassigned on each pass, so n
		// matters only for the MIDDLE list and the side list (LEFT, RIGHT and NONE). Each of those
		// lists then holds n references to this one object.
		for (int i = 0; i < n; i++)
		{
			if (top == JUNCTION.START) gc.chunkTemplateStart = t;
			else if (top == JUNCTION.END_THEME_MIDDLE) gc.chunkTemplateEndThemeMiddle = t;
			else if (top == JUNCTION.END_THEME_LEFT) gc.chunkTemplateEndThemeLeft = t;
			else if (top == JUNCTION.MIDDLE) gc.chunkTemplates[theme].chunkTemplatesMiddle.Add(t);
			else gc.chunkTemplates[theme].chunkTemplatesSide.Add(t);
		}
		return t;
	}

	void load()
	{
		TextAsset asset = (TextAsset)Resources.Load("levels/" + fileName, typeof(TextAsset));
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(asset.text);
		XmlElement level = doc.DocumentElement;
		// The cast truncates, so a d1 of "2.7" gives 2.
		difficulty1 = (int)number(level, "d1");
		difficulty2 = (int)number(level, "d2");
		// top has to be set before any vertex or item is read, because every position subtracts
		// it. For example, top="250" gives 25; a vertex at y="250" lands at 0 and one at y="0"
		// lands at -25.
		top = number(level["bounds"], "top") / 10;

		foreach (XmlNode node in level.ChildNodes)
		{
			XmlElement e = node as XmlElement;
			// Text and comment nodes are not elements and are skipped. bounds was already read
			// above.
			if (e == null || e.Name == "bounds") continue;
			if (e.Name != "shape")
			{
				items.Add(readItem(e));
				continue;
			}
			SHAPE shape = new SHAPE();
			shape.texture = e.GetAttribute("texture");
			foreach (XmlNode childNode in e.ChildNodes)
			{
				XmlElement child = childNode as XmlElement;
				if (child == null) continue;
				if (child.Name == "vertex")
				{
					shape.vertices.Add(new Vector2(number(child, "x") / 10, number(child, "y") / 10 - top));
				}
				else if (child.Name == "triangle")
				{
					// These lists stay null unless the shape has at least one triangle child (or
					// contour child for the list below). Indexes are appended in file order.
					if (shape.triangleIndexes == null) shape.triangleIndexes = new List<int>();
					shape.triangleIndexes.Add((int)number(child, "index"));
				}
				else if (child.Name == "contour")
				{
					if (shape.contourIndexes == null) shape.contourIndexes = new List<int>();
					shape.contourIndexes.Add((int)number(child, "index"));
				}
				else
				{
					// Attached items use the same chunk-local transform as free items, not one
					// relative to their shape.
					shape.attachedItems.Add(readItem(child));
				}
			}
			shapes.Add(shape);
		}
	}

	ITEM readItem(XmlElement e)
	{
		ITEM item = new ITEM();
		item.category = e.Name;
		item.type = e.GetAttribute("type");
		item.pos = new Vector2(number(e, "x") / 10, number(e, "y") / 10 - top);
		// Rotation is kept as written; unlike x and y, it is not divided by 10.
		item.rotation = number(e, "rotation");
		item.flippedX = e.GetAttribute("flip-horizontal") == "true";
		item.hard = e.GetAttribute("hard") == "true";
		// This is set for hidden spikes both free and attached to a shape.
		if (item.type == "spike-hidden") hasHiddenSpikes = true;
		return item;
	}

	/// <summary>
	/// An absent attribute reads as 0.
	/// </summary>
	static float number(XmlElement e, string name)
	{
		string s = e.GetAttribute(name);
		// An attribute that is present but empty also gives 0. The invariant culture makes "1.5"
		// parse the same under any locale, and text that is not a number throws FormatException.
		return s.Length == 0 ? 0 : float.Parse(s, CultureInfo.InvariantCulture);
	}
}
