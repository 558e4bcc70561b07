/*
 * Runs a clean-up in the background for as long as the host lives. On each timer tick it opens a
 * fresh scope, closes expired sessions, then deletes users through IUserServices, in that order.
 */
using Pelvonor.Product.Guru.Application;

namespace Pelvonor.Product.Guru.Api.Workers
{
    /// <summary>Every "Maintenance:PeriodMinutes": closes idle sessions and removes users whose access has ended.</summary>
    public class MaintenanceWorker : BackgroundService
    {
        private readonly IServiceScopeFactory _scopes;
        private readonly IConfiguration _configuration;
        private readonly ILogger<MaintenanceWorker> _logger;

        public MaintenanceWorker(IServiceScopeFactory scopes, IConfiguration configuration, ILogger<MaintenanceWorker> logger)
        {
            _scopes = scopes;
            _configuration = configuration;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The period defaults to 15 minutes. The first tick comes one period after start, so
            // nothing runs at startup.
            using var timer = new PeriodicTimer(TimeSpan.FromMinutes(_configuration.GetValue("Maintenance:PeriodMinutes", 15.0)));
            while (await timer.WaitForNextTickAsync(stoppingToken))
            {
                // A failed run is logged, and the loop waits for the next tick instead of ending
                // the worker.
                try
                {
                    // A new scope per run is disposed at its end, so scoped services are never
                    // reused across runs.
                    await using var scope = _scopes.CreateAsyncScope();
                    var userServices = scope.ServiceProvider.GetRequiredService<IUserServices>();
                    await scope.ServiceProvider.GetRequiredService<IJwtTokenServices>().AutoCloseExpiredSession();
                    await userServices.DeleteInactiveUsers();
                    await userServices.DeleteUsersBasedToken();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Maintenance run failed");
                }
            }
        }
    }
}
