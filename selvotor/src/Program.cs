/*
 * Fetches a camera image over HTTP and prints "1" if any pixel is not opaque black, "0" if every
 * pixel is. Arguments are user name, password, IPv4 address, image path and an optional "time"
 * flag, in that order. Address and path are checked against fixed patterns first, and each failure
 * prints a message and exits with code 0.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace selvotor
{
    class Program
    {
        public static void Main(string[] args)
        {
            Stopwatch oStopwatch = new Stopwatch();
            Regex oIPRegex = new Regex(@"^\d\d?\d?\.\d\d?\d?\.\d\d?\d?\.\d\d?\d?$");
            // Accepts only paths like /cameras/7/image or /cameras/12/image, with one or two
            // digits.
            Regex oURIRegex = new Regex(@"^/cameras\/\d\d?/image$");

            if (args.Length >= 4)
            {
                MatchCollection oMatchCollection = oIPRegex.Matches(args[2]);
                if(oMatchCollection.Count != 1)
                {
                    Console.WriteLine("Invalid IP address.");
                    Environment.Exit(0);
                }

                oMatchCollection = oURIRegex.Matches(args[3]);
                if (oMatchCollection.Count != 1)
                {
                    Console.WriteLine("Invalid URI string.");
                    Environment.Exit(0);
                }

                // Timing starts after validation, so the argument checks are not counted.
                if (args.Length >= 5 && args[4] == "time")
                {
                    oStopwatch.Start();
                }

                string strUrl = "http://" + args[2] + ":9786" + args[3];
                WebRequest oWebRequest = WebRequest.Create(strUrl);
                oWebRequest.Credentials = new NetworkCredential(args[0], args[1]);

                try
                {
                    WebResponse oWebResponse = oWebRequest.GetResponse();
                    Bitmap oBitmap;
                    using (Stream oResponseStream = oWebResponse.GetResponseStream())
                    {
                        oBitmap = new Bitmap(oResponseStream);
                    }
                    oWebResponse.Close();

                    int iWidth = oBitmap.Width;
                    int iHeight = oBitmap.Height;
                    bool bNotBlack = false;
                    for (int iRow = 0; iRow < iHeight; ++iRow)
                    {
                        for (int iCol = 0; iCol < iWidth; ++iCol)
                        {
                            Color oPixelColor = oBitmap.GetPixel(iCol, iRow);
                            // A pixel counts as non-black if it is not fully opaque or has any
                            // nonzero channel, so A=255, R=0, G=0, B=1 sets the flag.
                            if (oPixelColor.A != 255 || oPixelColor.R != 0 || oPixelColor.G != 0 || oPixelColor.B != 0)
                            {
                                bNotBlack = true;

                                // This leaves only the column loop; later rows are still read, but
                                // the flag never returns to false.
                                break;
                            }
                        }
                    }

                    if (bNotBlack)
                    {
                        Console.WriteLine("1");
                    }
                    else
                    {
                        Console.WriteLine("0");
                    }

                    if (args.Length >= 5 && args[4] == "time")
                    {
                        oStopwatch.Stop();
                        TimeSpan oTimeSpan = oStopwatch.Elapsed;
                        // Dividing milliseconds by 10 gives hundredths, so 1 minute 5.347 seconds
                        // prints 00:01:05.34.
                        string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                                                            oTimeSpan.Hours, oTimeSpan.Minutes,
                                                            oTimeSpan.Seconds, oTimeSpan.Milliseconds / 10);
                        Console.WriteLine("RunTime: " + elapsedTime);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Environment.Exit(0);
                }
            }
            else
            {
                Console.WriteLine("Not Enough Parameters.");
                Environment.Exit(0);
            }
        }
    }
}
