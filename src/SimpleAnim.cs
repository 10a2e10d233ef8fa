/*
 * Plays a looping sprite-frame animation on the object's SpriteRenderer. Start picks one of the
 * serialized sprite arrays by matching animName against fixed strings, and FixedUpdate then shows
 * one frame per physics step, holding each sprite for frameRatio steps and running forward or
 * backward with wraparound. If animName matches none of the strings, frames keeps whatever was
 * assigned in the Inspector.
 */
using UnityEngine;

public class SimpleAnim : MonoBehaviour {

    public Sprite[] bigGearSprites;
    public Sprite[] smallGearSprites;
    public Sprite[] horiSmallGearSprites;
    public Sprite[] horiBigGearSprites;
    public Sprite[] BigStopperGearSprites;
    public Sprite[] smallStopperGearSprites;
    public Sprite[] bigCastShadowSprites;
    public Sprite[] smallCastShadowSprites;
    public Sprite[] vertBigCastShadowSprites;
    public Sprite[] vertSmallCastShadowSprites;
    public Sprite[] t3_pipe1Sprites;
    public Sprite[] t3_pipe2Sprites;
    public Sprite[] t3_rocks1Sprites;
    public Sprite[] t3_rocks2Sprites;
    public Sprite[] t3_water1Sprites;
    public Sprite[] t3_water2Sprites;

    SpriteRenderer spriteRenderer;

    public string animName;

    public Sprite[] frames;
    /// <summary>
    /// Tick counter, not a sprite index: it ranges from 0 to frames.Length * frameRatio - 1, and
    /// dividing it by frameRatio gives the sprite shown.
    /// </summary>
    int frame;
    /// <summary>
    /// Number of FixedUpdate ticks each sprite stays on screen; it is used as a divisor, so it must
    /// be at least 1.
    /// </summary>
    public int frameRatio = 1;
    public bool forward = true;

    // Use this for initialization
    void Start () {
        // The cast yields null if the object's renderer is not a SpriteRenderer.
        spriteRenderer = GetComponent<Renderer>() as SpriteRenderer;
        // Names must match exactly, including spaces and case, and the first match wins.
        if (animName == "big gear")
        {
            frames = bigGearSprites;
        }
        else if (animName == "small gear")
        {
            frames = smallGearSprites;
        }
        else if (animName == "hori small gear")
        {
            frames = horiSmallGearSprites;
        }
        else if (animName == "hori big gear")
        {
            frames = horiBigGearSprites;
        }
        else if (animName == "big stopper gear")
        {
            frames = BigStopperGearSprites;
        }
        else if (animName == "small stopper gear")
        {
            frames = smallStopperGearSprites;
        }
        else if (animName == "big cast shadow")
        {
            frames = bigCastShadowSprites;
        }
        else if (animName == "small cast shadow")
        {
            frames = smallCastShadowSprites;
        }
        else if (animName == "vert big cast shadow")
        {
            frames = vertBigCastShadowSprites;
        }
        else if (animName == "vert small cast shadow")
        {
            frames = vertSmallCastShadowSprites;
        }
        else if (animName == "t3_pipe1")
        {
            frames = t3_pipe1Sprites;
        }
        else if (animName == "t3_pipe2")
        {
            frames = t3_pipe2Sprites;
        }
        else if (animName == "t3_rocks1")
        {
            frames = t3_rocks1Sprites;
        }
        else if (animName == "t3_rocks2")
        {
            frames = t3_rocks2Sprites;
        }
        else if (animName == "t3_water1")
        {
            frames = t3_water1Sprites;
        }
        else if (animName == "t3_water2")
        {
            frames = t3_water2Sprites;
        }
    }

    void FixedUpdate () {
        // Example: with 4 frames and frameRatio 3, ticks 0 to 2 show frame 0, ticks 9 to 11 show
        // frame 3, and tick 12 wraps back to 0.
        spriteRenderer.sprite = frames[frame / frameRatio];
        if (forward)
        {
            frame += 1;
            // An equality test is enough here because frame starts at 0 and only steps by one, so
            // it reaches the bound exactly.
            if (frame == frames.Length * frameRatio)
            {
                frame = 0;
            }
        }
        else
        {
            frame -= 1;
            if (frame < 0)
            {
                // The backward wrap jumps to the last tick of the last frame, so that frame is
                // also held for frameRatio ticks.
                frame = frames.Length * frameRatio - 1;
            }
        }
    }
}
