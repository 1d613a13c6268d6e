using System;
using System.Collections.Generic;

namespace ASM970.Lib.Cu950
{
    /// <summary>
    /// Records which inputs of the panel are held, each under a key code with the time it was
    /// recorded, and the shift and shuttle-hold state. Cu950ReadWriteTimer calls every member under
    /// its lock, so this class has no lock of its own.
    /// </summary>
    internal class Cu950KeyStatusController
    {
        #region フィールド
        /// <summary>
        /// The type of each recorded key code.
        /// </summary>
        private Dictionary<string, KeyType> _keyTypes = new Dictionary<string, KeyType>();

        /// <summary>
        /// The time each recorded key code was recorded, or a shuttle position last listed.
        /// </summary>
        private Dictionary<string, DateTime> _keyTimes = new Dictionary<string, DateTime>();

        /// <summary>
        /// Push switch interval in ms.
        /// </summary>
        private ushort _pushSwitchInterval;

        /// <summary>
        /// Joystick interval in ms.
        /// </summary>
        private ushort _joystickInterval;

        /// <summary>
        /// Shuttle interval in ms.
        /// </summary>
        private ushort _shuttlingInterval;

        /// <summary>
        /// Jog dial interval in ms.
        /// </summary>
        private ushort _jogDialInterval;

        /// <summary>
        /// The state of the shift key.
        /// </summary>
        private KeyStatus _shift = KeyStatus.Up;

        /// <summary>
        /// The state of the shuttle hold.
        /// </summary>
        private ShuttleHoldStatus _shuttleHold = ShuttleHoldStatus.Off;
        #endregion

        #region プロパティ
        /// <summary>
        /// How long a held push switch lasts before it is released (ms, 0 never).
        /// </summary>
        public ushort PushSwitchInterval
        {
            get { return _pushSwitchInterval; }
            set { _pushSwitchInterval = value; }
        }

        /// <summary>
        /// How long an off-centre joystick lasts before it is centred (ms, 0 never).
        /// </summary>
        public ushort JoystickInterval
        {
            get { return _joystickInterval; }
            set { _joystickInterval = value; }
        }

        /// <summary>
        /// How often a held shuttle position is repeated (ms, 0 never).
        /// </summary>
        public ushort ShuttlingInterval
        {
            get { return _shuttlingInterval; }
            set { _shuttlingInterval = value; }
        }

        /// <summary>
        /// How long a jog step in one direction blocks the next one (ms, 0 never).
        /// </summary>
        public ushort JogDialInterval
        {
            get { return _jogDialInterval; }
            set { _jogDialInterval = value; }
        }

        /// <summary>
        /// The state of the shift key.
        /// </summary>
        public KeyStatus Shift
        {
            get { return _shift; }
            set { _shift = value; }
        }

        /// <summary>
        /// The state of the shuttle hold.
        /// </summary>
        public ShuttleHoldStatus ShuttleHold
        {
            get { return _shuttleHold; }
            set { _shuttleHold = value; }
        }
        #endregion

        #region Keep
        /// <summary>
        /// Records or forgets the input that a frame read from the panel carries.
        /// </summary>
        /// <param name="message">The frame read</param>
        /// <returns>True to pass the frame on, false to drop it</returns>
        public bool Keep(ref string message)
        {
            switch (message.Substring(0, 1))
            {
                case "A":
                    // "A5+" records "5"; "A5-" forgets it.
                    string key = message.Substring(1, 1);
                    string state = message.Substring(2, 1);

                    if (state == "+")
                    {
                        Record(key, KeyType.PushSwitch);
                    }
                    else if (state == "-")
                    {
                        Remove(key);
                    }
                    return true;

                case "B":
                    // An off-centre joystick is recorded under its frame, replacing the last.
                    RemoveType(KeyType.Joystick);

                    if (message.Substring(2, 5) != "00000")
                    {
                        Record(message, KeyType.Joystick);
                    }
                    return true;

                case "C":
                    return KeepJogShuttle(message);
            }

            return true;
        }
        #endregion

        #region MakeTimeoutList
        /// <summary>
        /// Adds the push switches and the joystick held for their interval or longer.
        /// </summary>
        /// <param name="list">The list to add the key codes to</param>
        public void MakeTimeoutList(List<string> list)
        {
            AddElapsed(KeyType.PushSwitch, _pushSwitchInterval, list);
            AddElapsed(KeyType.Joystick, _joystickInterval, list);
        }
        #endregion

        #region MakeShuttlingExecutionList
        /// <summary>
        /// Adds the two digits of a shuttle position held for ShuttlingInterval since it was
        /// recorded or last listed, and restarts its time.
        /// </summary>
        /// <param name="list">The list to add the shuttle digits to</param>
        public void MakeShuttlingExecutionList(List<string> list)
        {
            List<string> codes = new List<string>();
            AddElapsed(KeyType.Shuttling, _shuttlingInterval, codes);

            foreach (string code in codes)
            {
                list.Add(code.Substring(1));
                _keyTimes[code] = DateTime.Now;
            }
        }
        #endregion

