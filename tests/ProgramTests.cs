using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using Xunit;

namespace tests
{
    // Starts the stand-in video server once on the sample folder, and stops it at the end.
    public class VideoServerFixture : IDisposable
    {
        /// <summary>
        /// Four levels above the test output folder, which is the folder holding stubs, quatevo and
        /// selvotor.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        readonly Process oServer;

        public VideoServerFixture()
        {
            oServer = Start("dotnet", "stubs/VideoServer/bin/Debug/net10.0/VideoServer.dll admin admin stubs/VideoServer/cameras");
            // The server prints one line once it listens.
            Assert.StartsWith("Listening", oServer.StandardOutput.ReadLine());
        }

        public static Process Start(string strFile, string strArgs)
        {
            ProcessStartInfo oInfo = new ProcessStartInfo(strFile, strArgs);
            oInfo.WorkingDirectory = Root;
            oInfo.RedirectStandardOutput = true;
            return Process.Start(oInfo);
        }

        public void Dispose()
        {
            // The server loops forever and never exits on its own, so it must be killed.
            oServer.Kill();
        }
    }

    public class ProgramTests : IClassFixture<VideoServerFixture>
    {
        const string Quatevo = "quatevo/bin/Debug/net48/quatevo.exe";
        const string Selvotor = "selvotor/bin/Debug/net48/selvotor.exe";

        // Runs one of the programs under mono, as a user does, and returns what it prints.
        static string Run(string strExe, string strArgs)
        {
            Process oProcess = VideoServerFixture.Start("mono", strExe + " " + strArgs);
            // Reading to the end before waiting keeps a full output pipe from stalling the child
            // process.
            string strOutput = oProcess.StandardOutput.ReadToEnd();
            oProcess.WaitForExit();
            return strOutput.Trim();
        }

        [Fact]
        public void QuatevoListsCamerasAsDiscoveryJson()
        {
            // The output is the JSON followed by "RunTime: " and the elapsed time, so the split
            // gives the JSON first and the time second.
            string[] aParts = Run(Quatevo, "admin admin 127.0.0.1 time").Split("RunTime: ");
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d\d$", aParts[1]);
            JsonElement oData = JsonDocument.Parse(aParts[0]).RootElement.GetProperty("data");
            // The server numbers the sample images by file name, so black is camera 1, colour
            // camera 2 and the quoted name camera 3.
            Assert.Equal(3, oData.GetArrayLength());
            // The third name holds a quote and a backslash, which the JSON must escape.
            string[] aNames = { "black", "colour", "quote\" back\\slash" };
            for (int i = 0; i < 3; ++i)
            {
                Assert.Equal("/cameras/" + (i + 1), oData[i].GetProperty("{#URI}").GetString());
                Assert.Equal(aNames[i], oData[i].GetProperty("{#NAME}").GetString());
                Assert.Equal("/cameras/" + (i + 1) + "/image", oData[i].GetProperty("{#IMAGE_URI}").GetString());
            }
        }

        [Theory]
        [InlineData("/cameras/1/image", "0")]
        [InlineData("/cameras/2/image", "1")]
        public void SelvotorTellsBlackImages(string strUri, string strExpected)
        {
            Assert.Equal(strExpected, Run(Selvotor, "admin admin 127.0.0.1 " + strUri));
        }

        /// <summary>
        /// A wrong password draws the server's 401 challenge, and quatevo prints the resulting
        /// error text.
        /// </summary>
        [Theory]
        [InlineData(Quatevo, "admin admin abc", "Invalid IP address.")]
        [InlineData(Quatevo, "admin wrong 127.0.0.1", "The remote server returned an error: (401) Unauthorized.")]
        [InlineData(Selvotor, "admin admin 127.0.0.1 /cameras/1", "Invalid URI string.")]
        [InlineData(Selvotor, "admin admin 127.0.0.1", "Not Enough Parameters.")]
        public void ProgramsReportErrors(string strExe, string strArgs, string strExpected)
        {
            Assert.Equal(strExpected, Run(strExe, strArgs));
        }
    }
}
