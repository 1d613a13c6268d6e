/*
 * Carries one event's payload from the CU950 read/write timer to its subscribers: the received
 * text, the typed number, the shift and shuttle-hold states, and an error kind. Every value is set
 * once in the constructor and exposed only through read-only properties, so no handler can change
 * what the other handlers of the same event see.
 */
using System;

namespace ASM970.Lib.Cu950
{
    /// <summary>
    /// CU950からのイベントの引数を定義したクラスです。
    /// I/Fヘッドライブラリ内部のイベントのやり取りに使用されます。
    /// </summary>
    internal class Cu950InternalEventArgs : EventArgs
    {
        /// <summary>受信した文字データです。</summary>
        private string _message;

        /// <summary>数値入力キーにより入力された数値です。</summary>
        private int _number;

        /// <summary>シフトキーの状態を定義しています。</summary>
        private KeyStatus _shift;

        /// <summary>シャトルホールドの状態です。</summary>
        private ShuttleHoldStatus _shuttleHold;

        /// <summary>エラー状態です。</summary>
        private ErrorType _err;

        /// <summary>
        /// 受信した文字データを取得します。
        /// </summary>
        public string Message
        {
            get { return _message; }
        }

        /// <summary>
        /// 数値入力キーにより入力された数値を取得します。
        /// </summary>
        public int Number
        {
            // Holds 0 both when nothing was typed and when 0 was typed, because the sender turns
            // its -1 "no input" value into 0.
            get { return _number; }
        }

        /// <summary>
        /// シフトキーの現在の状態を取得します。
        /// </summary>
        public KeyStatus Shift
        {
            get { return _shift; }
        }

        /// <summary>
        /// シャトルホールドの状態を取得します。
        /// </summary>
        public ShuttleHoldStatus ShuttleHold
        {
            get { return _shuttleHold; }
        }

        /// <summary>
        /// エラー種別を取得します。
        /// </summary>
        public ErrorType Error
        {
            get { return _err; }
        }

        /// <summary>
        /// 指定した文字データと数値入力キーにより入力された数値、シフトキーの状態、
        /// シャトルホールドの状態、エラー状態で
        /// I/FヘッドのCU950のイベントの引数クラスを
        /// 初期化します。
        /// </summary>
        /// <param name="message">イベントのトリガとなったキー情報</param>
        /// <param name="number">数値入力キーにより入力された数値</param>
        /// <param name="shift">シフトキーの状態</param>
        /// <param name="shuttleHold">シャトルホールドの状態</param>
        /// <param name="err">エラー状態</param>
        public Cu950InternalEventArgs(string message, int number, KeyStatus shift,
            ShuttleHoldStatus shuttleHold, ErrorType err)
        {
            // The sender builds error events with a null message, 0, Up and Off, and message
            // events with ErrorType.None, so Error is what tells the two kinds apart.
            _message = message;
            _number = number;
            _shift = shift;
            _shuttleHold = shuttleHold;
            _err = err;
        }
    }
}
