/*
 * Stores a token as plain text in a file next to the entry assembly rather than in the working
 * directory. Set overwrites the whole file, and Get reads it back, throwing if the file is
 * missing. The synchronous file calls are returned as completed tasks.
 */
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Taldeto.Oems.WebService
{
    public class DefaultTokenPersistence : ITokenPersistence
    {
        public string FileName;

        public string TokenFilePath { get; private set; }

        public DefaultTokenPersistence(string tokenFile = "oemsws_token")
        {
            var entryDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            FileName = tokenFile;
            TokenFilePath = Path.Combine(entryDir, FileName);
        }

        public Task<string> Get()
        {
            return Task.FromResult(File.ReadAllText(TokenFilePath));
        }

        public Task Set(string token)
        {
            File.WriteAllText(TokenFilePath, token);

            return Task.CompletedTask;
        }

    }
}
