/*
 * Writes the latest client-credentials access token to a file next to the entry assembly,
 * overwriting it each time. Reading it back throws NotSupportedException, and the
 * client-credentials store never reads it because it only calls Set.
 */
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Taldeto.Oems.WebService
{
    public class ClientCredentialsTokenPersistence : ITokenPersistence
    {
        public string FileName;

        public string TokenFilePath { get; private set; }

        public ClientCredentialsTokenPersistence(string tokenFile = "oemsws_access_token")
        {
            var entryDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            FileName = tokenFile;
            TokenFilePath = Path.Combine(entryDir, FileName);
        }

        public Task Set(string token)
        {
            File.WriteAllText(TokenFilePath, token);

            return Task.CompletedTask;
        }

        public Task<string> Get()
        {
            throw new System.NotSupportedException();
        }

    }
}
