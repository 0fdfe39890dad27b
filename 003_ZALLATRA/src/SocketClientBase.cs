/*
 * Frames messages over a connected socket as a 4-byte length, a UTF-8 JSON header giving type,
 * subtype and payload size, then an optional encrypted UTF-8 payload. Sending serializes and
 * encrypts through masterCryptUtil and writes one combined buffer. Receiving reads the same three
 * parts in order, decrypts, and passes the result to the subclass's Parse and then ExecuteAction.
 * Subclasses must set connectedSocket and masterCryptUtil before either direction is used.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace ZALLATRA
{
    internal abstract class SocketClientBase
    {
        RPALogger logger = RPALogger.GetLogger();
        private static String classname = "SocketClientBase";

        protected Socket connectedSocket { get; set; }
        protected CryptUtil masterCryptUtil { get; set; }
        public Action<SocketDataType, SocketData> DataReceived { get; set; }
        protected void ReceiveDataAndExecuteAction()
        {
            // The prefix is read in the machine's byte order, matching BitConverter.GetBytes in
            // SendBytes.
            byte[] headerByte = ReceiveExactly(sizeof(int));
            int headerSize = BitConverter.ToInt32(headerByte, 0);
            if (headerSize == 0) //Remote socket is closed
                throw new SocketException();
            headerByte = ReceiveExactly(headerSize);
            SocketHeader socketHeader = Serializer.Deserialize<SocketHeader>(Encoding.UTF8.GetString(headerByte));
            // SendBytes omits default values, so a message without data has no dataSize in its
            // JSON and arrives here as zero. ExecuteAction then gets null and nothing is
            // decrypted.
            if (socketHeader.dataSize == 0)
            {
                ExecuteAction(socketHeader.dataType, null);
                return;
            }
            byte[] dataByte = ReceiveExactly(socketHeader.dataSize);

            string encryptedEncodedData = Encoding.UTF8.GetString(dataByte);
            string jsonData = masterCryptUtil.decrypt(encryptedEncodedData);
            SocketData socketData = Parse(socketHeader.dataType, socketHeader.subType, jsonData);
            ExecuteAction(socketHeader.dataType, socketData);
        }

        /// <summary>
        /// Loops because Receive may return fewer bytes than asked. A return of zero or less means
        /// the peer closed and becomes a SocketException. With the 8192-byte cap, a size of 20000
        /// takes at least three reads: 8192, 8192 and 3616.
        /// </summary>
        private byte[] ReceiveExactly(long size)
        {
            if (size < 0)
                throw new SocketException();
            using (MemoryStream stream = new MemoryStream())
            {
                byte[] buffer = new byte[(int)Math.Min(size, 8192)];
                long received = 0;
                while (received < size)
                {
                    int read = connectedSocket.Receive(buffer, 0, (int)Math.Min(buffer.Length, size - received), SocketFlags.None);
                    if (read <= 0)
                        throw new SocketException();
                    stream.Write(buffer, 0, read);
                    received += read;
                }
                return stream.ToArray();
            }
        }

        private int SendBytes(SocketDataType dataType, byte[] dataBytes, SocketDataSubType subType = SocketDataSubType.None)
        {
            string functionname = classname + ".SendBytes";
            logger.ComLogEntry(functionname);

            // A null or disconnected socket yields 0 instead of throwing, so callers cannot tell
            // it apart from a zero-byte send.
            if (!(connectedSocket?.Connected ?? false))
            {
                logger.ComLogInfo(functionname, "Socket is not connected. Unable to send the data.");
                return 0;
            }

            int dataBytesLen = dataBytes != null ? dataBytes.Length : 0;
            string header = Serializer.Serialize(new SocketHeader() { dataType = dataType, subType = subType, dataSize = dataBytesLen }, Newtonsoft.Json.NullValueHandling.Ignore, Newtonsoft.Json.DefaultValueHandling.Ignore);
            byte[] headerBytes = Encoding.UTF8.GetBytes(header);
            byte[] headerSizeBytes = BitConverter.GetBytes(headerBytes.Length);
            // Example: a 40-byte header and a 100-byte payload give 4 + 40 + 100 = 144 bytes, sent
            // in one Send call.
            byte[] finalBytes = new byte[headerSizeBytes.Length + headerBytes.Length + dataBytesLen];
            Array.Copy(headerSizeBytes, 0, finalBytes, 0, headerSizeBytes.Length);
            Array.Copy(headerBytes, 0, finalBytes, headerSizeBytes.Length, headerBytes.Length);
            if (dataBytesLen > 0)
            {
                Array.Copy(dataBytes, 0, finalBytes, headerSizeBytes.Length + headerBytes.Length, dataBytes.Length);
            }

            return connectedSocket.Send(finalBytes);
        }

        /// <summary>
        /// The payload is JSON with nulls and defaults omitted, encrypted to a string, then UTF-8
        /// encoded. ReceiveDataAndExecuteAction reverses these steps. Returns the byte count from
        /// Send, or 0 when not connected.
        /// </summary>
        public int Send(SocketDataType dataType, SocketDataSubType subType = SocketDataSubType.None, SocketData socketData = null)
        {
            string functionname = classname + ".Send";
            logger.ComLogEntry(functionname);
            byte[] dataBytes = null;
            if (socketData != null)
            {
                string jsonString = Serializer.Serialize(socketData, Newtonsoft.Json.NullValueHandling.Ignore, Newtonsoft.Json.DefaultValueHandling.Ignore);
                string encryptedData = masterCryptUtil.encrypt(jsonString);
                dataBytes = Encoding.UTF8.GetBytes(encryptedData);
            }
            return SendBytes(dataType, dataBytes, subType);
        }

        public virtual void CloseConnection()
        {
            string functionname = classname + ".CloseConnection";
            logger.Entry(functionname);
            connectedSocket.Close();
            connectedSocket.Dispose();
        }
        public bool SocketIsConnected()
        {
            string functionname = classname + ".SocketIsConnected"; logger.ComLogEntry(functionname);
            if (connectedSocket == null) return false;

            return connectedSocket.Connected;
        }
        /// <summary>
        /// Called only when a payload was present, with the decrypted JSON and the header's type
        /// and subtype.
        /// </summary>
        protected abstract SocketData Parse(SocketDataType dataType, SocketDataSubType subType, string data);
        /// <summary>
        /// Runs once per received message, after Parse, or directly with null when the header
        /// carries no data.
        /// </summary>
        protected abstract void ExecuteAction(SocketDataType dataType, SocketData socketData = null);
    }
}
