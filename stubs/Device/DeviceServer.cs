// Stand-in for the device's built-in web server: the firmware update protocol over HTTP on 127.0.0.1.
// It keeps a firmware version, takes an update request and the uploaded image, steps through erasing,
// writing, verifying and rebooting one GET at a time, then reports the image's version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace Device
{
    public class DeviceServer
    {
        private const int InvalidParameter = -52005;
        private const int InvalidStateTransition = -52017;
        private const int FirmwareIsCorrupt = -201166;
        private const int InvalidFirmwareFileUploaded = -201418;

        private readonly HttpListener listener = new HttpListener();
        private string pendingRequest;
        private long announcedLength;
        private string newVersion;
        private long imageLength;
        /// <summary>The step of a running update; -1 in normal operation.</summary>
        private int step = -1;

        public DeviceServer(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            Version = "0x01C00005";
        }

        /// <summary>The firmware version word the device reports.</summary>
        public string Version { get; set; }

        /// <summary>Nonzero: a damaged device, whose every GET answers this status.</summary>
        public int Status { get; set; }

        /// <summary>The requests received, as "METHOD /path [body element]"; lock it to read.</summary>
        public List<string> Log { get; } = new List<string>();

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // Stopped.
                    return;
                }
                byte[] body;
                using (var buffer = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(buffer);
                    body = buffer.ToArray();
                }
                string path = Regex.Replace(context.Request.Url.AbsolutePath, "/+", "/");
                string reply;
                lock (Log)
                {
                    reply = Answer(context.Request.HttpMethod + " " + path, context.Request.ContentType, body);
                }
                context.Response.StatusCode = reply == null ? 404 : 200;
                context.Response.ContentType = "text/xml; charset=UTF-8";
                byte[] bytes = Encoding.UTF8.GetBytes(reply ?? "");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private string Answer(string request, string contentType, byte[] body)
        {
            string entry = request;
            string reply = null;
            if (request == "GET /firmware")
            {
                reply = State();
            }
            else if (request == "POST /firmware")
            {
                XElement message = XDocument.Parse(Encoding.UTF8.GetString(body)).Root;
                entry += " " + message.Name.LocalName;
                reply = message.Name.LocalName == "cancelFirmwareUpdate" ? Cancel(message) : RequestUpdate(message);
            }
            else if (request == "POST /firmware/upload")
            {
                reply = Upload(contentType, body);
            }
            Log.Add(entry);
            Console.WriteLine(entry);
            return reply;
        }

        private string State()
        {
            if (Status != 0)
            {
                return "<firmwareUpdateState state=\"normalOperation\" status=\"" + Status + "\"/>";
            }
            string[] states = { "erasing", "writing", "writing", "verifying", "rebooting" };
            long[] done = { 0, imageLength / 2, imageLength, imageLength };
            if (step >= 0 && step < states.Length)
            {
                string progress = step < done.Length ? "<progress byte=\"" + done[step] + "\" of=\"" + imageLength + "\"/>" : "";
                return "<firmwareUpdateState state=\"" + states[step++] + "\" status=\"0\">" + progress + "</firmwareUpdateState>";
            }
            if (step >= 0)
            {
                Version = newVersion;
                step = -1;
            }
            return "<firmwareUpdateState state=\"normalOperation\" status=\"0\"><version name=\"firmware.cfg\" version=\""
                + Version + "\"/></firmwareUpdateState>";
        }

        private string RequestUpdate(XElement message)
        {
            long length;
            if (!long.TryParse((string)message.Attribute("totalDataLength"), out length) || length <= 0)
            {
                return Reply("requestFirmwareUpdate", InvalidParameter);
            }
            if (pendingRequest != null || step >= 0)
            {
                return Reply("requestFirmwareUpdate", InvalidStateTransition);
            }
            pendingRequest = Guid.NewGuid().ToString().ToUpperInvariant();
            announcedLength = length;
            return "<requestFirmwareUpdate requestIdentifier=\"" + pendingRequest + "\" status=\"0\"/>";
        }

        private string Cancel(XElement message)
        {
            int status = CheckIdentifier((string)message.Attribute("requestIdentifier"));
            if (status == 0)
            {
                pendingRequest = null;
            }
            return Reply("cancelFirmwareUpdate", status);
        }

        /// <summary>Multipart: the "request" part with the identifier, then the image.</summary>
        private string Upload(string contentType, byte[] body)
        {
            string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=", StringComparison.Ordinal) + "boundary=".Length);
            // Latin-1 keeps one char a byte, so the image's bytes come back unchanged.
            string[] parts = Encoding.Latin1.GetString(body).Split(boundary).Skip(1).Where(p => !p.StartsWith("--")).Select(PartBody).ToArray();
            string identifier = parts.Length == 2 && !parts.Contains(null) ? (string)XDocument.Parse(parts[0].Trim()).Root.Attribute("requestIdentifier") : null;
            int status = CheckIdentifier(identifier);
            if (status != 0)
            {
                return Reply("uploadFirmware", status);
            }
            byte[] image = Encoding.Latin1.GetBytes(parts[1]);
            if (image.Length != announcedLength)
            {
                return Reply("uploadFirmware", FirmwareIsCorrupt);
            }
            string firstLine = parts[1].Split('\n')[0].TrimEnd('\r');
            if (!Regex.IsMatch(firstLine, "^0x[0-9A-Fa-f]{8}$"))
            {
                return Reply("uploadFirmware", InvalidFirmwareFileUploaded);
            }
            pendingRequest = null;
            newVersion = firstLine;
            imageLength = image.Length;
            step = 0;
            return Reply("uploadFirmware", 0);
        }

        /// <summary>
        /// A part's bytes after its header lines, without the line break before the next boundary;
        /// null when a header line is not "Name: value".
        /// </summary>
        private static string PartBody(string part)
        {
            int end = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (part.Substring(0, end).Split("\r\n", StringSplitOptions.RemoveEmptyEntries).Any(line => !line.Contains(':')))
            {
                return null;
            }
            string content = part.Substring(end + 4);
            return content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content;
        }

        private int CheckIdentifier(string identifier)
        {
            if (pendingRequest == null)
            {
                return InvalidStateTransition;
            }
            return identifier == pendingRequest ? 0 : InvalidParameter;
        }

        private static string Reply(string element, int status)
        {
            return "<" + element + " status=\"" + status + "\"/>";
        }
    }
}
