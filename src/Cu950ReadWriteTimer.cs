/*
 * Runs the CU950 panel link on a self-rearming 10 ms timer. Each tick accepts or checks the TCP
 * client through Cu950TcpTransport and drains complete frames. Every frame passes through
 * Cu950KeyStatusController, then is either handled locally (number entry, shift, shuttle hold,
 * link codes) or raised as ReceiveMessage. Between frames the tick also raises shuttling repeats,
 * drops expired jog-dial entries, releases keys held too long, and enforces the link-code and
 * numeric-entry deadlines. Start opens the listener and arms the timer, while Stop and Dispose
 * tear both down. Start, Stop, Clear, Display, Dispose, the interval properties and every tick
 * take _lockObject, so key state, deadlines and the typed number are changed by one thread at a
 * time among them.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Timers;
using System.Threading;

namespace ASM970.Lib.Cu950
{
    /// <summary>
    /// CU950とのデータ読み書きを一定周期で行うクラスです。
    /// </summary>
    internal class Cu950ReadWriteTimer : IDisposable
    {
        #region フィールド
        #region 定数
        /// <summary>
        /// CU950の読取器で使用する文字コードを定義しています。
        /// </summary>
        private const char STX = Cu950TcpTransport.STX;

        /// <summary>
        /// CU950の読取器で使用する文字コードを定義しています。
        /// </summary>
        private const char ETX = Cu950TcpTransport.ETX;

        /// <summary>
        /// 入力された数値表示の場合、7桁目に数値を表示するため、
        /// 表示する数値を剰余除算するための定数
        /// </summary>
        private const int DIGIT_DISPLAY = 10000000;

        /// <summary>
        /// 接続コード(CU650)が10秒間来ない場合、
        /// 接続状態を「未接続状態」に戻す。
        /// </summary>
        private const int CONNECT_TIMEOUT = 10 * 1000;

        /// <summary>
        /// 接続コード(CU650)が180秒間来ない場合、
        /// 接続要求タイムアウトエラーを送信する。
        /// </summary>
        private const int CONNECT_ERROR_TIMEOUT = 180 * 1000;

        /// <summary>
        /// 数値入力するキーの入力状態が20秒以上タイムアウトになった場合、
        /// 入力数値をクリアする。
        /// </summary>
        private const int NUMERIC_TIMEOUT = 20 * 1000;

        /// <summary>
        /// 10msec周期実行するための値
        /// </summary>
        private const int READ_INTERVAL = 10;

        /// <summary>
        /// Cu950ReadTimerThreadのスレッド名
        /// </summary>
        public const string THREAD_NAME = "CU950ReadTimerThread";

        /// <summary>
        /// ミニLCD初期化をまとめる場合の文字列を定義しています。
        /// </summary>
        private readonly string LCD_TITLE;
        #endregion

        #region ポート番号
        /// <summary>
        /// 接続待ち受けポート番号
        /// 初期値は7001
        /// </summary>
        private int _portNumber = 7001;
        #endregion

        #region ロック用オブジェクト
        /// <summary>
        /// このオブジェクトをLockしてください。
        /// </summary>
        private readonly object _lockObject = new object();
        #endregion

        #region 入力数値
        /// <summary>
        /// 入力された数値(-1は数値が入力されていない)
        /// </summary>
        private int _inputNumber = -1;
        #endregion

        #region タイムアウト時間
        /// <summary>
        /// 接続コードを受け取れなかった時間です。
        /// </summary>
        private DateTime _linkCodeTimeout = DateTime.MaxValue;

        /// <summary>
        /// 接続コードを受け取れなかった時間です。接続待ちのタイムアウトのために使います。
        /// </summary>
        private DateTime _linkCodeErrorTimeout = DateTime.MaxValue;

        /// <summary>
        /// 数値入力するキーの入力状態がタイムアウトになった時間です。
        /// </summary>
        private DateTime _numericKeyTimeout = DateTime.MaxValue;
        #endregion

        #region TCP通信用オブジェクト
        /// <summary>
        /// TCPレイヤ
        /// </summary>
        private Cu950TcpTransport _tcpTransport;
        #endregion

        #region キー入力状態管理用オブジェクト
        /// <summary>
        /// キー状態管理
        /// </summary>
        private Cu950KeyStatusController _key;
        #endregion

        #region 10msec周期タイマ
        /// <summary>
        /// 10msec周期を作るタイマーです。
        /// </summary>
        private System.Timers.Timer _readTimer;
        #endregion

        #region 停止フラグ
        /// <summary>
        /// Threadの停止フラグです。
        /// </summary>
        private bool _stopFlag;
        #endregion
        #endregion

        #region 公開要素
        #region イベントハンドラ
        /// <summary>
        /// CU950からメッセージを受け取った時に送信されます。
        /// </summary>
        public event EventHandler<Cu950InternalEventArgs> ReceiveMessage;

        /// <summary>
        /// I/Fヘッド制御部に発生したエラーを伝えます。
        /// </summary>
        public event EventHandler<Cu950InternalEventArgs> Error;

        /// <summary>
        /// 有線環境チェック用コントローラに継続したイベントが発生してもらい
        /// タイムアウトを防止するために使用します。
        /// </summary>
        public event EventHandler ControllerEventContinues;
        #endregion

        #region プロパティ
        #region プッシュスイッチイベント発生間隔
        /// <summary>
        /// プッシュスイッチ用イベント発生間隔
        /// (単位ms、0はNullイベントなし)
        /// </summary>
        public ushort PushSwitchInterval
        {
            get
            {
                // Taken so that an interval change cannot land in the middle of a tick that is
                // reading the same setting through _key; the other three interval properties do
                // the same.
                lock (_lockObject)
                {
                    return _key.PushSwitchInterval;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _key.PushSwitchInterval = value;
                }
            }
        }
        #endregion

        #region ジョイスティック用イベント発生間隔
        /// <summary>
        /// ジョイスティック用イベント発生間隔
        /// (単位ms、0はNullイベントなし)
        /// </summary>
        public ushort JoystickInterval
        {
            get
            {
                lock (_lockObject)
                {
                    return _key.JoystickInterval;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _key.JoystickInterval = value;
                }
            }
        }
        #endregion

        #region シャトリングスイッチ用イベント発生間隔
        /// <summary>
        /// シャトリングスイッチ用イベント発生間隔
        /// (単位ms、0はNullイベントなし)
        /// </summary>
        public ushort ShuttlingInterval
        {
            get
            {
                lock (_lockObject)
                {
                    return _key.ShuttlingInterval;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _key.ShuttlingInterval = value;
                }
            }
        }
        #endregion

        #region ジョグダイアル用イベント発生間隔
        /// <summary>
        /// ジョグダイアル用イベント発生間隔
        /// (単位ms、0はNullイベントなし)
        /// </summary>
        public ushort JogDialInterval
        {
            get
            {
                lock (_lockObject)
                {
                    return _key.JogDialInterval;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _key.JogDialInterval = value;
                }
            }
        }
        #endregion
        #endregion

        #region メソッド
        #region Cu950ReadWriteTimer
        /// <summary>
        /// クラスを初期化して使用できるようにします。
        /// </summary>
        public Cu950ReadWriteTimer()
        {
            // Title frame that DisplayTitle writes unchanged to each newly accepted client: STX,
            // then the letter a, the padded text and trailing zeros, then ETX.
            LCD_TITLE = STX + "aASM970              000000" + ETX;

            _tcpTransport = new Cu950TcpTransport();
            _key = new Cu950KeyStatusController();

            _readTimer = new System.Timers.Timer();
            _readTimer.Elapsed += this.ReadTimerElapsed;
            _readTimer.Interval = READ_INTERVAL;
            // One-shot timer: each tick re-enables it at its end, so ticks do not overlap and the
            // 10 ms gap is counted from the end of the previous tick.
            _readTimer.AutoReset = false;
        }
        #endregion

        #region Start
        /// <summary>
        /// 10msec周期処理を開始します。
        /// Start処理中にStart処理を行わないように
        /// lockしています。
        /// </summary>
        /// <returns>成功したらTrue</returns>
        /// <remarks>
        /// 次の場合にFalseを返します。
        /// ・ポート番号が範囲外の時
        /// ・ポート番号が重複した時
        /// ・既に待ち受け中の時
        /// </remarks>
        public bool Start()
        {
            lock (_lockObject)
            {
                TcpListenerStatus status = _tcpTransport.StartListener(_portNumber);

                switch (status)
                {
                    case TcpListenerStatus.ListenStart:
                        // Each new listening session starts with disarmed deadlines, no typed
                        // number and empty key state.
                        InitializeFields();
                        // Arming the timer before clearing _stopFlag works because the tick waits
                        // on the lock held here, so by the time it runs it already sees the flag
                        // false.
                        _readTimer.Enabled = true;
                        _stopFlag = false;
                        return true;

                    // Port errors are reported through the Error event as well as by the false
                    // return. No listener is kept, so a later Start tries again from scratch.
                    case TcpListenerStatus.PortNumberError:
                        SendErrorToUpperLayer(ErrorType.PortNumberError);
                        return false;

                    case TcpListenerStatus.PortRepeatError:
                        SendErrorToUpperLayer(ErrorType.PortRepeatError);
                        return false;

                    // Already listening: no error is raised and no state is reset.
                    case TcpListenerStatus.Listen:
                        return false;
                }

                return false;
            }
        }
        #endregion

        #region Stop
        /// <summary>
        /// 10msec周期処理を終了します。
        /// Stop処理中にStop処理を行わないように
        /// lockしています。
        /// </summary>
        /// <returns>成功したらTrue</returns>
        public bool Stop()
        {
            lock (_lockObject)
            {
                // The LED frame is sent while the client is still open, because StopListener
                // closes it; with no client connected, Write drops the frame.
                if (_key.ShuttleHold == ShuttleHoldStatus.On)
                {
                    DisplayLed("0");
                }

                // When nothing is listening, StopListener returns false, and the timer, the flag
                // and the fields are left as they are.
                if (_tcpTransport.StopListener())
                {
                    _readTimer.Enabled = false;
                    // Set so that a tick already waiting on this lock returns at once instead of
                    // working on a closed transport.
                    _stopFlag = true;
                    InitializeFields();
                    return true;
                }

                return false;
            }
        }
        #endregion

        #region Clear
        /// <summary>
        /// 全キー状態をクリアします。
        /// Clearメソッドのみ外から呼ぶことができ、
        /// Start、Stopメソッドの中では
        /// 呼べません。
        /// </summary>
        public void Clear()
        {
            lock (_lockObject)
            {
                // Every held push-switch and joystick key that MakeKeepList reports is released
                // through ReleaseKey, so subscribers get a release message for it; shuttling and
                // jog-dial entries are not touched.
                ReleaseKeepKey(KeyType.PushSwitch);
                ReleaseKeepKey(KeyType.Joystick);
            }
        }
        #endregion

        #region ClearNumericKey
        /// <summary>
        /// 入力された数値キー情報をクリアします。
        /// </summary>
        public void ClearNumericKey()
        {
            // 入力された数値表示をクリア
            _numericKeyTimeout = DateTime.MaxValue;
            // -1 marks "no number typed", and DisplayNumber then sends a blank field.
            _inputNumber = -1;
            DisplayNumber();
        }
        #endregion

        #region Display
        /// <summary>
        /// CU950の表示内容を最新の状態にすることを要求します。<br/>
        /// 画面表示内容は周期的に更新されますが、FAサーバの接続通知待ち状態で、
        /// 一時的に周期処理の表示実行が行われない可能性があります。<br/>
        /// その場合に本メソッドをFAサーバ接続メッセージを受信後に実行することで、
        /// 表示を最新の状態にできます。
        /// </summary>
        public void Display()
        {
            lock (_lockObject)
            {
                _key.Display();
                _tcpTransport.Display();
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// 管理リソース/アンマネージリソースを開放します。
        /// </summary>
        public void Dispose()
        {
            lock (_lockObject)
            {
                // The lock stops a tick from running while the transport and timer are being torn
                // down; a tick already queued finds the stop flag set and returns.
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// 管理リソース/アンマネージリソースを開放します。
        /// </summary>
        /// <param name="disposing">Falseの場合はファイナライザ内の実行です。</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _stopFlag = true;
                // Each reference is nulled after disposal, so a second Dispose call does nothing
                // more.
                if (_tcpTransport != null)
                {
                    _tcpTransport.Dispose();
                    _tcpTransport = null;
                }
                if (_readTimer != null)
                {
                    _readTimer.Enabled = false;
                    _readTimer.Dispose();
                    _readTimer = null;
                }
            }
        }
        #endregion
        #endregion
        #endregion

        #region private メソッド
        #region InitializeFields
        /// <summary>
        /// 各フィールドを初期化します。
        /// Start、Stopメソッドによるクラス初期化時
        /// 及び、CU650通信タイムアウト時に呼ばれます。
        /// </summary>
        private void InitializeFields()
        {
            // DateTime.MaxValue disarms a deadline, because DateTime.Now never reaches it.
            _linkCodeTimeout = DateTime.MaxValue;
            _linkCodeErrorTimeout = DateTime.MaxValue;
            _numericKeyTimeout = DateTime.MaxValue;
            _inputNumber = -1;
            _key.Clear();
        }
        #endregion

        #region InitializeFieldsExceptErrorTimeout
        /// <summary>
        /// 各フィールドを初期化します。だが、_linkCodeErrorTimeoutは初期化しません。
        /// CU650通信タイムアウト時に呼ばれます。
        /// </summary>
        private void InitializeFieldsExceptErrorTimeout()
        {
            // Leaves _linkCodeErrorTimeout running, so the 180 s error can still fire after the 10
            // s drop has already closed the client.
            _linkCodeTimeout = DateTime.MaxValue;
            _numericKeyTimeout = DateTime.MaxValue;
            _inputNumber = -1;
            _key.Clear();
        }
        #endregion
        #endregion

        #region 周期間隔実行タイマイベント
        #region ReadTimerElapsed
        /// <summary>
        /// 一定周期で実行されます。
        /// lockしてメソッドを実行しています。
        /// </summary>
        /// <param name="sender">使用しません</param>
        /// <param name="e">使用しません</param>
        private void ReadTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // 10msec周期ハンドラでは毎度変更されてしまうので
            // THREAD_NAMEでない時は毎回変更するようにします。
            if (Thread.CurrentThread.Name != THREAD_NAME)
            {
                // A pool thread comes named and gets its name back after each callback, so the
                // name is assigned whenever it is not THREAD_NAME.
                Thread.CurrentThread.Name = THREAD_NAME;
            }

            lock (_lockObject)
            {
                try
                {
                    // This return also skips re-enabling the one-shot timer, so no further ticks
                    // occur until Start arms it again.
                    if (_stopFlag)
                    {
                        // Stopメソッドにより、このハンドラが
                        // _readTimer.Enabled=falseになる前に
                        // 実行されてしまった場合、処理を行わない
                        return;
                    }

                    // 接続が確立されていない場合は、Read,Write関連の処理はしない
                    if (CheckConnect())
                    {
                        // 受信処理
                        ReadMessage();
                    }
                    // These steps run whether or not a client is connected; shuttling repeats are
                    // raised to subscribers and are not written to the panel.
                    ExecuteShuttling();
                    ReleaseJogDial();
                    
                    // 受信がタイムアウトした場合終了する
                    CheckTimeout();
                }
                catch (Exception)
                {
                    // 例外が発生したら再接続させる
                    _tcpTransport.StopListener();
                    // Any exception in a tick drops the client and the listener, clears all state
                    // without sending release messages, and listens again on the same port. If
                    // that restart fails, later ticks get Closed from CheckConnection and read
                    // nothing.
                    InitializeFields();
                    _tcpTransport.StartListener(_portNumber);
                }

                // _readTimer is null once disposed, and then no new tick is armed.
                if (_readTimer != null)
                {
                    _readTimer.Enabled = true;
                }
            }
        }
        #endregion
        #endregion
        
        #region CheckConnect
        /// <summary>
        /// TCPの接続状態を確認します。
        /// </summary>
        /// <returns>接続されていたらTrue</returns>
        private bool CheckConnect()
        {
            //接続状態（ここでTCPClientを作る処理が行われる）
            TcpListenerStatus ret = _tcpTransport.CheckConnection();

            switch (ret)
            {
                // This is the first tick of a new client. Keys still held from a panel that
                // dropped are released, key state is reset, the panel gets the title, an empty
                // number field and the LEDs turned off, and both link-code deadlines start.
                case TcpListenerStatus.EstablishedStart:
                    ReleaseKeepKey(KeyType.NoAppointment);
                    InitializeFields();
                    DisplayTitle();
                    DisplayNumber();
                    DisplayLed("0");
                    // Example: a client accepted at t=0 that never sends a link code is dropped at
                    // t=10 s, while the 180 s error deadline set here keeps counting.
                    _linkCodeTimeout = DateTime.Now.AddMilliseconds(CONNECT_TIMEOUT);
                    _linkCodeErrorTimeout = DateTime.Now.AddMilliseconds(CONNECT_ERROR_TIMEOUT);
                    return true;

                case TcpListenerStatus.Established:
                    return true;

                // Listen covers both "no pending client" and "a client just dropped by
                // CheckConnection", and Closed means there is no listener; in either case nothing
                // is read this tick.
                case TcpListenerStatus.Listen:
                    return false;

                case TcpListenerStatus.Closed:
                    return false;
            }

            return false;
        }
        #endregion

        #region ReadMessage
        /// <summary>
        /// TCP上の受信データ全てを受け取ります。
        /// </summary>
        private void ReadMessage()
        {
            string message = string.Empty;

            while (true)
            {
                // Read returns one complete frame per call, without its STX and ETX, or an empty
                // string when no complete frame is available, so this loop drains every frame that
                // has arrived since the last tick.
                message = _tcpTransport.Read();

                if (message.Length == 0)
                {
                    break;
                }

                // 受け取ったメッセージを上位層に送信
                if (_key.Keep(ref message))
                {
                    // Keep may rewrite the frame and can reject it; ParseMessage then decides
                    // whether the frame goes to subscribers or is consumed here.
                    if (ParseMessage(ref message))
                    {
                        SendMessageToUpperLayer(message);
                    }
                }
            }
        }
        #endregion

        #region ParseMessage
        /// <summary>
        /// 上位層に送信するメッセージの整合を取ります。
        /// この処理はReadMessageやReleaseKey等から呼ばれるので
        /// ParseMessage内では、SendMessageToUpperLayer()を
        /// 使ってはいけません。
        /// </summary>
        /// <param name="message">受信データ</param>
        /// <returns>上位層に送る場合はTrue、送らない場合はFalse</returns>
        private bool ParseMessage(ref string message)
        {
            if (message.Length == 0)
            {
                return false;
            }

            // Frames are routed by their first character: A is a push switch, B and C are passed
            // on unchanged, and anything else is consumed.
            switch (message.Substring(0, 1))
            {
                case "A":
                    return ParsePushSwitch(ref message);

                case "B":
                    return true;

                case "C":
                    return true;

                default:
                    // A frame containing @CU650 is the link code: it restarts both connection
                    // deadlines and resends the number field.
                    if (message.IndexOf("@CU650") != -1)
                    {
                        DisplayNumber();
                        _linkCodeTimeout = DateTime.Now.AddMilliseconds(CONNECT_TIMEOUT);
                        _linkCodeErrorTimeout = DateTime.Now.AddMilliseconds(CONNECT_ERROR_TIMEOUT);
                    }

                    // Raised for every consumed frame that does not start with A, B or C, whether
                    // or not it is a link code.
                    ControllerEventContinues(this, new EventArgs());

                    return false;
            }
        }
        #endregion

        #region ParsePushSwitch
        /// <summary>
        /// プッシュスイッチ整合
        /// </summary>
        /// <param name="message">プッシュスイッチ情報</param>
        /// <returns>上位層に送る場合はTrue、送らない場合はFalse</returns>
        private bool ParsePushSwitch(ref string message)
        {
            if (message.Length == 0)
            {
                return false;
            }

            #region プッシュスイッチ情報の整合を取ります
            // Characters 1 and 2 of the frame are the key character followed by + for a press or -
            // for a release; for example, A5+ gives 5+.
            string key = message.Substring(1, 2);

            switch (key)
            {
                #region 0-9
                case "0+":
                case "1+":
                case "2+":
                case "3+":
                case "4+":
                case "5+":
                case "6+":
                case "7+":
                case "8+":
                case "9+":
                    // While a digit is held down, the 20 s clear-out is disarmed; it is set again
                    // only when the digit is released.
                    _numericKeyTimeout = DateTime.MaxValue;
                    string num = message.Substring(1, 1);

                    if (_inputNumber == -1)
                    {
                        _inputNumber = 0;
                    }

                    // Example: starting from -1, the digits 5 then 2 give 0*10+5=5 and then 52. At
                    // seven digits, 1234567 followed by 8 gives 12345678 % 10000000 = 2345678, so
                    // the leftmost digit drops off. The largest intermediate value, 99999999, fits
                    // in an int.
                    _inputNumber = _inputNumber * 10 + int.Parse(num);
                    _inputNumber = _inputNumber % DIGIT_DISPLAY;
                    DisplayNumber();
                    break;

                case "0-":
                case "1-":
                case "2-":
                case "3-":
                case "4-":
                case "5-":
                case "6-":
                case "7-":
                case "8-":
                case "9-":
                    // Each digit release restarts the window, so the number is blanked 20 s after
                    // the last release unless another digit is pressed first.
                    _numericKeyTimeout = DateTime.Now.AddMilliseconds(NUMERIC_TIMEOUT);
                    break;
                #endregion

                #region シャトル
                case "I+":
                    if (_key.ShuttleHold == ShuttleHoldStatus.On)
                    {
                        SendMessageToUpperLayer("C00");
                        _key.ShuttleHold = ShuttleHoldStatus.Off;
                        DisplayLed("0");
                    }
                    else
                    {
                        _key.ShuttleHold = ShuttleHoldStatus.On;
                        _key.RemoveType(KeyType.Shuttling);
                        DisplayLed("3");
                    }
                    break;

                case "I-":
                    break;
                #endregion

                #region シフト
                case "M+":
                    // The shift state is only recorded here and attached to later messages; the
                    // shift key frames themselves are not forwarded.
                    _key.Shift = KeyStatus.Down;
                    break;

                case "M-":
                    _key.Shift = KeyStatus.Up;
                    break;
                #endregion

                #region Nキー
                // An N press blanks the typed number at once.
                case "N+":
                    // 入力された数値表示をクリア
                    _numericKeyTimeout = DateTime.MaxValue;
                    _inputNumber = -1;
                    DisplayNumber();
                    break;

                case "N-":
                    break;
                #endregion

                default:
                    // Push switches not listed above are forwarded unchanged, for both presses and
                    // releases.
                    return true;
            }
            #endregion

            // Digit, I, M and N frames are consumed here and never reach subscribers as A frames.
            return false;
        }
        #endregion

        #region ExecuteShuttling
        /// <summary>
        /// シャトリングキー入力状態から送信情報を作ります。
        /// </summary>
        private void ExecuteShuttling()
        {
            // キー識別コード格納リスト
            List<string> executionList = new List<string>();

            // 送信が必要なシャトリングキー情報を抽出
            _key.MakeShuttlingExecutionList(executionList);

            // 送信が必要なキー情報を送信
            while (executionList.Count > 0)
            {
                // Each entry becomes a C frame raised to subscribers in list order; nothing is
                // written to the panel.
                SendMessageToUpperLayer("C" + executionList[0]);
                executionList.RemoveAt(0);
            }
        }
        #endregion

        #region ReleaseJogDial
        /// <summary>
        /// ジョグダイアルキー情報を初期化します。
        /// </summary>
        private void ReleaseJogDial()
        {
            // キー識別コード格納リスト
            List<string> releaseList = new List<string>();

            // 解除が必要なジョグダイアルキー情報を抽出
            _key.MakeJogDialReleaseList(releaseList);

            // 抽出したキー情報を解除
            while (releaseList.Count > 0)
            {
                // Jog-dial entries are only removed from the key state, and no message is raised
                // for them.
                _key.Remove(releaseList[0]);
                releaseList.RemoveAt(0);
            }
        }
        #endregion

        #region CheckTimeout
        /// <summary>
        /// 以下の項目をチェックしています。
        /// ・通信タイムアウト(CU650)
        /// ・数値入力するキーの入力状態
        /// ・イベント発生時間を超えたキー
        /// </summary>
        private void CheckTimeout()
        {
            CheckConnectTimeout();
            CheckNumericKeyTimeout();
            ReleaseTimeoutKey();
        }
        #endregion

        #region CheckConnectTimeout
        /// <summary>
        /// 通信タイムアウトをチェックします。
        /// </summary>
        private void CheckConnectTimeout()
        {
            // If no link code has arrived for 10 s, the client is closed and held keys are
            // released to subscribers, but the 180 s error deadline keeps counting until the next
            // connection resets it.
            if (DateTime.Now >= _linkCodeTimeout)
            {
                _tcpTransport.CloseTcpClient();
                ReleaseKeepKey(KeyType.NoAppointment);
                InitializeFieldsExceptErrorTimeout();
            }

            // Both checks can fire in the same tick. This path also disarms the error deadline, so
            // ConnectTimeoutError is raised once per expiry.
            if (DateTime.Now >= _linkCodeErrorTimeout)
            {
                _tcpTransport.CloseTcpClient();
                ReleaseKeepKey(KeyType.NoAppointment);
                InitializeFields();
                SendErrorToUpperLayer(ErrorType.ConnectTimeoutError);
            }
        }
        #endregion

        #region CheckNumericKeyTimeout
        /// <summary>
        /// 数値入力キータイムアウトをチェックします。
        /// </summary>
        private void CheckNumericKeyTimeout()
        {
            // Armed only by a digit release; blanking the number disarms the deadline again.
            if (DateTime.Now >= _numericKeyTimeout)
            {
                _inputNumber = -1;
                DisplayNumber();
                _numericKeyTimeout = DateTime.MaxValue;
            }
        }
        #endregion

        #region ReleaseTimeoutKey
        /// <summary>
        /// 設定時間よりも長くイベント発生したキー情報を解除します。
        /// </summary>
        private void ReleaseTimeoutKey()
        {
            // キー識別コード格納リスト
            List<string> releaseList = new List<string>();

            // 送信が必要なキー情報を抽出
            _key.MakeTimeoutList(releaseList);

            // 送信が必要なキー情報を送信
            while (releaseList.Count > 0)
            {
                // Released through ReleaseKey, so subscribers get the key's release message.
                ReleaseKey(releaseList[0]);
                releaseList.RemoveAt(0);
            }
        }
        #endregion

        #region ReleaseKeepKey
        /// <summary>
        /// Releaseイベントを起こしたいキー情報を初期化します。
        /// </summary>
        /// <param name="type">キーグループ</param>
        private void ReleaseKeepKey(KeyType type)
        {
            // キー識別コード格納リスト
            List<string> releaseList = new List<string>();

            // 送信が必要なキー情報を抽出
            _key.MakeKeepList(type, releaseList);

            // 送信が必要なキー情報を送信
            while (releaseList.Count > 0)
            {
                ReleaseKey(releaseList[0]);
                releaseList.RemoveAt(0);
            }
        }
        #endregion

        #region ReleaseKey
        /// <summary>
        /// 引数で受け取ったキー情報を初期化します。
        /// </summary>
        /// <param name="key">解除したいキー識別コード</param>
        private void ReleaseKey(string key)
        {
            // 解除したいキーの属するキーグループを取得する
            KeyType type = _key.CheckKeyType(key);

            // 解除用Message作成
            string message;
            
            // The release frame depends on the key group: B@00000 for a joystick, C00 for
            // shuttling, and A plus the key plus - for a push switch. Jog-dial and unknown keys
            // get an empty frame, which ParseMessage rejects, so they are only removed.
            switch (type)
            {
                case KeyType.Joystick:
                    message = "B@00000";
                    break;

                case KeyType.JogDial:
                    message = string.Empty;
                    break;

                case KeyType.Shuttling:
                    message = "C00";
                    break;
                    
                case KeyType.PushSwitch:
                    message = "A" + key + "-";
                    break;

                default:
                    message = string.Empty;
                    break;
            }

            // キー情報を解除する
            _key.Remove(key);

            // ParseMessageで整合を取ってから上位層に送る
            if (ParseMessage(ref message))
            {
                // A push-switch release passes through ParsePushSwitch first. For example, a digit
                // released on timeout starts the 20 s clear-out and is not forwarded.
                SendMessageToUpperLayer(message);
            }
        }
        #endregion

        #region DisplayTitle
        /// <summary>
        /// LCDタイトルの表示の送信
        /// </summary>
        private void DisplayTitle()
        {
            _tcpTransport.Write(LCD_TITLE);
        }
        #endregion

        #region DisplayNumber
        /// <summary>
        /// Nキーの表示の送信
        /// </summary>
        private void DisplayNumber()
        {
            StringBuilder sb = new StringBuilder(30);

            string number;  // 表示する数値

            if (_inputNumber == -1)
            {
                number = string.Empty;
            }
            else
            {
                number = _inputNumber.ToString();
            }

            // Example: 52 becomes 52 followed by 18 spaces, and the frame is STX, b, the 20
            // characters, 000000 and ETX, which is 29 characters and fits the builder's initial
            // capacity of 30.
            number = number.PadRight(20, ' ');

            sb.Append(STX);
            sb.Append("b");
            sb.Append(number);
            sb.Append("000000");
            sb.Append(ETX);

            _tcpTransport.Write(sb.ToString());
        }
        #endregion

        #region DisplayLed
        /// <summary>
        /// Led表示の送信
        /// </summary>
        private void DisplayLed(string shuttlehold)
        {
            StringBuilder sb = new StringBuilder(20);

            sb.Append(STX);
            sb.Append("c");
            sb.Append("0");
            // Example: DisplayLed("3") gives STX, c, 0, 3, ten zeros and ETX, which is 15
            // characters. Callers pass 3 when the shuttle hold turns on and 0 otherwise.
            sb.Append(shuttlehold);
            sb.Append("0000000000");
            sb.Append(ETX);

            _tcpTransport.Write(sb.ToString());
        }
        #endregion

        #region SendMessageToUpperLayer
        /// <summary>
        /// 上位層に情報を送ります。
        /// 入力数値、シフトキー、シャトルホールドの状態を
        /// 付けて送っています。
        /// </summary>
        /// <param name="message">送りたい内容</param>
        private void SendMessageToUpperLayer(string message)
        {
            if (message.Length == 0)
            {
                return;
            }

            int number;  // イベントで使う数値

            // -1 (nothing typed) is reported as 0, so subscribers cannot tell "no input" from a
            // typed 0.
            if (_inputNumber == -1)
            {
                number = 0;
            }
            else
            {
                number = _inputNumber;
            }

            // Shift and shuttle hold are read at the moment of sending, so each message carries
            // whatever state was current when it was raised.
            Cu950InternalEventArgs e =
                new Cu950InternalEventArgs(message, number, _key.Shift,
                _key.ShuttleHold, ErrorType.None);

            ReceiveMessage(this, e); // 送信
        }
        #endregion

        #region SendErrorToUpperLayer
        /// <summary>
        /// 上位層にエラーを送ります。
        /// ポート番号重複エラー、ポート番号範囲外エラーは
        /// Startメソッド時に発生します。
        /// </summary>
        /// <param name="type">送りたいエラー種別</param>
        private void SendErrorToUpperLayer(ErrorType type)
        {
            Cu950InternalEventArgs e =
                new Cu950InternalEventArgs(null, 0, KeyStatus.Up,
                ShuttleHoldStatus.Off, type);

            // The error is raised only when there is a subscriber; with none, it is dropped.
            if (Error != null)
            {
                Error(this, e);
            }
        }
        #endregion
    }
}
