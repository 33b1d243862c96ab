/*
 * Checks that SetOriginServer stores origin_server in LogItem.GlobalProperties. The value is the
 * text the metadata URL answers with, or the machine's host name when nothing answers there. Both
 * statics are restored afterwards.
 */
using System.Net;
using Autodesk.Dorvanex.Diagnostics;
using Xunit;

namespace Autodesk.Dorvanex.Net.Http.Tests
{
    public class OriginServerTests
    {
        [Fact]
        public void OriginServerComesFromTheMetadataServiceOrTheHostName()
        {
            var previous = LogItemHttpExtensions.OriginServerMetadataUrl;
            try
            {
                using (var server = new LocalServer(HttpStatusCode.OK, "text/plain", "ip-10-1-2-3.internal"))
                {
                    // Points the lookup at the local server, whose body becomes the value.
                    LogItemHttpExtensions.OriginServerMetadataUrl = server.Prefix + "latest/meta-data/local-hostname";
                    new LogItem().SetOriginServer();
                    Assert.Equal("ip-10-1-2-3.internal", LogItem.GlobalProperties["origin_server"]);
                }

                // Nothing listens on this port, so the lookup fails and the host name is used.
                LogItemHttpExtensions.OriginServerMetadataUrl = LocalServer.FreePrefix() + "latest/meta-data/local-hostname";
                new LogItem().SetOriginServer();
                Assert.Equal(Dns.GetHostName(), LogItem.GlobalProperties["origin_server"]);
            }
            finally
            {
                LogItemHttpExtensions.OriginServerMetadataUrl = previous;
                LogItem.GlobalProperties.Remove("origin_server");
            }
        }
    }
}
