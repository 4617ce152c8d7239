using UnityEngine;

/// <summary>
/// Mapping state shared by the GUI and the mapping thread: "off", "on" or "stopped".
/// </summary>
public static class Mapping
{
   private static string state = "off";

   /* on    M
    *  Setea el estado del mapeo y envía un comando para prender el servo como también el Xbee
    *  Esto para que el Xbee trace la señal RX a TX (el Xbee se convierte en algo como un pasamano o también "bypass")
    *  retorno: 
    *      * true si se pudo enviar el comando sin problemas
    *      * false si hubo algún error del comando.
    * 
    * 
   */
    public static bool on(){
       // The state only changes when the command is sent; on a failed send the previous state
       // stays.
       if(Command.send('M', 0)){
            state = "on";
            return true;
       }
       else return false;
    }

    /* off   P
    *  Setea el estado del mapeo a off y envía un comando para apagar el servo como también el Xbee}
    *  Esto para que el Xbee deje de trazar la señal RX a TX (el Xbee deja de ser un pasamano o también "bypass")
    *  retorno: 
    *      * true si se pudo enviar el comando sin problemas
    *      * false si hubo algún error del comando.
    *
   */
   public static bool off(){
       if(Command.send('P', 0)){
            state = "off";
            return true;
       }
       else return false;
   }

   /* stop P
    * Igual que el off pero setea el estado del mapeo a stopped
   */
    public static bool stop(){
        // Sends the same P as off; only the local state differs, which keeps the receive thread
        // waiting instead of exiting.
        if(Command.send('P', 0)){
            state = "stopped";
            return true;
       }
       else return false; 
    }



    /* getState
    * return: el estado del mapeo, puede ser: on, stopped u off.
    */
   public static string getState(){
       return state;
   }
}
