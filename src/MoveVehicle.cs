using UnityEngine;

/// <summary>
/// Each method sends one command frame with a 16-bit value; the scene model is moved by the caller
/// regardless of the result.
/// </summary>
public static class MoveVehicle
{

    /* forward  F
    *  Envía un comando para avanzar el vehículo a las cm pasadas como parámetros
    *  Parámetros: 
    *      * centimeters: cm que se avanzará el vehículo
    *  retorno: 
    *      * true si se pudo enviar el comando sin problemas
    *      * false si hubo algún error del comando.
    * 
    */
    public static bool forward(ushort centimeters){
        // Value goes out as two bytes, high byte first, so up to 65535 cm.
        if(Command.send('F', centimeters)) return true;
        else return false;
    }

    /* backward B
    *  Envía un comando para retrocedar el vehículo a las cm pasadas como parámetros
    *  Parámetros: 
    *      * centimeters: cm que se retrocederá el vehículo
    *  Retorno: 
    *      * true si se pudo enviar el comando sin problemas
    *      * false si hubo algún error del comando.
    * 
    * 
   */
   public static bool backward(ushort centimeters){
       if(Command.send('B', centimeters)) return true;
       else return false;
   }

    /* toTheLeft  L
    *  Envía un comando para girar el vehículo hacia la izquierda cierta cantidad de grados
    *  Parámetros: 
    *      * degrees: grados que se girará el vehículo (hacia la izquierda)
    *  retorno: 
    *      * true si se pudo enviar el comando sin problemas
    *      * false si hubo algún error del comando.
    * 
    * 
   */
    public static bool toTheLeft(ushort degrees){
       // L and R carry whole degrees; fractional turns cannot be expressed.
       if(Command.send('L', degrees)) return true;
       else return false;
   }

    /* toTheRight  R
    *  Envía un comando para girar el vehículo hacia la derecha cierta cantidad de grados
    *  Parámetros: 
    *      * degrees: grados que se girará el vehículo (hacia la derecha)
    *  retorno: 
    *      * true si se pudo enviar el comando sin problemas
    *      * false si hubo algún error del comando.
    * 
   */
    public static bool toTheRight(ushort degrees){
       if(Command.send('R', degrees)) return true;
       else return false;
   }
}
