// Stand-in for the maker's ImClient assembly: the request and response envelopes the host
// exchanges with a plug-in, and the mapper that routes a request or event to its handler. The host
// program itself (which loads plug-ins and watches the registry) is not part of it.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Modern.CoreTypes.Utilities;

namespace Evritra.Modern.ImController.ImClient.Models
{
    public class ContractRequest
    {
        public string ContractName { get; set; }
        public ContractCommandRequest Command { get; set; }
    }

    public class ContractCommandRequest
    {
        public string Name { get; set; }
        public string Parameter { get; set; }
    }

    public class BrokerResponseTask
    {
        public bool IsComplete { get; set; }
        public int PercentageComplete { get; set; }
        public FailureData Error { get; set; }
        public ContractResponse ContractResponse { get; set; }
        public int KeepAliveMinutes { get; set; }
    }

    public class ContractResponse
    {
        public string ContractVersion { get; set; }
        public ResponseData Response { get; set; }
        public FailureData FailureData { get; set; }
    }

    public class ResponseData
    {
        public string Data { get; set; }
        public string DataType { get; set; }
    }

    public class FailureData
    {
        public int ResultCode { get; set; }
        public string ResultDescription { get; set; }
    }

    public class EventReaction
    {
        public string MonitorName { get; set; }
        public string TriggerName { get; set; }
    }

    public class EventResponse
    {
        public string Data { get; set; }
        public string DataType { get; set; }
        public int KeepAliveMinutes { get; set; }
    }
}

namespace Evritra.Modern.ImController.ImClient.Plugin
{
    using Evritra.Modern.ImController.ImClient.Models;

    public interface IPlugin
    {
        string HandleAppRequest(string contractRequestXml, Func<string, bool> responseFunction, WaitHandle cancelEvent);

        string HandleEvent(string eventReaction);
    }

    public class CommandMapper
    {
        internal readonly Dictionary<string, Func<ContractRequest, Func<string, bool>, CancellationToken, Task<BrokerResponseTask>>> Requests
            = new Dictionary<string, Func<ContractRequest, Func<string, bool>, CancellationToken, Task<BrokerResponseTask>>>();
        internal readonly Dictionary<string, Func<EventReaction, Task<EventResponse>>> Events
            = new Dictionary<string, Func<EventReaction, Task<EventResponse>>>();

        internal static string Route(string first, string second) => first + "/" + second;

        public void RegisterRequestCommandHandler(string contractName, string commandName, Func<ContractRequest, Func<string, bool>, CancellationToken, Task<BrokerResponseTask>> handler)
        {
            Requests[Route(contractName, commandName)] = handler;
        }

        public void RegisterEventHandler(string monitorName, string triggerName, Func<EventReaction, Task<EventResponse>> handler)
        {
            Events[Route(monitorName, triggerName)] = handler;
        }
    }

    public class PluginEntryWrapper
    {
        private readonly CommandMapper _mapper;

        public PluginEntryWrapper(CommandMapper mapper)
        {
            _mapper = mapper;
        }

        /// <summary>
        /// Runs the handler registered for the request's contract and command; the token it gets is
        /// cancelled once the host sets cancelEvent.
        /// </summary>
        public string HandleAppRequest(string contractRequestXml, Func<string, bool> responseFunction, WaitHandle cancelEvent)
        {
            var request = Serializer.Deserialize<ContractRequest>(contractRequestXml);
            if (!_mapper.Requests.TryGetValue(CommandMapper.Route(request.ContractName, request.Command?.Name), out var handler))
            {
                return Failure("No handler for " + request.ContractName + " " + request.Command?.Name);
            }

            using (var cancellation = new CancellationTokenSource())
            {
                var registration = cancelEvent == null ? null
                    : ThreadPool.RegisterWaitForSingleObject(cancelEvent, (state, timedOut) => cancellation.Cancel(), null, Timeout.Infinite, true);
                try
                {
                    return Serializer.Serialize(handler(request, responseFunction, cancellation.Token).GetAwaiter().GetResult());
                }
                finally
                {
                    registration?.Unregister(null);
                }
            }
        }

        public string HandleEvent(string eventReaction)
        {
            var reaction = Serializer.Deserialize<EventReaction>(eventReaction);
            if (!_mapper.Events.TryGetValue(CommandMapper.Route(reaction.MonitorName, reaction.TriggerName), out var handler))
            {
                return Serializer.Serialize(new EventResponse { Data = "No handler for " + reaction.MonitorName + " " + reaction.TriggerName, DataType = "string" });
            }
            return Serializer.Serialize(handler(reaction).GetAwaiter().GetResult());
        }

        private static string Failure(string description)
        {
            return Serializer.Serialize(new BrokerResponseTask
            {
                IsComplete = true,
                PercentageComplete = 100,
                Error = new FailureData { ResultCode = 1, ResultDescription = description }
            });
        }
    }
}
