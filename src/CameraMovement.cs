/*
 * Pans the camera on the X/Y plane from a 2D input action and keeps it inside a rectangle given by
 * minimum and maximum corners; the action is enabled and disabled along with the component.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class CameraMovement : MonoBehaviour
{
    [SerializeField] private float moveSpeed = 5f;
    [SerializeField] private Vector2 minimumPosition = new Vector2(-10f, -10f);
    [SerializeField] private Vector2 maximumPosition = new Vector2(10f, 10f);
    [SerializeField] private InputActionReference moveAction;

    void Awake()
    {
        
    }

    void OnEnable()
    {
        moveAction?.action.Enable();
    }

    void OnDisable()
    {
        moveAction?.action.Disable();
    }

    // Update is called once per frame
    void Update()
    {
        Vector2 move = moveAction.action.ReadValue<Vector2>();
        Vector3 direction = new Vector3(move.x, move.y, 0f);
        // Example: at x 9.95, moving right at speed 5 with a 0.02 s frame gives x 10.05, which the
        // clamp holds at 10.
        Vector3 nextPosition = transform.position + (direction * moveSpeed * Time.deltaTime);
        nextPosition.x = Mathf.Clamp(nextPosition.x, minimumPosition.x, maximumPosition.x);
        nextPosition.y = Mathf.Clamp(nextPosition.y, minimumPosition.y, maximumPosition.y);
        transform.position = nextPosition;
    }
}
