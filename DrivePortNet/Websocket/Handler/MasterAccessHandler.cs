/*
 * Handles master-access messages from websocket clients, then tells every open connection whether
 * it is the master. A "request" with the configured pin makes the sender master if no master
 * session exists. Otherwise it records the sender as candidate and notifies the current master.
 * "release" gives up mastership, and any other message clears the candidate. The shared
 * DrivePortMasterAccessManager holds the master and candidate state.
 */
using System.Threading.Tasks;

using DrivePortNetModel;

using DrivePortNetService.Services;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DrivePortNet.Websocket.Handler
{
    public class MasterAccessHandler : WebSocketEventHandlerBase
    {
        private readonly DrivePortMasterAccessManager _drivePortMasterAccessManager;
        private readonly ConnectionManager _connectionManager;
        private readonly IConfiguration _configuration;
        private readonly ILogger<MasterAccessHandler> _logger;

        protected override bool MasterAccessRequired => false;
        protected override bool SendAnswerToAll => false;

        public MasterAccessHandler(
            DrivePortMasterAccessManager drivePortMasterAccessManager,
            ConnectionManager connectionManager,
            IConfiguration configuration,
            ILogger<MasterAccessHandler> logger) : base(drivePortMasterAccessManager, logger)
        {
            _drivePortMasterAccessManager = drivePortMasterAccessManager;
            _connectionManager = connectionManager;
            _configuration = configuration;
            _logger = logger;
        }

        /// <summary>
        /// Returns null; this handler sends its own replies in HandleEvent, which never calls this
        /// method.
        /// </summary>
        public override object CreateAnswer(JObject data, string sender)
        {
            return null;
        }

        public override async Task HandleEvent(
            JObject data,
            string sender,
            WebSocketHandler webSocketHandler)
        {
            dynamic message = data;
            // The pin check gates only the request path: a request with a wrong or missing pin
            // falls to the else branch and, since its type is not "release", resets the candidate.
            if (message.type == "request" && message.pin == _configuration.GetValue<string>("MasterAccessPin"))
            {
                if (_drivePortMasterAccessManager.MasterSession == null)
                {
                    _drivePortMasterAccessManager.SetMaster(sender);
                    _logger.LogInformation("Master set initially");
                }
                else
                {
                    // The sender becomes only a candidate here; the current master gets a
                    // masterAccessRequested message, awaited synchronously before the broadcast
                    // below.
                    _drivePortMasterAccessManager.MasterCandidate = sender;
                    webSocketHandler.SendMessageAsync(
                        _drivePortMasterAccessManager.MasterSession,
                        JsonConvert.SerializeObject(JObject.FromObject(new { masterAccessRequested = new { } })))
                    .Wait();
                    _logger.LogInformation("Request access from old master?");
                }
            }
            else
            {
                if (message.type == "release")
                {
                    _drivePortMasterAccessManager.ReleaseMaster(sender);
                }
                else
                {
                    _drivePortMasterAccessManager.MasterCandidate = null;
                    _logger.LogInformation("Reset master candidate");
                }
            }

            // The cast throws InvalidCastException if the handler passed in is not a
            // DrivePortWsHandler.
            var wsh = (DrivePortWsHandler)webSocketHandler;
            var connections = _connectionManager.GetAll();
            // Every connection gets a masterAnswer after each message. For example, after an
            // initial SetMaster the sender receives isMaster true and all others receive false.
            foreach (var con in connections)
            {
                if (_drivePortMasterAccessManager.IsMaster(con.Key))
                {
                    await wsh.SendMessageAsync(con.Key, new { masterAnswer = new { isMaster = true } });
                }
                else
                {
                    await wsh.SendMessageAsync(con.Key, new { masterAnswer = new { isMaster = false } });
                }
            }
        }
    }
}
