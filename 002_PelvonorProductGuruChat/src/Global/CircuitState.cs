using Microsoft.AspNetCore.Components.Server.Circuits;

namespace Pelvonor.Product.Guru.Chat.Global
{
    /// <summary>
    /// The values the Chat keeps in static members (its token, pid, hub listeners), held once per browser circuit:
    /// on Blazor Server one process serves every browser, so each circuit gets its own copy while its code runs.
    /// </summary>
    public class CircuitState : CircuitHandler
    {
        private static readonly CircuitState Shared = new();
        private static readonly AsyncLocal<CircuitState> CurrentCircuit = new();

        /// <summary>The state of the circuit whose code is running (outside a circuit, one shared state).</summary>
        public static CircuitState Current => CurrentCircuit.Value ?? Shared;

        public string? JwtToken { get; set; }
        public string? Pid { get; set; }
        public Guid TokenId { get; set; }
        public bool ChatEventsListen { get; set; }
        public bool CloseSessionEventsListen { get; set; }

        public override Func<CircuitInboundActivityContext, Task> CreateInboundActivityHandler(Func<CircuitInboundActivityContext, Task> next) =>
            context =>
            {
                CurrentCircuit.Value = this;
                return next(context);
            };
    }
}
