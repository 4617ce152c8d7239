using System.Collections.Generic;
using System;
using UnityEngine;

public class LidarMeasure
{
    
    /// <summary>
    /// Four bytes for a float angle and two for a ushort distance.
    /// </summary>
    public static readonly int measureByteSize = 6;  //angulo lidar + distancia lidar

    private float _lidarAngle;
    private ushort _lidarDistance;
    private ushort _servoAngle;

    public LidarMeasure(float lidarAngle, ushort lidarDistance, ushort servoAngle){
        _lidarAngle = lidarAngle;
        _lidarDistance = lidarDistance;
        _servoAngle = servoAngle;
    }


    public float lidarAngle { get {return _lidarAngle;}}
    public ushort lidarDistance { get {return _lidarDistance;}}
    public ushort servoAngle { get {return _servoAngle;}}

    /*lidarMeasureOk
     *  Filtra los puntos del lidar de tal manera que lo recibido se pueda interpretar
     *  Reglas:
     *  * El rango del lidar es [0.001, 205] y [335, 360]. NO [205, 335].
     * *  El rango de distancia de lidar es [150, 12000]
     * *  El rango de distancia de servo esta en [0, 360]
     * retorno: true si se cumple todas las condiciones, false en otros casos.
    */
   public bool lidarMeasureOk(){
        // && binds tighter than ||, so this means (0.001..205) or (335..360); angles from just
        // above 205 to just below 335 are rejected.
        if(lidarAngle>= 0.001 && lidarAngle <= 205 || lidarAngle >= 335 && lidarAngle <= 360){
            if(lidarDistance >= 150 && lidarDistance <= 12000){
                if(servoAngle >= 0 && servoAngle <= 360){
                    return true;
                }
            }
        }

        Debug.Log("Punto malo");
        return false;
    }


    /* extractMeasuresFromFrame
     *  Separa cada valor del frame recibido (tipo: ushort, float, etc) para convertirlo en un objeto de lidar measure.
     *  Cada medida del frame cuenta con 2 campos: 1 de angulo de lidar (4 bytes) y 1 de distancia del lidar (2 bytes).
     *  El angulo del servo se recibe como parámetro y se asigna a todas las medidas.
     *  Se puede determinar cuantos medidas vienen en cada frame con su tamaño / measureByteSize de 6 (4+2).
     *  parameter: Recibe el payload del frame y el angulo actual del servo
     *  retorno: Devuelve una lista de objetos de tipo lidarMeasure (cada uno con un angulo de lidar, distancia y angulo de servo)
    */
    public static LidarMeasure[] extractMeasuresFromFrame(byte[] payload, ushort servoAngle){
        float lidarAngle;       //4bytes
        ushort lidarDistance;   //2bytes

        // Trailing bytes that do not make a whole measure would overrun this array in the loop
        // below; payload length must be a multiple of 6.
        LidarMeasure[] lidarMeasures = new LidarMeasure[payload.Length / LidarMeasure.measureByteSize];
        
        for(int i=0; i < payload.Length; i += LidarMeasure.measureByteSize){
            // BitConverter uses the host byte order, which must match the sender.
            lidarAngle = System.BitConverter.ToSingle(payload, i);
            lidarDistance = System.BitConverter.ToUInt16(payload, i+4);

            lidarMeasures[i / LidarMeasure.measureByteSize] = new LidarMeasure(lidarAngle, lidarDistance, servoAngle);
            
        }
        return lidarMeasures;
    }


    /* transformMeasuresToPoints
     *  Convierte los LidarMeasure a objetos LidarPoint (contiene este solo especificaciones de eje XYZ, es decir, solo sirve para 
     *      las coordenadas en el espacio)
     *  Parametros: Una lista de LidarMeasure (convertida anteriormente por extractMeasuresFromFrame), posicion de nuestro carro en X, Y, Z y su angulo de rotación
     * retorno: Una lista de tipo LidarPoint que es el resultado de la conversion matemática.
    */
    public static List<LidarPoint> transformMeasuresToPoints(LidarMeasure[] lidarMeasures, float carX, float carY, float carZ, float carAngle){
        List<LidarPoint> lidarPoints = new List<LidarPoint>();

        foreach(LidarMeasure measure in lidarMeasures)
        {
            // Invalid measures are dropped, so the returned list can be shorter than the input or
            // empty.
            if(measure.lidarMeasureOk()) lidarPoints.Add(measure.convertTolidarpoint(carX, carY, carZ, carAngle));
        }    

        return lidarPoints;
    }

    

    /*Obtiene el punto para nuestro eje XYZ
    *
   */
    private LidarPoint convertTolidarpoint(float carX, float carY, float carZ, float carAngle){
        // Lidar angle sweeps the vertical plane: the sine part goes up, the cosine part is
        // horizontal reach.
        float yPoint = lidarDistance * Mathf.Sin(lidarAngle * Mathf.Deg2Rad);
        float xAux = lidarDistance * Mathf.Cos(lidarAngle * Mathf.Deg2Rad);
        
        // Servo angle spins that horizontal reach around the vertical axis.
        float xPoint = xAux * Mathf.Cos(servoAngle * Mathf.Deg2Rad);
        float zPoint = xAux * Mathf.Sin(servoAngle * Mathf.Deg2Rad);

        //Transformacion para rotacion
        float transCarZ = xPoint*Mathf.Cos((carAngle - 90)*Mathf.Deg2Rad) - zPoint*Mathf.Sin((carAngle - 90)*Mathf.Deg2Rad);
        float transCarX = zPoint*Mathf.Cos((carAngle - 90)*Mathf.Deg2Rad) + xPoint*Mathf.Sin((carAngle - 90)*Mathf.Deg2Rad);
        
        
        transCarX += carX;
        transCarZ += carZ;
        // Points are lifted by 200 units above the measured height.
        float transCarY= yPoint + carY + 200;//la constante 200 es para que lo borre el clear()
        
        return new LidarPoint(transCarX, transCarY, transCarZ);
    }
}
