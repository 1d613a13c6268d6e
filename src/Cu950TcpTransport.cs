/*
 * Owns the listening socket and the single accepted client of the CU950 link, and converts between
 * the byte stream and framed strings. StartListener and StopListener open and close the listener.
 * CheckConnection accepts a pending client without blocking and detects a dropped one. Read
 * assembles STX…ETX frames across calls in _buff, and Write sends ASCII text as given. Read and
 * Write return empty or false when there is no client and drop the client on I/O failure, so the
 * caller learns of the loss from the next CheckConnection. The class takes no locks of its own.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;

namespace ASM970.Lib.Cu950
{
    /// <summary>
    /// CU950とのTCP通信を管理します。
    /// </summary>
    internal class Cu950TcpTransport : IDisposable
    {
        #region フィールド
        #region 定数
        /// <summary>
        /// CU950の読取器で使用する文字コードを定義しています。
        /// </summary>
        public const char STX = '\x0002';

        /// <summary>
        /// CU950の読取器で使用する文字コードを定義しています。
        /// </summary>
        public const char ETX = '\x0003';
        #endregion

        #region TCPオブジェクト
        /// <summary>
        /// TCP接続の待ち受け
        /// </summary>
        private TcpListener _listener;

        /// <summary>
        /// 接続中のTCPクライアント
        /// </summary>
        private TcpClient _tcp;
        #endregion

        #region 受信中のフレーム
        /// <summary>
        /// 受信したバイトのバイナリデータ格納用リスト。
        /// フレームが複数回の受信に分かれても、ETXまで持ち越します。
        /// </summary>
        private List<byte> _buff = new List<byte>();

        /// <summary>
        /// STXが現れたらtrue
        /// </summary>
        private bool _stxflag = false;
        #endregion
        #endregion

        #region 公開要素
        #region StartListener
        /// <summary>
        /// 待ち受けを開始します。
        /// </summary>
        /// <param name="port">TcpListenerのポート番号</param>
        /// <returns>成功したらListenStart</returns>
        public TcpListenerStatus StartListener(int port)
        {
            // A second start reports Listen and keeps the existing listener.
            if (_listener != null)
            {
                return TcpListenerStatus.Listen;
            }

            try
            {
                _listener = new TcpListener(System.Net.IPAddress.Any, port);
                // The backlog allows one pending connection, and only one client is served at a
                // time.
                _listener.Start(1);
                return TcpListenerStatus.ListenStart;
            }
            catch (ArgumentOutOfRangeException)
            {
                _listener = null;
                // The TcpListener constructor throws this for a port outside the valid TCP range.
                return TcpListenerStatus.PortNumberError;
            }
            catch (SocketException)
            {
                _listener = null;
                // A SocketException from Start, such as the port already being in use, is reported
                // as PortRepeatError.
                return TcpListenerStatus.PortRepeatError;
            }
        }
        #endregion

        #region StopListener
        /// <summary>
        /// 待ち受けを止めます。
        /// </summary>
        public bool StopListener()
        {
            if (_listener == null)
            {
                return false;
            }

            // The client is closed before the listener is stopped, so a stopped transport keeps no
            // connected client.
            CloseTcpClient();

            try
            {
                _listener.Stop();
                _listener = null;
                return true;
            }
            catch (SocketException)
            {
                // The listener reference is dropped even on failure, so a later StartListener
                // creates a new one.
                _listener = null;
                return false;
            }
        }
        #endregion

        #region CloseTcpClient
        /// <summary>
        /// TcpClientを削除します。
        /// </summary>
        public void CloseTcpClient()
        {
            if (_tcp != null)
            {
                _tcp.Close();
                _tcp = null;
            }
            // A partial frame of the closed client is not carried over to the next one.
            _stxflag = false;
        }
        #endregion

        #region CheckConnection
        /// <summary>
        /// 接続状態を取得します。
        /// </summary>
        /// <returns>接続状態</returns>
        public TcpListenerStatus CheckConnection()
        {
            if (_listener == null)
            {
                return TcpListenerStatus.Closed;
            }

            // 接続されていない
            if (_tcp == null)
            {
                // Pending is checked first, so the blocking AcceptTcpClient is called only when a
                // connection is already waiting and the 10 ms tick is not held up.
                if (_listener.Pending())
                {
                    // 別のTcpClientが残っていたら解体する
                    CloseTcpClient();

                    _tcp = _listener.AcceptTcpClient();
                    _tcp.ReceiveBufferSize = 128;
                    // Reported once per accepted client; later calls return Established until the
                    // client is dropped.
                    return TcpListenerStatus.EstablishedStart;
                }
                else
                {
                    return TcpListenerStatus.Listen;
                }
            }

            // A peer that has closed or reset the connection is readable with nothing to read. Its
            // client is dropped, and the next tick accepts a new panel.
            if (_tcp.Client.Poll(0, SelectMode.SelectRead) && _tcp.Available == 0)
            {
                CloseTcpClient();
                return TcpListenerStatus.Listen;
            }

            // 接続されている
            return TcpListenerStatus.Established;
        }
        #endregion

        #region Read
        /// <summary>
        /// 受信データを読み込みます。読み込めるデータが無かった場合は、
        /// 空の文字列を返します
        /// </summary>
        /// <returns>受け取った文字列</returns>
        public string Read()
        {
            if (_listener == null)
            {
                return string.Empty;
            }
            else if (_tcp == null)
            {
                return string.Empty;
            }

            try
            {
                // 受信用ネットワークストリームを取得する
                NetworkStream ns = _tcp.GetStream();

                int result;     // ストリーム読み込み結果

                // 受信データがある場合、受信データを読み込む
                while (ns.DataAvailable == true)
                {
                    // Bytes are taken one at a time only while DataAvailable reports buffered
                    // data, so this call does not wait on the socket.
                    result = ns.ReadByte();   // ストリームを読み込む

                    switch (result)
                    {
                        // STX starts a frame and discards any unfinished one; bytes before the
                        // first STX and between frames are ignored.
                        case STX:
                            _stxflag = true;
                            _buff.Clear();
                            break;

                        case ETX:
                            // An ETX outside a frame is ignored. Example: the bytes x STX A 1 +
                            // ETX STX B return A1+ at once. The trailing STX B stays in the stream
                            // for the next call, which buffers B and returns empty until its ETX
                            // arrives.
                            if (_stxflag)
                            {
                                _stxflag = false;

                                // 結果を配列に変換し
                                byte[] byteResult = new byte[_buff.Count];
                                // Copies the frame bytes into an array for decoding; ASCII
                                // decoding turns any byte above 127 into a question mark.
                                for (int i = 0; i < _buff.Count; i++)
                                {
                                    byteResult[i] = _buff[i];
                                }

                                // エンコーディングを行って文字列に変換して渡す
                                return Encoding.ASCII.GetString(byteResult);
                            }
                            break;

                        default:
                            if (_stxflag)
                            {
                                // 読み込んだバイトをbyte型にキャストして、
                                // バイナリデータ格納用リストに入れる
                                _buff.Add((byte)result);
                            }
                            break;
                    }
                }

                // A frame without its ETX yet stays in _buff for the next call.
                // 空の文字列を返す
                return string.Empty;
            }
            catch (ObjectDisposedException)
            {
                // The client was disposed during this call, so it is dropped and an empty string
                // is returned.
                CloseTcpClient();
                return string.Empty;
            }
            catch (System.IO.IOException)
            {
                // The peer reset the connection: its client is dropped.
                CloseTcpClient();
                return string.Empty;
            }
        }
        #endregion

        #region Write
        /// <summary>
        /// 送信データを書き出します。
        /// データの文字判定は行いません。
        /// </summary>
        /// <param name="data">送信データ</param>
        /// <returns>正常に書き出したらtrue</returns>
        public bool Write(string data)
        {
            if (_listener == null)
            {
                return false;
            }
            else if (_tcp == null)
            {
                // Without a client, frames such as the LED or number display are dropped and false
                // is returned.
                return false;
            }

            try
            {
                // 送信用ネットワークストリームを取得する
                NetworkStream ns = _tcp.GetStream();
                // The writer is flushed but not disposed, because disposing a StreamWriter also
                // closes the network stream it wraps.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(ns, Encoding.ASCII);
                sw.Write(data);
                sw.Flush();

                return true;
            }
            catch (ObjectDisposedException)
            {
                CloseTcpClient();
                return false;
            }
            catch (System.IO.IOException)
            {
                // The peer reset the connection: its client is dropped.
                CloseTcpClient();
                return false;
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// 管理リソース/アンマネージリソースを開放します。
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 管理リソース/アンマネージリソースを開放します。
        /// </summary>
        /// <param name="disposing">Falseの場合はファイナライザ内の実行です。</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Closes the client before stopping the listener; both references are nulled, so a
                // second Dispose does nothing.
                if (_tcp != null)
                {
                    _tcp.Close();
                    _tcp = null;
                }
                if (_listener != null)
                {
                    _listener.Stop();
                    _listener = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// CU950の画面表示内容を最新の状態にするようにTCPクラスに要求します。<br/>
        /// 実際の処理は特にありません。
        /// </summary>
        public void Display()
        {
        }
        #endregion
    }
}
