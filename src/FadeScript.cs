/*
 * Fades this object's sprite while a collider tagged Player touches it. By default contact fades
 * alpha to minValue and leaving fades it back to 1; inverseBehaviour swaps the two and starts the
 * sprite at minValue.
 */
using UnityEngine;
using DG.Tweening;

public class FadeScript : MonoBehaviour
{
    SpriteRenderer spriteFade;
    public Ease EaseFade;
    public float timeFade = 0.05f;
    public float minValue;
    public bool inverseBehaviour;

    void Awake()
    {
        spriteFade = GetComponent<SpriteRenderer>();
    }

    void Start ()
    {
        if(inverseBehaviour) {
            spriteFade.color = new Color(spriteFade.color.r, spriteFade.color.g, spriteFade.color.b, minValue);
        }
    }
	
	void Update ()
    {
		
	}

    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            if(!inverseBehaviour)
                FadeOut();
            else
                FadeIn();
        }
    }

    void FadeOut()
    {
        // DOFade tweens only alpha, over timeFade seconds with the chosen ease.
        spriteFade.DOFade(minValue, timeFade).SetEase(EaseFade);
    }

    void FadeIn()
    {
        spriteFade.DOFade(1, timeFade).SetEase(EaseFade);
    }

    public void OnCollisionExit2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            if (!inverseBehaviour)
                FadeIn();
            else
                FadeOut();
        }
    }
}
