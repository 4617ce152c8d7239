/*
 * Writes the session's points to a text file. inicialize creates a file named with a timestamp and
 * writes a header line, saveData appends one line per point, and dispose closes the file. exists
 * tells Main's mapping loop whether creation succeeded.
 */
using System;
using System.IO;
using UnityEngine;


public static class pointCloudFile
{
    private static FileStream fileStream;
    private static string fileName;
    private static StreamWriter writeToFile;
    private static bool wasCreated;

    public static void inicialize(){
        try{
            // The file name carries the start time to the second and is resolved against the
            // process working directory.
            fileName = ("pointCloud_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") +".txt");
            fileStream = File.Create(fileName);
            writeToFile = new StreamWriter(fileStream);
            writeToFile.WriteLine("#/Date/calculated-X/calculated-Y/calculated-Z");
            wasCreated = true;
        }catch(Exception e){
            Debug.Log("pointCloud file ERROR: " + e.Message);
            // A failed creation leaves wasCreated false, which ends Main's mapping loop before any
            // save.
            wasCreated = false;
        }
    }

    public static bool exists(){
        return wasCreated;
    }
    public static bool saveData(int id, LidarPoint point, DateTime measureDateTime){
        try{
            // Each line holds the id, a timestamp with seven fractional-second digits, then x, y
            // and z, separated by slashes in the header's order.
            string dataToWrite =  id + "/"
                                    +measureDateTime.ToString("yyyyMMdd_HHmmss.fffffff")+ "/"
                                    + point.XYZposition.x + "/"
                                    + point.XYZposition.y + "/"
                                    + point.XYZposition.z;
                                    
            writeToFile.WriteLine(dataToWrite);
            
            return true;
        }catch{
            return false;
        }
    }

    /// <summary>
    /// The writer is disposed before the stream it wraps.
    /// </summary>
    public static void dispose(){
        writeToFile.Dispose();
        fileStream.Dispose();
    }
}
