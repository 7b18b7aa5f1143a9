/*
 * Moves left at speed each frame; destroyed once x reaches -12.
 */
using UnityEngine;

public class Cactus : MonoBehaviour
{
    public float speed;

    private void Update()
    {
        transform.Translate(Vector2.left * speed * Time.deltaTime);
        if (transform.position.x <= -12f)
        {
            Destroy(gameObject);
        }
    }

}
