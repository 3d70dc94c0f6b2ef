/*
 * Exercises the file service end to end over HTTP. Each test gets a fresh in-process host opened
 * from the App.config, a BasicHttpBinding channel to its first endpoint, and its own unique temp
 * folder used as the share. The tests cover plain save and read, faults for bad tokens, and
 * per-user tokens derived from the salt. One test runs a copied program whose config turns token
 * mode on. Dispose closes the host and deletes the share folder, so no test sees another's files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using Xunit;

namespace Landmark.ImageService.Tests
{
    /// <summary>
    /// Calls the service over HTTP as a client does, hosted from the
    /// service's own App.config as the program hosts it.
    /// </summary>
    public class FileAccessTests : IDisposable
    {
        private static readonly byte[] Bytes = { 1, 2, 3 };
        private readonly ServiceHost _host = new ServiceHost(typeof(FileAccess));
        private readonly IFileAccess _client;
        /// <summary>
        /// The trailing slash lets tests build paths by plain concatenation, e.g. _share +
        /// "sub/a.bin".
        /// </summary>
        private readonly string _share = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";

        public FileAccessTests()
        {
            _host.Open();
            // The channel uses a default BasicHttpBinding, so the config's first endpoint must
            // accept that binding.
            _client = ChannelFactory<IFileAccess>.CreateChannel(new BasicHttpBinding(), _host.Description.Endpoints[0].Address);
        }

        public void Dispose()
        {
            _host.Close();
            // The folder exists only if a test wrote into it.
            if (Directory.Exists(_share)) Directory.Delete(_share, true);
        }

        private static void AssertInvalidToken(Action call)
        {
            // Token failures reach the client as a FaultException carrying exactly this message.
            Assert.Equal("Invalid Security Token", Assert.ThrowsAny<FaultException>(call).Message);
        }

        /// <summary>
        /// Builds the token the tests expect for a user: Base64 of SHA-256 over the UTF-8 bytes of
        /// salt+user+salt, e.g. salt "pepper" and user "ann" hash "pepperannpepper".
        /// </summary>
        private static string UserToken(string salt, string user)
        {
            using (var sha256 = SHA256.Create())
                return Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(salt + user + salt)));
        }

        [Fact]
        public void ProgramStartedWithUseTokenServesOnlyTheTokenOperations()
        {
            // The child program reads the same endpoint address, so the in-process host must
            // release it first.
            _host.Close();
            string program = typeof(FileAccess).Assembly.Location, copy = _share + Path.GetFileName(program);
            Directory.CreateDirectory(_share);
            File.Copy(program, copy);
            // Each Replace matches only the exact attribute text of the original config; if one
            // does not match, that setting keeps its value.
            File.WriteAllText(copy + ".config", File.ReadAllText(program + ".config")
                .Replace("\"UseToken\" value=\"false\"", "\"UseToken\" value=\"true\"")
                .Replace("\"ServiceToken\" value=\"\"", "\"ServiceToken\" value=\"secret\"")
                .Replace("\"SecuritySalt\" value=\"YOUR_SECURITY_SALT\"", "\"SecuritySalt\" value=\"pepper\""));
            var start = new ProcessStartInfo("mono", copy) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                try
                {
                    // Reading the first output line also waits until the child's host is open.
                    Assert.Equal("Listening on http://localhost:8733/FileAccess/", process.StandardOutput.ReadLine());
                    // In token mode the plain operations do nothing useful: the save leaves no
                    // file and the read returns null even for an existing file.
                    _client.SaveFile(_share, "plain.bin", Bytes);
                    Assert.False(File.Exists(_share + "plain.bin"));
                    Assert.Null(_client.GetFile(copy));
                    // The service token is accepted with any user name.
                    _client.SaveFileWithToken(_share, "sub/a.bin", Bytes, "anyone", "secret");
                    Assert.Equal(Bytes, _client.GetFileWithToken(_share + "sub/a.bin", "anyone", "secret"));
                    Assert.Equal(Bytes, _client.GetFileWithToken(_share + "sub/a.bin", "ann", UserToken("pepper", "ann")));
                    // A token built from the default salt fails once the salt is changed.
                    AssertInvalidToken(() => _client.GetFileWithToken(_share + "sub/a.bin", "ann", UserToken("YOUR_SECURITY_SALT", "ann")));
                }
                finally
                {
                    // The program sleeps forever, so it must be killed even when an assertion
                    // fails.
                    process.Kill();
                }
            }
        }

        [Fact]
        public void SaveFileCreatesTheFolderAndGetFileReadsItBack()
        {
            _client.SaveFile(_share, "sub/a.bin", Bytes);
            _client.SaveFile(_share, "sub/b.bin", new byte[] { 4 });
            Assert.Equal(Bytes, _client.GetFile(_share + "sub/a.bin"));
            Assert.Equal(new byte[] { 4 }, _client.GetFile(_share + "sub/b.bin"));
            // A blank path yields null rather than a fault.
            Assert.Null(_client.GetFile(" "));
        }

        [Fact]
        public void WrongTokenOrBlankFileGetsTheFaultAndWritesNothing()
        {
            AssertInvalidToken(() => _client.SaveFileWithToken(_share, "a.bin", Bytes, "anyone", ""));
            AssertInvalidToken(() => _client.SaveFileWithToken(_share, "a.bin", Bytes, "anyone", "wrong"));
            Assert.False(File.Exists(_share + "a.bin"));
            _client.SaveFile(_share, "b.bin", Bytes);
            AssertInvalidToken(() => _client.GetFileWithToken(_share + "b.bin", "anyone", "wrong"));
            // Unlike GetFile, a blank path here still ends in the token fault.
            AssertInvalidToken(() => _client.GetFileWithToken(" ", "anyone", "wrong"));
        }

        [Fact]
        public void UserTokenIsAcceptedForItsOwnUserOnly()
        {
            string token = UserToken("YOUR_SECURITY_SALT", "ann");
            _client.SaveFileWithToken(_share, "sub/a.bin", Bytes, "ann", token);
            Assert.Equal(Bytes, _client.GetFileWithToken(_share + "sub/a.bin", "ann", token));
            // The token is tied to the user name it was built from.
            AssertInvalidToken(() => _client.GetFileWithToken(_share + "sub/a.bin", "bob", token));
        }
    }
}
