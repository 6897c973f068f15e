/*
 * Replaces the OS pointer with a sprite that follows the pointer position action in world space.
 * The sprite changes look while the click action is held or while the pointer hovers over
 * something draggable. SetCursorActive sets the hover flag from outside, and
 * SetGameplayCursorVisible switches between this sprite and the real OS cursor.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(SpriteRenderer))]
public class Cursor : MonoBehaviour
{
    [SerializeField]
    private Sprite cursorSprite;
    [SerializeField]
    private Sprite CursorActiveSprite;
    [SerializeField]
    private Sprite CursorHoldingSprite;
    [SerializeField]
    private InputActionReference positionAction;
    [SerializeField]
    private InputActionReference clickAction;

    public static Cursor Instance { get; private set; }

    private SpriteRenderer spriteRenderer;
    private Camera mainCamera;
    private bool isOverDraggable;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        mainCamera = Camera.main;

        // Only the first Cursor becomes Instance; a later one removes its own GameObject.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    void OnEnable()
    {
        // The OS cursor stays hidden while this component is enabled and is shown again when the
        // component is disabled.
        UnityEngine.Cursor.visible = false;
        positionAction?.action.Enable();
        clickAction?.action.Enable();
    }

    void OnDisable()
    {
        UnityEngine.Cursor.visible = true;
        positionAction?.action.Disable();
        clickAction?.action.Disable();
    }

    void Update()
    {
        Vector2 screenPosition = positionAction.action.ReadValue<Vector2>();
        // The depth passed is the camera's distance to z = 0: for a camera at z -10 looking along
        // +z it is 10, so the point lands on the plane the game sits on.
        Vector3 worldPosition = mainCamera.ScreenToWorldPoint(
            new Vector3(screenPosition.x, screenPosition.y, -mainCamera.transform.position.z));
        transform.position = new Vector3(worldPosition.x, worldPosition.y, transform.position.z);
        bool isHolding = clickAction?.action.IsPressed() ?? false;
        // Holding takes priority over hovering, and hovering takes priority over the default
        // sprite.
        spriteRenderer.sprite = isHolding ? CursorHoldingSprite : isOverDraggable ? CursorActiveSprite : cursorSprite;
    }

    public void SetCursorActive(bool isActive)
    {
        isOverDraggable = isActive;
    }

    /// <summary>
    /// True while the level is in active play: swaps between the custom sprite cursor and the
    /// real OS cursor, so the pause menu/win/game-over UI works exactly like usual.
    /// </summary>
    public void SetGameplayCursorVisible(bool isVisible)
    {
        spriteRenderer.enabled = isVisible;
        UnityEngine.Cursor.visible = !isVisible;
        UnityEngine.Cursor.lockState = CursorLockMode.None;
        if (!isVisible)
        {
            // The hover flag is cleared when the sprite is hidden, so the sprite does not come
            // back showing the active look.
            isOverDraggable = false;
        }
    }
}
