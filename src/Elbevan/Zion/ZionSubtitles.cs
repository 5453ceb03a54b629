/*
 * Keeps a subtitle object at a fixed distance in front of the center camera and lets it follow
 * head turns lazily. Each Update turns the object's offset from the camera into yaw, pitch and
 * distance. It then nudges yaw and pitch toward the camera's heading by only the part of the error
 * outside a small dead zone. MoveLatLong rebuilds the transform from those angles.
 */
namespace Elbevan.Zion
{
using UnityEngine;

internal class ZionSubtitles : MonoBehaviour
{
    
    private int boundTestFrames = 0;
    private float standardDepth = 1.2f;

    private float pitchOffset = -7.50f;

    private float pitchBounds = 5f;

    private float headingBounds = 5f;

    private float lazySoft = 0.15f;

    private GameObject GetCenterCamera()
    {
        return ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().GetCenterCameraGameObject();
    }

    /// <summary>
    /// Resets the object to standardDepth ahead of the camera with no rotation, then swings it
    /// about the camera by pitch and then heading. The result therefore depends only on newPos, and
    /// its z component (the distance) is not used.
    /// </summary>
    private void MoveLatLong(Vector3 newPos)
    {
        Vector3 camPos = GetCenterCamera().transform.position;
        gameObject.transform.position = camPos + new Vector3(0, 0, standardDepth);
        gameObject.transform.rotation = Quaternion.identity;

        float yaw = newPos.x;
        // Undoes the +90 that Update adds to pitch.
        float pitch = newPos.y - 90;

        transform.RotateAround(camPos, Vector3.right, pitch);
        transform.RotateAround(camPos, Vector3.up, yaw + 180);
    }

    //event handlers
    private void Awake()
    {
        
        gameObject.transform.position = new Vector3(0, 0, -2);
    }

    private void Update()
    {
        

        Vector3 camWorldPos = GetCenterCamera().transform.position;
        //get the vector to move, north is negative z --worldspace
        Vector3 moveVector = camWorldPos - gameObject.transform.position;

        float yaw = Mathf.Atan2(moveVector.x, moveVector.z) * Mathf.Rad2Deg;

        //project to xz plane
        Vector3 projectedXZ = new Vector3(moveVector.x, 0, moveVector.z);

        //get pitch
        float pitch = Mathf.Atan2(moveVector.y, projectedXZ.magnitude) * Mathf.Rad2Deg;

        Vector3 newTextPos = new Vector3(yaw, pitch + 90f, moveVector.magnitude);


        Vector3 cameraAngles = GetCenterCamera().transform.rotation.eulerAngles;

        //the text yaw is flipped 180 from the normal world space (there forward is negative Z
        float yawError = Mathf.DeltaAngle(yaw + 180, cameraAngles.y);

        float pitchError = Mathf.DeltaAngle(pitch + pitchOffset, cameraAngles.x);

        
        float absYawError = Mathf.Abs(yawError);
        
        float absPitchError = Mathf.Abs(pitchError);

        float yawSign = Mathf.Sign(yawError);
        float pitchSign = Mathf.Sign(pitchError);


        bool atHeadingLimit = false;

        if (absYawError > headingBounds)
        {
            atHeadingLimit = true;
            boundTestFrames = 15;

            // Only the excess beyond the dead zone is corrected, scaled by lazySoft each frame. A
            // yaw error of 25 with bounds of 5 moves the heading (25 - 5) * 0.15 = 3 degrees this
            // frame, and errors within 5 degrees leave it still.
            float offsetCorrection = (yawError - headingBounds * yawSign) * lazySoft;

            newTextPos.x += offsetCorrection;
        }

        

        if (absPitchError > pitchBounds)
        {
            newTextPos.y += (pitchError - pitchBounds * pitchSign) * lazySoft;
        }

        if (atHeadingLimit)
        {
            boundTestFrames += 1;
        }
        else
        {
            boundTestFrames -= 1;
            boundTestFrames = Mathf.Max(boundTestFrames, 0);
        }

        MoveLatLong(newTextPos);
    }
}
}
