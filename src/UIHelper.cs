/*
 * Two screen queries for input and layout code.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public static class UIHelper {

    public static bool IsPointerOverUIObject {
        get {
            // Raycasts every UI raycaster at the mouse position; any hit counts.
            var eventData = new PointerEventData(EventSystem.current);
            eventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, raycastResults);
            return raycastResults.Count > 0;
        }
    }

    public static bool TallScreen
    {
        get
        {
            // Width over height, so a value below the threshold means a narrower, taller screen.
            var aspectRatio = (float)Screen.width / Screen.height;
            return aspectRatio < 0.56214863f;
        }
    }
}
