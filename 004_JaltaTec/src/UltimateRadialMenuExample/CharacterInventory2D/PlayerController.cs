/*
 * Each physics step, moves the 2D rigidbody by the Horizontal and Vertical input axes, keeps it
 * inside the main camera's view, and flips the sprite to face the horizontal input.
 */
using UnityEngine;

namespace UltimateRadialMenuExample.CharacterInventory2D
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class PlayerController : MonoBehaviour
    {

        private Rigidbody2D myRigidbody;
        private SpriteRenderer mySpriteRenderer;

        public float speed = 10.0f;

        // Use this for initialization
        void Start()
        {
            myRigidbody = GetComponent<Rigidbody2D>();
            mySpriteRenderer = GetComponent<SpriteRenderer>();
        }

        // Update is called once per physics step
        void FixedUpdate()
        {
            var horizontal = Input.GetAxis("Horizontal");
            var vertical = Input.GetAxis("Vertical");

            // Flipping only when there is input keeps the last facing while idle.
            if (Mathf.Abs(horizontal) > 0)
                mySpriteRenderer.flipX = Mathf.Sign(horizontal) == -1;


            // The target is the current position plus input times speed, with no frame-time
            // scaling. It is converted to viewport space, clamped to 5–95% across and 10–90% up,
            // then converted back to world space.
            var clampedMovement = Camera.main.WorldToViewportPoint(myRigidbody.position + (new Vector2(horizontal, vertical) * speed));
            clampedMovement.x = Mathf.Clamp(clampedMovement.x, 0.05f, 0.95f);
            clampedMovement.y = Mathf.Clamp(clampedMovement.y, 0.10f, 0.90f);

            myRigidbody.MovePosition(Camera.main.ViewportToWorldPoint(clampedMovement));
        }
    }
}
