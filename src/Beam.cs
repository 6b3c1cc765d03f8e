/*
 * Draws a LineRenderer from this object to a target each LateUpdate, swapping the ends when
 * reverse is set. The line and its sound switch on when an active target appears; when the target
 * is missing or inactive the line hides, the volume decays, and playback stops once it falls below
 * 0.01.
 */
using UnityEngine;

[System.Serializable]
public class Beam : MonoBehaviour
{
    public Transform target;
    public bool reverse;
    private LineRenderer lineRenderer;
    private float origVolume;
    private Transform _transform;

    public virtual void Awake()
    {
        _transform = transform;
        if (audio)
            origVolume = audio.volume;
    }

    public virtual void LateUpdate()
    {
        // Looked up lazily and retried each frame until one exists.
        if (!lineRenderer)
            lineRenderer = GetComponent<LineRenderer>();

        if (!lineRenderer)
            return;

        if (audio && audio.volume < 0.01f
            && audio.isPlaying)
            audio.Stop();

        // Restores the volume captured in Awake, so a restart is not left at the faded level.
        if (target && target.gameObject.active && !lineRenderer.enabled) {
            lineRenderer.enabled = true;
            if (audio) {
                audio.volume = origVolume;
                audio.Play();
            }
        }

        if (target && target.gameObject.active) {
            if (reverse) {
                lineRenderer.SetPosition(1, _transform.position);
                lineRenderer.SetPosition(0, target.position);
            } else {
                lineRenderer.SetPosition(0, _transform.position);
                lineRenderer.SetPosition(1, target.position);
            }
        } else {
            lineRenderer.enabled = false;
            // Volume decays toward 0 at four times deltaTime per frame, reaching the stop
            // threshold over a few frames.
            if (audio)
                audio.volume = Mathf.Lerp(audio.volume, 0, Time.deltaTime * 4);
        }
    }
}
