using System;
using System.IO.Ports;
using UnityEngine;


public static class XbeeCommunication
{
    /// <summary>
    /// Delimiter byte that starts every frame in this protocol.
    /// </summary>
    private static readonly byte startFrameByte = 126; //0x7e
    private static readonly byte RXframeType = 144; //0x90

    /// <summary>
    /// Number of 6-byte measures per received frame, giving an 84-byte payload.
    /// </summary>
    public static readonly int amountRXdata = 14;   //Tamaño de mediciones (1 medida = 6 bytes) que recibirá en el frame
    public static readonly int amountTXdata = 1;    //Tamaño en bytes de comandos (1 comando solamente)

    private static SerialPort serialXbee;
    private static XbeeFrame RXframe;
    private static XbeeFrame TXframe;

    private static byte[] serialBuffer;


    /// <summary>
    /// Inicialización de variables para poder hacer la comunicacion serial
    /// </summary>
    public static void inicialize(){ 
        
        // Port name and baud rate are fixed; both must match the radio.
        serialXbee = new SerialPort("COM5", 115200, Parity.None, 8, StopBits.One);
        // A read with no data throws after 500 ms, which receiveFrame turns into null so the
        // mapping loop can recheck its exit conditions.
        serialXbee.ReadTimeout = 500;
        serialXbee.WriteTimeout = 500;

        RXframe = new XbeeFrame("RX_FRAME");
        TXframe = new XbeeFrame("TX_FRAME");

        // Sized for one full RX frame: 15 + 84 + 1 = 100 bytes.
        serialBuffer = new byte[RXframe.FRAME_TOTAL_BYTES];
    }


    /// <summary>
    /// Metodo para abrir la comunicacion serial
    /// </summary>
    /// <returns>retorna:
    ///     * true si es exitoso
    ///     * false si la comunicación lanzo alguna excepción (no se pudo abrir)</returns>
    public static bool open(){
        try{
            serialXbee.Open();
            return true;
        }catch{
            return false;
        }
    }

    /// <summary>
    /// Detiene y libera los recursos que ocupa el puerto serial.
    /// </summary>
    public static void dispose(){
        //Se termina el thread en la siguiente condición: !XbeeCommunication.isOpen() en el método de Main.receiveMappingData()
        serialXbee.Dispose();
    }

    /// <summary>
    /// Cierra la comunicación serial
    /// </summary>
    public static void close(){
        serialXbee.Close();
    }

    /// <summary>
    /// Sirve para verificar si les puertos seriales están abiertos
    /// </summary>
    /// <returns>Retorna true si está abierto, caso contrario false</returns>
    public static bool isOpen(){
        return serialXbee.IsOpen;
    }


    /* receiveFrame
    * Esta metodo recibe los datos que se encuentrar en el bus serial
    * retorno: 
    *      * RXframe: payload que se reibió  
    *      * null: si NO se recibió nada (ejemplo: timeout)
    * 
    * 
    */
    public static XbeeFrame receiveFrame(){
        
       serialBuffer[0] = 0; 
       bool frameOk = false; 
       try{
        while(!frameOk){
            // Discards bytes until a start delimiter is found, resynchronizing after partial or
            // corrupt data.
            serialXbee.Read(serialBuffer, 0, 1); //Leer el primer byte, comparamos el contenido para iniciar la recepcion del nuevo mensaje de frame
            
            if(serialBuffer[0] == startFrameByte){
                // Reads two length bytes and the frame type; frames of other types are skipped by
                // searching for the next delimiter.
                for(int n = 1; n < 4; n += serialXbee.Read(serialBuffer, n, 4 - n)){}
                if(serialBuffer[3] == RXframeType) frameOk = true;
            }   
        }

        // SerialPort.Read may return fewer bytes than requested, so it is called until the frame is complete.
        for(int n = 4; n < RXframe.FRAME_TOTAL_BYTES; n += serialXbee.Read(serialBuffer, n, RXframe.FRAME_TOTAL_BYTES - n)){} //Se recibe el resto del frame
        // The same RXframe instance is reused and returned, so its payload is overwritten by the
        // next call.
        RXframe.setframe(serialBuffer); //Copy buffer bytes INTO the frame
        Array.Clear(serialBuffer, 0, serialBuffer.Length);//clean buffer
        // Checksum is not verified before the payload is used.
        RXframe.disassembleFrame(); //frame = header + payload... it separate the payload

        return RXframe;
       }catch(Exception e){
           Debug.LogError("Data receive ERROR: " + e.Message);
           return null;
       }
    }

    /// <summary>
    /// Le une el comando (char) con su valor (short) y lo guarda para enviarlo
    /// El valor se guarda como MSB (byte alto) seguido de LSB (byte bajo).
    /// </summary>
    /// <param name="letter">es la letra del comando</param>
    /// <param name="value">es el valor del comando</param>
    /// <returns>Retorna el frame formateado con el comando y su valor</returns>
    public static XbeeFrame createFrame(char letter, ushort value){
        // Writes into the single shared TX payload; the header is fixed in the XbeeFrame
        // constructor.
        TXframe.getFramePayload().SetValue((byte)letter, 0); //command B, F, S, etc
        TXframe.getFramePayload().SetValue((byte)(value >> 8), 1); //MSB
        TXframe.getFramePayload().SetValue((byte)value, 2); //LSB

        return TXframe;
    }

    public static bool sendData(XbeeFrame frame){
        try{
            // Write timeout or a closed port both report false instead of throwing.
            serialXbee.Write(frame.getFrame(), 0, frame.FRAME_TOTAL_BYTES);
            return true;
        }catch{}
        return false;
    }
}    
