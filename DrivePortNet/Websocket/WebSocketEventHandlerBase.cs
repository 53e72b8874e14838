/*
 * Base for websocket message handlers. HandleEvent first checks master access for the message,
 * then has the subclass build an answer with CreateAnswer, serializes it to JSON with Newtonsoft
 * and sends it either to the sender alone or to every connection. Subclasses pick the access gate
 * and the audience through the two abstract flags.
 */
using DrivePortNetService;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

namespace DrivePortNet.Websocket
{
    public abstract class WebSocketEventHandlerBase
    {
        private readonly DrivePortMasterAccessManager _drivePortMasterAccessManager;
        private readonly ILogger _logger;

        protected abstract bool MasterAccessRequired { get; }
        protected abstract bool SendAnswerToAll { get; }

        public WebSocketEventHandlerBase(DrivePortMasterAccessManager drivePortMasterAccessManager, ILogger logger)
        {
            _drivePortMasterAccessManager = drivePortMasterAccessManager;
            _logger = logger;
        }

        public virtual async Task HandleEvent(JObject data, string sender, WebSocketHandler webSocketHandler)
        {
            // check for master
            if (MasterAccessRequired && !_drivePortMasterAccessManager.IsMaster(sender))
            {
                // The cast requires webSocketHandler to be a DrivePortWsHandler, and any other
                // subclass throws InvalidCastException here. After the hint is sent, the message
                // is dropped without being processed.
                await ((DrivePortWsHandler)webSocketHandler).SendHint(sender, "Access denied", "Master access was not aquired yet. Please request master access first!", "warning", "Enter PIN");
                return;
            }
            dynamic answer;
            string answerString;
            // call the handler
            try
            {
                answer = CreateAnswer(data, sender);
            }
            catch (Exception e)
            {
                // Only the exception text is logged and nothing is sent back, so the sender gets
                // no reply when building the answer fails.
                _logger.LogError("Unable to process websocket message: " + e.Message);
                return;
            }
            // convert it
            answerString = JsonConvert.SerializeObject(answer);
            // send the answer
            if (SendAnswerToAll)
                await webSocketHandler.SendMessageToAllAsync(answerString);
            else
                await webSocketHandler.SendMessageAsync(sender, answerString);
        }

        public abstract object CreateAnswer(JObject data, string sender);

        protected static bool DynamicPropertyExists(dynamic obj, string propertyName)
        {
            // ExpandoObject members are dictionary entries rather than CLR properties, so
            // reflection would not find them. Other objects are checked for a public property with
            // that name.
            if (obj is ExpandoObject)
                return ((IDictionary<string, object>)obj).ContainsKey(propertyName);
            return obj.GetType().GetProperty(propertyName) != null;
        }
    }
}
