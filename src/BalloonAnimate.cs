using UnityEngine;

// Bobs a balloon of the map dialog's level preview up and down; the preview turns it off while the level is locked.
public class BalloonAnimate : MonoBehaviour
{
    public float amplitude = 4f;
    public float period = 2f;

    private Vector3 restPosition;
    private float time;

    private void Awake()
    {
        restPosition = transform.localPosition;
        time = Random.Range(0f, period);
    }

    private void Update()
    {
        time += RealTime.deltaTime;
        transform.localPosition = restPosition + Vector3.up * (amplitude * Mathf.Sin(time * 2f * Mathf.PI / period));
    }
}
