using UnityEngine;

public static class Command{
   
   /// <summary>
   /// Byte 0 is the command letter; bytes 1 and 2 are the value, high byte first.
   /// </summary>
   public static readonly int commandByteSize = 3; //1 letra, 2 valor

   /*send
    *  Articula el comando con su valor para enviarlo como un frame por el Xbee
    *
    *  Parametros: la letra del comando junto con su valor como parámetro
    * retorno: true si el envío fue exitoso, false si hubo algún error o no se pudo enviar
   */
   public static bool send(char command, ushort value){
       
       // Builds the frame in the shared TX buffer; it is not synchronized against concurrent
       // senders.
       if(XbeeCommunication.sendData(XbeeCommunication.createFrame(command, value))) return true;
       else return false;
   }
}
