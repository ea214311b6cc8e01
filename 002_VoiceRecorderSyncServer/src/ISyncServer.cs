/*
 * Lists the operations a client can call: a no-op check, moving the sync folder, and writing audio
 * whole or in numbered chunks.
 */
using System.ServiceModel;

namespace VoiceRecorder.SyncServer
{
    [ServiceContract]
    public interface ISyncServer
    {
        [OperationContract]
        void Test();

        [OperationContract]
        void SetSyncFolder(string folder);

        [OperationContract]
        void Sync(string file_name, byte[] data);

        [OperationContract]
        void Sync2(string filename, int sequence, byte[] data);
    }
}
