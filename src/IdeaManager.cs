/*
 * Shows Arthur's thought bubbles: SetIdeaBubble displays the icons of a whole idea and
 * SetStepBubble the icon of one step. Each schedules FadeOutIdeaBubble to clear the world-space
 * bubble later.
 */
using UnityEngine;
using UnityEngine.UI;

public class IdeaManager : MonoBehaviour
{
    [SerializeField]
    private Sprite[] ideaBubbles; // Sprites
    [SerializeField]
    private SpriteRenderer ideaBubbleRenderer; // Sprite Renderer
    [SerializeField]
    private SpriteRenderer[] secondaryBubbleRenderer; // Sprite Renderer
    [SerializeField]
    private Image[] secondaryBubbleImages; // UI Images for win/game-over panels

    public static IdeaManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    public void SetStepBubble(Sprite ideaSprite)
    {
        // Step bubbles always use the first frame, with one icon in the first slot; the fade is
        // rescheduled to 2 seconds from now.
        ideaBubbleRenderer.sprite = ideaBubbles[0];
        secondaryBubbleRenderer[0].sprite = ideaSprite;
        CancelInvoke(nameof(FadeOutIdeaBubble));
        Invoke(nameof(FadeOutIdeaBubble), 2f);
    }

    public void SetIdeaBubble(Sprite[] ideaSprites)
    {
        // The frame is picked by icon count: three icons use ideaBubbles[2].
        Sprite ideaBubbleSprite = ideaBubbles[ideaSprites.Length-1];
        ideaBubbleRenderer.sprite = ideaBubbleSprite;

        for (int i = 0; i < secondaryBubbleRenderer.Length; i++)
        {
            // Renderers and UI images share the same index, so slots beyond the icon count are
            // emptied in both.
            if (i < ideaSprites.Length)
            {
                secondaryBubbleRenderer[i].sprite = ideaSprites[i];
                secondaryBubbleImages[i].sprite = ideaSprites[i];
            }
            else
            {
                secondaryBubbleRenderer[i].sprite = null;
                secondaryBubbleImages[i].sprite = null;
            }
        }
        // CancelInvoke leaves only one pending fade and restarts its 4-second timer.
        CancelInvoke(nameof(FadeOutIdeaBubble));
        Invoke(nameof(FadeOutIdeaBubble), 4f);
    }

    private void FadeOutIdeaBubble()
    {
        // Only the world renderers are cleared; the UI images keep the idea's icons for the win
        // and game-over panels.
        ideaBubbleRenderer.sprite = null;
        foreach (var renderer in secondaryBubbleRenderer)
        {
            renderer.sprite = null;
        }
    }
}
