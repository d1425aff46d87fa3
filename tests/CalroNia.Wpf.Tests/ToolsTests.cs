/*
 * Exercises file and network helpers, the call-dropping event aggregator and progress state
 * validation. The file test makes a temporary folder and file, writes bytes, marks the file
 * read-only and expects the folder delete to succeed anyway; the network test answers two requests
 * from a local HttpListener; the aggregator test counts which calls run inside its delay window.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using Xunit;

namespace CalroNia.Wpf.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void Io_TempFilesAndForcedDelete()
        {
            var folder = Io.CreateTempFolder(Path.GetTempPath());
            var file = Io.CreateTempFile(folder, ".sdf");
            new MemoryStream(new byte[] { 1, 2 }).Save(file);
            // A read-only file makes a plain recursive directory delete fail on Windows, so this
            // checks that DeleteDir still removes the folder.
            File.SetAttributes(file, FileAttributes.ReadOnly);

            Assert.Equal(".sdf", Path.GetExtension(file));
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(file));
            // A newly generated name must differ from the file already created in the same folder.
            Assert.NotEqual(file, Io.GetTempFileName(folder, ".sdf"));

            Io.DeleteDir(folder);

            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public async Task Io_UrlExistsAndDownloadString_AgainstLocalServer()
        {
            // Random.Next excludes its upper bound, so the port lies between 20000 and 39999.
            var port = new Random().Next(20000, 40000);
            var url = $"http://127.0.0.1:{port}/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var serving = Task.Run(async () =>
                {
                    // Serves exactly two requests, one for each helper call below; the serving
                    // task only finishes after both.
                    for (var i = 0; i < 2; i++)
                    {
                        var context = await listener.GetContextAsync();
                        // "/missing" gets 404, any other path 200.
                        context.Response.StatusCode = context.Request.Url.AbsolutePath == "/missing" ? 404 : 200;
                        // A non-ASCII body checks that DownloadString decodes the response as
                        // UTF-8.
                        var body = System.Text.Encoding.UTF8.GetBytes("žluť");
                        // A HEAD response carries no body.
                        if (context.Request.HttpMethod != "HEAD") context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });

                Assert.False(await Io.UrlExistsAsync(url + "missing"));
                Assert.Equal("žluť", url.DownloadString());
                await serving;
            }
        }

        [Fact]
        public async Task EventAggregator_DropsCallsDuringDelay()
        {
            var aggregator = new EventAggregator(200);
            var runs = 0;

            var first = aggregator.Run(() => runs++);
            // This second call comes while the first is still inside its delay and is expected not
            // to run; the third, made after the first completes, does run, giving 2.
            await aggregator.Run(() => runs++);
            await first;
            await aggregator.Run(() => runs++);

            Assert.Equal(2, runs);
        }

        [Fact]
        public void ProgressState_RejectsOutOfRange()
        {
            // 101 lies above 100, so the constructor is expected to throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ProgressState(101m));
            // Built from a string, the state has no numeric progress.
            Assert.Null(new ProgressState("x").ProgressValue);
        }
    }
}
