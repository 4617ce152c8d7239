using System.Collections.Generic;
using System;
using UnityEngine;


/* XbeeFrame
* Esta classe arma un frame con toda la información y formato necesario para poder comunicar por el Xbee utilizado.
*   Este frame se diferencia entre un RX frame (frame a recibir) y un TX frame (frame a enviar).
*   
* parámetro para el constructor
*   * "RX_FRAME": se crea un frame para recibir.
*   * "TX_FRAME": se crea un frame para enviar.
* retorno: objeto de tipo frame, particularizado seǵun el tipo.
* 
* 
*/
public class XbeeFrame
{   
    /// <summary>
    /// Header plus payload plus one trailing checksum byte.
    /// </summary>
    public int FRAME_TOTAL_BYTES { get; }

    public int FRAME_HEADER_BYTES { get; }
    public int FRAME_PAYLOAD_BYTES { get;}

    private byte[] frameHeader;
    private byte[] framePayload;
    private byte[] frame;
    private int chksum;

    public XbeeFrame(string frameType){
        if(frameType == "RX_FRAME")
        {
            FRAME_HEADER_BYTES = 15;
            // 14 measures of 6 bytes each, so 84 bytes.
            FRAME_PAYLOAD_BYTES = XbeeCommunication.amountRXdata * LidarMeasure.measureByteSize;
            FRAME_TOTAL_BYTES = FRAME_HEADER_BYTES +  FRAME_PAYLOAD_BYTES + 1;
            

            frame = new byte[FRAME_TOTAL_BYTES];
            frameHeader = new byte[FRAME_HEADER_BYTES];
            framePayload = new byte[FRAME_PAYLOAD_BYTES]; 
        }

        if(frameType == "TX_FRAME")
        {
            // 17 header bytes + 3 payload bytes + 1 checksum = 21 bytes per command.
            FRAME_HEADER_BYTES = 17;
            FRAME_PAYLOAD_BYTES = XbeeCommunication.amountTXdata * Command.commandByteSize;
            FRAME_TOTAL_BYTES = FRAME_HEADER_BYTES +  FRAME_PAYLOAD_BYTES + 1;
            
            frame = new byte[FRAME_TOTAL_BYTES];
            framePayload = new byte[FRAME_PAYLOAD_BYTES];
            // Fixed transmit header for every command, including the start delimiter, length and
            // addressing bytes.
            frameHeader = new byte[]{0x7e, 0x0, 0x11, 0x10, 0x01, 0x00, 0x13, 0xa2, 0x00, 0x41, 0xbb, 0xc1, 0xa9, 0xff, 0xfe, 0x00, 0x00};
        }
        
        chksum = 0;
    }

    public byte[] getFrameHeader () {return frameHeader;}
    public bool setFrameHeader (byte[] frameHeader){
        if(frameHeader != null){
            this.frameHeader = frameHeader;
            return true;
        }
        else return false;
    } 
    

    public byte[] getFramePayload () {return framePayload;}
    public bool setFramePayload (byte[] framePayload){
        if(framePayload != null){
            this.framePayload = framePayload;
            return true;
        }
        else return false;
    }
    
    /// <summary>
    /// Metodo de la clase que se utiliza para obtener el frame
    /// </summary>
    /// <returns>Retorna el frame con el  header y el payload ensamblado</returns>
    public byte[] getFrame(){return assembleFrame();}
    public void setframe(byte[] frame){
        // Copies exactly FRAME_TOTAL_BYTES; the source must be at least that long.
        for(int i = 0; i < FRAME_TOTAL_BYTES; i++){
            this.frame[i] = frame[i];
        }
    }

    /// <summary>
    /// Metodo de la clase que une el header, el payload y el chksum
    /// </summary>
    /// <returns>Retorna el frame con el  header y el payload ensamblado</returns>
    private byte[] assembleFrame(){
        frameHeader.CopyTo(frame, 0);
        framePayload.CopyTo(frame, FRAME_HEADER_BYTES);

        // Checksum is recomputed on every call, since the payload changes between commands.
        frame[FRAME_TOTAL_BYTES - 1] = calculateChksum();

        return frame;
    }

    /// <summary>
    /// Metodo de la clase que separa el header del payload
    /// </summary>
    public void disassembleFrame(){
        // Stops before the last byte so the checksum is not copied into the payload.
        for(int i=0; i < FRAME_TOTAL_BYTES - 1 ; i++){
            if(i < FRAME_HEADER_BYTES) frameHeader[i] = frame[i];
            else framePayload[ i - FRAME_HEADER_BYTES] = frame[i];
        }
    }

    /// <summary>
    /// Metodo de la clase que calcula el valor del chksum de cada frame
    /// </summary>
    /// <returns>Retorna el valor del chksum de cada frame</returns>
    public byte calculateChksum()
    {
        chksum = 0;
        
        // Starts after the delimiter and the two length bytes, which the checksum excludes.
        for(int i=3; i < FRAME_HEADER_BYTES ; i++){
            chksum += frameHeader[i];
        }
        for(int j = 0; j < FRAME_PAYLOAD_BYTES; j++){
            chksum += framePayload[j];
        }

        // 0xFF minus the low byte of the sum. Example: sum 0x1A3 gives 0xFF - 0xA3 = 0x5C.
        chksum = 255 - (255 & chksum);

        return (byte)chksum;
    }

    /// <summary>
    /// Método de la clase que comprueba si el frame está bien utilizando el anterior método
    /// </summary>
    /// <returns>retorna true si es correcto, false si tiene erroes</returns>
    public bool frameOk(){
        if(calculateChksum() == frame[FRAME_TOTAL_BYTES - 1]) return true;
        else return false;
    }
}    
