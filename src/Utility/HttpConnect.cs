/*
 * Opens a gRPC channel to the backend service with no client-side message size limits.
 */
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IdentityModel.Tokens.Jwt;
using static System.Net.WebRequestMethods;
using QRCoder;


namespace SOLRITRA.Web.Utility
{
    public class HttpConnect
    {
        /// <summary>
        /// Each call builds a new channel, which the caller owns and should dispose; a fixed
        /// fallback address is used when the setting is absent.
        /// </summary>
        public GrpcChannel Initial()
        {
            // The backend's address is the setting SOLRITRA_BACKEND where it is set.
            string address = Environment.GetEnvironmentVariable("SOLRITRA_BACKEND") ?? "http://203.0.113.10:8088";
            // Null removes the client's send and receive size caps.
            return GrpcChannel.ForAddress(address, new GrpcChannelOptions()
            {
                MaxReceiveMessageSize = null,
                MaxSendMessageSize = null
            });
        }
    }
}
