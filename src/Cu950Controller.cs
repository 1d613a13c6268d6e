/*
 * Turns text messages raised by a read/write timer layer into typed key, joystick and error events
 * for a control unit. The constructor creates that layer and subscribes to its message, error and
 * continuation events. Start, Stop and Clear forward to the layer, but do nothing when called on
 * the thread named Cu950ReadWriteTimer.THREAD_NAME. The first character of each message picks a
 * parser: "A" for push switches, "B" for the joystick and "C" for the jog dial and shuttle. The
 * parsers share the last joystick and shuttle values, a held-key flag and the last raised event
 * args, which the continuation handler replays to repeat held keys and joystick moves.
 */
using System;
using System.Threading;


namespace ASM970.Lib.Cu950
{
    /// <summary>
    /// Owns one Cu950ReadWriteTimer and is its only listener here; consumers subscribe to the
    /// public events below instead of reading messages themselves.
    /// </summary>
    public class Cu950Controller : IDisposable
    {
        /// <summary>
        /// Raised when an iris or focus key goes down, then raised again on each continuation from
        /// the layer until the matching release arrives.
        /// </summary>
        public event EventHandler<Cu950KeyEventArgs> KeyDownEX;
        public event EventHandler<Cu950KeyEventArgs> KeyUpEX;
        /// <summary>
        /// One-shot notification for keys, jog steps and shuttle positions; these are never
        /// repeated by the continuation handler.
        /// </summary>
        public event EventHandler<Cu950KeyEventArgs> KeyPressEX;
        /// <summary>
        /// Raised for each changed joystick reading, and replayed on continuation while any axis
        /// stays non-zero.
        /// </summary>
        public event EventHandler<Cu950JoystickEventArgs> JoystickMove;
        public event EventHandler<Cu950ErrorEventArgs> Error;

        /// <summary>
        /// Set only when a KeyDownEX is actually raised and cleared by every key-up; while true,
        /// the continuation handler re-raises KeyDownEX with _controllerEventArgs.
        /// </summary>
        private bool _keydown = false;
        /// <summary>
        /// Set to this whenever a key-down or joystick event is raised; the joystick replay checks
        /// it is non-null, so no replay happens before the first joystick event.
        /// </summary>
        private object _sender;
        /// <summary>
        /// Args of the last raised key-down, reused as-is for every repeat.
        /// </summary>
        private Cu950KeyEventArgs _controllerEventArgs;
        /// <summary>
        /// Args of the last raised joystick move, reused as-is for every replay.
        /// </summary>
        private Cu950JoystickEventArgs _joystickEventArgs;

        /// <summary>
        /// This and the three interval properties below hold no value of their own; they read and
        /// write the timer layer's setting directly.
        /// </summary>
        public ushort PushSwitchInterval
        {
            set { _middleLayer.PushSwitchInterval = value; }
            get { return _middleLayer.PushSwitchInterval; }
        }

        public ushort JoystickInterval
        {
            set { _middleLayer.JoystickInterval = value; }
            get { return _middleLayer.JoystickInterval; }
        }

        public ushort JogDialInterval
        {
            set { _middleLayer.JogDialInterval = value; }
            get { return _middleLayer.JogDialInterval; }
        }

        public ushort ShuttlingInterval
        {
            set { _middleLayer.ShuttlingInterval = value; }
            get { return _middleLayer.ShuttlingInterval; }
        }

        /// <summary>
        /// Subscribes to all three layer events before any Start call, so nothing the layer raises
        /// once started is missed.
        /// </summary>
        public Cu950Controller()
        {
            _middleLayer = new Cu950ReadWriteTimer();
            _middleLayer.ReceiveMessage += new EventHandler<Cu950InternalEventArgs>(_middleLayer_ReceiveMessage);
            _middleLayer.Error += new EventHandler<Cu950InternalEventArgs>(_middleLayer_Error);
            _middleLayer.ControllerEventContinues += new EventHandler(_middleLayer_ControllerEventContinues);
        }

