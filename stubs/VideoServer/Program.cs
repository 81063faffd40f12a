// Stand-in for the video server that quatevo and selvotor query: it serves each image file of a
// folder as a camera on http://127.0.0.1:9786/, behind HTTP Basic authentication.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace VideoServer
{
    class Program
    {
        // Image file extensions and the content type each is served with.
        static readonly Dictionary<string, string> oContentTypes = new Dictionary<string, string>
        {
            { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" },
            { ".bmp", "image/bmp" }, { ".gif", "image/gif" }
        };

        public static void Main(string[] args)
        {
            // Arguments: login, password, folder of images.
            string strAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(args[0] + ":" + args[1]));
            Regex oImageRegex = new Regex(@"^/cameras/(\d+)/image$");

            HttpListener oListener = new HttpListener();
            oListener.Prefixes.Add("http://127.0.0.1:9786/");
            oListener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:9786/, serving " + args[2]);

            while (true)
            {
                HttpListenerContext oContext = oListener.GetContext();
                HttpListenerResponse oResponse = oContext.Response;
                // Cameras are numbered 1, 2, ... in file-name order, read anew on each request.
                string[] aFiles = Directory.GetFiles(args[2])
                    .Where(f => oContentTypes.ContainsKey(Path.GetExtension(f).ToLowerInvariant()))
                    .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).ToArray();
                string strPath = oContext.Request.Url.AbsolutePath;
                Match oMatch = oImageRegex.Match(strPath);
                int iCamera;
                byte[] aBody = new byte[0];

                if (oContext.Request.Headers["Authorization"] != strAuthorization)
                {
                    // No or wrong credentials: challenge, so the client sends its NetworkCredential.
                    oResponse.StatusCode = 401;
                    oResponse.AddHeader("WWW-Authenticate", "Basic realm=\"cameras\"");
                }
                else if (strPath == "/cameras/")
                {
                    XElement oCameras = new XElement("cameras", aFiles.Select((f, i) => new XElement("camera",
                        new XElement("uri", "/cameras/" + (i + 1)),
                        new XElement("name", Path.GetFileNameWithoutExtension(f)),
                        new XElement("image-uri", "/cameras/" + (i + 1) + "/image"))));
                    oResponse.ContentType = "application/xml; charset=utf-8";
                    aBody = Encoding.UTF8.GetBytes(oCameras.ToString());
                }
                else if (oMatch.Success && int.TryParse(oMatch.Groups[1].Value, out iCamera) && iCamera >= 1 && iCamera <= aFiles.Length)
                {
                    string strFile = aFiles[iCamera - 1];
                    oResponse.ContentType = oContentTypes[Path.GetExtension(strFile).ToLowerInvariant()];
                    aBody = File.ReadAllBytes(strFile);
                }
                else
                {
                    oResponse.StatusCode = 404;
                }

                oResponse.ContentLength64 = aBody.Length;
                oResponse.OutputStream.Write(aBody, 0, aBody.Length);
                oResponse.Close();
            }
        }
    }
}
