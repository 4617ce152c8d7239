/*
 * Runs the mapping session from Unity. Buttons move the car model and send drive commands.
 * startMapping launches a background thread that reads Xbee frames, converts them to world points
 * using the cached car pose, writes them to the point-cloud file and steps the servo. The thread
 * hands each frame's point list to Update through a locked queue, and Update copies the points
 * into a fixed particle array. The car pose fields are refreshed by setCarTransformProperties
 * after every move.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System;
using System.Collections.Concurrent;
using UnityEngine;




public class Main : MonoBehaviour
{
    //Objetos de unity
    public GameObject car;

    /// <summary>
    /// Cached car pose, copied from the car transform by setCarTransformProperties and read by the
    /// mapping thread, so that thread works from plain floats rather than the transform.
    /// </summary>
    private float carX;
    private float carY;
    private float carZ;
    private float carAngle;

    public GameObject servo;

    public ParticleSystem pointsSystem;
    /// <summary>
    /// Backing array for the displayed particles; its length, maxNumberPoints, caps how many points
    /// can be shown until deletePoints resets pointIndex.
    /// </summary>
    ParticleSystem.Particle[] pointsArr;
    

    public float pointSize = 100f;
    public Color pointColor;
    public LineRenderer carLine;

    public int maxNumberPoints = 10;
    /// <summary>
    /// Number of slots in pointsArr that already hold points; it is also the particle count passed
    /// to SetParticles.
    /// </summary>
    int pointIndex = 0;
    // Set by endingMapping, which may run on the mapping thread; Update pauses the view on the main thread.
    volatile bool pausePoints = false;

    //Mapping
    Thread serialThread;
    /// <summary>
    /// Current servo step, raised by the mapping thread and read by LateUpdate to turn the servo
    /// model; it starts at 0 and mapping ends once it reaches 180.
    /// </summary>
    ushort servoAngle = 0;

    //Lidar points to print on particle system
    object pointListQueueLock = new object();
    /// <summary>
    /// Point lists made by the mapping thread wait here until Update drains them; every access goes
    /// through pointListQueueLock.
    /// </summary>
    Queue<List<LidarPoint>> lidarPointListQueue = new Queue<List<LidarPoint>>();

    void Start()
    {
        // Emitting maxNumberPoints particles and reading them back fills pointsArr with
        // initialized particles whose positions can then be overwritten.
        pointsArr = new ParticleSystem.Particle[maxNumberPoints];
        pointsSystem.Emit(maxNumberPoints);
        pointsSystem.GetParticles(pointsArr);

        // The car path line starts with one vertex at the origin, and setCarTransformProperties
        // appends one more vertex per call.
        carLine.positionCount = 1;
        carLine.SetPosition(carLine.positionCount - 1, new Vector3(0f, 0f, 0f));

        //XbeeCommunication
        XbeeCommunication.inicialize();
        XbeeCommunication.open();

        // Caches the starting pose for the first frames and adds the car's starting position to
        // the path line.
        setCarTransformProperties();
        
    }

  

    void Update()
    {
        // At most one queued list is drained per frame, so a burst of received frames is shown
        // over several frames.
        lock(pointListQueueLock){
            if(lidarPointListQueue.Count > 0){
                addPointsToParticleSystem(lidarPointListQueue.Dequeue());
            }            
        }


        // endingMapping may run on the mapping thread, so it only raises this flag, and the
        // particle system is paused here on the main thread.
        if(pausePoints){
            pausePoints = false;
            pointsSystem.Pause();
        }

        // Only the first pointIndex particles are applied, so slots not yet filled stay hidden.
        pointsSystem.SetParticles (pointsArr, pointIndex);

    }

    // Late update is called once per frame
    public void LateUpdate(){
        // The servo model faces the car's yaw plus 90 degrees plus the current servo step.
        servo.transform.rotation = Quaternion.Euler(0, car.transform.rotation.eulerAngles.y + 90 + servoAngle, 0);
    }


    //Function called by a other thread to allow mapping
    void receiveMappingData(){
        // Point ids start at 1 and grow only when a point is written, so they number the data
        // lines of the point-cloud file.
        int id = 1;

        // Runs until the state becomes off, the file could not be created, or the port is no
        // longer open, for example after XbeeCommunication.dispose.
        while(Mapping.getState() != "off" && pointCloudFile.exists() && XbeeCommunication.isOpen())
        {
            // A null frame after a read error or timeout skips processing, and the loop simply
            // tries again.
            XbeeFrame receivedXbeeFrame = XbeeCommunication.receiveFrame();

            if(receivedXbeeFrame != null)
            {
                //Handling data and transforming it to points        
                LidarMeasure[] lidarMeasures = LidarMeasure.extractMeasuresFromFrame(receivedXbeeFrame.getFramePayload(), servoAngle);

                // One timestamp is shared by every point of the frame.
                DateTime exactMeasureTime = DateTime.Now;
                // Measures outside the accepted ranges are dropped here, so lidarPoints may be
                // shorter than lidarMeasures.
                List<LidarPoint> lidarPoints = LidarMeasure.transformMeasuresToPoints(lidarMeasures, carX, carY, carZ, carAngle);
                
                
                foreach(LidarPoint point in lidarPoints)
                {
                    if(pointCloudFile.saveData(id, point, exactMeasureTime)){
                        
                        id++;    
                        
                        // Every 500 saved points the servo advances one degree; for example, the
                        // 499th saved point makes id 500, so servoAngle goes from 0 to 1.
                        if(id % 500 == 0){
                            servoAngle++;
                            MoveServo.toAngle(servoAngle);
                            Debug.Log("Servo Angle");
                        }

                        Debug.Log("Punto#");
                    }
                }

                //adding points to the queue to be used in Update()
                lock(pointListQueueLock){ 
                    // The whole list is queued for display, including any point whose write to the
                    // file returned false.
                    lidarPointListQueue.Enqueue(lidarPoints);
                }

                Thread.Sleep(9);
            }

            // After 180 servo steps the session ends on its own; endingMapping sets the state to
            // off when its command is sent, which ends the outer loop.
            if(servoAngle >= 180){
                endingMapping();
            }

            /*If the state is Mapping on then the mapping continues, else it finish
             This cicle allows the user to start and stop the mapping by buttons on the GUI
            */
            while(Mapping.getState() == "stopped"){}
            
        }//End while
       
    }




    /// <summary>
    /// Copies points into free particle slots starting at pointIndex; points beyond the array's
    /// capacity are dropped until deletePoints resets the index.
    /// </summary>
    void addPointsToParticleSystem(List<LidarPoint> lidarPoints)
    {
        foreach(LidarPoint point in lidarPoints)
        {
            if(pointIndex >= pointsArr.Length) break;
            pointsArr[pointIndex].position = point.XYZposition;
            pointsArr[pointIndex].startSize = pointSize;
            pointIndex = pointIndex + 1;
        }
    }

    /// <summary>
    /// Empty, non-numeric, negative or above-65535 text makes ushort.Parse throw, and the catch
    /// leaves both models unmoved. Otherwise the car and servo models move 10 units per unit of
    /// input along the car's forward axis.
    /// </summary>
    public void movingForward(string moveFwd){
        try{
            MoveVehicle.forward(ushort.Parse(moveFwd));
            car.transform.position = car.transform.position + car.transform.forward * int.Parse(moveFwd) * 10;
            servo.transform.position = servo.transform.position + car.transform.forward * int.Parse(moveFwd) * 10;
            setCarTransformProperties();

        }catch{}
    }

    /// <summary>
    /// Same as movingForward, but each unit of input moves the models 10 units against the car's
    /// forward axis.
    /// </summary>
    public void movingBackward(string moveBwd){
        try{
            MoveVehicle.backward(ushort.Parse(moveBwd));
            car.transform.position = car.transform.position + car.transform.forward * int.Parse(moveBwd) * -10;
            servo.transform.position = servo.transform.position + car.transform.forward * int.Parse(moveBwd) * -10;
            setCarTransformProperties();
        }catch{}
    }

    /// <summary>
    /// A left turn subtracts the degrees from the yaw of both the car and servo models; parse
    /// errors are handled as in movingForward.
    /// </summary>
    public void rotateLeft(string leftRot){
        try{
            MoveVehicle.toTheLeft(ushort.Parse(leftRot));
            car.transform.rotation = Quaternion.Euler(0, car.transform.rotation.eulerAngles.y - int.Parse(leftRot), 0);
            servo.transform.rotation = Quaternion.Euler(0, servo.transform.rotation.eulerAngles.y - int.Parse(leftRot), 0);
            setCarTransformProperties();
            Debug.Log("rotacion =" + car.transform.rotation.eulerAngles);
        }catch{}
    }
 
    public void rotateRight(string rightRot){
        try{
            MoveVehicle.toTheRight(ushort.Parse(rightRot));
            // Subtracting the value times -1 adds it, so a right turn of 15 raises the yaw by 15
            // degrees.
            car.transform.rotation = Quaternion.Euler(0, (car.transform.rotation.eulerAngles.y - (int.Parse(rightRot))*-1), 0);
            servo.transform.rotation = Quaternion.Euler(0, (servo.transform.rotation.eulerAngles.y - (int.Parse(rightRot))*-1), 0);
            setCarTransformProperties();
        }catch{}
    }

    /// <summary>
    /// From off, a successfully sent 'on' command resets the servo to 0, creates the output file
    /// and starts a background thread that does not keep the process alive on exit. If the command
    /// fails, the serial port is disposed. From stopped, the method only resumes the session.
    /// </summary>
    public void startMapping(){
        //starting up by first time
        if(Mapping.getState() == "off"){
            if(Mapping.on()){
                MoveServo.inicialize();
                pointCloudFile.inicialize();

                serialThread = new Thread(receiveMappingData);
                serialThread.IsBackground = true;
                serialThread.Start();

            }else{
                XbeeCommunication.dispose();
            }
        }
        
        if(Mapping.getState() == "stopped"){
            Mapping.on();
        }
        
    }

    /// <summary>
    /// The stopped state keeps the thread alive, waiting in its inner loop until startMapping sets
    /// the state back to on.
    /// </summary>
    public void stopMapping(){
        Mapping.stop();
    }
    
    /// <summary>
    /// Resetting pointIndex makes new points overwrite pointsArr from its first slot.
    /// </summary>
    public void deletePoints(){
        Debug.Log("Borrando puntos");
        pointsSystem.Clear();
        pointIndex = 0;
    }

    public void finishMapping(){
        Mapping.stop();
        endingMapping();
    }

    /// <summary>
    /// The port is disposed only after endingMapping, so the off command and the servo reset can
    /// still be written.
    /// </summary>
    public void finishApp(){
        Mapping.stop();
         endingMapping();
        XbeeCommunication.dispose();
        
        Application.Quit();
    }

    /// <summary>
    /// Cleanup runs only if the off command is sent; otherwise the servo, the file and the view are
    /// left as they are.
    /// </summary>
    void endingMapping(){
        if(Mapping.off()){

            servoAngle = 0;
            MoveServo.toAngle(servoAngle);
            
            if(pointCloudFile.exists()){
                pointCloudFile.dispose();
            }
            pausePoints = true;
        }
        
    }

    /// <summary>
    /// Called at start and after every move, so measures received afterwards are converted with the
    /// new pose, and the path line gains one vertex per call.
    /// </summary>
    void setCarTransformProperties(){
        carX = car.transform.position.x;
        carY = car.transform.position.y;
        carZ = car.transform.position.z;
        carAngle = car.transform.rotation.eulerAngles.y;

        carLine.positionCount++;
        carLine.SetPosition(carLine.positionCount - 1, new Vector3(carX,carY,carZ));
    }

    
}
