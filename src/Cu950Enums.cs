namespace ASM970.Lib.Cu950
{
    #region ErrorType
    /// <summary>
    /// The errors that the library reports through Cu950Controller.Error.
    /// </summary>
    public enum ErrorType
    {
        /// <summary>No error.</summary>
        None,

        /// <summary>The port number is out of range.</summary>
        PortNumberError,

        /// <summary>The port is already in use.</summary>
        PortRepeatError,

        /// <summary>No link code came from the panel for 180 seconds.</summary>
        ConnectTimeoutError
    }
    #endregion

    #region ThreadStatus
    /// <summary>
    /// The thread that built an event's args.
    /// </summary>
    public enum ThreadStatus
    {
        /// <summary>The reader thread, "CU950ReadTimerThread".</summary>
        Inside,

        /// <summary>Any other thread.</summary>
        Outside
    }
    #endregion

    #region Cu950Function
    /// <summary>
    /// The functions that Cu950Controller raises for the panel's inputs.
    /// </summary>
    public enum Cu950Function
    {
        /// <summary>ESC.</summary>
        Esc,

        /// <summary>START CAMERA.</summary>
        StartCamera,

        /// <summary>PRESET.</summary>
        PresetCall,

        /// <summary>PRESET with shift.</summary>
        PresetSetting,

        /// <summary>BACK JUMP.</summary>
        BackJump,

        /// <summary>JUMP.</summary>
        Jump,

        /// <summary>ALARM LIVE.</summary>
        AlarmLive,

        /// <summary>ALARM PLAY.</summary>
        AlarmPlay,

        /// <summary>ALARM RESET.</summary>
        AlarmReset,

        /// <summary>STOP SEQUENCE.</summary>
        StopSequence,

        /// <summary>START SEQUENCE.</summary>
        StartSequence,

        /// <summary>STOP.</summary>
        Stop,

        /// <summary>PLAY.</summary>
        Play,

        /// <summary>PLAY with shift.</summary>
        Pause,

        /// <summary>REC.</summary>
        StartRecording,

        /// <summary>REC with shift.</summary>
        StopRecording,

        /// <summary>LAST.</summary>
        GotoLast,

        /// <summary>IRIS CLOSE, held.</summary>
        IrisClose,

        /// <summary>IRIS OPEN, held.</summary>
        IrisOpen,

        /// <summary>AUTO ON.</summary>
        AutoOn,

        /// <summary>AUTO OFF.</summary>
        AutoOff,

        /// <summary>FOCUS NEAR, held.</summary>
        FocusNear,

        /// <summary>FOCUS FAR, held.</summary>
        FocusFar,

        /// <summary>FOCUS AUTO.</summary>
        FocusAuto,

        /// <summary>AUX1.</summary>
        Aux1On,

        /// <summary>AUX1 with shift.</summary>
        Aux1Off,

        /// <summary>AUX2.</summary>
        Aux2On,

        /// <summary>AUX2 with shift.</summary>
        Aux2Off,

        /// <summary>DISPLAY MULTI SCREEN.</summary>
        DisplayMultiScreen,

        /// <summary>DISPLAY 1SCREEN.</summary>
        Display1Screen,

        /// <summary>DISPLAY 4SCREEN.</summary>
        Display4Screen,

        /// <summary>DISPLAY 9SCREEN.</summary>
        Display9Screen,

        /// <summary>DISPLAY 16SCREEN.</summary>
        Display16Screen,

        /// <summary>START GROUP.</summary>
        StartGroup,

        /// <summary>ENTER.</summary>
        Enter,

        /// <summary>Jog dial left with shuttle hold on.</summary>
        Skip,

        /// <summary>Jog dial left.</summary>
        NextImage,

        /// <summary>Jog dial right with shuttle hold on.</summary>
        BackSkip,

        /// <summary>Jog dial right.</summary>
        PreviousImage,

        /// <summary>Shuttle back to centre from forward.</summary>
        Foward1,

        /// <summary>Shuttle forward position 1.</summary>
        Foward2,

        /// <summary>Shuttle forward position 2.</summary>
        Foward3,

        /// <summary>Shuttle forward position 3.</summary>
        Foward4,

        /// <summary>Shuttle forward position 4.</summary>
        Foward5,

        /// <summary>Shuttle forward position 5.</summary>
        Foward6,

        /// <summary>Shuttle forward position 6.</summary>
        Foward7,

        /// <summary>Shuttle back to centre from rewind.</summary>
        Rewind1,

        /// <summary>Shuttle rewind position 11.</summary>
        Rewind2,

        /// <summary>Shuttle rewind position 12.</summary>
        Rewind3,

        /// <summary>Shuttle rewind position 13.</summary>
        Rewind4,

        /// <summary>Shuttle rewind position 14.</summary>
        Rewind5,

        /// <summary>Shuttle rewind position 15.</summary>
        Rewind6,

        /// <summary>Shuttle rewind position 16.</summary>
        Rewind7
    }
    #endregion

    #region KeyStatus
    /// <summary>
    /// The state of the shift key.
    /// </summary>
    internal enum KeyStatus
    {
        /// <summary>Released: not shifted.</summary>
        Up,

        /// <summary>Held: shifted.</summary>
        Down,

        /// <summary>Not shifted, as Cu950Controller reads it; the same value as Up.</summary>
        Off = Up
    }
    #endregion

    #region ShuttleHoldStatus
    /// <summary>
    /// The state of the shuttle hold.
    /// </summary>
    internal enum ShuttleHoldStatus
    {
        /// <summary>Hold on.</summary>
        On,

        /// <summary>Hold off.</summary>
        Off
    }
    #endregion

    #region TcpListenerStatus
    /// <summary>
    /// The state of the listener and of the panel's connection.
    /// </summary>
    internal enum TcpListenerStatus
    {
        /// <summary>No listener.</summary>
        Closed,

        /// <summary>Listening, with no panel connected.</summary>
        Listen,

        /// <summary>The listener has just started.</summary>
        ListenStart,

        /// <summary>The port number is out of range.</summary>
        PortNumberError,

        /// <summary>The port is already in use.</summary>
        PortRepeatError,

        /// <summary>A panel has just connected.</summary>
        EstablishedStart,

        /// <summary>A panel is connected.</summary>
        Established
    }
    #endregion

    #region KeyType
    /// <summary>
    /// The kinds of input that Cu950KeyStatusController records.
    /// </summary>
    internal enum KeyType
    {
        /// <summary>A push switch.</summary>
        PushSwitch,

        /// <summary>The joystick.</summary>
        Joystick,

        /// <summary>A jog dial step.</summary>
        JogDial,

        /// <summary>A shuttle position.</summary>
        Shuttling,

        /// <summary>No type named: all types, or not recorded.</summary>
        NoAppointment
    }
    #endregion
}