        #region MakeJogDialReleaseList
        /// <summary>
        /// Adds the jog steps recorded JogDialInterval or more ago.
        /// </summary>
        /// <param name="list">The list to add the key codes to</param>
        public void MakeJogDialReleaseList(List<string> list)
        {
            AddElapsed(KeyType.JogDial, _jogDialInterval, list);
        }
        #endregion

        #region MakeKeepList
        /// <summary>
        /// Adds every recorded key code of a type.
        /// </summary>
        /// <param name="type">The type, or NoAppointment for all</param>
        /// <param name="list">The list to add the key codes to</param>
        public void MakeKeepList(KeyType type, List<string> list)
        {
            foreach (KeyValuePair<string, KeyType> entry in _keyTypes)
            {
                if ((type == KeyType.NoAppointment) || (entry.Value == type))
                {
                    list.Add(entry.Key);
                }
            }
        }
        #endregion

        #region CheckKeyType
        /// <summary>
        /// Gets the type a key code was recorded with.
        /// </summary>
        /// <param name="code">The key code</param>
        /// <returns>Its type, or NoAppointment when it is not recorded</returns>
        public KeyType CheckKeyType(string code)
        {
            KeyType type;

            if (_keyTypes.TryGetValue(code, out type))
            {
                return type;
            }

            return KeyType.NoAppointment;
        }
        #endregion

        #region Remove
        /// <summary>
        /// Forgets a key code.
        /// </summary>
        /// <param name="code">The key code</param>
        public void Remove(string code)
        {
            _keyTypes.Remove(code);
            _keyTimes.Remove(code);
        }
        #endregion

        #region RemoveType
        /// <summary>
        /// Forgets every key code of a type.
        /// </summary>
        /// <param name="type">The type</param>
        public void RemoveType(KeyType type)
        {
            List<string> codes = new List<string>();
            MakeKeepList(type, codes);

            foreach (string code in codes)
            {
                Remove(code);
            }
        }
        #endregion

        #region Clear
        /// <summary>
        /// Forgets every key code and resets the shift and the shuttle hold.
        /// </summary>
        public void Clear()
        {
            _keyTypes.Clear();
            _keyTimes.Clear();
            _shift = KeyStatus.Up;
            _shuttleHold = ShuttleHoldStatus.Off;
        }
        #endregion

        #region Display
        /// <summary>
        /// Asked to bring the panel's display up to date; this class has nothing to do for it.
        /// </summary>
        public void Display()
        {
        }
        #endregion

        #region private メソッド
        #region Record
        /// <summary>
        /// Records a key code with its type and the time now.
        /// </summary>
        /// <param name="code">The key code</param>
        /// <param name="type">The type</param>
        private void Record(string code, KeyType type)
        {
            _keyTypes[code] = type;
            _keyTimes[code] = DateTime.Now;
        }
        #endregion

        #region AddElapsed
        /// <summary>
        /// Adds the key codes of a type recorded interval ms or more ago; none when interval is 0.
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="interval">The interval in ms</param>
        /// <param name="list">The list to add the key codes to</param>
        private void AddElapsed(KeyType type, ushort interval, List<string> list)
        {
            if (interval == 0)
            {
                return;
            }

            foreach (KeyValuePair<string, KeyType> entry in _keyTypes)
            {
                if ((entry.Value == type)
                    && (DateTime.Now - _keyTimes[entry.Key]).TotalMilliseconds >= interval)
                {
                    list.Add(entry.Key);
                }
            }
        }
        #endregion

        #region KeepJogShuttle
        /// <summary>
        /// Records the jog step and the shuttle position of a "C" frame, read by its length as
        /// Cu950Controller.ParseJogShuttle reads it: 2 a jog step, 3 a shuttle position, 4 both.
        /// </summary>
        /// <param name="message">The frame read</param>
        /// <returns>True to pass the frame on, false to drop it</returns>
        private bool KeepJogShuttle(string message)
        {
            bool pass = true;

            if ((message.Length == 2) || (message.Length == 4))
            {
                // One step per JogDialInterval in each direction; with 0 every step passes.
                string jog = message.Substring(0, 2);

                if (_jogDialInterval != 0)
                {
                    if (CheckKeyType(jog) == KeyType.JogDial)
                    {
                        pass = false;
                    }
                    else
                    {
                        Record(jog, KeyType.JogDial);
                    }
                }
            }

            if ((message.Length == 3) || (message.Length == 4))
            {
                string shuttle = "C" + message.Substring(message.Length - 2, 2);

                if (_shuttleHold == ShuttleHoldStatus.Off)
                {
                    RemoveType(KeyType.Shuttling);

                    if (shuttle != "C00")
                    {
                        Record(shuttle, KeyType.Shuttling);
                    }
                }
                else if (shuttle == "C00")
                {
                    // With hold on the held speed stays: a return to centre is dropped.
                    pass = false;
                }
            }

            // A frame with both a jog step and a shuttle position always passes.
            return pass || (message.Length == 4);
        }
        #endregion
        #endregion
    }
}