        private Cu950ReadWriteTimer _middleLayer;

        /// <summary>
        /// Previous shuttle position; StartShuttling reads it to decide whether a return to 0 means
        /// Foward1, Rewind1 or nothing.
        /// </summary>
        private int _lastShuttling = 0;
        /// <summary>
        /// Last pan, tilt and zoom values raised; used to drop duplicate joystick readings and to
        /// decide whether continuations replay the joystick.
        /// </summary>
        private int _lastPan = 0;
        private int _lastTilt = 0;
        private int _lastZoom = 0;
        private string _lastdirect = null;

        /// <summary>
        /// Returns false without touching the layer when the calling thread's name equals the
        /// layer's thread name; otherwise it returns the layer's own result.
        /// </summary>
        public bool Start()
        {	
        	if(string.Compare(Thread.CurrentThread.Name, Cu950ReadWriteTimer.THREAD_NAME) == 0)
            {
            	return false;
            }
            	
            if(_middleLayer.Start())
            {
                // Resets the stored readings so that the first joystick message after a start is
                // compared against zero rather than stale values.
                InitializeFields();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same thread guard as Start; the stored readings are reset only when the layer reports a
        /// successful stop.
        /// </summary>
        public bool Stop()
        {
            if(string.Compare(Thread.CurrentThread.Name, Cu950ReadWriteTimer.THREAD_NAME) == 0)
            {
            	return false;
            }
            
            if(_middleLayer.Stop())
            {
                InitializeFields();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Silently ignored on the layer's named thread; elsewhere it asks the layer to clear.
        /// </summary>
        public void Clear()
        {
            if(string.Compare(Thread.CurrentThread.Name, Cu950ReadWriteTimer.THREAD_NAME) == 0)
            {
            	return;
            }
            	
            _middleLayer.Clear();
        }

        #region IDisposable メンバ

        /// <summary>
        /// Disposes the layer and drops the reference, so a second Dispose call finds null and does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed layer is released, and only when called with true; the false path does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_middleLayer != null)
                {
                    _middleLayer.Dispose();
                    _middleLayer = null;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resets the stored readings before raising Error; with all three joystick values at zero,
        /// continuations stop replaying the joystick after a failure.
        /// </summary>
        private void _middleLayer_Error(object sender, Cu950InternalEventArgs e)
        {
            InitializeFields();

            if (Error != null)
            {
                Cu950ErrorEventArgs ee = new Cu950ErrorEventArgs(e.Error);
                Error(this, ee);
            }
        }

        /// <summary>
        /// Messages that are empty or start with any letter other than A, B or C are dropped
        /// without an event.
        /// </summary>
        private void _middleLayer_ReceiveMessage(object sender, Cu950InternalEventArgs e)
        {
            if (e.Message.Length == 0)
            {
                return;
            }

            string head = e.Message.Substring(0, 1);

            switch (head)
            {
                case "A":
                    ParsePushSwitch(e.Message, e.Number, e.Shift);
                    break;
                case "B":
                    ParseJoystick(e.Message);
                    break;
                case "C":
                    ParseJogShuttle(e.Message, e.Number, e.ShuttleHold);
                    break;
            }
        }

        private void InitializeFields()
        {
            _lastShuttling = 0;
            _lastZoom = 0;
            _lastPan = 0;
            _lastTilt = 0;
        }

        /// <summary>
        /// Characters 1 and 2 of the message are a key letter followed by "+" for press or "-" for
        /// release, so the message needs at least three characters. Most keys raise KeyPressEX on
        /// "+" and ignore "-"; iris and focus keys raise KeyDownEX and KeyUpEX so they repeat while
        /// held. The shift status picks the alternate function for preset, play, rec and both aux
        /// keys.
        /// </summary>
        private void ParsePushSwitch(string message, int number, KeyStatus shift)
        {
            if (message.Length == 0)
            {
                return;
            }

            // For example, "AK+" gives "K+", which raises Play with shift off and Pause with shift
            // on.
            string switchpos = message.Substring(1, 2);

            switch (switchpos)
            {
                // Esc, start camera, preset, start sequence and start group each tell the layer to
                // clear its numeric key before the press is raised.
                case "A+":     // ESC +
                    _middleLayer.ClearNumericKey();
                    CallEventKeyPress(Cu950Function.Esc, number);
                    break;

                case "A-":     // ESC -
                    break;

                case "B+":     // START CAMERA +
                    _middleLayer.ClearNumericKey();
                    CallEventKeyPress(Cu950Function.StartCamera, number);
                    break;

                case "B-":     // START CAMERA -
                    break;

                case "D+":     // PRESET +
                    _middleLayer.ClearNumericKey();
                    if (shift == KeyStatus.Off)
                    {
                        CallEventKeyPress(Cu950Function.PresetCall, number);
                    }
                    else
                    {
                        CallEventKeyPress(Cu950Function.PresetSetting, number);
                    }
                    break;

                case "D-":    // PRESET -
                    break;

                case "G+":     // BACK JUMP +
                    CallEventKeyPress(Cu950Function.BackJump, number);
                    break;

                case "G-":     // BACK JUMP -
                    break;

                case "H+":     // JUMP +
                    CallEventKeyPress(Cu950Function.Jump, number);
                    break;

                case "H-":     // JUMP -
                    break;
                    
                case "d+":     // ALARM LIVE +
                    CallEventKeyPress(Cu950Function.AlarmLive, number);
                    break;

                case "d-":     // ALARM LIVE -
                    break;

                case "e+":     // ALARM PLAY +
                    CallEventKeyPress(Cu950Function.AlarmPlay, number);
                    break;

                case "e-":     // ALARM PLAY -
                    break;

                case "f+":     // ALARM RESET +
                    CallEventKeyPress(Cu950Function.AlarmReset, number);
                    break;

                case "f-":     // ALARM RESET -
                    break;

                case "X+":     // STOP SEQUENCE +
                    CallEventKeyPress(Cu950Function.StopSequence, number);
                    break;

                case "X-":     // STOP SEQUENCE -
                    break;

                case "Y+":     // START SEQUENCE +
                    _middleLayer.ClearNumericKey();
                    CallEventKeyPress(Cu950Function.StartSequence, number);
                    break;

                case "Y-":     // START SEQUENCE -
                    break;

                case "J+":     // STOP +
                    CallEventKeyPress(Cu950Function.Stop, number);
                    break;

                case "J-":     // STOP -
                    break;

                case "K+":     // PLAY +
                    if (shift == KeyStatus.Off)
                    {
                        CallEventKeyPress(Cu950Function.Play, number);
                    }
                    else
                    {
                        CallEventKeyPress(Cu950Function.Pause, number);
                    }
                    break;

                case "K-":     // PLAY -
                    break;

                case "L+":     // REC +
                    if (shift == KeyStatus.Off)
                    {
                        CallEventKeyPress(Cu950Function.StartRecording, number);
                    }
                    else
                    {
                        CallEventKeyPress(Cu950Function.StopRecording, number);
                    }
                    break;

                case "L-":     // REC -
                    break;

                case "Z+":     // LAST +
                    CallEventKeyPress(Cu950Function.GotoLast, number);
                    break;

                case "Z-":     // LAST -
                    break;

                // A press starts the held-key repeat; the matching "p-" release clears it through
                // CallEventKeyUp.
                case "p+":     // IRIS CLOSE +
                    CallEventKeyDown(Cu950Function.IrisClose, number);
                    break;

                case "p-":     // IRIS CLOSE -
                    CallEventKeyUp(Cu950Function.IrisClose, number);
                    break;

                case "q+":     // IRIS OPEN+
                    CallEventKeyDown(Cu950Function.IrisOpen, number);
                    break;

                case "q-":     // IRIS OPEN -
                    CallEventKeyUp(Cu950Function.IrisOpen, number);
                    break;

                case "t+":     // AUTO ON +
                    CallEventKeyPress(Cu950Function.AutoOn, number);
                    break;

                case "t-":     // AUTO ON -
                    break;

                case "u+":     // AUTO OFF +
                    CallEventKeyPress(Cu950Function.AutoOff, number);
                    break;

                case "u-":     // AUTO OFF -
                    break;

                case "r+":     // FOCUS NEAR +
                    CallEventKeyDown(Cu950Function.FocusNear, number);
                    break;

                case "r-":     // FOCUS NEAR -
                    CallEventKeyUp(Cu950Function.FocusNear, number);
                    break;

                case "s+":     // FOCUS FAR +
                    CallEventKeyDown(Cu950Function.FocusFar, number);
                    break;

                case "s-":     // FOCUS FAR -
                    CallEventKeyUp(Cu950Function.FocusFar, number);
                    break;

                case "o+":     // FOCUS AUTO +
                    CallEventKeyPress(Cu950Function.FocusAuto, number);
                    break;

                case "o-":     // FOCUS AUTO -
                    break;

                case "R+":     // AUX1 +
                    if (shift == KeyStatus.Off)
                    {
                        CallEventKeyPress(Cu950Function.Aux1On, number);
                    }
                    else
                    {
                        CallEventKeyPress(Cu950Function.Aux1Off, number);
                    }
                    break;

                case "R-":     // AUX1 -
                    break;

                case "S+":     // AUX2 +
                    if (shift == KeyStatus.Off)
                    {
                        CallEventKeyPress(Cu950Function.Aux2On, number);
                    }
                    else
                    {
                        CallEventKeyPress(Cu950Function.Aux2Off, number);
                    }
                    break;

                case "S-":     // AUX2 -
                    break;

                case "U+":     // DISPLAY MULTI SCREEN +
                    CallEventKeyPress(Cu950Function.DisplayMultiScreen, number);
                    break;

                case "U-":     // DISPLAY MULTI SCREEN -
                    break;
                // These keys, like start group and enter, have no release case, so their "-"
                // messages match nothing and are ignored.
                case "i+":     // DISPLAY 1SCREEN +
                    CallEventKeyPress(Cu950Function.Display1Screen, number);
                    break;
                case "j+":     // DISPLAY 4SCREEN +
                    CallEventKeyPress(Cu950Function.Display4Screen, number);
                    break;
                case "k+":     // DISPLAY 9SCREEN +
                    CallEventKeyPress(Cu950Function.Display9Screen, number);
                    break;
                case "l+":     // DISPLAY 16SCREEN +
                    CallEventKeyPress(Cu950Function.Display16Screen, number);
                    break;
                case "C+":     // START GROUP +
                    _middleLayer.ClearNumericKey();
                    CallEventKeyPress(Cu950Function.StartGroup, number);
                    break;
                case "n+":     // ENTER +
                    CallEventKeyPress(Cu950Function.Enter, number);
                    break;
            }
        }

        /// <summary>
        /// Character 1 is a direction letter, characters 2-3 are the pan magnitude in hex, 4-5 the
        /// tilt magnitude in hex, and 6 is a single decimal zoom digit, so at least seven
        /// characters are needed. For example, "Bb3A107" gives direction "b", pan 0x3A = 58 turned
        /// into -58, tilt 0x10 = 16 kept positive, and zoom 7 turned into -3.
        /// </summary>
        private void ParseJoystick(string message)
        {
            if (message.Length == 0)
            {
                return;
            }

            string direct = message.Substring(1, 1);
            int pan = Convert.ToInt32(message.Substring(2, 2), 16);                 // HEX -> DEC
            int tilt = Convert.ToInt32(message.Substring(4, 2), 16);                // HEX -> DEC
            int zoom = Convert.ToInt32(message.Substring(6, 1), 10);                // DEC -> DEC

            // Only the direction letter sets the sign, because the hex fields carry magnitude
            // only; "h" negates both pan and tilt.
            switch (direct)	           // Pan Scale -FF - +FF
            {
                case "h":
                case "a":
                case "b":
                    pan = -pan;
                    break;
            }

            switch (direct)	           // Tilt Scale -FF - +FF
            {
                case "f":
                case "g":
                case "h":
                    tilt = -tilt;
                    break;
            }

            // Digits 5 to 8 become -1 to -4; any other digit, such as 0 to 4, passes through
            // unchanged.
            switch (zoom)             // Zoom Scale -01 - -04
            {
                case 5:
                    zoom = -1;
                    break;
                case 6:
                    zoom = -2;
                    break;
                case 7:
                    zoom = -3;
                    break;
                case 8:
                    zoom = -4;
                    break;
            }

            // A reading identical to the last one after conversion raises nothing; the direction
            // letter is not part of this comparison.
            if ((_lastPan == pan) && (_lastTilt == tilt) && (_lastZoom == zoom))
            {
                return;
            }

            CallEventJoystickMove(pan, tilt, zoom, direct);

            // Stored only after the event is raised; the continuation handler replays it while any
            // of these stays non-zero.
            _lastPan = pan;
            _lastTilt = tilt;
            _lastZoom = zoom;
            _lastdirect = direct;
        }

        /// <summary>
        /// Message length decides the layout: 2 is jog only, 3 is shuttle only, 4 is jog then
        /// shuttle. Any other length leaves both parts empty, so both parsers return without
        /// raising anything. For example, "C105" gives jog "1" and shuttle "05".
        /// </summary>
        private void ParseJogShuttle(string message, int number, ShuttleHoldStatus shuttleHold)
        {
            string data = string.Empty;
            string shuttling = string.Empty;

            switch(message.Length)
            {
                case 2:
                	data = message.Substring(1, 1);
                	break;
                case 3:
                	shuttling = message.Substring(1, 2);
                	break;
                case 4:
                    data = message.Substring(1, 1);
                    shuttling = message.Substring(2, 2);
                    break;
            }
            
            ParseJogDial(data, number, shuttleHold);
            ParseShuttling(shuttling, number);
        }

        /// <summary>
        /// "1" raises Skip with shuttle hold on and NextImage otherwise; "2" raises BackSkip or
        /// PreviousImage in the same way. Any other value is ignored.
        /// </summary>
        private void ParseJogDial(string data, int number, ShuttleHoldStatus shuttleHold)
        {
            if (data.Length == 0)
            {
                return;
            }

            if (data.CompareTo("1") == 0)                       // JOG DIAL left
            {
                if (shuttleHold == ShuttleHoldStatus.On)
                {
                    CallEventKeyPress(Cu950Function.Skip, number);
                }
                else
                {
                    CallEventKeyPress(Cu950Function.NextImage, number);
                }
                return;
            }

            if (data.CompareTo("2") == 0)                       // JOG DIAL right
            {
                if (shuttleHold == ShuttleHoldStatus.On)
                {
                    CallEventKeyPress(Cu950Function.BackSkip, number);
                }
                else
                {
                    CallEventKeyPress(Cu950Function.PreviousImage, number);
                }
                return;
            }
        }

        /// <summary>
        /// Parses the two characters as decimal, so "05" becomes 5; StartShuttling runs before
        /// _lastShuttling is updated so it can see the previous position.
        /// </summary>
        private void ParseShuttling(string shuttling, int number)
        {
            if (shuttling.Length == 0)
            {
                return;
            }

            int sValue = Convert.ToInt32(shuttling, 10);

            StartShuttling(sValue, number);

            _lastShuttling = sValue;
        }

        /// <summary>
        /// Positions 1-6 raise Foward2 to Foward7 and 11-16 raise Rewind2 to Rewind7, on every
        /// message with no duplicate check. Position 0 raises Foward1 or Rewind1 only if the
        /// previous position was in the forward or rewind range, so 3 followed by 0 gives Foward4
        /// then Foward1, while 0 followed by 0 gives nothing. Positions 7-10 and any other value
        /// raise nothing.
        /// </summary>
        private void StartShuttling(int shuttling, int number)
        {
            switch (shuttling)
            {
                case 0:
                    if (_lastShuttling >= 1 && _lastShuttling <= 6)
                    {
                        CallEventKeyPress(Cu950Function.Foward1, number);
                    }
                    else
                        if (_lastShuttling >= 11 && _lastShuttling <= 16)
                        {
                            CallEventKeyPress(Cu950Function.Rewind1, number);
                        }
                    break;

                case 1:
                    CallEventKeyPress(Cu950Function.Foward2, number);
                    break;
                case 2:
                    CallEventKeyPress(Cu950Function.Foward3, number);
                    break;
                case 3:
                    CallEventKeyPress(Cu950Function.Foward4, number);
                    break;
                case 4:
                    CallEventKeyPress(Cu950Function.Foward5, number);
                    break;
                case 5:
                    CallEventKeyPress(Cu950Function.Foward6, number);
                    break;
                case 6:
                    CallEventKeyPress(Cu950Function.Foward7, number);
                    break;
                case 11:
                    CallEventKeyPress(Cu950Function.Rewind2, number);
                    break;
                case 12:
                    CallEventKeyPress(Cu950Function.Rewind3, number);
                    break;
                case 13:
                    CallEventKeyPress(Cu950Function.Rewind4, number);
                    break;
                case 14:
                    CallEventKeyPress(Cu950Function.Rewind5, number);
                    break;
                case 15:
                    CallEventKeyPress(Cu950Function.Rewind6, number);
                    break;
                case 16:
                    CallEventKeyPress(Cu950Function.Rewind7, number);
                    break;
                case 7:
                case 8:
                case 9:
                case 10:
                    break;
            }
        }

        /// <summary>
        /// The args and the held flag are stored only when KeyDownEX has a subscriber, so with no
        /// subscriber no repeat is ever started.
        /// </summary>
        private void CallEventKeyDown(Cu950Function code, int number)
        {
            if (KeyDownEX != null)
            {
                _controllerEventArgs = new Cu950KeyEventArgs(code, number);
                _sender = this;

                _keydown = true;
                KeyDownEX(this, _controllerEventArgs);
            }
        }

        /// <summary>
        /// Any stored key-down args stay in _controllerEventArgs, but they are not replayed once
        /// the flag is false.
        /// </summary>
        private void CallEventKeyUp(Cu950Function code, int number)
        {
            // The held flag is cleared even with no handler, so the repeat ends on release.
            _keydown = false;
            if (KeyUpEX != null)
            {
                Cu950KeyEventArgs ee = new Cu950KeyEventArgs(code, number);
                KeyUpEX(this, ee);
            }
        }

        /// <summary>
        /// Builds fresh args that are not stored, which is why key presses are never repeated.
        /// </summary>
        private void CallEventKeyPress(Cu950Function code, int number)
        {
            if (KeyPressEX != null)
            {
                Cu950KeyEventArgs ee = new Cu950KeyEventArgs(code, number);
                KeyPressEX(this, ee);
            }
        }

        /// <summary>
        /// Stores the args and sender only when there is a subscriber; the continuation handler
        /// replays these stored args.
        /// </summary>
        private void CallEventJoystickMove(int pan, int tilt, int zoom, string direct)
        {
            if (JoystickMove != null)
            {
                _joystickEventArgs = new Cu950JoystickEventArgs(pan, tilt, zoom, direct);
                _sender = this;

                JoystickMove(this, _joystickEventArgs);
            }
        }

        /// <summary>
        /// Raised by the timer layer. While the last joystick reading is non-zero on any axis, the
        /// stored move is raised again, so a stick held still keeps reporting even though duplicate
        /// readings are dropped in ParseJoystick. A held iris or focus key likewise gets another
        /// KeyDownEX.
        /// </summary>
        private void _middleLayer_ControllerEventContinues(object sender, EventArgs e)
        {
            if ((_lastPan != 0) || (_lastTilt != 0) || (_lastZoom != 0))	// MovePanTiltContinues
            {
                if ((JoystickMove != null) && (_sender != null) && (_joystickEventArgs != null))
                {
                    JoystickMove(_sender, _joystickEventArgs);
                }
            }

            if (_keydown && (KeyDownEX != null))
            {
                KeyDownEX(this, _controllerEventArgs);
            }
        }

        #endregion
    }

    /// <summary>
    /// Like the other args classes, it records at construction whether the current thread's name
    /// equals the layer's thread name.
    /// </summary>
    public class Cu950ErrorEventArgs : EventArgs
    {
        private ErrorType _err;
        public ErrorType Error
        {
            get { return _err; }
        }

        private ThreadStatus _thread;
        public ThreadStatus Thread
        {
            get { return _thread; }
        }

        public Cu950ErrorEventArgs(ErrorType err)
        {
            _err = err;
            
            // An unnamed thread has a null name, which never compares equal to a named thread, so
            // it is marked Outside.
            if (string.Compare(System.Threading.Thread.CurrentThread.Name, Cu950ReadWriteTimer.THREAD_NAME) == 0)
            {
                _thread = ThreadStatus.Inside;
            }
            else
            {
                _thread = ThreadStatus.Outside;
            }
        }
    }

    /// <summary>
    /// Code is the function the key mapped to after applying shift or shuttle hold; Number is
    /// passed through from the layer's message args.
    /// </summary>
    public class Cu950KeyEventArgs : EventArgs
    {
        private Cu950Function _code;
        public Cu950Function Code
        {
            get { return _code; }
        }

        private int _number;
        public int Number
        {
            get { return _number; }
        }

        private ThreadStatus _thread;
        public ThreadStatus Thread
        {
            get { return _thread; }
        }

        public Cu950KeyEventArgs(Cu950Function code, int number)
        {
            _code = code;
            _number = number;
            
            if (string.Compare(System.Threading.Thread.CurrentThread.Name, Cu950ReadWriteTimer.THREAD_NAME) == 0)
            {
                _thread = ThreadStatus.Inside;
            }
            else
            {
                _thread = ThreadStatus.Outside;
            }
        }
    }

    /// <summary>
    /// Pan and Tilt are signed in the range -255 to 255, and Zoom is the converted zoom value
    /// described in ParseJoystick.
    /// </summary>
    public class Cu950JoystickEventArgs : EventArgs
    {
        private int _pan;
        public int Pan
        {
            get { return _pan; }
        }

        private int _tilt;
        public int Tilt
        {
            get { return _tilt; }
        }

        private int _zoom;
        public int Zoom
        {
            get { return _zoom; }
        }

        /// <summary>
        /// The raw direction letter from the message, kept after the signs have already been
        /// applied to pan and tilt.
        /// </summary>
        private string _direct;
        public string Direct
        {
            get { return _direct; }
        }

        private ThreadStatus _thread;
        public ThreadStatus Thread
        {
            get { return _thread; }
        }

        public Cu950JoystickEventArgs(int pan, int tilt, int zoom, string direct)
        {
            _pan = pan;
            _tilt = tilt;
            _zoom = zoom;
            _direct = direct;
            
            if (string.Compare(System.Threading.Thread.CurrentThread.Name, Cu950ReadWriteTimer.THREAD_NAME) == 0)
            {
                _thread = ThreadStatus.Inside;
            }
            else
            {
                _thread = ThreadStatus.Outside;
            }
        }
    }
}
