/*
 * Shows one sprite renderer's GameObject at a time, stepping back and forth through the list
 * instead of wrapping. A countdown from SwapDuration runs down in FixedUpdate; when it runs out,
 * it resets, the index moves one step and bounces at either end, and only the renderer at the new
 * index is left active.
 */
using System.Collections.Generic;
using UnityEngine;

public class SimpleSpriteRendererSwapper : MonoBehaviour
{
    /// <summary>
    /// List of spriterenderers to shuffle
    /// </summary>
    public List<SpriteRenderer> SpriteRenderers;
    /// <summary>
    /// How long between swapping sprites
    /// </summary>
    public float SwapDuration;

    private int CurrentIndex;
    private int Direction;
    private float Timer;

    private void Start()
    {
        //index
        CurrentIndex = 0;
        Direction = 1;

        Timer = SwapDuration;
   
    }

    void FixedUpdate()
    {
        if(Timer <= 0f)
        {
            Timer = SwapDuration;

            // With three renderers the shown index goes 1, 2, 1, 0, 1; the first swap already
            // moves to 1, so index 0 is reached only by bouncing back.
            CurrentIndex += Direction;
            if(CurrentIndex <= 0)
            {
                CurrentIndex = 0;
                Direction = 1;
            }
            else if(CurrentIndex >= SpriteRenderers.Count-1)
            {
                CurrentIndex = SpriteRenderers.Count-1;
                Direction = -1;
            }
            

            for (int i = 0; i < SpriteRenderers.Count; i++)
            {
                if (i != CurrentIndex)
                {
                    SpriteRenderers[i].gameObject.SetActive(false);
                }
                else
                {
                    SpriteRenderers[i].gameObject.SetActive(true);
                }
            }
        }
        else
        {
            // Until the first swap, the renderers keep whatever active state they had in the
            // scene.
            Timer -= Time.deltaTime;

        }

    }
}
