/*
 * Puts the camera on an orbit around a look target. ApplyCameraTransform tilts the reverse of
 * Game.FORWARD_AXIS by the elevation angle about Game.RIGHT_AXIS, places the camera that far from
 * the target, and aims it back at the target. Setting a property only marks the transform dirty;
 * Update applies it once per frame while dirty, and OnValidate applies it immediately. At Start,
 * FitLevelCameraToScreen moves the look target so the DeathOnExit box lines up with the UI play
 * space, and pulls the camera back when the box is wider than the screen.
 */
using UnityEngine;

public class RoomCameraController : MonoBehaviour
{
	public Vector3 m_lookTarget = new Vector3(0f, -4f, 0f);
	public float m_elevationAngle = 30f;
	public float m_distanceFromLook = 20f;

    private bool m_transformDirty = true;

    public Vector3 lookTarget {
        get { return m_lookTarget; }
        set {
            m_lookTarget = value;
            m_transformDirty = true;
        }
    }

    public float elevationAngle {
        get { return m_elevationAngle; }
        set {
            m_elevationAngle = value;
            m_transformDirty = true;
        }
    }

    public float distanceFromLook {
        get { return m_distanceFromLook; }
        set {
            m_distanceFromLook = value;
            m_transformDirty = true;
        }
    }

    void Start () {
        FitLevelCameraToScreen();
    }

    public void ApplyCameraTransform () {
        Vector3 forwardDirection = -Game.FORWARD_AXIS;
        Quaternion elevationRotation = Quaternion.AngleAxis(elevationAngle, Game.RIGHT_AXIS);
        forwardDirection = elevationRotation * forwardDirection; // Camera direction
        Vector3 fromLookOffset = forwardDirection * distanceFromLook;
        // Example: with distance 20 and elevation 30, the camera sits 20 units from the target
        // along the tilted direction.
        transform.position = lookTarget + fromLookOffset;
        transform.LookAt(lookTarget);
        m_transformDirty = false;
    }

    private void Update()
	{
        if(m_transformDirty) {
            ApplyCameraTransform();
        }

	}

    void OnValidate () {
        ApplyCameraTransform();
    }

    void FitLevelCameraToScreen () {
        // Fields are written directly here, so the dirty flag is not set. Each change is applied
        // with an explicit ApplyCameraTransform call before the next projection.
        m_lookTarget = Vector3.zero;
        ApplyCameraTransform();

        GameObject ptGameObj = GameObject.Find("PlaySpaceTop");
        GameObject pbGameObj = GameObject.Find("PlaySpaceBottom");
        GameObject doeObj = GameObject.Find("DeathOnExit");

        // The box being measured is the renderer on DeathOnExit's parent. These lookups have no
        // null checks, so the scene must contain these objects and TableTopSmall.
        var doeBox = doeObj.transform.parent.GetComponent<Renderer>();
        var doeBoxBounds = doeBox.bounds;

        Vector3 playSpaceTop = ptGameObj.GetComponent<RectTransform>().position;
        Vector3 playSpaceBottom = pbGameObj.GetComponent<RectTransform>().position;

        Vector3 playSpaceMid = (playSpaceTop + playSpaceBottom) * 0.5f;

        Vector3 doeWorldTop = new Vector3(0f, doeBoxBounds.max.y, -3f);
        Vector3 doeWorldBottom = new Vector3(0f, doeBoxBounds.min.y, 0f);

        Vector3 doeScreenTop = Camera.main.WorldToScreenPoint(doeWorldTop);
        Vector3 doeScreenBottom = Camera.main.WorldToScreenPoint(doeWorldBottom);

        Vector3 doeMid = (doeScreenTop + doeScreenBottom) * 0.5f;

        // Vertical screen-space gap between the centre of the play space and the centre of the
        // box.
        float playSpaceHeightMidOffset = playSpaceMid.y - doeMid.y;



        // Get desire screen loc in world space
        Vector3 doeMidCorrect = doeScreenBottom + new Vector3(0f, playSpaceHeightMidOffset, 0f);
        // The box's bottom screen point, shifted by that gap, is cast onto
        // FlickController.s_floorPlane to find where it lands in the world.
        float hitDistance;
        Ray cameraFloorRay = Camera.main.ScreenPointToRay(doeMidCorrect);
        FlickController.s_floorPlane.Raycast(cameraFloorRay, out hitDistance);
        Vector3 hitEstimate = cameraFloorRay.GetPoint(hitDistance);

        // Set camera to this location
        // lookat target

        float dy = hitEstimate.y - doeWorldBottom.y;

        // The world height difference, scaled by 1.4, lowers the look target.
        m_lookTarget.y -= dy * 1.4f;

        ApplyCameraTransform();


        // Check for clipping with center on doebox

        Vector3 doeWorldLeft = new Vector3(doeBoxBounds.min.x, doeBoxBounds.min.y, 0f);
        Vector3 doeWorldRight = new Vector3(doeBoxBounds.max.x, doeBoxBounds.min.y, 0f);

        Vector3 doeScreenLeft = Camera.main.WorldToScreenPoint(doeWorldLeft);
        Vector3 doeScreenRight = Camera.main.WorldToScreenPoint(doeWorldRight);

        float width = doeScreenRight.x - doeScreenLeft.x;

        // Width of the box's projected bottom edge divided by the screen width. A value of 1 or
        // less means the box already fits.
        float wSRatio = width / Screen.width;

        if(wSRatio <= 1f) {
            return;
        }

        // Distance grows by the average of 1 and the ratio: a ratio of 1.2 turns 20 into 22.
        m_distanceFromLook *= ((1f + wSRatio) * .5f);

        GameObject ttObj = GameObject.Find("TableTopSmall");
        Vector3 ttObjScale = ttObj.transform.localScale;
        // TableTopSmall is stretched on y by the full ratio.
        ttObj.transform.localScale = new Vector3(ttObjScale.x, ttObjScale.y * wSRatio, ttObjScale.z);

        ApplyCameraTransform();
    }
}
