/*
 * Moves positions between cameras through shared screen coordinates. A world point seen by one
 * camera is turned into the world point under the same pixel for another camera at a given depth.
 * The projection helper takes that depth from the object's distance along the camera's view axis.
 */
using UnityEngine;

public static class ExchangeCamera
{
    // スクリーン座標
    public static Vector2 screenPoint = new Vector2();

    /// <summary>
    /// 1番目のカメラのobj座標を2番目のカメラから見た座標に変換
    /// </summary>
    public static Vector3 Exchange(Vector3 point, float endZ, Camera startCamera, Camera endCamera)
    {
        // screenPoint is a shared static Vector2, so each call overwrites it and drops the screen
        // depth; only endZ sets the distance from endCamera.
        Vector3 endPoint= new Vector3();

        // スクリーン座標取得
        screenPoint = startCamera.WorldToScreenPoint(point);

        //同じスクリーン座標で、指定したカメラに映っている3D座標を出す
        endPoint = endCamera.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, endZ));

        return endPoint;
    }

    public static Vector3 WorldPointOfObjectProjection(float screenX, float screenY, Vector3 objectPos, Camera camera)
    {
        // The viewport centre at depth 1, minus the camera position, points along the view axis.
        // The projection's length is therefore the object's depth in front of the camera, and it
        // becomes the z for ScreenToWorldPoint.
        Vector3 projected = Vector3.Project(objectPos - camera.transform.position, camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 1f)) - camera.transform.position);
        return camera.ScreenToWorldPoint(new Vector3(screenX, screenY, projected.magnitude));
    }
}
