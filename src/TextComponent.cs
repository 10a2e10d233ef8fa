/*
 * Renders a string as a row of sprite glyphs, one child object per character. setStringValue
 * builds a character-to-glyph table on first use from the fixed character list and numberSprites,
 * and destroys the previous glyph children. It then lays new ones out left to right using each
 * sprite's width plus regularGap, with spaceGap for spaces and a lowered baseline for '.' and ','.
 * Characters absent from the list, such as lowercase letters, are skipped, and only CENTER
 * alignment shifts the row. The remaining methods act on the current glyph children.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class TextComponent : MonoBehaviour {

	public Sprite[] numberSprites;
	protected List<GameObject> digits = new List<GameObject>();
	public GameObject digitPrefab;
	public float labelSize 	   		= 20; 			//number fo pixel depends on the size of the video

	public Color color = new Color(1, 1, 1, 1);
	public ALIGN align;

	string stringValue = string.Empty;
	public  enum ALIGN{CENTER,LEFT,RIGHT};

	/// <summary>
	/// A character's position in this array is its index into numberSprites, so sprites must be
	/// assigned in the same order.
	/// </summary>
	char[] characters = new char[]{'0','1','2','3','4','5','6','7','8','9','A','B','C','D','E','F','G','H','I','J','K',
									'L','M','N','O','P','Q','R','S','T','U','V','W','X','Y','Z','.',',','/','£','$','€','¥'};

	/// <summary>
	/// Filled once by setIndexes; size is the sprite's width in world units, or 0 when there is no
	/// sprite.
	/// </summary>
	public Dictionary<char,InfoChar>indexes = new Dictionary<char, InfoChar>();

	public struct InfoChar
	{
		public int index;
		public float size;
	}
	public float spaceGap = 0.6f;
	public float regularGap;

	float totalSize;

    void Start()
    {
    }

	void setIndexes()
	{
		// Runs only on the first call, so later changes to numberSprites do not update glyph
		// widths.
		if(indexes.Count > 0)
		{
			return;
		}

		for(int i =0 ;i < characters.Length; i ++)
		{
			InfoChar info = new InfoChar();
			info.index = i;
			info.size = 0;
		    if(i < numberSprites.Length)
		    {
		    	if(numberSprites[i] != null) //some charactercters do not have a sprite assigned the array
		    	{
					info.size = numberSprites[i].bounds.size.x;
		    	}
		    }
			
			indexes.Add(characters[i],info);
		}
	}

	public void setStringValue(String v)
	{
		setIndexes();

		stringValue = v;
		for(int i =0; i < digits.Count; i ++)
		{
            // This was causing a weird sprite to appear due to an issue with destroy:
            // the sprite renderer is not destroyed straight away so will stay in the top left of the screen
            digits[i].GetComponent<Renderer>().enabled = false;
			Destroy(digits[i]);
		}
		digits.Clear();

		float currentPos = 0f;
		float yOffset = 0;
		totalSize = 0;
		int digitCount = 0;
		// Example: with regularGap 0.1 and glyph widths of 1, "1 2" places '1' at 0, then the
		// space moves the position to 1.7, where '2' is placed; totalSize ends as 2.8 - 0.1 = 2.7.
		for(int i =0 ;i < v.Length ; i ++)
		{
			char ch = v[i];
			if(ch == ' ')
			{
				currentPos += spaceGap;
				totalSize += spaceGap;
				continue;
			}
		
			yOffset = 0;
			if(ch == '.')
			{
				yOffset = -0.6f;
			}else if(ch == ','){
				yOffset = -0.7f;
			}

            // Unknown characters create no child and take no space.
            if (!indexes.ContainsKey(ch))
            {
                continue;
            }
			int digit 	= indexes[ch].index;

			GameObject go = Instantiate(digitPrefab)as GameObject;
			go.transform.rotation = gameObject.transform.rotation;

			go.transform.parent = gameObject.transform;
			digits.Add(go);
			// digitCount counts only created glyphs, so it always indexes the glyph just added.
			SpriteRenderer rndr = digits[digitCount].GetComponent<Renderer>() as SpriteRenderer;
			// Characters past the end of numberSprites get no sprite but still advance by
			// regularGap.
			rndr.sprite = digit < numberSprites.Length ? numberSprites[digit] : null;
			rndr.enabled = true;
			rndr.color = color;
			digits[digitCount].transform.localPosition = new Vector2(currentPos, yOffset);
			currentPos += indexes[ch].size + regularGap;
			totalSize  += indexes[ch].size + regularGap;
			// Copies this object's sorting layer and order so glyphs draw at the same depth; this
			// object needs its own SpriteRenderer.
			digits[digitCount].GetComponent<SpriteRenderer>().sortingLayerID = GetComponent<SpriteRenderer>().sortingLayerID;
			digits[digitCount].GetComponent<SpriteRenderer>().sortingOrder = GetComponent<SpriteRenderer>().sortingOrder;
			digitCount += 1;
		}
		// Removes the gap after the last glyph; a string with no glyphs or spaces leaves totalSize
		// at -regularGap.
		totalSize -= regularGap;

		if(align == ALIGN.CENTER)
		{
			for(int i = 0 ;i < digits.Count ;i++)
			{
				// Shifts the glyphs so the row's midpoint sits at the object's origin.
				digits[i].transform.localPosition += new Vector3(-totalSize/2,0,0);	
			}
		}
		setScale(1);//because game object is scaled
	}

	 public float getTotalSize()
	{
		return totalSize;
	}

	/// <summary>
	/// Counts rendered glyphs, which excludes spaces and skipped characters; getLength counts the
	/// raw string.
	/// </summary>
	public int getLengthValue()
	{
		return digits.Count;
	}

	public int getLength()
	{
		return stringValue.Length;
	}

	public string getStringValue()
	{
		return stringValue;
	}

	public void setVisible(bool v)
	{
		for(int i =0 ; i < digits.Count;i ++)
		{
			digits[i].gameObject.SetActive(v);
		}
	}

	/// <summary>
	/// Writes the scale to this object and to each glyph; with no glyphs nothing changes.
	/// </summary>
	public void setScale(float s)
	{
		for(int i = 0 ;i < digits.Count ;i ++)
		{
			Vector3 scale 	= digits[i].transform.localScale;
			scale.x = s;
			scale.y = s;
            transform.localScale = scale;//altered as this fixed a painfully strange bug when going into the collect sprites from the progress
            digits[i].transform.localScale 	= scale;
		}
	}

	/// <summary>
	/// Scales only this object and leaves the glyph scales unchanged.
	/// </summary>
	public void setScale2(float f)
	{
		Vector3 scale 	= transform.localScale;
		scale.x = f;
		scale.y = f;
		transform.localScale = scale;
	}

	public void setTint(Color color)
	{
		for(int i = 0 ;i < digits.Count ;i ++)
		{
			// The tint is lost on the next setStringValue, which colors the new glyphs with the
			// color field.
			digits[i].GetComponent<SpriteRenderer>().color = color;
		}
	}

	public void setTintIntensity(float intensity)
	{
		for(int i = 0 ;i < digits.Count ;i ++)
		{
			// Reading material gives each renderer its own material instance, and the shader must
			// have an _Intensity property.
			digits[i].GetComponent<SpriteRenderer>().material.SetFloat("_Intensity",intensity);
		}
	}

	public void assignMaterial(Material material)
	{
		for(int i = 0 ;i < digits.Count ;i ++)
		{
			// Glyphs created by a later setStringValue keep digitPrefab's material.
			digits[i].GetComponent<SpriteRenderer>().material = material;
		}
	}
}
