/*
 * Builds a binary TLV request for one request type and map major, sends it to a catalogue server
 * as an HTTP GET query, and wraps the reply in an NmResponse. Send() chooses the command and the
 * packet sequence, Send(cmd, packets) turns the packets into the query string, and Send(cmd,
 * string) performs the HTTP exchange. A type and major pair with no packets yields an empty
 * NmResponse and no network call. The static helpers DownloadItems, AllVersions and ActualVersion
 * each run one request against the server set through OptionNokiaServer, or against the built-in
 * default when none is set.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace TalteFen
{
    public class NmRequest
    {
        /// <summary>
        /// Host name only; Send adds the scheme, the command path and the query.
        /// </summary>
        private     string      nokiaServer;
        private     NmRequestType reqType;
        private     int mapMajor;
        /// <summary>
        /// Only GetMapsInfo needs this, and there a null value makes Send throw; the other types
        /// ignore it.
        /// </summary>
        private     string      mapVersion;
        /// <summary>
        /// When null, HttpWebRequest's default proxy stays in effect.
        /// </summary>
        private     IWebProxy   webProxy;


        public int MapMajor { get { return this.mapMajor; } set { this.mapMajor = value; } }
        public IWebProxy WebProxy { get { return this.webProxy; } set { this.webProxy = value; } }

        public NmRequest(NmRequestType reqType, int mapMajor, string  mapVersion, string nokiaServer, IWebProxy proxy)
        {
            this.webProxy = proxy;
            this.reqType = reqType;
            this.mapMajor = mapMajor;
            this.mapVersion = mapVersion;
            // A null server falls back to the built-in default; DownloadItems relies on this when
            // OptionNokiaServer was never set.
            this.nokiaServer = (nokiaServer == null) ? NmRequest.defNokiaServer : nokiaServer;
        }

        public NmRequest(NmRequestType reqType, int mapMajor, string  mapVersion)
            : this(reqType, mapMajor, mapVersion, NmRequest.defNokiaServer, null)
        {
        }

        public NmRequest(NmRequestType reqType, int mapMajor)
            : this(reqType, mapMajor, null)
        {
        }

        public NmRequest()
            : this(NmRequestType.NotSet, 0, null)
        {
        }

        public string Server
        {
            get { return this.nokiaServer; }
            set { this.nokiaServer = value; }
        }

        public NmRequestType Type
        {
            get { return this.reqType; }
            set { this.reqType = value; }
        }

        public string Version
        {
            get { return this.mapVersion; }
            set { this.mapVersion = value; }
        }

        private static readonly string defNokiaServer   = "download.maploader.s2g.gate5.de";
        /// <summary>
        /// Process-wide setting that is shared by every request created through DownloadItems; it
        /// is set-only, and DownloadItems is its only reader.
        /// </summary>
        private static string optionNokiaServer = null;

        /// <summary>
        /// The server that DownloadItems, AllVersions and ActualVersion ask; null for the built-in one.
        /// </summary>
        public static string OptionNokiaServer
        {
            set { NmRequest.optionNokiaServer = value; }
        }

        public NmResponse Send(string requestCmd, string requestString)
        {
            // requestString is placed into the query without escaping, so callers must pass text
            // that is already URL-safe.
            string uri = String.Format("http://{0}/{1}?{2}", this.nokiaServer, requestCmd, requestString);

            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(uri);

            if (webProxy != null) {
                req.Proxy = webProxy;
            }

            req.UserAgent = "Map Loader";
            // The reply is only accepted when it carries the same content type, which is checked
            // below.
            req.Accept = "application/x-tlv";

            // the response is closed on every way out, so its connection goes back to the pool
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse()) {
                // if header "Content-Type: application/x-tlv" and Result = OK (200)
                if (resp.StatusCode != HttpStatusCode.OK
                    || !resp.ContentType.Equals("application/x-tlv")) {
                    // Any status other than 200, or a content type not exactly equal to
                    // "application/x-tlv" (one with a charset suffix fails too), gives an empty
                    // response. Error statuses never reach this point, because GetResponse throws
                    // a WebException for them and it propagates to the caller.
                    return new NmResponse();
                }

                // The body stream is handed to NmResponse with the HexChars format and the map
                // major inside the using block, before the response is closed.
                NmResponse response = new NmResponse(resp.GetResponseStream(), NmTlvDataFormat.HexChars, this.mapMajor);

                response.ResponseUri = resp.ResponseUri.ToString();
                response.Server = resp.Server;

                return response;
            }
        }

        public NmResponse Send(string requestCmd, NmTlvPacketCollection request)
        {
            // The string form of the packet collection becomes the query string.
            return Send(requestCmd, request.ToString());
        }

        public NmResponse Send()
        {
            NmTlvPacketCollection request	= new NmTlvPacketCollection();
            string	requestCmd = string.Empty;

            // Each request type, together with the map major, selects a command ("pg" for the four
            // info types, "vt" for GetCurrentMapsVersion) and a fixed packet sequence whose bytes
            // are protocol constants and must stay exactly as written.
            switch (this.reqType)
            {
            case NmRequestType.GetMapsInfo:
                {
                    // The version only feeds a string packet, so an empty string passes this
                    // check; AllVersions depends on that.
                    if (mapVersion == null) {
                        throw(new ArgumentException("Required map version not set in request!"));
                    }

                    requestCmd = "pg";
                    // A major other than 2 or 3 adds no packets, so the empty-request check at the
                    // end returns an empty response.
                    switch (mapMajor) {
                    case 2:
                        request.Add(new byte[] {0x01, 0x08, 0x00});
                        request.Add(0x41, "maploaderzippkg", TlvStringEncoding.Char);
                        request.Add(new byte[] {0x3F, 0x0A, 0x00, 0x00, 0x00});
                        request.Add(0x02, "l03", TlvStringEncoding.WChar);
                        request.Add(0x44, "Ver", TlvStringEncoding.Char);
                        // The requested version goes into the request as a wide-character string
                        // packet.
                        request.Add(0x45, this.mapVersion, TlvStringEncoding.WChar);
                        request.Add(new byte[] {0x63, 0xFF});
                        request.Add(new byte[] {0x00});
                        break;

                    // Major 3 differs from major 2 in its package name and in two extra packets
                    // placed before the final single-byte entry.
                    case 3:
                        request.Add(new byte[] {0x01, 0x08, 0x00});
                        request.Add(0x41, "map5", TlvStringEncoding.Char);
                        request.Add(new byte[] {0x3F, 0x0A, 0x00, 0x00, 0x00});
                        request.Add(0x02, "l03", TlvStringEncoding.WChar);
                        request.Add(0x44, "Ver", TlvStringEncoding.Char);
                        request.Add(0x45, this.mapVersion, TlvStringEncoding.WChar);
                        request.Add(new byte[] {0x63, 0xFF});
                        request.Add(new byte[] {0x03, 0xF4, 0x01, 0x00, 0x00}); // 500
                        request.Add(new byte[] {0x31, 0x00, 0x00, 0x00, 0x00});
                        request.Add(new byte[] {0x00});
                        break;
                    }
                }
                break;

            case NmRequestType.GetVoicesInfo:
                {
                    requestCmd = "pg";
                    switch (mapMajor) {
                    case 2:
                        request.Add(new byte[] {0x01, 0x08, 0x00});
                        request.Add(0x41, "maploadervoicepkg", TlvStringEncoding.Char);
                        request.Add(new byte[] {0x3F, 0x0A, 0x00, 0x00, 0x00});
                        request.Add(0x02, "l03", TlvStringEncoding.WChar);
                        request.Add(new byte[] {0x63, 0xFF});
                        request.Add(new byte[] {0x00});
                        break;
                    case 3:
                        request.Add(new byte[] {0x01, 0x08, 0x00});
                        request.Add(0x41, "maploadervoicepkg30", TlvStringEncoding.Char);
                        request.Add(new byte[] {0x3F, 0x0A, 0x00, 0x00, 0x00});
                        request.Add(0x02, "l03", TlvStringEncoding.WChar);
                        request.Add(new byte[] {0x63, 0xFF});
                        request.Add(new byte[] {0x03, 0xF4, 0x01, 0x00, 0x00}); // 500
                        request.Add(new byte[] {0x31, 0x00, 0x00, 0x00, 0x00});
                        request.Add(new byte[] {0x00});
                        break;
                    }
                }
                break;

            case NmRequestType.GetSoftwareInfo:
                {
                    requestCmd = "pg";
                    switch (mapMajor) {
                    case 2:
                        request.Add(new byte[] {0x01, 0x08, 0x00});
                        request.Add(0x41, "maploaderpkg", TlvStringEncoding.Char);
                        request.Add(new byte[] {0x3F, 0x0A, 0x00, 0x00, 0x00});
                        request.Add(0x44, "OS",TlvStringEncoding.Char);
                        request.Add(0x45, "Win32-Nokia-l10", TlvStringEncoding.Char);
                        request.Add(new byte[] {0x63, 0xFF});
                        request.Add(new byte[] {0x00});
                        break;

                    case 3:
                        request.Add(new byte[] {0x01, 0x08, 0x00});
                        request.Add(0x41, "maploaderpkg", TlvStringEncoding.Char);
                        request.Add(new byte[] {0x3F, 0x0A, 0x00, 0x00, 0x00});
                        request.Add(0x44, "OS",TlvStringEncoding.Char);
                        // The OS string differs between majors 2 and 3.
                        request.Add(0x45, "Win32-Nokia-l03", TlvStringEncoding.Char);
                        request.Add(new byte[] {0x63, 0xFF});
                        request.Add(new byte[] {0x03, 0xF4, 0x01, 0x00, 0x00}); // 500
                        request.Add(new byte[] {0x31, 0x00, 0x00, 0x00, 0x00});
                        request.Add(new byte[] {0x00});
                        break;
                    }
                }
                break;

            case NmRequestType.GetClientsInfo:
                {
                    requestCmd = "pg";
                    // Only major 3 has a clients request; for any other major the packet list
                    // stays empty.
                    if (mapMajor == 3) {
                        request.Add(new byte[] {0x01, 0x08, 0x00});
                        request.Add(0x41, "mclients", TlvStringEncoding.Char);
                        request.Add(new byte[] {0x3F, 0x0A, 0x00, 0x00, 0x00});
                        request.Add(new byte[] {0x63, 0xFF});
                        request.Add(new byte[] {0x03, 0xF4, 0x01, 0x00, 0x00}); // 500
                        request.Add(new byte[] {0x31, 0x00, 0x00, 0x00, 0x00});
                        request.Add(new byte[] {0x00});
                    }
                }
                break;

            case NmRequestType.GetCurrentMapsVersion:
                {
                    // The "vt" request carries no string packets, so mapVersion is not needed
                    // here.
                    requestCmd = "vt";
                    switch (mapMajor) {
                    case 2:
                        request.Add(new byte[] {0x01, 0x04, 0x00});
                        request.Add(new byte[] {0x1A, 0x0D, 0x00, 0x00, 0x00});
                        request.Add(new byte[] {0x48, 0x01, 0x00, 0x00, 0x00});
                        request.Add(new byte[] {0x49, 0x02, 0x00, 0x00, 0x00});
                        request.Add(new byte[] {0x00});
                        break;

                    case 3:
                        request.Add(new byte[] {0x01, 0x04, 0x00});
                        request.Add(new byte[] {0x18, 0x01, 0x00, 0x00, 0x00});
                        request.Add(new byte[] {0x1A, 0x17, 0x00, 0x00, 0x00});
                        request.Add(new byte[] {0x1B, 0x6E, 0x00, 0x00, 0x00});
                        request.Add(new byte[] {0x48, 0x01, 0x00, 0x00, 0x00});
                        request.Add(new byte[] {0x49, 0x03, 0x00, 0x00, 0x00});
                        request.Add(new byte[] {0x4A, 0x11, 0x00, 0x00, 0x00});
                        request.Add(new byte[] {0x00});
                        break;
                    }
                }
                break;
            }

            // Is a propper request set?
            if (requestCmd.Equals(String.Empty) || request.Length <= 0) {
                // No...
                return new NmResponse();
            }

            // Reached only when both a command and at least one packet exist.
            return Send(requestCmd, request);
        }

        public static string DefaultNokiaServer()
        {
            return NmRequest.defNokiaServer;
        }

        public static NmItemCollection DownloadItems(NmRequestType reqType, int mapMajor, string mapVersion, IWebProxy proxy)
        {
            // Uses the shared OptionNokiaServer; the constructor substitutes the default when it
            // is null.
            NmRequest   req	= new NmRequest(reqType, mapMajor, mapVersion, NmRequest.optionNokiaServer, proxy);
            NmResponse  resp	= req.Send();
            NmItemCollection items = resp.GetItems();
            return items;
        }

        public static string[] AllVersions(int mapMajor, IWebProxy proxy)
        {
            // Asks with an empty version, then keeps the Ver attribute of each item that the
            // collection's GetCategoryMaps returns.
            NmItemCollection items = NmRequest.DownloadItems(NmRequestType.GetMapsInfo, mapMajor, "", proxy);
            List<string> allVersions = new List<string>();

            NmItemCollection maps = items.GetCategoryMaps();
            foreach(NmItem item in maps) {
                allVersions.Add(item.AttrVer);
            }

            // Sorts ascending, so "6.0.07" comes before "6.0.07h" and "9" before "10".
            allVersions.Sort(NmUtils.VersionComparer);

            return allVersions.ToArray();
        }

        public static string ActualVersion(int mapMajor, IWebProxy proxy)
        {
            NmItemCollection items = NmRequest.DownloadItems(NmRequestType.GetCurrentMapsVersion, mapMajor, null, proxy);

            // An empty item list means no version is known, and the result is null.
            if (items.Count <= 0) {
                return null;
            }

            NmItem item = items[0];

            string version = item.MapVersion;
            return version;
        }
    }
}
