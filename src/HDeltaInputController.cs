using System;
using UnityEngine;
using UnityEngine.UI;

public class HDeltaInputController : MonoBehaviour
{
    [SerializeField]
    private Camera mainCamera;

    private float initialInputX;
    private float initialPlayerX;

    [NonSerialized]
    public bool inputDown;
    [NonSerialized]
    public float targetX;

    public Transform playerTransform;
    public float sensitivity = 1;
    [Space(10)]
    public Transform thumbTracker;

    // Update is called once per frame
    void Update()
    {
        if(Input.GetMouseButtonDown(0))
        {
            ResetInitialInput();
            inputDown = true;
        }

        if(Input.GetMouseButtonUp(0))
        {
            inputDown = false;
        }

        if(Input.GetMouseButton(0) && inputDown && !UIHelper.IsPointerOverUIObject)
        {
            Vector3 inputWorldPos = mainCamera.ScreenToWorldPoint(Input.mousePosition);

            float inputX = inputWorldPos.x;
            targetX = initialPlayerX + (inputX - initialInputX) * sensitivity;

            if(TestManager.Instance.isInTestMode && TestManager.Instance.enableThumbTracking)
            {
                thumbTracker.gameObject.SetActive(true);
                thumbTracker.transform.position = new Vector2(inputWorldPos.x, inputWorldPos.y);
            }
            else
            {
                thumbTracker.gameObject.SetActive(false);
            }
        }
        else
        {
            thumbTracker.gameObject.SetActive(false);
        }
    }

    public void ResetInitialInput()
    {
        initialInputX = mainCamera.ScreenToWorldPoint(Input.mousePosition).x;
        initialPlayerX = playerTransform.position.x;
    }
}
