using System;
using System.ServiceModel;
using System.IO;
using System.Security.Policy;
using System.Text;
using System.Configuration;

namespace Landmark.ImageService
{
    /// <summary>
    /// Messages are dispatched whatever their To address, so clients may call through an address
    /// other than the endpoint's own.
    /// </summary>
    [ServiceBehavior(AddressFilterMode = AddressFilterMode.Any)]
    public class FileAccess : IFileAccess
    {
        /// <summary>
        /// Saves the specified file to the specified path.
        /// Creates the directory if necessary.
        /// </summary>
        /// <param name="share"></param>
        /// <param name="file"></param>
        /// <param name="ba"></param>
        public void SaveFile(string share, string file, byte[] ba)
        {
            // When token mode is on, this returns without error and writes nothing, so callers
            // must use SaveFileWithToken.
            if (UseToken()) return;
            // The path is plain concatenation, so share needs a trailing separator: "C:\img" +
            // "a.png" gives "C:\imga.png".
            FileInfo fileInfo = new FileInfo(share + file);
            // Creates any missing parent folders as well.
            if (!fileInfo.Directory.Exists) Directory.CreateDirectory(fileInfo.DirectoryName);
            // A null array still creates the folder but writes no file; an existing file is
            // overwritten.
            if (ba != null) File.WriteAllBytes(share + file, ba);
        }

        public byte[] GetFile(string file)
        {
            // Null means either token mode is on or the name is blank; callers cannot tell which.
            if (UseToken()) return null;
            if (string.IsNullOrWhiteSpace(file)) return null;
            // Unlike SaveFile, no share is prepended, so file must be a full path.
            return File.ReadAllBytes(file);
        }

    /// <summary>
        /// Simple token validation for basic security
        /// </summary>
        /// <param name="share"></param>
        /// <param name="file"></param>
        /// <param name="ba"></param>
        /// <param name="username">Name of user with which the token was generated</param>
        /// <param name="token">Token string that was obtained from a local salt & username</param>

    public void SaveFileWithToken(string share, string file, byte[] ba, string username, string token)
        {
            // check for validate security token first
            if (!ValidateLogin(token, username)) 
                throw new Exception("Invalid Security Token");

            FileInfo fileInfo = new FileInfo(share + file);
            if (!fileInfo.Directory.Exists) Directory.CreateDirectory(fileInfo.DirectoryName);
            if (ba != null) File.WriteAllBytes(share + file, ba);
        }

        /// <summary>
        /// Simple token validation for basic security
        /// </summary>
        /// <param name="file"></param>
        /// <param name="username">Name of user with which the token was generated</param>
        /// <param name="token">Token string that was obtained from a local salt & username</param>
        public byte[] GetFileWithToken(string file, string username, string token)
        {
            // A blank name is reported with the same message as a bad token.
            if (string.IsNullOrWhiteSpace(file) || !ValidateLogin(token, username))
                throw new Exception("Invalid Security Token");

            return File.ReadAllBytes(file);
        }

        /// <summary>
        /// Check whether or not to use tokens: defaults to false
        /// </summary>
        /// <returns></returns>
        private bool UseToken()
        {
            try
            {
                // A missing setting gives false; any text other than "true" or "false" (any case)
                // throws and is caught below.
                return Convert.ToBoolean(
                    ConfigurationManager.AppSettings["UseToken"]);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the ServiceToken setting entry from
        /// the configuration settings
        /// </summary>
        /// <returns></returns>
        private string GetServiceToken()
        {
            return ConfigurationManager.AppSettings["ServiceToken"];
        }

        /// <summary>
        /// Validate the security token - allow using the
        /// ServiceToken from appSettings, otherwise the
        /// userName/Security token that is generated locally
        /// with password salting.
        /// </summary>
        /// <param name="securityToken"></param>
        /// <param name="userName"></param>
        /// <returns>true or false</returns>
        private bool ValidateLogin(string securityToken, string userName)
        {
            try
            {
                string serviceToken = GetServiceToken();

                // The blank check stops a null token from matching an unset ServiceToken.
                return GetSecurityToken(userName) == securityToken ||
                       (!string.IsNullOrWhiteSpace(serviceToken) && serviceToken == securityToken);
            }
            catch
            {
                // Any failure while hashing counts as a rejected token.
                return false;
            }
        }

        /// <summary>
        /// Creates a securitytoken
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        private string GetSecurityToken(string userName)
        {
            // we need to uniquely generate a token to secure
            // access.  This token must be uniquely identifiable
            // so every request needs to generate the same token
            string tokenSource = _securitySalt + userName + _securitySalt;
            var tokenHash = Hash.CreateSHA256(
                                    Encoding.UTF8.GetBytes(tokenSource));

            // The same salt and user name always give the same token.
            return Convert.ToBase64String(tokenHash.SHA256);
        }

        #region "Private variables"
        // Size of this is arbitrary: you should create
        // a custom hash that creates unique salt for each
        // user to reduce the possibility of intercept 
        // even further than this basic form does
        /// <summary>
        /// This salt value is appended to the user name which
        /// creates a lcoal security token that then gets hashed 
        /// into a token that is passed on the interface
        /// 
        /// Note this is compared with the
        /// same salt local so there's no on-the-wire access to this
        /// value. It's always regenerated locally - by default when using
        /// a user loging
        /// 
        /// </summary>
        private string _securitySalt =
                ConfigurationManager.AppSettings["SecuritySalt"];
        #endregion
    }
}
