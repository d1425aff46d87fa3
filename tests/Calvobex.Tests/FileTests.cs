/*
 * Checks that FileReaderWrapper can read a file that another FileStream, opened for reading with
 * read sharing, still holds open, and that it returns the file's exact bytes.
 */
using System.IO;
using Xunit;

namespace Calvobex.Tests
{
    public class FileTests
    {
        [Fact]
        public void AFileThatAnotherStreamHoldsOpenForReadingIsRead()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
                // This handle lets other openers only read, so the wrapper's open succeeds only if
                // it asks for read access and shares reading with this handle.
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var reader = new FileReaderWrapper(path);
                    Assert.Equal(new byte[] { 1, 2, 3 }, reader.ReadAllBytes());
                    reader.Close();
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
