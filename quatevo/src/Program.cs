using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace quatevo
{
    class Program
    {
        public static void Main(string[] args)
        {

            // Уточняем аргументы запуска
            // Аргументы: admin admin 192.168.1.36 (обязательные)
            // time (необязательный)
            // 0:1:2:3:


            // Таймер для замера времени выполнения
            Stopwatch sw = new Stopwatch();

            // Проверка валидности введенного IP через регулярное выражение.
            Regex pattern = new Regex(@"\d\d?\d?\.\d\d?\d?\.\d\d?\d?\.\d\d?\d?");

            // Проверка количества переданных параметров.
            if (args.Length >= 3)
            {
                // Проверка IP.
                MatchCollection matches = pattern.Matches(args[2]);
                // The pattern has no anchors, so it only finds a dotted group anywhere in the
                // argument; octets up to 999 and surrounding text still pass, while a second
                // dotted group fails.
                if (matches.Count != 1)
                {
                    Console.WriteLine("Invalid IP address.");

                    // Exit code 0 is used even for a bad address, so callers can tell failure only
                    // from the printed text.
                    Environment.Exit(0);
                }

                // Если задан 4 аргумент time.
                if (args.Length == 4 && args[3] == "time")
                {
                    // Timing starts after argument checks, so the reported time covers request,
                    // parsing and JSON building only.
                    sw.Start();
                }

                // Формируем строку запроса для получения списка камер (по документации Brivatro)
                var requestUri = "http://" + args[2] + ":9786/cameras/";

                var webRequest = WebRequest.Create(requestUri);
                // Credentials are sent only after the server challenges, using whatever scheme it
                // asks for.
                webRequest.Credentials = new NetworkCredential(args[0], args[1]);

                // Делаем запрос списка камер и обрабатываем возможные исключения.
                try
                {

                    // Получаем ответ от устройства
                    var response = webRequest.GetResponse();

                    string result = "";

                    using (var stream = response.GetResponseStream())
                    {
                        using (var streamReader = new StreamReader(stream))
                        {
                            String line;
                            while ((line = streamReader.ReadLine()) != null)
                            {
                                // ReadLine strips line endings, so each line is rejoined with
                                // "\n"; the XML parser does not depend on the original endings.
                                result = result + line + "\n";
                            }
                        }
                    }

                    response.Close();

                    // В этот момент у нас в result лежит XML список с информацией о камерах устройства.

                    // Конвертируем его в JSON
                    XmlDocument doc = new XmlDocument();

                    doc.LoadXml(result);

                    string json = "{\n";

                    XmlElement root = doc.DocumentElement;

                    json = json + "\"data\":[\n";

                    // Проходимся по документу
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        json = json + "\t{\n";

                        // Parse uri, name, image-uri nodes
                        foreach (XmlNode childNode in node.ChildNodes)
                        {
                            // Names are matched exactly and case-sensitively; children with other
                            // names are skipped, and a missing child just leaves that key out.
                            // Backslashes and quotes in InnerText are escaped for JSON.
                            string text = childNode.InnerText.Replace("\\", "\\\\").Replace("\"", "\\\"");
                            if (childNode.Name == "uri")
                            {
                                json = json + "\t\t\"{#URI}\": \"" + text + "\",\n";
                                continue;
                            }
                            if (childNode.Name == "name")
                            {
                                json = json + "\t\t\"{#NAME}\": \"" + text + "\",\n";
                                continue;
                            }
                            if (childNode.Name == "image-uri")
                            {
                                // Only image-uri has no trailing comma, so valid JSON needs it to
                                // be the last matched child of each camera.
                                json = json + "\t\t\"{#IMAGE_URI}\": \"" + text + "\"\n";
                                continue;
                            }
                        }
                        // NextSibling counts any node, including comments or whitespace, so a
                        // trailing non-element node leaves a comma before the closing bracket.
                        if (node.NextSibling == null)
                        {
                            json = json + "\t}\n";
                        }
                        else
                        {
                            json = json + "\t},\n";
                        }
                    }

                    json = json + "]}";

                    Console.WriteLine(json);

                    // Если был указан аргумент time.
                    if (args.Length == 4 && args[3] == "time")
                    {
                        // Останавливаем таймер
                        sw.Stop();

                        // Получаем прошедшее время
                        TimeSpan ts = sw.Elapsed;

                        // Форматируем время по маске.
                        var elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                       ts.Hours, ts.Minutes, ts.Seconds,
                       ts.Milliseconds / 10);

                        // Выводим результат
                        Console.WriteLine("RunTime: " + elapsedTime);
                    }
                }
                catch (Exception e)
                {
                    // Any failure, from network errors to malformed XML, prints only its message
                    // and exits with code 0.
                    Console.WriteLine(e.Message);
                    // Останавливаем программу, если была обработана ошибка.
                    Environment.Exit(0);
                }
            }
        }
    }
}
