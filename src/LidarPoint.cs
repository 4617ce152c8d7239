/*
 * Holds one converted lidar point as a Unity Vector3 position.
 */
using UnityEngine;

public class LidarPoint
{
    public Vector3 XYZposition {get;}

   public LidarPoint(float x, float y, float z){
       XYZposition = new Vector3(x, y, z);
   }


}
