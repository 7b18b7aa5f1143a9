/*
 * Scrolls the attached sprite left while isScrolling is set, which StartScrolling or other scripts
 * turn on, and snaps it back to its starting x after it travels one sprite width.
 */
using UnityEngine;

public class BackgroundScroll : MonoBehaviour
{
    public bool isScrolling = false;
    public float speed = 5f;
    private float startPositionX;

    void Start()
    {
        startPositionX = transform.position.x;
    }

    void Update()
    {
        if (isScrolling)
        {
            transform.Translate(Vector3.left * speed * Time.deltaTime);

            // With start x 0 and a width of 20, the sprite resets once x drops below -20, so the
            // movement repeats endlessly.
            if (transform.position.x < startPositionX - GetBackgroundWidth())
            {
                transform.position = new Vector3(startPositionX, transform.position.y, transform.position.z);
            }
        }
    }

    float GetBackgroundWidth()
    {
        return GetComponent<SpriteRenderer>().bounds.size.x;
    }
    public void StartScrolling()
    {
        isScrolling = true;
    }
}
