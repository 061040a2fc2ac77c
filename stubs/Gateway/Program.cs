// Stand-in for Firebase Cloud Messaging (legacy HTTP API, POST /fcm/send) and for an SMS
// gateway (GET /sms?to=<phone>&text=<text>[&at=<time>]), for runs and tests on this machine.
// Each message it accepts is printed on stdout, one line.
// Usage: mono Gateway.exe <port> <server key>
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gateway
{
    class Program
    {
        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Gateway stand-in listening on 127.0.0.1:" + args[0]);
            long messageId = DateTime.Now.Ticks;
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                string answer;
                int status = 200;
                if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/fcm/send")
                {
                    JObject message = JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
                    if (request.Headers["Authorization"] != "key=" + args[1])
                    {
                        status = 401;
                        answer = "Unauthorized";
                    }
                    else if (message["to"] == null)
                        answer = "{\"multicast_id\":" + ++messageId + ",\"success\":0,\"failure\":1,\"canonical_ids\":0,\"results\":[{\"error\":\"MissingRegistration\"}]}";
                    else
                    {
                        // Any value in "to" counts as delivered here, while a message carrying
                        // only registration_ids gets MissingRegistration. Real FCM accepts
                        // registration_ids for several devices and answers an unknown token with
                        // an error such as InvalidRegistration.
                        answer = "{\"multicast_id\":" + ++messageId + ",\"success\":1,\"failure\":0,\"canonical_ids\":0,\"results\":[{\"message_id\":\"0:" + messageId + "\"}]}";
                        Console.WriteLine("FCM " + message.ToString(Formatting.None));
                    }
                }
                else if (request.Url.AbsolutePath == "/sms" && !string.IsNullOrEmpty(request.QueryString["to"]))
                {
                    answer = "Message sent to " + request.QueryString["to"];
                    Console.WriteLine("SMS to " + request.QueryString["to"] + (request.QueryString["at"] == null ? "" : " at " + request.QueryString["at"]) + ": " + request.QueryString["text"]);
                }
                else if (request.Url.AbsolutePath == "/sms")
                    answer = "Error: no phone number given";
                else
                {
                    status = 404;
                    answer = "Not found";
                }
                byte[] data = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = answer.StartsWith("{") ? "application/json" : "text/plain";
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }
    }
}
