/*
 * Carries one log line and its avatar CID to OnMessage subscribers, and the bridge passes 0 for
 * messages not tied to one avatar.
 */
using System;

namespace ScFunctions
{
    /// <summary>
    /// ログメッセージ
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public int cid;
        public string message;

        public MessageEventArgs(int cid, string message)
        {
            this.cid = cid;
            this.message = message;
        }
    }
}
