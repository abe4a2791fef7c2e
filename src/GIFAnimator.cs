using UnityEngine;
using UnityEngine.UI;

public class GIFAnimator : MonoBehaviour
{
    public Sprite[] frames; // Array of frames (sprites) for the GIF animation
    public float frameRate = 0.1f; // Time between frames
    public Image image; // Reference to the Image component

    private int currentFrame = 0;

    void OnEnable()
    {
        if (image == null)
        {
            image = GetComponent<Image>(); // Automatically get the Image component if not assigned
        }

        StartCoroutine(PlayAnimation());
    }

    System.Collections.IEnumerator PlayAnimation()
    {
        while (true)
        {
            image.sprite = frames[currentFrame];
            currentFrame = (currentFrame + 1) % frames.Length;
            yield return new WaitForSeconds(frameRate);
        }
    }
}
