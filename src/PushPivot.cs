/*
 * Tilts a thumb object toward the point where it is hit, relative to the rotation it had when
 * hovering began, and tweens back to that rotation when the hover ends.
 */
using UnityEngine;
using DG.Tweening;

public class PushPivot : MonoBehaviour {

    public GameObject thumb;

    public float horDegree = 20;
    public float verDegree = 10;
    public float motionMultiplier = 0.6f;
    public float returnTime = 5f;
    public float enterRotSpeed = 0.25f;

    private Vector3 originalRot;
    private bool onHover;

    void Awake()
    {
        if (thumb == null)
            thumb = gameObject;
    }

    public void OnHit(Vector3 point)
    {
        if (!onHover)
        {
            // Finishing a running return tween first makes the saved rotation the rest pose, not a
            // mid-tween angle.
            if (DOTween.IsTweening(thumb.transform))
                DOTween.Complete(thumb.transform);
            originalRot = thumb.transform.localEulerAngles;
            onHover = true;
        }

        Vector3 localPoint = thumb.transform.InverseTransformPoint(point);

        // Local coordinates map linearly to angles: x of 0 gives 0, and x of -0.5 gives 20 degrees
        // times 0.6, that is 12, with the defaults.
        float finalHor = ((-localPoint.x + 0.5f) * horDegree * 2f - horDegree) * motionMultiplier;
        float finalVer = ((localPoint.y + 0.5f) * verDegree * 2f - verDegree) * motionMultiplier;
        thumb.transform.localRotation = Quaternion.Slerp(thumb.transform.localRotation, Quaternion.Euler(originalRot + new Vector3(finalVer, finalHor, 0)), enterRotSpeed);
    }

    public void OnExit()
    {
        thumb.transform.DOLocalRotate(originalRot, returnTime).SetEase(Ease.OutExpo);
        onHover = false;
    }

    void EnableCollider()
    {
        Collider thumbCollider = thumb.GetComponent<Collider>();
        thumbCollider.enabled = true;
    }

}
