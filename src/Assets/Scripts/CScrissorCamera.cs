/*
 * Before each render, limits the camera's viewport to the horizontal band between two marker
 * objects and rescales the projection so the scene keeps its screen position, clipping everything
 * outside the band. The band maths measures world y from 0, so it fits an orthographic camera
 * centred at y 0.
 */
using UnityEngine;

public class CScrissorCamera : MonoBehaviour
{
    public Transform LeftCornerObject;
    public Transform RightCornerObject;

    private Camera m_ScrissorCamera;

    private Rect ScissorRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);

	// Use this for initialization
	void Start ()
    {
        m_ScrissorCamera = GetComponent<Camera>();
    }

    private void OnPreRender()
    {
        //original orthographic camera info
        float CameraYSize = m_ScrissorCamera.orthographicSize;
        float CameraScreenYSize = CameraYSize * 2.0f;

        //calculate scissor camera range noralized for y
        //top
        float RangeTop      = (CameraYSize + RightCornerObject.position.y) / CameraScreenYSize;
        //bottom
        float RangeBottom   = (CameraYSize + LeftCornerObject.position.y)  / CameraScreenYSize;

        // This reduces to RangeBottom - RangeTop, so the band is positive only when
        // LeftCornerObject is above RightCornerObject. With size 5, right at -3 and left at 2, the
        // ranges are 0.2 and 0.7, giving a rect from 0.2 with height 0.5.
        float ResultRange   = 1.0f - (RangeTop + (1.0f - RangeBottom));
       
        //set y position noramalized
        ScissorRect.y       = RangeTop;
        //set range noramlized
        ScissorRect.height  = ResultRange;

        m_ScrissorCamera.rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
        m_ScrissorCamera.ResetProjectionMatrix();

        //save original projection matrix
        Matrix4x4 OriginalProjectionMatrix      = m_ScrissorCamera.projectionMatrix;

        //set scissor rect
        m_ScrissorCamera.rect                   = ScissorRect;

        Vector2 ScissorRectScreenCoefficient    = new Vector2(1.0f / ScissorRect.width, 1.0f / ScissorRect.height);

        Matrix4x4 ScissorMatrix = Matrix4x4.TRS(new Vector3(-ScissorRect.x * 2.0f * ScissorRectScreenCoefficient.x, -ScissorRect.y * 2.0f * ScissorRectScreenCoefficient.y, 0.0f),
                                                Quaternion.identity,
                                                Vector3.one);

        // For that rect the coefficient is 2, and the combined matrix maps y to 2y + 1 - 0.8,
        // taking the band edges -0.6 and 0.4 to -1 and 1.
        Matrix4x4 ScaleMatrix   = Matrix4x4.TRS(new Vector3(ScissorRectScreenCoefficient.x - 1.0f, ScissorRectScreenCoefficient.y - 1.0f, 0.0f),
                                                Quaternion.identity,
                                                new Vector3(ScissorRectScreenCoefficient.x, ScissorRectScreenCoefficient.y, 1.0f));

        //set new projection matrix
        m_ScrissorCamera.projectionMatrix = ScissorMatrix * ScaleMatrix * OriginalProjectionMatrix;
    }
}
