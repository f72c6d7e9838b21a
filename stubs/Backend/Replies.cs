// Stand-in backend: the success and failure replies, set the way the web app tests them.
using Google.Protobuf;
using SOLRITRA.Web;

namespace SOLRITRA.Backend
{
    public static class Replies
    {
        /// <summary>
        /// A reply of the { IsOk, Response, Error } shape that tells success.
        /// </summary>
        public static T Done<T>(string text) where T : IMessage, new()
        {
            T reply = new();
            reply.Descriptor.FindFieldByName("IsOk").Accessor.SetValue(reply, true);
            reply.Descriptor.FindFieldByName("Response").Accessor.SetValue(reply, text);
            return reply;
        }

        /// <summary>
        /// Any reply with its Error set (and IsOk, where it has one, left false).
        /// </summary>
        public static T Failed<T>(int code, string message) where T : IMessage, new()
        {
            T reply = new();
            reply.Descriptor.FindFieldByName("Error").Accessor.SetValue(reply, new ErrorModel { Code = code, Message = message });
            return reply;
        }

        public static T NotFound<T>(string what) where T : IMessage, new()
        {
            return Failed<T>(404, what + " not found.");
        }
    }
}
