/*
 * Carries a file name and a chunk number as data-contract members, so both can travel in a WCF
 * message.
 */
using System.Runtime.Serialization;

namespace VoiceRecorder.SyncServer
{
    [DataContract]
    public class DataPacket
    {
        [DataMember]
        public string FileName
        {
            get;
            set;
        }

        [DataMember]
        public int Sequence
        {
            get;
            set;
        }
    }
}
