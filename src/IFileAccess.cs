/*
 * Declares the WCF service contract for saving and reading file bytes; the two token variants also
 * take a username and token checked by FileAccess.
 */
using System.ServiceModel;

namespace Landmark.ImageService
{
    [ServiceContract]
    public interface IFileAccess
    {
        [OperationContract]
        void SaveFile(string share, string file, byte[] ba);

        [OperationContract]
        byte[] GetFile(string file);

        /// <summary>
        /// The implementation joins share and file directly to form the write path, so share needs
        /// its own trailing separator.
        /// </summary>
        [OperationContract]
        void SaveFileWithToken(string share, string file, byte[] ba, string username, string token);

        [OperationContract]
        byte[] GetFileWithToken(string file, string username, string token);
    }
}
