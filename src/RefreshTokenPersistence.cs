/*
 * Behaves like DefaultTokenPersistence and uses the same default file name. The refresh-token
 * store writes a JSON token response into this file, which is a different format from the bare
 * refresh token that TokenStore writes under that name.
 */
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Taldeto.Oems.WebService
{
    public class RefreshTokenPersistence : ITokenPersistence
    {
        public string FileName;

        public string TokenFilePath { get; private set; }

        public RefreshTokenPersistence(string tokenFile = "oemsws_token")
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
            return Task.FromResult(File.ReadAllText(TokenFilePath));
        }

    }
}
