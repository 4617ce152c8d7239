using UnityEngine;
public static class MoveServo
{

    public static void inicialize()
    {
        // Centres the sweep at zero before each new mapping run.
        toAngle(0);
    }

    /* toAngle  S
    *  Envía un comando para mover el servo a los grados pasados como parámetro
    *  Parámetros: 
    *      * degrees: grados a los que se moverá el servo, en el rango [0, 180]
    *  retorno: 
    *      * true si se pudo enviar el comando sin problemas
    *      * false si el valor está fuera de rango o hubo algún error del comando.
    */
    public static bool toAngle(ushort degrees){
        // ushort cannot be negative, so only the upper bound can reject a value.
        if(degrees< 0 || degrees > 180){
            return false;
        }
        else if(Command.send('S', degrees))
        {
            return true;
        }
        else return false;
    }
}
